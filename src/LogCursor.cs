/*
 * Shows the logged values at one record position as a grid of rows, each with fifteen value
 * columns that ApplyShowSetting ties to Min, Avg and Max for L1, L2, L3, LN and Total.
 * LogCursor_Load builds the toolbar, fills Vals through GetDataGridVals and binds Vals to the
 * grid; SetPosition later refills the same list for another interval index. GetDataGridVals reads
 * one interval through LogFileReader and maps fixed array indices to rows, and
 * dataGridView1_CellFormatting turns each float into text with a unit chosen by the row's Tag. The
 * eight show flags come from the "cursor" settings section, and each checkbox change saves all
 * eight and re-applies column visibility.
 */
using System;
using System.Collections.Generic;
using Deedle;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    public partial class LogCursor : DockContent
    {
        /// <summary>
        /// The initial values here are replaced in the constructor by stored settings.
        /// CbCheckedChanged later rewrites these fields by reflection using the checkbox Tag, so
        /// each field name must match its checkbox's Tag string exactly.
        /// </summary>
        private readonly bool _showAvg = true;
        private readonly bool _showL1 = true;
        private readonly bool _showL2 = true;
        private readonly bool _showL3 = true;
        private readonly bool _showLN = true;
        private readonly bool _showMax = true;
        private readonly bool _showMin = true;
        private readonly bool _showTotal = true;
        /// <summary>
        /// Source of all shown data: GetDataGridVals reads intervals and version numbers from
        /// RecordData, and the CSV file name and cell formatting use its RecSnapshot.
        /// </summary>
        private readonly RecordDock _recordDock;
        /// <summary>
        /// Timestamp of the interval now shown; it is written through the out parameter of the
        /// reader call and printed in label1 by Load and SetPosition.
        /// </summary>
        private DateTime _dt;
        /// <summary>
        /// Rows bound to dataGridView1. Row order here is grid row order, which CellFormatting
        /// relies on when it indexes Vals by RowIndex. The list object is kept and refilled rather
        /// than replaced.
        /// </summary>
        public List<PowerParameterRec> Vals = new List<PowerParameterRec>();
        public LogCursor(RecordDock recordDock)
        {
            // Min and Max are read with false as the ToBool argument and the other six with true.
            // All reads come before InitializeComponent and Load, so the flags are ready when Load
            // builds the checkboxes from them.
            _showMin = Program.Settings["cursor"]["ShowMin"].ToBool(false);
            _showMax = Program.Settings["cursor"]["ShowMax"].ToBool(false);
            _showAvg = Program.Settings["cursor"]["ShowAvg"].ToBool(true);
            _showL1 = Program.Settings["cursor"]["ShowL1"].ToBool(true);
            _showL2 = Program.Settings["cursor"]["ShowL2"].ToBool(true);
            _showL3 = Program.Settings["cursor"]["ShowL3"].ToBool(true);
            _showLN = Program.Settings["cursor"]["ShowLN"].ToBool(true);
            _showTotal = Program.Settings["cursor"]["ShowTotal"].ToBool(true);
            _recordDock = recordDock;
            InitializeComponent();
            // Turns off the dock close button for this pane.
            CloseButton = false;
            Text = Properties.Resources.RecordDock_RecordDock_Load_Cursor;
        }

        private void toolStripButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the report folder if needed so the dialog can open there; any failure,
                // such as an invalid path in settings, is ignored and the dialog opens anyway.
                Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
            }
            catch (Exception)
            {
            }

            // The suggested name is Cursor_ plus the snapshot time in yyMMdd_HHmmss form, so a
            // snapshot at 14:05:09 gives a name ending in _140509.csv. FilterIndex is one-based,
            // so 2 selects the second entry of the resource filter string.
            var sfd = new SaveFileDialog()
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "Cursor_" + _recordDock.RecordData.RecSnapshot.Value.Time.ToString("yyMMdd_HHmmss") + ".csv",
                Filter = Properties.Resources.LogCursor_toolStripButtonSave_Click_CSV_files____csv____csv,
                FilterIndex = 2,
                Title = Properties.Resources.LogCursor_toolStripButtonSave_Click_Save_Cursor_Data_to_CSV
            };
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                var csvPath = sfd.FileName;
                // When SafeDeleteFile reports failure the save stops here and nothing is written.
                if (!helper.SafeDeleteFile(csvPath))
                    return;
                // Creates the file empty with UTF-8 encoding before PrintGridToCsv writes the grid
                // into it.
                File.WriteAllText(csvPath, "", Encoding.UTF8);

                // Exports the grid as it stands, so the CSV holds whatever Vals contains for the
                // current cursor position.
                GuiUtil.PrintGridToCsv(dataGridView1, csvPath, true);

                try
                {
                    // Opens the new file with the program the shell associates with .csv;
                    // UseShellExecute is needed to open a document path rather than an executable.
                    // Launch failures are ignored because the file is already written.
                    Process.Start(new ProcessStartInfo(csvPath) { UseShellExecute = true });
                }
                catch
                {
                }
            }
        }

        private void LogCursor_Load(object sender, EventArgs e)
        {
            Text = Properties.Resources.RecordDock_RecordDock_Load_Cursor;
            GuiUtil.DoubleBuffered(dataGridView1, true);
            // The designer turns AutoSize off for toolStrip1, so this height holds and leaves room
            // for the 28-pixel button.
            toolStrip1.Height = 36;

            var toolStripButton = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Properties.Resources.CSV28,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = System.Drawing.Color.Magenta,
                Name = "toolStripButton1",
                Size = new System.Drawing.Size(28, 28),
                Text = Properties.Resources.LogCursor_LogCursor_Load_CSV_Save
            };
            // The save button is built in code rather than in the designer, so its click handler
            // is attached here.
            toolStripButton.Click += toolStripButtonSave_Click;
            toolStrip1.Items.Add(toolStripButton);

            toolStrip1.Items.Add(new ToolStripSeparator
            {
                Name = "",
                Size = new System.Drawing.Size(6, 25)
            });

            // Checked is set in the initializer before CheckedChanged is attached, so building the
            // boxes does not trigger a settings save. Tag holds the name of the field this box
            // controls.
            var cb1 = new CheckBox()
            {
                Text = Properties.Resources.LogCursor_Load_Min,
                Checked = _showMin,
                Tag = "_showMin"
            };
            cb1.CheckedChanged += CbCheckedChanged;
            var tool = new ToolStripControlHost(cb1);
            toolStrip1.Items.Add(tool);

            var cb2 = new CheckBox()
            {
                Text = Properties.Resources.LogCursor_Load_Avg,
                Checked = _showAvg,
                Tag = "_showAvg"
            };
            cb2.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb2);
            toolStrip1.Items.Add(tool);

            var cb3 = new CheckBox()
            {
                Text = Properties.Resources.LogCursor_Load_Max,
                Checked = _showMax,
                Tag = "_showMax"
            };
            cb3.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb3);
            toolStrip1.Items.Add(tool);


            // Second group: L1, L2, L3, LN and Total, each combined with the Min, Avg and Max
            // flags in ApplyShowSetting.
            toolStrip1.Items.Add(new ToolStripSeparator
            {
                Name = "",
                Size = new System.Drawing.Size(6, 25)
            });

            var cb4 = new CheckBox()
            {
                Text = "L1",
                Checked = _showL1,
                Tag = "_showL1"
            };
            cb4.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb4);
            toolStrip1.Items.Add(tool);

            var cb5 = new CheckBox()
            {
                Text = "L2",
                Checked = _showL2,
                Tag = "_showL2"
            };
            cb5.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb5);
            toolStrip1.Items.Add(tool);

            var cb6 = new CheckBox()
            {
                Text = "L3",
                Checked = _showL3,
                Tag = "_showL3"
            };
            cb6.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb6);
            toolStrip1.Items.Add(tool);

            var cb7 = new CheckBox()
            {
                Text = "LN",
                Checked = _showLN,
                Tag = "_showLN"
            };
            cb7.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb7);
            toolStrip1.Items.Add(tool);

            var cb8 = new CheckBox()
            {
                Text = Properties.Resources.LogCursor_Load_Total,
                Checked = _showTotal,
                Tag = "_showTotal"
            };
            cb8.CheckedChanged += CbCheckedChanged;
            tool = new ToolStripControlHost(cb8);
            toolStrip1.Items.Add(tool);

            // Index 0 loads the first interval of the record; SetPosition loads other indices
            // later.
            GetDataGridVals(0);

            label1.Text = Properties.Resources.LogCursor_Load_Time___ + _dt.ToString("yyyy-MM-dd HH:mm:ss:fff");
            // Binding generates the grid columns from PowerParameterRec, so the Columns[1] access
            // and ApplyShowSetting below work only after this line.
            dataGridView1.DataSource = Vals;
            dataGridView1.Refresh();
            // Headers are left out of width sizing; the designer header style wraps text, so long
            // header names wrap instead of widening columns.
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            dataGridView1.AutoResizeColumns();
            // Column 1 is hidden; CellFormatting also leaves columns 0 and 1 unformatted.
            dataGridView1.Columns[1].Visible = false;

            // Applies the loaded flags to columns 2 through 16 now that they exist.
            ApplyShowSetting();
        }

        private void CbCheckedChanged(object sender, EventArgs e)
        {
            // Every checkbox built in Load shares this handler and is told apart only by its Tag.
            var cb = sender as CheckBox;
            if (cb == null)
                return;
            // Sets the private field named by Tag to the new Checked value. A Tag that names no
            // instance field makes GetField return null, and the SetValue call then throws.
            typeof(LogCursor).GetField((string)cb.Tag, System.Reflection.BindingFlags.NonPublic
                                                      | System.Reflection.BindingFlags.Instance).SetValue(this, ((CheckBox)sender).Checked);
            // All eight flags are written back, not only the one that changed, and saved at once,
            // so the stored section always holds the full current state.
            Program.Settings["cursor"]["ShowMin"] = _showMin;
            Program.Settings["cursor"]["ShowMax"] = _showMax;
            Program.Settings["cursor"]["ShowAvg"] = _showAvg;
            Program.Settings["cursor"]["ShowL1"] = _showL1;
            Program.Settings["cursor"]["ShowL2"] = _showL2;
            Program.Settings["cursor"]["ShowL3"] = _showL3;
            Program.Settings["cursor"]["ShowLN"] = _showLN;
            Program.Settings["cursor"]["ShowTotal"] = _showTotal;
            Program.SettingSave();
            ApplyShowSetting();
        }

        /// <summary>
        /// Each value column is visible only when both its line flag and its statistic flag are on.
        /// For example, unchecking L2 hides columns 5, 6 and 7 whatever Min, Avg and Max say, and
        /// unchecking Avg hides columns 3, 6, 9, 12 and 15. Columns 0 and 1 are not touched.
        /// </summary>
        private void ApplyShowSetting()
        {
            dataGridView1.Columns[2].Visible = _showL1 && _showMin;
            dataGridView1.Columns[3].Visible = _showL1 && _showAvg;
            dataGridView1.Columns[4].Visible = _showL1 && _showMax;

            dataGridView1.Columns[5].Visible = _showL2 && _showMin;
            dataGridView1.Columns[6].Visible = _showL2 && _showAvg;
            dataGridView1.Columns[7].Visible = _showL2 && _showMax;

            dataGridView1.Columns[8].Visible = _showL3 && _showMin;
            dataGridView1.Columns[9].Visible = _showL3 && _showAvg;
            dataGridView1.Columns[10].Visible = _showL3 && _showMax;

            dataGridView1.Columns[11].Visible = _showLN && _showMin;
            dataGridView1.Columns[12].Visible = _showLN && _showAvg;
            dataGridView1.Columns[13].Visible = _showLN && _showMax;

            dataGridView1.Columns[14].Visible = _showTotal && _showMin;
            dataGridView1.Columns[15].Visible = _showTotal && _showAvg;
            dataGridView1.Columns[16].Visible = _showTotal && _showMax;

        }

        /// <summary>
        /// Moves to interval idx and refreshes Vals, the time label and the column widths the same
        /// way Load does, without rebuilding the toolbar or calling ApplyShowSetting again.
        /// </summary>
        public void SetPosition(DateTime dt, int idx)
        {
            GetDataGridVals(idx);
            label1.Text = Properties.Resources.LogCursor_Load_Time___ + _dt.ToString("yyyy-MM-dd HH:mm:ss:fff");
            dataGridView1.DataSource = Vals;
            dataGridView1.Refresh();
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            dataGridView1.AutoResizeColumns();
            // Hidden again after the rebind, as in Load.
            dataGridView1.Columns[1].Visible = false;
        }

        /// <summary>
        /// Fills Vals with one row per quantity from the float array returned for interval idx.
        /// Each row gets a localized display name, a fixed tag that CellFormatting switches on, and
        /// fifteen values in five groups of three; NaN fills each slot a quantity has no value for,
        /// and CellFormatting shows those slots as dashes.
        /// </summary>
        private void GetDataGridVals(int idx)
        {
            // _dt is assigned through the out parameter even when the reader returns null.
            var vals = LogFileReader.RecordGetIntervalData(_recordDock.RecordData, idx, out _dt);
            // On null the earlier rows stay in Vals, so the grid keeps the previous interval's
            // values while the caller's label shows the new time.
            if (vals == null)
                return;
            // Cleared and refilled in place so the list object bound to the grid stays the same.
            Vals.Clear();
            // Within each group of three the indices are taken in the order n, n+2, n+1, so here
            // vals[0], vals[2] and vals[1] fill the first group; the rows below follow the same
            // pattern.
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Frequency, "Frequency", vals[0], vals[2], vals[1], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Voltage_L_N_, "Voltage(L-N)", vals[6], vals[8], vals[7], vals[9], vals[11], vals[10], vals[12], vals[14], vals[13], float.NaN, float.NaN, float.NaN, vals[24], vals[26], vals[25]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Voltage_L_L_, "Voltage(L-L)", vals[15], vals[17], vals[16], vals[18], vals[20], vals[19], vals[21], vals[23], vals[22], float.NaN, float.NaN, float.NaN, vals[27], vals[29], vals[28]));
            // Only this row and the two current peak rows fill the fourth group, here from
            // vals[111] down to vals[108] through vals[110] in that same n, n+2, n+1 order.
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Current, "Current", vals[111], vals[113], vals[112], vals[114], vals[116], vals[115], vals[117], vals[119], vals[118], vals[108], vals[110], vals[109], vals[120], vals[122], vals[121]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_THD_f, "V THD-f", vals[90], vals[92], vals[91], vals[93], vals[95], vals[94], vals[96], vals[98], vals[97], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_THD_f, "A THD-f", vals[162], vals[164], vals[163], vals[165], vals[167], vals[166], vals[168], vals[170], vals[169], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Active_Power, "Active Power", vals[180], vals[182], vals[181], vals[183], vals[185], vals[184], vals[186], vals[188], vals[187], float.NaN, float.NaN, float.NaN, vals[189], vals[191], vals[190]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_PF, "PF", vals[216], vals[218], vals[217], vals[219], vals[221], vals[220], vals[222], vals[224], vals[223], float.NaN, float.NaN, float.NaN, vals[225], vals[227], vals[226]));
            // The four unbalance rows hold values only in the last group, so with Total unchecked
            // they show nothing.
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_Unbalance, "V Unbalance", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[84], vals[86], vals[85]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_Unbalance_Z, "V Unbalance0", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[87], vals[89], vals[88]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_Unbalance, "A Unbalance", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[156], vals[158], vals[157]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_Unbalance_Z, "A Unbalance0", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[159], vals[161], vals[160]));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_N__Peak_, "V(L-N) Peak+", vals[48], vals[50], vals[49], vals[51], vals[53], vals[52], vals[54], vals[56], vals[55], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_L__Peak_, "V(L-L) Peak+", vals[57], vals[59], vals[58], vals[60], vals[62], vals[61], vals[63], vals[65], vals[64], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_Peak_, "A Peak+", vals[135], vals[137], vals[136], vals[138], vals[140], vals[139], vals[141], vals[143], vals[142], vals[132], vals[134], vals[133], float.NaN, float.NaN, float.NaN));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_N__Peak_N, "V(L-N) Peak-", vals[66], vals[68], vals[67], vals[69], vals[71], vals[70], vals[72], vals[74], vals[73], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_L__Peak_N, "V(L-L) Peak-", vals[75], vals[77], vals[76], vals[78], vals[80], vals[79], vals[81], vals[83], vals[82], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_Peak_N, "A Peak-", vals[147], vals[149], vals[148], vals[150], vals[152], vals[151], vals[153], vals[155], vals[154], vals[144], vals[146], vals[145], float.NaN, float.NaN, float.NaN));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_L__1_2_RMS, "V(L-L) 1/2 RMS", vals[39], vals[41], vals[40], vals[42], vals[44], vals[43], vals[45], vals[47], vals[46], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_L_N__1_2_RMS, "V(L-N) 1/2 RMS", vals[30], vals[32], vals[31], vals[33], vals[35], vals[34], vals[36], vals[38], vals[37], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_1_2_RMS, "A 1/2 RMS", vals[123], vals[125], vals[124], vals[126], vals[128], vals[127], vals[129], vals[131], vals[130], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));


            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Apparent_Power, "Apparent Power", vals[192], vals[194], vals[193], vals[195], vals[197], vals[196], vals[198], vals[200], vals[199], float.NaN, float.NaN, float.NaN, vals[201], vals[203], vals[202]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Reactive_Power, "Reactive Power", vals[204], vals[206], vals[205], vals[207], vals[209], vals[208], vals[210], vals[212], vals[211], float.NaN, float.NaN, float.NaN, vals[213], vals[215], vals[214]));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_DPF, "DPF", vals[228], vals[230], vals[229], vals[231], vals[233], vals[232], vals[234], vals[236], vals[235], float.NaN, float.NaN, float.NaN, vals[237], vals[239], vals[238]));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Frequency_10s, "Frequency 10s", vals[3], vals[5], vals[4], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_KF, "KF", vals[240], vals[242], vals[241], vals[243], vals[245], vals[244], vals[246], vals[248], vals[247], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));

            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_V_THD_r, "V THD-r", vals[99], vals[101], vals[100], vals[102], vals[104], vals[103], vals[105], vals[107], vals[106], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_A_THD_r, "A THD-r", vals[171], vals[173], vals[172], vals[174], vals[176], vals[175], vals[177], vals[179], vals[178], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));

            // Pst1min, Pst and Plt rows are added only when VerMajor is at least 1 and VerMinor is
            // not 0; a 1.0 record gets none of them, so the row count differs by record version.
            if (_recordDock.RecordData.RecInfo.VerMajor >= 1 && _recordDock.RecordData.RecInfo.VerMinor != 0)
            {
                Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Pst1min, "Pst1min", vals[249], vals[251], vals[250], vals[252], vals[254], vals[253], vals[255], vals[257], vals[256], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
                Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Pst, "Pst", vals[258], vals[260], vals[259], vals[261], vals[263], vals[262], vals[264], vals[266], vals[265], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
                Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_Plt, "Plt", vals[267], vals[269], vals[268], vals[270], vals[272], vals[271], vals[273], vals[275], vals[274], float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN));
            }

            // Offset for the four energy rows: 0 normally and 27 for exactly version 1.0. For
            // example, WP+ reads vals[276] in a 1.2 record and vals[303] in a 1.0 record.
            var addr = 0;
            if (_recordDock.RecordData.RecInfo.VerMajor == 1 && _recordDock.RecordData.RecInfo.VerMinor == 0)
            {
                addr = 27;
            }
            // Each energy row carries one value, in the last of the fifteen slots; the other
            // fourteen are NaN.
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_WP_, "WP+", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[276 + addr]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_WP_N, "WP-", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[277 + addr]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_WQ_LAG, "WQ LAG", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[278 + addr]));
            Vals.Add(new PowerParameterRec(Properties.Resources.LogCursor_GetDataGridVals_WQ_LEAD, "WQ LEAD", float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, vals[279 + addr]));
        }

        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Columns 0 and 1 are left as bound; the float cast below requires every later column
            // to hold a float.
            if (e.ColumnIndex <= 1)
            {
                return;
            }
            // The row is found by position, which is why Vals order must match grid order.
            var rec = Vals[e.RowIndex];
            var value = (float)e.Value;
            // The record's settings are passed to the Value print helpers used for voltage,
            // current, power and energy.
            var setting = _recordDock.RecordData.RecSnapshot.Setting;

            // NaN marks a slot the row has no data for and is shown as dashes before any unit is
            // chosen.
            if (float.IsNaN(value))
            {
                e.Value = " ----";
                return;
            }
            // Switches on the fixed Tag strings, not the localized display names, so formatting
            // does not change with the resource language.
            switch (rec.Tag)
            {
                case "Voltage(L-N)":
                case "Voltage(L-L)":
                case "V(L-N) Peak+":
                case "V(L-L) Peak+":
                case "V(L-N) Peak-":
                case "V(L-L) Peak-":
                case "V(L-N) 1/2 RMS":
                case "V(L-L) 1/2 RMS":
                    {
                        // All voltage-type rows share one printer and get a V suffix.
                        e.Value = Value.PrintVoltVal(value, setting, true) + "V";
                    }
                    break;
                case "Current":
                case "A Peak+":
                case "A Peak-":
                case "A 1/2 RMS":
                    {
                        // Current-type rows use the amps printer with an A suffix.
                        e.Value = Value.PrintAmpsVal(value, setting, true) + "A";
                    }
                    break;
                case "V Crest Factor":
                case "A Crest Factor":
                    {
                        e.Value = value.ToString(" 0.00 ");
                    }
                    break;
                case "Active Power":
                    {
                        // The three power rows share PrintPowVal and differ only in suffix: W, VA
                        // or VAR.
                        e.Value = Value.PrintPowVal(value, setting, true) + "W";
                    }
                    break;
                case "Apparent Power":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "VA";
                    }
                    break;
                case "Reactive Power":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "VAR";
                    }
                    break;
                // PF and DPF get two decimals, so 0.956 shows as " 0.96 ".
                case "PF":
                case "DPF":
                    {
                        e.Value = value.ToString(" 0.00 ");
                    }
                    break;
                case "Frequency":
                case "Frequency 10s":
                    {
                        // Three decimals with the current culture's separator, so 49.9876 shows as
                        // " 49.988 Hz".
                        e.Value = value.ToString(" 0.000") + " Hz";
                    }
                    break;
                case "KF":
                    {
                        e.Value = value.ToString(" 0.0 ");
                    }
                    break;
                case "V THD-f":
                case "A THD-f":
                case "V THD-r":
                case "A THD-r":
                    {
                        // One decimal with a percent sign, so 3.14 shows as " 3.1 %".
                        e.Value = value.ToString(" 0.0") + " %";
                    }
                    break;

                case "V Unbalance0":
                case "A Unbalance0":
                case "V Unbalance":
                case "A Unbalance":
                    {
                        e.Value = value.ToString(" 0.0") + " %";
                    }
                    break;
                // Energy totals reuse the power printer with Wh or varh appended.
                case "WP+":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "Wh";
                    }
                    break;
                case "WP-":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "Wh";
                    }
                    break;
                case "WQ LAG":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "varh";
                    }
                    break;
                case "WQ LEAD":
                    {
                        e.Value = Value.PrintPowVal(value, setting, true) + "varh";
                    }
                    break;
                // Rows with no case of their own, among them Pst1min, Pst and Plt, get two
                // decimals and no unit.
                default:
                    {
                        e.Value = value.ToString(" 0.00 ");
                    }
                    break;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
