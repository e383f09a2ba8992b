using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PQA_PC.Properties;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    /// <summary>
    /// The record's event list. A row chosen by the user selects that event in the record window and
    /// moves the cursor to it; the record window in turn calls SetEventRow and SetCursorPosition.
    /// </summary>
    public class EventDock : DockContent
    {
        private readonly RecordDock _recordDock;
        private readonly DataGridView dataGridView1;
        private readonly ToolStrip toolStrip1;
        private readonly ToolStripComboBox _modeComboBox;
        // The events shown, one per grid row in the same order.
        private List<LogEvent> _events = new List<LogEvent>();

        public EventDock(RecordDock recordDock)
        {
            _recordDock = recordDock;
            CloseButton = false;
            Text = Resources.Event;

            toolStrip1 = new ToolStrip { AutoSize = false, Height = 36, ImageScalingSize = new Size(20, 20) };
            var saveButton = helper.AddToolStripButton(toolStrip1, Resources.EventDock_SaveCSV, toolStripButton1_Click);
            saveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            saveButton.Image = Resources.CSV28;
            saveButton.ImageScaling = ToolStripItemImageScaling.None;
            saveButton.ImageTransparentColor = Color.Magenta;
            helper.AddToolStripSeparator(toolStrip1);

            // Raw lists the IN and OUT records as stored; PerLine pairs them per line; Polyphase also
            // joins overlapping dips, swells and interruptions of several lines (EventMerger).
            _modeComboBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (EventDisplayMode mode in Enum.GetValues(typeof(EventDisplayMode)))
                _modeComboBox.Items.Add(mode);
            _modeComboBox.SelectedItem = EventDisplayMode.Raw;
            _modeComboBox.SelectedIndexChanged += (s, e) =>
            {
                FillRows();
                SetEventRow(_recordDock.LogEventSeletedIdx);
            };
            toolStrip1.Items.Add(_modeComboBox);

            dataGridView1 = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            dataGridView1.Columns.Add("Time", "Time");
            dataGridView1.Columns.Add("Line", "Line");
            dataGridView1.Columns.Add("Type", "Type");
            dataGridView1.Columns.Add("InOut", "In/Out");
            dataGridView1.Columns.Add("Value", "Value");
            dataGridView1.Columns.Add("Worst", "Worst");
            dataGridView1.Columns.Add("Duration", "Duration");
            foreach (DataGridViewColumn column in dataGridView1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Only the user's clicks and navigation keys report a choice back to the record window.
            // Rows selected from code (SetEventRow, SetCursorPosition) raise neither, so the calls
            // the record window makes back do not start another round.
            dataGridView1.CellClick += dataGridView1_CellClick;
            dataGridView1.KeyUp += dataGridView1_KeyUp;

            Controls.Add(dataGridView1);
            Controls.Add(toolStrip1);

            FillRows();
        }

        private void FillRows()
        {
            var raw = _recordDock.RecordData.RecEvents;
            switch ((EventDisplayMode)_modeComboBox.SelectedItem)
            {
                case EventDisplayMode.PerLine:
                    _events = EventMerger.MergeToPerLine(raw);
                    break;
                case EventDisplayMode.Polyphase:
                    _events = EventMerger.MergeToPolyphase(raw);
                    break;
                default:
                    _events = raw;
                    break;
            }

            dataGridView1.Rows.Clear();
            foreach (var evt in _events)
            {
                dataGridView1.Rows.Add(evt.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"), evt.Line, evt.Type.ToString(), evt.InOut.ToString(),
                    evt.Value.ToString("0.0"), evt.Worst.ToString("0.0"), evt.Period.ToString(@"hh\:mm\:ss\.fff"));
            }
            dataGridView1.ClearSelection();
        }

        /// <summary>
        /// Selects the row of the event nearest to dt.
        /// </summary>
        public void SetCursorPosition(DateTime dt)
        {
            if (_events.Count == 0) return;
            var nearest = _events.Aggregate((x, y) => Math.Abs((x.Time - dt).Ticks) <= Math.Abs((y.Time - dt).Ticks) ? x : y);
            SelectRow(_events.IndexOf(nearest));
        }

        /// <summary>
        /// Selects the row of the event with this index; no row is selected when none has it.
        /// </summary>
        public void SetEventRow(int idx)
        {
            SelectRow(_events.FindIndex(e => e.Index == idx));
        }

        private void SelectRow(int row)
        {
            dataGridView1.ClearSelection();
            if (row < 0) return;
            // Making the row current also selects it and scrolls it into view.
            dataGridView1.CurrentCell = dataGridView1.Rows[row].Cells[0];
            dataGridView1.Rows[row].Selected = true;
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0) SelectEvent(e.RowIndex);
        }

        private void dataGridView1_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    if (dataGridView1.CurrentRow != null) SelectEvent(dataGridView1.CurrentRow.Index);
                    break;
            }
        }

        /// <summary>
        /// The cursor is moved first: its update selects the event nearest to the snapped cursor time,
        /// and the event index set after it then selects the chosen row again.
        /// </summary>
        private void SelectEvent(int row)
        {
            var evt = _events[row];
            _recordDock.CursorDateTime = evt.Time;
            _recordDock.LogEventSeletedIdx = evt.Index;
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            try { Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString()); } catch (Exception) { }
            var sfd = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "Event_" + _recordDock.RecordData.RecSnapshot.Value.Time.ToString("yyMMdd_HHmmss") + ".csv",
                Filter = Resources.LogCursor_toolStripButtonSave_Click_CSV_files____csv____csv,
                FilterIndex = 2,
                Title = Resources.EventDock_toolStripButton1_Click_Save_logInfo_Data_to_CSV
            };
            if (sfd.ShowDialog() != DialogResult.OK) return;
            var fileName = sfd.FileName;
            if (!helper.SafeDeleteFile(fileName)) return;
            GuiUtil.PrintGridToCsv(dataGridView1, fileName, false);
            try
            {
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch { /* ignored */ }
        }
    }
}
