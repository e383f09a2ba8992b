/*
 * Shows one snapshot's meter readings as a table inside a docking panel and lets the user export
 * that table to CSV. GetMeterGridVals fills the public Vals list with one PowerParameter row per
 * quantity. LoadData binds Vals to the grid and hides the phase columns that the connection mode
 * lacks. The grid's CellFormatting event then turns each stored float into text through the static
 * CellFormatting method, chosen by the row's tag. The show-unit state lives in _showUnit and in
 * the settings store, and changing it makes the grid redraw so the formatter runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ScottPlot;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    public class SnapshotMeter : DockContent
    {
        /// <summary>
        /// Snapshot being displayed. The constructor sets it and LoadData replaces it; later it
        /// supplies the connection mode, the formatting settings and the export file name.
        /// </summary>
        private SnapshotData _data;
        /// <summary>
        /// Grid data source: grid row i is Vals[i], which the cell formatter relies on to find a
        /// row's tag.
        /// </summary>
        public List<PowerParameter> Vals = new List<PowerParameter>();

        /// <summary>
        /// Whether formatted cells carry a unit suffix; mirrors the MeterShowUnit setting.
        /// </summary>
        private bool _showUnit = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;

        public SnapshotMeter(SnapshotData sd)
        {
            _data = sd;
            InitializeComponent();

            // Hides the dock tab's close button.
            CloseButton = false;
            // The home button starts hidden.
            toolStripButton2.Visible = false;

            { /* 단위 표시 체크 버튼 생성 */
                // Reads the saved preference, defaulting to false when it is missing, so the
                // checkbox and the formatter start in the same state.
                _showUnit = Program.Settings["snapshot"]["MeterShowUnit"].ToBool(false);
                CheckBox chkUnit = new CheckBox() { Text = Properties.Resources.SnapshotMeter_ShowUnit, Checked = _showUnit };
                chkUnit.CheckedChanged += MeterShowUnitCheckedChanged;
                // ToolStripControlHost lets an ordinary CheckBox sit in the tool strip next to the
                // buttons.
                toolStrip1.Items.Add(new ToolStripControlHost(chkUnit));
            }
        }

        /// <summary>
        /// Saves the new preference at once and redraws the grid. Invalidate makes CellFormatting
        /// run again with the new flag, and the columns are resized afterwards because text like "
        /// 0.0 %" is wider than " 0.0".
        /// </summary>
        private void MeterShowUnitCheckedChanged(object sender, EventArgs e)
        {
            _showUnit = (sender as CheckBox).Checked;
            Program.Settings["snapshot"]["MeterShowUnit"] = _showUnit;
            Program.SettingSave();

            dataGridView1.Invalidate();
            dataGridView1.AutoResizeColumns();
        }

        /// <summary>
        /// Rebuilds Vals from the snapshot and binds it, then shows each phase column only when the
        /// connection mode has a channel for that phase.
        /// </summary>
        public void LoadData(SnapshotData sd)
        {
            _data = sd;
            this.Text = Properties.Resources.SnapshotMeter_SnapshotMeter_Load_Meter;

            dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            GuiUtil.DoubleBuffered(dataGridView1, true);

            // unitInName is true here, so row names gain unit suffixes such as " (V)".
            GetMeterGridVals(Vals, _data, true);

            dataGridView1.DataSource = Vals;

            // Column 1 stays hidden; the cell formatter also leaves columns 0 and 1 alone and
            // treats every later column as a float.
            dataGridView1.Columns[1].Visible = false;

            // Column 2 shows when phase 1 exists as U1, U12 or I1. Columns 3 and 4 use the same
            // test for phases 2 and 3, and column 5 shows only for neutral current.
            if (Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U1) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U12) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.I1))
            {
                dataGridView1.Columns[2].Visible = true;
            }
            else
            {
                dataGridView1.Columns[2].Visible = false;
            }

            if (Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U2) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U23) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.I2))
            {
                dataGridView1.Columns[3].Visible = true;
            }
            else
            {
                dataGridView1.Columns[3].Visible = false;
            }

            if (Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U3) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.U31) || Value.IsExistCh(_data.Setting.ConnMode, MeterCh.I3))
            {
                dataGridView1.Columns[4].Visible = true;
            }
            else
            {
                dataGridView1.Columns[4].Visible = false;
            }

            if (Value.IsExistCh(_data.Setting.ConnMode, MeterCh.IN))
            {
                dataGridView1.Columns[5].Visible = true;
            }
            else
            {
                dataGridView1.Columns[5].Visible = false;
            }

            dataGridView1.Refresh();
        }

        /// <summary>
        /// Runs when the form loads and binds the snapshot that was passed to the constructor.
        /// </summary>
        private void SnapshotMeter_Load(object sender, EventArgs e)
        {
            LoadData(_data);

            // Columns are sized by their formatted cell text, not by their header text.
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            dataGridView1.AutoResizeColumns();
        }

        /// <summary>
        /// Clears vals and then adds 26 rows in a fixed order, so calling it again replaces the
        /// rows rather than appending to them. Any ICollection works; unitInName only affects the
        /// name-suffix step at the end.
        /// </summary>
        public static void GetMeterGridVals(ICollection<PowerParameter> vals, SnapshotData sd, bool unitInName = false)
        {
            vals.Clear();
            MeterValue val = sd.Value;
            MeterChValue uVal1 = val.U1;
            MeterChValue uVal2 = val.U2;
            MeterChValue uVal3 = val.U3;

            // For the three-phase three-wire modes, the voltage THD rows read the line-to-line
            // channels U12, U23 and U31. Every other row reads its own channels whatever the mode.
            if (sd.Setting.ConnMode == ConnMode._3P3W || sd.Setting.ConnMode == ConnMode._3P3W2M)
            {
                uVal1 = val.U12;
                uVal2 = val.U23;
                uVal3 = val.U31;
            }


            // Each row takes a localized display name, a fixed tag that CellFormatting and the
            // unit switch below match on, three phase values, a neutral value and a total or
            // average. float.NaN marks a cell with no value, and it is shown as " ----".
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Voltage_L_N_, "Voltage(L-N)", val.U1.Rms, val.U2.Rms, val.U3.Rms, float.NaN, val.UPhaseAvg));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Voltage_L_L_, "Voltage(L-L)", val.U12.Rms, val.U23.Rms, val.U31.Rms, float.NaN, val.ULineAvg));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Current, "Current", val.I1.Rms, val.I2.Rms, val.I3.Rms, val.In.Rms, val.IAvg));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Peak__L_N_, "V Peak+(L-N)", val.U1.Max, val.U2.Max, val.U3.Max, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Peak__L_L_, "V Peak+(L-L)", val.U12.Max, val.U23.Max, val.U31.Max, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_Peak_, "A Peak+", val.I1.Max, val.I2.Max, val.I3.Max, val.In.Max, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Peak__L_N_N, "V Peak-(L-N)", val.U1.Min, val.U2.Min, val.U3.Min, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Peak__L_L_N, "V Peak-(L-L)", val.U12.Min, val.U23.Min, val.U31.Min, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_Peak_N, "A Peak-", val.I1.Min, val.I2.Min, val.I3.Min, val.In.Min, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Crest_Factor, "V Crest Factor", val.U1.Cf, val.U2.Cf, val.U3.Cf, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_Crest_Factor, "A Crest Factor", val.I1.Cf, val.I2.Cf, val.I3.Cf, val.In.Cf, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Active_Power, "Active Power", val.P1.P, val.P2.P, val.P3.P, float.NaN, val.PSum.P));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Apparent_Power, "Apparent Power", val.P1.S, val.P2.S, val.P3.S, float.NaN, val.PSum.S));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Reactive_Power, "Reactive Power", val.P1.Q, val.P2.Q, val.P3.Q, float.NaN, val.PSum.Q));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_PF, "PF", val.P1.Pf, val.P2.Pf, val.P3.Pf, float.NaN, val.PSum.Pf));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_DPF, "DPF", val.P1.Dpf, val.P2.Dpf, val.P3.Dpf, float.NaN, val.PSum.Dpf));

            // Frequency has a single value, which goes in the first phase slot.
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_Frequency, "Frequency", val.Freq, float.NaN, float.NaN, float.NaN, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_k_Factor, "k-Factor", val.Kf1, val.Kf2, val.Kf3, float.NaN, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_THD_f, "V THD-f", uVal1.ThdF, uVal2.ThdF, uVal3.ThdF, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_THD_f, "A THD-f", val.I1.ThdF, val.I2.ThdF, val.I3.ThdF, float.NaN, float.NaN));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_THD_r, "V THD-r", uVal1.ThdR, uVal2.ThdR, uVal3.ThdR, float.NaN, float.NaN));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_THD_r, "A THD-r", val.I1.ThdR, val.I2.ThdR, val.I3.ThdR, float.NaN, float.NaN));

            // Unbalance exists only as a whole-system figure, so it goes in the last slot.
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Unbalance, "V Unbalance", float.NaN, float.NaN, float.NaN, float.NaN, val.Uunb));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_Unbalance, "A Unbalance", float.NaN, float.NaN, float.NaN, float.NaN, val.Iunb));

            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_V_Unbalance_Z, "V Unbalance0", float.NaN, float.NaN, float.NaN, float.NaN, val.Uunb0));
            vals.Add(new PowerParameter(Properties.Resources.SnapshotMeter_GetDataGridVals_A_Unbalance_Z, "A Unbalance0", float.NaN, float.NaN, float.NaN, float.NaN, val.Iunb0));

            // Appends a unit to the display name only and leaves Tag unchanged, so formatting
            // still matches; for example the "Active Power" row's name gets " (W)". Crest factor,
            // PF, DPF and k-Factor fall to the default case and get no suffix.
            if (unitInName)
            {
                foreach (PowerParameter p in vals)
                {
                    switch (p.Tag)
                    {
                        case "Voltage(L-N)":
                        case "Voltage(L-L)":
                        case "V Peak+(L-N)":
                        case "V Peak+(L-L)":
                        case "V Peak-(L-N)":
                        case "V Peak-(L-L)":
                            p.Name += " (V)";
                            break;
                        case "Current":
                        case "A Peak+":
                        case "A Peak-":
                            p.Name += " (A)";
                            break;
                        case "Active Power":
                            p.Name += " (W)";
                            break;
                        case "Apparent Power":
                            p.Name += " (VA)";
                            break;
                        case "Reactive Power":
                            p.Name += " (VAR)";
                            break;
                        case "Frequency":
                            p.Name += " (Hz)";
                            break;
                        case "V THD-f":
                        case "A THD-f":
                        case "V THD-r":
                        case "A THD-r":
                        case "V Unbalance":
                        case "A Unbalance":
                        case "V Unbalance0":
                        case "A Unbalance0":
                            p.Name += " (%)";
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns one stored value into cell text according to its row tag, and NaN returns " ----"
        /// before the switch. Voltage, current and power go through the Value print helpers with
        /// the meter settings, while ratios use fixed patterns with a literal leading space. For
        /// example, frequency 59.9972 gives " 59.997", plus " Hz" when unit is true. A tag not
        /// listed returns an empty string.
        /// </summary>
        public static string CellFormatting(MeterSetting ms, float f, string tag, bool unit = true)
        {
            string str = "";
            if (float.IsNaN(f))
            {
                str = " ----";
                return str;
            }

            switch (tag)
            {
                case "Voltage(L-N)":
                case "Voltage(L-L)":
                case "V Peak+(L-N)":
                case "V Peak+(L-L)":
                case "V Peak-(L-N)":
                case "V Peak-(L-L)":
                    // Voltage, current and power units follow the printed number with no space,
                    // while Hz and % get a leading space.
                    str = Value.PrintVoltVal(f, ms, true) + (unit ? "V" : "");
                    break;
                case "Current":
                case "A Peak+":
                case "A Peak-":
                    str = Value.PrintAmpsVal(f, ms, true) + (unit ? "A" : "");
                    break;
                case "V Crest Factor":
                case "A Crest Factor":
                    str = f.ToString(" 0.00");
                    break;
                case "Active Power":
                    str = Value.PrintPowVal(f, ms, true) + (unit ? "W" : "");
                    break;
                case "Apparent Power":
                    str = Value.PrintPowVal(f, ms, true) + (unit ? "VA" : "");
                    break;
                case "Reactive Power":
                    str = Value.PrintPowVal(f, ms, true) + (unit ? "VAR" : "");
                    break;
                case "PF":
                case "DPF":
                    str = f.ToString(" 0.00");
                    break;
                case "Frequency":
                    str = f.ToString(" 0.000") + (unit ? " Hz" : "");
                    break;
                case "k-Factor":
                    str = f.ToString(" 0.0");
                    break;
                case "V THD-f":
                case "A THD-f":
                case "V THD-r":
                case "A THD-r":
                    str = f.ToString(" 0.0") + (unit ? " %" : "");
                    break;
                case "V Unbalance":
                case "A Unbalance":
                case "V Unbalance0":
                case "A Unbalance0":
                    str = f.ToString(" 0.0") + (unit ? " %" : "");
                    break;
                default:
                    break;
            }

            return str;
        }

        /// <summary>
        /// Formats the cells of column 2 and beyond. The row's tag comes from Vals because grid
        /// rows follow the bound list's order, and the cast expects each such cell to hold a float,
        /// which the NaN placeholders also are.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex <= 1)
                return;

            PowerParameter val = Vals[e.RowIndex];
            float f = (float)e.Value;
            e.Value = CellFormatting(_data.Setting, f, val.Tag, _showUnit);
        }

        /// <summary>
        /// Exports the grid as shown to a CSV file, then opens that file with the shell.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            { /* SnapshotMeter 버튼 - CSV 저장 */
                try
                {
                    // A failure to create the report folder is ignored, so the save dialog can
                    // still open.
                    Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
                }
                catch (Exception)
                {
                }

                // The default file name embeds the snapshot time as yyMMdd_HHmmss. FilterIndex is
                // 1-based, so 2 picks the second entry of the filter string.
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                    FileName = "Snapshot_Meter_" + _data.Value.Time.ToString("yyMMdd_HHmmss") + ".csv",
                    Filter = Properties.Resources.LogCursor_toolStripButtonSave_Click_CSV_files____csv____csv,
                    FilterIndex = 2,
                    Title = Properties.Resources.SnapshotMeter_toolStripButton1_Click_Save_Snapshot_Meter_Data_to_CSV
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string path = dlg.FileName;
                    // If helper.SafeDeleteFile returns false, the export stops before anything is
                    // written.
                    if (helper.SafeDeleteFile(path) == false)
                        return;

                    GuiUtil.PrintGridToCsv(dataGridView1, path, false);
                    try
                    {
                        // Opens the written file with its associated program; a failure here is
                        // ignored because the CSV already exists.
                        ProcessStartInfo psi = new ProcessStartInfo(path) { UseShellExecute = true };
                        System.Diagnostics.Process.Start(psi);
                    }
                    catch
                    {

                    }

                }
            }

        }

        /// <summary>
        /// Shows the icon menu as a document in the main dock panel. It then detaches the snapshot
        /// dock from the panel, closes it, and clears MainForm's reference so the closed form is
        /// not reused.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            Program.MainForm.IconMenu.Show(Program.MainForm.dockPanel1,
                    DockState.Document);

            Program.MainForm.SnapshotDock.DockHandler.DockPanel = null;
            Program.MainForm.SnapshotDock.Close();
            Program.MainForm.SnapshotDock = null;
        }

        /// <summary>
        /// Disposes the designer components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires the grid's CellFormatting and the form's Load events, and adds
        /// the home button before the CSV button so home comes first in the tool strip.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnapshotMeter));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton1});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::PQA_PC.Properties.Resources.CSV28;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = global::PQA_PC.Properties.Resources.HOME28;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // SnapshotMeter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SnapshotMeter";
            this.Load += new System.EventHandler(this.SnapshotMeter_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
