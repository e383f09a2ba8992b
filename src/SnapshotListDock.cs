/*
 * Shows snapshot sets (a .bif file with .bmp and .bin files of the same name) from two sources in
 * a dock panel: removable drives in one list, and PC folders in the other. The constructor fills
 * the shared BindingLists held by Program.MainForm.comm. After Load, each list box is bound to one
 * of those lists. Import copies a set from the drive into DataPath\SNAPSHOT under a free name and
 * reports progress through WaitForm. Open, rename and delete act on all three files of a set,
 * working from the .bif path stored in each item's Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using FileInfo = System.IO.FileInfo;
namespace PQA_PC
{
    public class SnapshotListDock : DockContent
    {
        /// <summary>
        /// Created by SetupContextMenu and attached only to the local list box; its Opening handler
        /// decides whether it may show.
        /// </summary>
        ContextMenuStrip _contextMenuStripLocal;
        /// <summary>
        /// Set once from the constructor. BindData binds the SD list only when this is true.
        /// </summary>
        bool _useSd;

        /// <summary>
        /// Set once from the constructor. BindData binds the local list only when this is true.
        /// </summary>
        bool _useLocal;
        /// <summary>
        /// Both flags true keeps the split view. Exactly one true moves that list and its tool
        /// strip out of the split container. Both lists are filled here, but binding waits until
        /// after Load.
        /// </summary>
        public SnapshotListDock(bool local = true, bool sd = true)
        {
            _useLocal = local;
            _useSd = sd;

            InitializeComponent();

            InitializeListBoxLayout(local, sd);

            SetupSdCardToolStrip();
            SetupLocalToolStrip();
            SetupContextMenu();
            GetSanpshotFileListSd(Program.MainForm.comm.SnapshotListSd);
            GetSanpshotFileListLocal(Program.MainForm.comm.SnapshotListLocal);

            // Bound once the dock panel has laid the lists out, as in LogListDock_Load.
            Load += (s, e) => BeginInvoke(new Action(() => BindData(Program.MainForm.comm.SnapshotListSd, Program.MainForm.comm.SnapshotListLocal)));
        }
        /// <summary>
        /// Each list box gets its own BindingSource over the shared list. Any ListChanged,
        /// including each Clear and Add made by the GetSanpshotFileList methods, resets that source
        /// so the box redraws. The handler is added once per call and is never removed.
        /// </summary>
        private void BindData(BindingList<ListViewItem> snapshotListSd, BindingList<ListViewItem> snapshotListLocal)
        {

            // The SD box is bound only when it exists and the dock was built with sd enabled.
            if (checkedListBoxSnapshotSd != null && _useSd)
            {
                var bindingSource = new BindingSource();
                bindingSource.DataSource = snapshotListSd;
                checkedListBoxSnapshotSd.DataSource = bindingSource;
                checkedListBoxSnapshotSd.DisplayMember = "Text";
                // The list can change on another thread, such as during a refresh, so the reset is
                // marshalled to the list box's thread with Invoke when needed.
                snapshotListSd.ListChanged += (s, e) =>
                {
                    if (checkedListBoxSnapshotSd.InvokeRequired)  // 크로스 스레드 방지
                        checkedListBoxSnapshotSd.Invoke((Action)(() =>
                        {
                            // false means only the items changed, not the schema, so DisplayMember
                            // "Text" stays in effect.
                            bindingSource.ResetBindings(false);
                        }));
                    else
                    {
                        bindingSource.ResetBindings(false);
                    }
                };

            }
            // The same pattern as the SD list, applied to the PC list box.
            if (listBoxSnapshotLocal != null && _useLocal)
            {
                var bindingSourceLog = new BindingSource();
                bindingSourceLog.DataSource = snapshotListLocal;
                listBoxSnapshotLocal.DataSource = bindingSourceLog;
                listBoxSnapshotLocal.DisplayMember = "Text";
                snapshotListLocal.ListChanged += (s, e) =>
                {
                    if (listBoxSnapshotLocal.InvokeRequired)  // 크로스 스레드 방지
                        listBoxSnapshotLocal.Invoke((Action)(() =>
                        {
                            bindingSourceLog.ResetBindings(false);
                        }));
                    else
                    {
                        bindingSourceLog.ResetBindings(false);
                    }
                };

            }
        }
        /// <summary>
        /// When both flags are equal, neither branch runs and the two-pane split layout from
        /// InitializeComponent stays as it is.
        /// </summary>
        void InitializeListBoxLayout(bool local, bool sd)
        {
            if (local && !sd)
            {
                SetupLocalOnlyLayout();
            }
            if (sd && !local)
            {
                SetupSdOnlyLayout();
            }

            // The dock's close button is always hidden, whatever the layout.
            CloseButton = false;
        }
        /// <summary>
        /// Reparents the local list and its tool strip directly onto the dock and fills the space.
        /// The now-empty split container is then hidden.
        /// </summary>
        void SetupLocalOnlyLayout()
        {
            listBoxSnapshotLocal.Parent = this;
            listBoxSnapshotLocal.Dock = DockStyle.Fill;
            toolStrip2.Parent = this;
            // BringToFront puts the list last in docking order, so it fills the space left after
            // the tool strip takes its edge.
            listBoxSnapshotLocal.BringToFront();
            splitContainer1.Visible = false;
        }

        void SetupSdOnlyLayout()
        {

            // Mirrors SetupLocalOnlyLayout for the SD list. Here toolStrip1 is also docked to the
            // top explicitly.
            checkedListBoxSnapshotSd.Parent = this;
            checkedListBoxSnapshotSd.Dock = DockStyle.Fill;
            toolStrip1.Parent = this;
            toolStrip1.Dock = DockStyle.Top;
            checkedListBoxSnapshotSd.BringToFront();
            splitContainer1.Visible = false;
        }

        /// <summary>
        /// Buttons are wired to handlers in this class. The label width is 120.
        /// </summary>
        void SetupSdCardToolStrip()
        {
            helper.AddToolStripLabel(toolStrip1, Properties.Resources.LogListDock_LogListDock_SD_Card, 120);
            helper.AddToolStripButton(toolStrip1, Properties.Resources.LogListDock_LogListDock_Refresh, RefreshSdCardList);
            helper.AddToolStripButton(toolStrip1, Properties.Resources.LogListDock_LogListDock_Browse___, BrowseAndOpenSnapshot);
            helper.AddToolStripButton(toolStrip1, "Import", ImportSnapshot);
        }
        /// <summary>
        /// The last button uses an emoji font so the folder glyph renders. Its width is 30.
        /// </summary>
        void SetupLocalToolStrip()
        {
            helper.AddToolStripLabel(toolStrip2, Properties.Resources.LogListDock_LogListDock_Copy_on_PC, 120);
            helper.AddToolStripButton(toolStrip2, Properties.Resources.LogListDock_LogListDock_Load, OpenSnapshotLocal);
            helper.AddToolStripButton(toolStrip2, Properties.Resources.LogListDock_Rename, RenameLocalFile);
            helper.AddToolStripButton(toolStrip2, Properties.Resources.LogListDock_LogListDock_Delete, DeleteLocalSnapshot);
            helper.AddToolStripButton(toolStrip2, "📂", OpenSnapshotFolder, 30, new Font("Segoe UI Emoji", 9, FontStyle.Regular));
        }
        /// <summary>
        /// Rescans the removable drives into the shared SD list. The bound box redraws through
        /// ListChanged.
        /// </summary>
        void RefreshSdCardList(object sender, EventArgs args)
        {
            GetSanpshotFileListSd(Program.MainForm.comm.SnapshotListSd);
        }
        /// <summary>
        /// Lets the user pick a .bif anywhere on disk. The matching .bin and .bmp files must sit
        /// next to it with the same name. The three files are copied into the local snapshot
        /// folder, and the copy is opened.
        /// </summary>
        async void BrowseAndOpenSnapshot(object sender, EventArgs args)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = Properties.Resources.SnapshotListDock_BrowseAndOpenSnapshot_bif_files____bif____bif,
                FilterIndex = 1, RestoreDirectory = true
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                await WaitForm.ShowAsync(Program.MainForm, async (IProgress<(string status, int percent, string detail, int detailPercent)> progress, System.Threading.CancellationToken cancellationToken) =>
                {
                    string bif = dialog.FileName;
                    string bmp = Path.ChangeExtension(bif, ".bmp");
                    FileInfo bin = new FileInfo(Path.ChangeExtension(bif, ".bin"));
                    FileInfo fiBmp = new FileInfo(bmp);
                    FileInfo fiBif = new FileInfo(bif);
                    // All three files must exist. Otherwise a message is shown and nothing is
                    // copied.
                    if (!bin.Exists || !fiBmp.Exists || !fiBif.Exists)
                    {
                        MessageBox.Show(Properties.Resources.SnapshotListDock_button1_Click_Some_files_could_not_be_found_);

                        return;
                    }
                    else
                    {
                        // The array is passed in the order bin, bmp, bif. ImportSanpshotSd copies
                        // in that order and returns the path of the third target, which is the
                        // copied .bif.
                        var snapshotResult = await ImportSanpshotSd(new object[] { bin, fiBmp, fiBif }, progress, cancellationToken);
                        var imported = snapshotResult.success;
                        var importedPath = snapshotResult.path;
                        // A single-file import, so the overall status is reported as 1/1 at 100
                        // percent.
                        progress.Report((
                            $"{Properties.Resources.SnapshotListDock_Importing} {1}/{1}",
                            100,
                            null,
                            -1
                        ));

                        // success is false only when ImportSanpshotSd rejects its parameters. In
                        // that case nothing is opened.
                        if (imported)
                        {
                            OpenSnapshotLocal(importedPath);
                        }
                    }

                }, "Importing...", true, true);
            }
        }

        /// <summary>
        /// Imports every checked SD item one after another inside a WaitForm. Each item is
        /// unchecked after it is copied, so a repeated click skips sets that are already done.
        /// </summary>
        private async void ImportSnapshot(object sender, EventArgs args)
        {
            // Nothing is checked, so the user is told and no WaitForm is shown.
            if (checkedListBoxSnapshotSd.CheckedItems.Cast<ListViewItem>().ToList().Count == 0)
            {
                MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
                return;
            }
            await WaitForm.ShowAsync(Program.MainForm, async (IProgress<(string status, int percent, string detail, int detailPercent)> progress, System.Threading.CancellationToken cancellationToken) =>
            {
                var checkedListSd = checkedListBoxSnapshotSd.CheckedItems.Cast<ListViewItem>().ToList();
                var checkedItems = checkedListBoxSnapshotSd.CheckedItems.Cast<ListViewItem>().ToList();
                // Example of the progress figures: with 3 items checked, the overall bar reports
                // 33, then 66, then 100 percent as each set finishes.
                int cnt_all = checkedListSd.Count();
                int cnt_transfered = 0;
                foreach (ListViewItem fi in checkedListSd)
                {
                    string bif = fi.Tag.ToString();
                    string bmp = Path.ChangeExtension(bif, ".bmp");
                    FileInfo bin = new FileInfo(Path.ChangeExtension(bif, ".bin"));
                    FileInfo fiBmp = new FileInfo(bmp);
                    FileInfo fiBif = new FileInfo(bif);
                    // One set with a missing companion file ends the whole batch at that point.
                    // Sets before it stay imported and unchecked.
                    if (!bin.Exists || !fiBmp.Exists || !fiBif.Exists)
                    {
                        MessageBox.Show(Properties.Resources.SnapshotListDock_button1_Click_Some_files_could_not_be_found_);

                        return;
                    }
                    else
                    {
                        await ImportSanpshotSd(new object[] { bin, fiBmp, fiBif }, progress, cancellationToken);
                    }
                    // Unchecks by the item's stored .bif path, not by its index.
                    helper.UncheckListItemByPath(checkedListBoxSnapshotSd, fi.Tag.ToString());
                    ++cnt_transfered;
                    progress.Report((
                  $"{Properties.Resources.SnapshotListDock_Importing} {cnt_transfered}/{cnt_all}",
                  (cnt_transfered ) * 100 /cnt_all,
                  null, -1));
                }
            }, "Importing...", true, true);
        }

        private IContainer components;
        private SplitContainer splitContainer1;
        private CheckedListBox checkedListBoxSnapshotSd;
        private ToolStrip toolStrip1;
        private ListBox listBoxSnapshotLocal;
        private ToolStrip toolStrip2;

        void SetupContextMenu()
        {
            // Rename and delete share their handlers with the local tool strip buttons. "View"
            // opens the selected set.
            _contextMenuStripLocal = new ContextMenuStrip();
            _contextMenuStripLocal.Items.Add(Properties.Resources.LogListDock_Rename, null, RenameLocalFile);
            _contextMenuStripLocal.Items.Add(Properties.Resources.LogListDock_LogListDock_Delete, null, DeleteLocalSnapshot);
            _contextMenuStripLocal.Items.Add(new ToolStripSeparator());
            _contextMenuStripLocal.Items.Add(Properties.Resources.IconMenu_ViewSnapshot, null, ViewSnapshotMenuItem_Click);
            _contextMenuStripLocal.Opening += ContextMenuStripLocal_Opening;
            listBoxSnapshotLocal.ContextMenuStrip = _contextMenuStripLocal;
        }

        /// <summary>
        /// Selects the item under the cursor before the menu shows, so the menu actions apply to
        /// the item that was right-clicked.
        /// </summary>
        private void ContextMenuStripLocal_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Show menu only if the right-click occurred within the bounds of the item.
            var position = listBoxSnapshotLocal.PointToClient(Cursor.Position);
            var idx = listBoxSnapshotLocal.IndexFromPoint(position);
            if (idx >= 0)
            {
                listBoxSnapshotLocal.SelectedIndex = idx;
            }
            // When the cursor is over no item, the menu still opens for an item that is already
            // selected. It is cancelled only when nothing is selected at all.
            if (listBoxSnapshotLocal.SelectedItem == null)
                e.Cancel = true;
        }

        /// <summary>
        /// Tag holds the .bif path. A missing item or empty path does nothing.
        /// </summary>
        private void ViewSnapshotMenuItem_Click(object? sender, EventArgs e)
        {

            string bif_path = (listBoxSnapshotLocal.SelectedItem as ListViewItem)?.Tag as string;
            if (string.IsNullOrEmpty(bif_path))
                return;
            OpenSnapshotLocal(bif_path);

        }
        /// <summary>
        /// Same effect as RefreshLocalList: rescans both PC locations into the shared local list.
        /// </summary>
        public void LocalListRefresh()
        {
            GetSanpshotFileListLocal(Program.MainForm.comm.SnapshotListLocal);
        }



        /// <summary>
        /// Renames all three files of the selected set to a new base name typed in a small modal
        /// dialog. The files stay in the same folder and keep their extensions.
        /// </summary>
        void RenameLocalFile(object sender, EventArgs args)
        {

            if (listBoxSnapshotLocal?.SelectedItem == null)
            {
                MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
                return;
            }
            var file = (listBoxSnapshotLocal.SelectedItem as ListViewItem).Tag as string;


            FileInfo f = new FileInfo(file);


            Form renameForm = new Form()
            {
                Width = 260,
                Height = 130,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = Properties.Resources.LogListDock_RenameFile,
                StartPosition = FormStartPosition.CenterParent
            };
            // Prefills the box with the current base name, without its extension.
            TextBox textBox = new TextBox() { Left = 20, Top = 10, Width = 200, Text = Path.GetFileNameWithoutExtension(f.Name) };
            Button okButton = new Button() { Text = Properties.Resources.UserSettings_OK, Left = 20, Width = 90, Top = 50, DialogResult = DialogResult.OK };
            Button cancelButton = new Button() { Text = Properties.Resources.LogListDock_CancelButton, Left = 130, Width = 90, Top = 50, DialogResult = DialogResult.Cancel };

            renameForm.Controls.AddRange(new Control[] { textBox, okButton, cancelButton });
            renameForm.AcceptButton = okButton;
            renameForm.CancelButton = cancelButton;
            if (renameForm.ShowDialog() == DialogResult.OK)
            {
                string newStem = Path.Combine(f.DirectoryName, textBox.Text);
                // A name is refused if any target file already exists, unless that target is the
                // set's own file of the same extension, compared case-insensitively. For example,
                // renaming "a.bif" to "A" passes because each target is the file itself.
                if (new[] { ".bmp", ".bin", f.Extension }.Any(ext => File.Exists(newStem + ext) && !string.Equals(newStem + ext, Path.ChangeExtension(f.FullName, ext), StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("A file with this name already exists.");
                    return;
                }
                // Moves the .bmp, then the .bin, then the .bif itself. Each target name is built
                // from the typed text plus the extension.
                FileInfo bm = new FileInfo(Path.ChangeExtension(f.FullName, ".bmp"));
                bm?.MoveTo(Path.Combine(f.DirectoryName, textBox.Text + ".bmp"));
                FileInfo dt = new FileInfo(Path.ChangeExtension(f.FullName, ".bin"));
                dt?.MoveTo(Path.Combine(f.DirectoryName, textBox.Text + ".bin"));
                string newPath = Path.Combine(f.DirectoryName, textBox.Text + f.Extension);
                f.MoveTo(newPath);
            }
        }
        /// <summary>
        /// Tool strip handler. An empty path makes the overload below use the selected item.
        /// </summary>
        public void OpenSnapshotLocal(object sender, EventArgs args)
        {
            OpenSnapshotLocal("");
        }
        /// <summary>
        /// Opens a snapshot set in a new SnapshotDock. An empty bifPath means the current selection
        /// in the local list is used. Any other value is taken as a .bif path directly, as after an
        /// import or from the context menu.
        /// </summary>
        public void OpenSnapshotLocal(string bifPath = "")
        {
            string bif = "";
            if (bifPath == "")
            {
                if (listBoxSnapshotLocal != null && listBoxSnapshotLocal.SelectedItem == null)
                {
                    MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
                    return;
                }
                bif = (listBoxSnapshotLocal.SelectedItem as ListViewItem).Tag.ToString();
            }
            else
            {
                bif = bifPath;
            }


            FileInfo fiBif = new FileInfo(bif);
            // Imported trios have lower-case extensions (see ImportSanpshotSd).
            FileInfo fiBmp = new FileInfo(Path.ChangeExtension(bif, ".bmp"));
            FileInfo fiBin = new FileInfo(Path.ChangeExtension(bif, ".bin"));

            // The dock is created only when all three files exist. Otherwise a message is shown.
            if (fiBmp.Exists && fiBin.Exists && fiBif.Exists)
            {
                var snapshotDock = new SnapshotDock(fiBin.FullName, fiBmp.FullName, fiBif.FullName);
                // Invoke moves Show onto this control's thread. This lets the method be called
                // from the WaitForm worker in BrowseAndOpenSnapshot.
                Invoke(new MethodInvoker(() =>
                {

                    snapshotDock.Show(Program.MainForm.dockPanel1, DockState.Document);
                }));
                // The main form keeps a reference to the most recently opened snapshot dock.
                Program.MainForm.SnapshotDock = snapshotDock;
            }
            else
            {
                MessageBox.Show(Properties.Resources.SnapshotListDock_button1_Click_Some_files_could_not_be_found_); return;
            }
        }
        /// <summary>
        /// Parameterless form used by the double-click handler. It opens the selected item.
        /// </summary>
        public void OpenSnapshotLocal()
        {
            OpenSnapshotLocal("");
        }
        /// <summary>
        /// Clears the list, then adds every .bif file found in a fixed folder on each ready
        /// removable drive. Items are not checked here for their .bmp and .bin companions; the
        /// import paths check them. Each item shows the file name, and its Tag holds the full path.
        /// </summary>
        public static void GetSanpshotFileListSd(ICollection<ListViewItem> logFiles)
        {
            logFiles.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType == DriveType.Removable))
            {
                Console.WriteLine(drive.Name);
                DirectoryInfo di = new DirectoryInfo(drive.Name + "DALNELOR\\PQA\\SNAPSHOT");
                if (di.Exists)
                {
                    foreach (string logFile in Directory.GetFiles(di.FullName, "*.bif"))
                    {
                        // This is the length of the path string, which is never empty for a
                        // returned file.
                        if (logFile.Length > 0)
                            logFiles.Add(new ListViewItem() { Text = Path.GetFileName(logFile), Tag = logFile });
                    }
                }
            }
        }
        /// <summary>
        /// Clears the list and fills it from two PC locations. Only .bif files whose .bin and .bmp
        /// companions both exist are added. Items from the first location are followed by items
        /// from the second.
        /// </summary>
        public static void GetSanpshotFileListLocal(System.ComponentModel.BindingList<ListViewItem> logFiles)
        {
            logFiles.Clear();
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LantaRia\\SNAPSHOT");
            if (di.Exists)
            {
                // In the CommonApplicationData location, only files in the folder's immediate
                // subfolders are scanned. Files directly in the folder and deeper levels are not
                // scanned.
                var dataDirs = di.GetDirectories();
                foreach (DirectoryInfo dataDir in dataDirs)
                {
                    foreach (string bif in Directory.GetFiles(dataDir.FullName, "*.bif"))
                    {
                        string bin = Path.ChangeExtension(bif, ".bin");
                        string bmp = Path.ChangeExtension(bif, ".bmp");
                        if (File.Exists(bin) && File.Exists(bmp))
                        {
                            logFiles.Add(new ListViewItem() { Text = Path.GetFileName(bif), Tag = bif });
                            Trace.WriteLine("Added :" + Path.GetFileName(bif));
                        }
                    }
                }
            }


            di = new DirectoryInfo(Path.Combine(Program.Settings["main"]["DataPath"].ToString(), "SNAPSHOT"));
            if (di.Exists)
            {
                // DataPath\SNAPSHOT, where imports are copied, is searched recursively.
                var dataDirs = Directory.GetFiles(di.FullName, "*.bif", SearchOption.AllDirectories);
                foreach (string bif in dataDirs)
                {
                    string bin = Path.ChangeExtension(bif, ".bin");
                    string bmp = Path.ChangeExtension(bif, ".bmp");
                    if (File.Exists(bin) && File.Exists(bmp))
                    {
                        logFiles.Add(new ListViewItem() { Text = Path.GetFileName(bif), Tag = bif });
                        Trace.WriteLine("Added :" + Path.GetFileName(bif));
                    }
                }
            }
        }
        /// <summary>
        /// Progress callback for FileRoutines.CopyFile. The state array holds the progress
        /// reporter, the bytes copied before this file, and the total for the whole set. Any other
        /// state continues the copy without reporting.
        /// </summary>
        static CopyFileCallbackAction Callback(
        FileInfo source, FileInfo destination, object state,
        long totalFileSize, long totalBytesTransferred)
        {
            if (state == null)
                return CopyFileCallbackAction.Continue;

            if (!(state is object[] args))
                return CopyFileCallbackAction.Continue;

            // Tuple element names are not part of the runtime type, so a reporter declared with
            // named elements still matches this pattern.
            if (!(args[0] is IProgress<(string, int, string, int)> progress))
                return CopyFileCallbackAction.Continue;

            // 바이트 단위 복사 진행률 계산
            long totalCopiedSize = (long)args[1] + totalBytesTransferred;
            long overallSize = (long)args[2];

            progress.Report((
                null,                                      // 전체 상태는 변경 X
                -1,                                   // 전체 진행 바 유지
                $"{Properties.Resources.RemoteTransfer_WorkerMethod_파일을_복사_중입니다_} ({totalCopiedSize:N0}/{overallSize:N0} bytes)",
                (int)((totalCopiedSize * 100) / overallSize) // 바이트 단위 진행률
            ));

            // The copy is never cancelled from here.
            return CopyFileCallbackAction.Continue;
        }
        /// <summary>
        /// Copies one snapshot set into DataPath\SNAPSHOT and returns the path of the third copied
        /// file. The three FileInfo parameters are copied in array order. Each target keeps its
        /// source's extension, lower-cased, and all three share a base name that no existing file
        /// uses.
        /// </summary>
        public static async Task<( bool success, string path)> ImportSanpshotSd(object[] parameters, IProgress<(string status, int percent, string detail, int detailPercent)> progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            FileInfo fileBif = parameters[0] as FileInfo;
            FileInfo fileBmp = parameters[1] as FileInfo;
            FileInfo fileBin = parameters[2] as FileInfo;
            // The swap and the array on the next lines cancel out: sourceFiles ends up in the same
            // order as parameters. The base name is taken from parameters[0].
            var (fileBinSource, fileBmpSource, fileBifSource) = (fileBin, fileBmp, fileBif);

            // Any entry that is not a FileInfo makes the whole import fail before anything is
            // created.
            if (fileBifSource == null || fileBmpSource == null || fileBinSource == null)
                return (false, null); //파라메터 오류

            // Define the local path
            string localPath = Path.Combine(Program.Settings["main"]["DataPath"].ToString(), "SNAPSHOT");
            // The folder is created if missing, so the first import works on a fresh data path.
            Directory.CreateDirectory(localPath);

            // Unique names
            string nameWithoutExt = Path.GetFileNameWithoutExtension(fileBifSource.Name);
            // Lower-casing the extensions means ".BIF" on the card becomes ".bif" locally.
            // OpenSnapshotLocal and the list scan look for lower-case companions.
            var targetFiles = GetUniqueTargetFiles(localPath, nameWithoutExt, new[] { fileBifSource.Extension, fileBmpSource.Extension, fileBinSource.Extension }.Select(ext => ext.ToLowerInvariant()).ToArray());

            var sourceFiles = new[] { fileBifSource, fileBmpSource, fileBinSource };
            long totalSize = sourceFiles.Sum(f => f.Length);
            long copiedSize = 0;


            // Report Initial Progress

            progress?.Report((
                null,
                -1,
                $"0/{totalSize:N0} bytes",
                0
            ));

            // Copy Files
            for (int i = 0; i < sourceFiles.Length; i++)
            {
                // Before each file, the detail bar steps through 25, 50 and 75 percent for a
                // three-file set. It then reaches 100 in the final report below.
                progress?.Report((null, -1, $"{Properties.Resources.RemoteTransfer_WorkerMethod_파일을_복사_중입니다_} ({copiedSize:N0}/{totalSize:N0} bytes)", ((i + 1) * 100) / (sourceFiles.Length + 1)));

                // A new state array is built for each file, so the callback sees the correct byte
                // offset for that file.
                object[] state = new object[] { progress, copiedSize, totalSize };
                FileRoutines.CopyFile(sourceFiles[i], targetFiles[i], CopyFileOptions.None, Callback, state);
                // The delay also observes the cancellation token. Cancelling from the WaitForm
                // ends the import here with an exception, between two file copies.
                await Task.Delay(100, cancellationToken);
                // The running byte total advances by the full size of the source file after its
                // copy returns.
                copiedSize += sourceFiles[i].Length;
            }

            // Final Completion Report
            progress?.Report((
                null, // Status unchanged
                -1,
                $"{Properties.Resources.RemoteTransfer_WorkerMethod_파일을_복사_중입니다_} ({totalSize:N0}/{totalSize:N0} bytes)",
                100
            ));
            // With callers passing {bin, bmp, bif}, index 2 is the copied .bif. Open uses that
            // path to find its companions.
            return (true, targetFiles[2].FullName);
        }
        /// <summary>
        /// Tries the plain name first, then " (2)", " (3)" and so on. It stops at the first id
        /// where none of the names with the given extensions exist. For example, if only "scan.bmp"
        /// is present, all three files are named "scan (2)…".
        /// </summary>
        static FileInfo[] GetUniqueTargetFiles(string localPath, string nameWithoutExt, string[] extensions)
        {
            FileInfo[] targetFiles;
            int id = 1;
            do
            {
                string idString = (id == 1) ? "" : $" ({id})";
                targetFiles = extensions.Select(ext =>
                    new FileInfo(Path.Combine(localPath, $"{nameWithoutExt}{idString}{ext}"))
                ).ToArray();
                id++;
            } while (targetFiles.Any(f => f.Exists));
            return targetFiles;
        }

        /// <summary>
        /// Rescans both PC locations into the shared local list. The bound box updates through
        /// ListChanged.
        /// </summary>
        public void RefreshLocalList()
        {
            GetSanpshotFileListLocal(Program.MainForm.comm.SnapshotListLocal);

        }


        /// <summary>
        /// Double-clicking opens the selected set. A click on empty space with nothing selected
        /// shows the "no items selected" message.
        /// </summary>
        private void listBoxSnapshotLocal_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenSnapshotLocal();
        }

        /// <summary>
        /// Asks for confirmation, and only when the selected .bif still exists. Then it removes the
        /// whole set.
        /// </summary>
        void DeleteLocalSnapshot(object? sender, EventArgs args)
        {


            if (listBoxSnapshotLocal?.SelectedItem == null)
            {
                MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
                return;
            }
            var file = (listBoxSnapshotLocal.SelectedItem as ListViewItem).Tag as string;
            FileInfo fi = new FileInfo(file);

            if (fi.Exists)
            {
                if (MessageBox.Show(Properties.Resources.LogListDock_button3_Click_Are_you_sure_you_want_to_delete_, "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    DeleteSnapshotFiles(file);
                }
            }
        }

        /// <summary>
        /// Each extension is deleted in its own try block, so a failure on one file does not stop
        /// the others. Errors are not reported.
        /// </summary>
        void DeleteSnapshotFiles(string bifPath)
        {
            string[] exts = { ".bif", ".bmp", ".bin" };
            foreach (var ext in exts)
            {
                try
                {
                    string actualFilePath = Path.ChangeExtension(bifPath, ext);
                    if (File.Exists(actualFilePath))
                    {
                        File.Delete(actualFilePath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Opens Explorer at the import folder. The path is quoted so spaces in it are passed as
        /// one argument.
        /// </summary>
        void OpenSnapshotFolder(object sender, EventArgs args)
        {
            string snapshotFolder = Path.Combine(Program.Settings["main"]["DataPath"].ToString(), "SNAPSHOT");
            if (Directory.Exists(snapshotFolder))
            {
                System.Diagnostics.Process.Start("explorer.exe", "\"" + snapshotFolder + "\"");
            }
            else
            {
                MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
            }
        }

        /// <summary>
        /// Disposes the designer container before the base class tears down the dock.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnapshotListDock));
            splitContainer1 = new SplitContainer();
            checkedListBoxSnapshotSd = new CheckedListBox();
            toolStrip1 = new ToolStrip();
            listBoxSnapshotLocal = new ListBox();
            toolStrip2 = new ToolStrip();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(splitContainer1, "splitContainer1");
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(checkedListBoxSnapshotSd);
            splitContainer1.Panel1.Controls.Add(toolStrip1);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(listBoxSnapshotLocal);
            splitContainer1.Panel2.Controls.Add(toolStrip2);
            // 
            // checkedListBoxSnapshotSd
            // 
            checkedListBoxSnapshotSd.CheckOnClick = true;
            resources.ApplyResources(checkedListBoxSnapshotSd, "checkedListBoxSnapshotSd");
            checkedListBoxSnapshotSd.FormattingEnabled = true;
            checkedListBoxSnapshotSd.Name = "checkedListBoxSnapshotSd";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.Name = "toolStrip1";
            // 
            // listBoxSnapshotLocal
            // 
            resources.ApplyResources(listBoxSnapshotLocal, "listBoxSnapshotLocal");
            listBoxSnapshotLocal.FormattingEnabled = true;
            listBoxSnapshotLocal.Name = "listBoxSnapshotLocal";
            listBoxSnapshotLocal.MouseDoubleClick += listBoxSnapshotLocal_MouseDoubleClick;
            // 
            // toolStrip2
            // 
            resources.ApplyResources(toolStrip2, "toolStrip2");
            toolStrip2.Name = "toolStrip2";
            // 
            // SnapshotListDock
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainer1);
            Name = "SnapshotListDock";
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.Panel2.PerformLayout();
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
