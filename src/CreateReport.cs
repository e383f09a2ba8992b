using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PQA_PC.Properties;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    /// <summary>
    /// Measurement-report page: the items of ReportItemConfiguration to tick (kept in
    /// Settings[Report][CheckedItems]) and a Create button that runs ReportM for the record.
    /// </summary>
    public class CreateReport : DockContent
    {
        private readonly RecordDock _recordDock;
        private readonly TreeView _tree;
        private readonly CheckBox _checkSelectAll;
        private readonly ToolStripComboBox _comboPreset;
        private bool _updating;

        /// <summary>
        /// Opens the page for the given record as a document, or tells the user that no record is open.
        /// </summary>
        public static void Open(DockPanel dockPanel, RecordDock recordDock)
        {
            // A record opened from the record list is not kept in MainForm.RecordDock: the latest record window is taken then.
            if (recordDock == null || recordDock.IsDisposed) recordDock = dockPanel.Contents.OfType<RecordDock>().LastOrDefault();
            if (recordDock == null || recordDock.IsDisposed)
            {
                MessageBox.Show("Open a record first.");
                return;
            }
            new CreateReport(recordDock).Show(dockPanel, DockState.Document);
        }

        public CreateReport(RecordDock recordDock)
        {
            _recordDock = recordDock;
            Text = Resources.CreateReport_CreateReport;

            var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            helper.AddToolStripButton(toolStrip, Resources.CreateReport_CreateReport, toolStripButtonCreate_Click);
            helper.AddToolStripButton(toolStrip, Resources.CreateReport_OpenFolder, OpenFolder);
            helper.AddToolStripSeparator(toolStrip);
            _comboPreset = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            foreach (var preset in ReportItemConfiguration.GetDefaultPresets())
                _comboPreset.Items.Add(preset.Name);
            _comboPreset.SelectedIndexChanged += (s, e) => ApplyPreset(_comboPreset.SelectedIndex);
            toolStrip.Items.Add(new ToolStripLabel("Preset"));
            toolStrip.Items.Add(_comboPreset);

            _checkSelectAll = new CheckBox { Text = Resources.CreateReport_SelectAll, Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 0, 0, 0) };
            _checkSelectAll.CheckedChanged += (s, e) =>
            {
                if (_updating) return;
                SetChecked(ReportItemConfiguration.GetAllCheckBoxKeys(), _checkSelectAll.Checked);
            };

            _tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = true };
            // Group nodes carry no key; items carry their checkbox key in Tag.
            foreach (var group in ReportItemConfiguration.GetReportGroups())
            {
                var groupNode = _tree.Nodes.Add(group.GroupKey, Label(group.GroupNameKey));
                foreach (var item in group.Items)
                    groupNode.Nodes.Add(item.Key, Label(item.DisplayNameKey)).Tag = item.Key;
            }
            _tree.ExpandAll();
            _tree.AfterCheck += Tree_AfterCheck;

            Controls.Add(_tree);
            Controls.Add(_checkSelectAll);
            Controls.Add(toolStrip);

            // Nothing saved yet gives the first default preset.
            var saved = Program.Settings["Report"]["CheckedItems"].ToString().Split(',').Where(ReportItemConfiguration.IsValidCheckBoxKey).ToList();
            if (saved.Count == 0)
                saved = ReportItemConfiguration.GetDefaultPresets()[0].SelectedItemKeys;
            SetChecked(saved, true);

            FormClosing += (s, e) => SaveCheckedItems();
        }

        /// <summary>
        /// The keys currently ticked, in display order.
        /// </summary>
        public List<string> CheckedKeys =>
            _tree.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Where(n => n.Checked).Select(n => (string)n.Tag).ToList();

        private static string Label(string resourceKey)
        {
            return Resources.ResourceManager.GetString(resourceKey, Resources.Culture) ?? resourceKey;
        }

        /// <summary>
        /// Sets the given keys to check and leaves the other items as they are.
        /// </summary>
        private void SetChecked(IEnumerable<string> keys, bool check)
        {
            var set = new HashSet<string>(keys);
            _updating = true;
            foreach (TreeNode g in _tree.Nodes)
                foreach (TreeNode n in g.Nodes)
                    if (set.Contains((string)n.Tag)) n.Checked = check;
            _updating = false;
            UpdateGroupChecks();
        }

        public void ApplyPreset(int index)
        {
            if (index < 0) return;
            var preset = ReportItemConfiguration.ValidateAndCleanPreset(ReportItemConfiguration.GetDefaultPresets()[index]);
            SetChecked(ReportItemConfiguration.GetAllCheckBoxKeys(), false);
            SetChecked(preset.SelectedItemKeys, true);
        }

        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_updating) return;
            // A group node ticks or clears all of its items.
            if (e.Node.Tag == null)
                SetChecked(ReportItemConfiguration.GetKeysForGroup(e.Node.Name), e.Node.Checked);
            else
                UpdateGroupChecks();
        }

        /// <summary>
        /// A group is ticked when all its items are, and Select all when every item is.
        /// </summary>
        private void UpdateGroupChecks()
        {
            _updating = true;
            foreach (TreeNode g in _tree.Nodes)
                g.Checked = g.Nodes.Cast<TreeNode>().All(n => n.Checked);
            _checkSelectAll.Checked = _tree.Nodes.Cast<TreeNode>().All(g => g.Checked);
            _updating = false;
        }

        private void SaveCheckedItems()
        {
            Program.Settings["Report"]["CheckedItems"] = string.Join(",", CheckedKeys);
            Program.SettingSave();
        }

        private async void toolStripButtonCreate_Click(object sender, EventArgs e)
        {
            if (CheckedKeys.Count == 0)
            {
                MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
                return;
            }
            SaveCheckedItems();

            try
            {
                Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
            }
            catch (Exception)
            {
            }

            var dialog = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "Report_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf",
                Filter = Resources.CreateReport_toolStripButtonCreate_Click_PDF_files____pdf____pdf,
                Title = Resources.CreateReport_SaveReport_Title
            };
            if (dialog.ShowDialog() != DialogResult.OK) return;
            var savePath = dialog.FileName;
            if (!helper.SafeDeleteFile(savePath)) return;
            await RunReport(savePath);
        }

        /// <summary>
        /// Runs ReportM for the record under the wait form, with its progress and cancel; a failure
        /// is shown once the wait form has closed.
        /// </summary>
        public async Task RunReport(string savePath)
        {
            Exception error = null;
            await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
            {
                try
                {
                    // Off the UI thread: the chart images are drawn through RecordDock.Invoke.
                    // ReportM opens the PDF itself once it is saved.
                    var report = new ReportM(_recordDock);
                    await Task.Run(() => report.ReportMWorkerMethod(this, savePath, new CancelProgress(progress, cancellationToken), cancellationToken));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    error = ex;
                    throw;
                }
            }, Resources.CreateReport_CreatingReport, true);

            if (error != null)
                MessageBox.Show(error.Message);
        }

        private void OpenFolder(object sender, EventArgs e)
        {
            var path = Program.Settings["main"]["ReportPath"].ToString();
            try
            {
                Directory.CreateDirectory(path);
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// ReportM does not watch the token itself, so each progress step is where a cancel ends
        /// the run (the exception unwinds ReportM's finally, which restores UseHarmValue).
        /// </summary>
        private class CancelProgress : IProgress<(string, int, string, int)>
        {
            private readonly IProgress<(string, int, string, int)> _inner;
            private readonly CancellationToken _token;

            public CancelProgress(IProgress<(string, int, string, int)> inner, CancellationToken token)
            {
                _inner = inner;
                _token = token;
            }

            public void Report((string, int, string, int) value)
            {
                _token.ThrowIfCancellationRequested();
                _inner.Report(value);
            }
        }
    }
}
