/*
 * Shows one harmonics snapshot as a table and as stacked bar charts, with toolbar checkboxes that
 * choose what is shown. The constructor and LoadData read the display flags from the "snapshot"
 * settings section and keep the SnapshotData. They then rebuild the grid through InitDatagrid and
 * the chart through InitChart and SetupHarmonicsSubplot. Every runtime checkbox added by the Load
 * handler reports to CbCheckedChanged, which updates the flags, saves them all back to settings
 * unless it reverts the click, and rebuilds the grid, the chart or both. Mouse moves turn the
 * chart X coordinate into an order number and show text from GetTooltipForOrder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ScottPlot;
using Color = System.Drawing.Color;

namespace PQA_PC
{
    public class SnapshotHarmonics : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// Affects the grid only: when true, InitDatagrid skips every even order, DC included,
        /// while the chart and the tooltips still cover all orders. CbCheckedChanged sets this
        /// field, _showVal, _showPhase and _showLogarithmic by reflection, using the checkbox Tag
        /// string as the field name. Renaming any of these four fields therefore silently stops its
        /// checkbox from changing anything.
        /// </summary>
        private bool _oddOnly;
        private bool _showA;
        /// <summary>
        /// Shows the phase-angle columns in the grid; the chart and tooltips do not read it.
        /// </summary>
        private bool _showPhase;
        /// <summary>
        /// Shows absolute harmonic values, both as grid columns and as extra tooltip lines after
        /// the percentage lines.
        /// </summary>
        private bool _showVal;
        /// <summary>
        /// When true the chart plots log10 of each percentage on a fixed 0.01 to 100 % axis; the
        /// grid and tooltips keep plain numbers.
        /// </summary>
        private bool _showLogarithmic;
        /// <summary>
        /// Divisor for every percentage, either the channel RMS or its order-1 value. It only
        /// matters while _showPer is true; the %f and %r checkboxes set both fields together.
        /// </summary>
        private PercentageMode _percentageMode;
        /// <summary>
        /// Chooses whether the Harmonis or the InterHarmonics array of each channel is read, and
        /// whether order labels read like "07" or like "7.5".
        /// </summary>
        private HarmonicsDisplayMode _harmonicsMode;
        /// <summary>
        /// The snapshot on screen. Throughout this class MetChHarm indices 0 to 2 hold the voltage
        /// channels and 3 to 5 the current channels.
        /// </summary>
        private SnapshotData _data;
        /// <summary>
        /// Last pointer position handled by formsPlot_MouseMove; Point.Empty stands for none and is
        /// set again when the pointer leaves the plot.
        /// </summary>
        private Point prevPosition;
        private System.ComponentModel.IContainer components;
        private ScottPlot.WinForms.FormsPlot formsPlot;
        /// <summary>
        /// Bound to a list of HarmonicParameterSnapshot rows; InitDatagrid sets column visibility
        /// by position, and dataGridView1_CellFormatting chooses formats from each column's
        /// DataPropertyName.
        /// </summary>
        private DataGridView dataGridView1;
        private SplitContainer splitContainer1;
        private ToolStrip toolStrip1;
        private ToolStripComboBox toolStripComboBox1;
        private ContextMenuStrip contextMenuStrip1;
        /// <summary>
        /// Receives the harmonics/interharmonics pair, %f and %r, V, A and the L1 to L3 checkboxes
        /// at load. CbCheckedChanged searches only this strip when it unchecks a partner box or
        /// re-checks L1.
        /// </summary>
        private ToolStrip toolStrip2;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Holds the CSV export button and, after load, the Value, Phase and odd-order checkboxes.
        /// </summary>
        private ToolStrip toolStrip3;
        /// <summary>
        /// Holds the PNG export button, with the logarithmic checkbox inserted in front of it at
        /// load.
        /// </summary>
        private ToolStrip toolStrip4;
        /// <summary>
        /// Home button, hidden by both the constructor and LoadData.
        /// </summary>
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButton3;

        /// <summary>
        /// Returns the harmonic as a percentage of the chosen reference. A reference whose
        /// magnitude is below 0.0001 yields 0 instead of a division, so a dead channel shows 0 %
        /// rather than an infinite or NaN value. Example: a 11.5 V harmonic against a 230 V
        /// reference gives 11.5 / 230 × 100 = 5.0 %. It is static so the static chart code can pass
        /// its own mode.
        /// </summary>
        private static float CalculatePercentage(
            float harmonicValue,
            float rmsValue,
            float fundamentalValue,
            PercentageMode percentageMode
        )
        {
            // RMS mode divides by the channel's total RMS value instead of its order-1 value.
            if (percentageMode == PercentageMode.RMS)
            {
                return Math.Abs(rmsValue) < 0.0001
                    ? 0f
                    : (harmonicValue / rmsValue) * 100.0f;
            }
            // Every mode other than RMS falls through to the fundamental as the divisor.
            return Math.Abs(fundamentalValue) < 0.0001
                ? 0f
                : (harmonicValue / fundamentalValue) * 100.0f;
        }

        /// <summary>
        /// Instance form used by the grid and the tooltips. It applies the current _percentageMode,
        /// so both follow the %f/%r checkboxes as soon as that field changes.
        /// </summary>
        private float CalculatePercentage(
            float harmonicValue,
            float rmsValue,
            float fundamentalValue
        )
        {
            return CalculatePercentage(
                harmonicValue,
                rmsValue,
                fundamentalValue,
                _percentageMode
            );
        }

        /// <summary>
        /// One tooltip reused for every hover; the mouse handlers clear and hide it, and Dispose
        /// releases it.
        /// </summary>
        private readonly CustomizedToolTip _myToolTip = new CustomizedToolTip();
        /// <summary>
        /// These defaults are replaced from settings in the constructor before anything reads them.
        /// </summary>
        private bool _showL1 = true;
        private bool _showL2 = true;
        private bool _showL3 = true;
        private bool _showPer = true;
        private bool _showV = true;
        private readonly List<object> _barPlots = new List<object>();
        private readonly Dictionary<string, object> _seriesPlots =
            new Dictionary<string, object>();

        /// <summary>
        /// Reads every display flag first, because InitDatagrid and InitChart below take their
        /// behaviour from the fields. InitializeComponent must come before those two calls, since
        /// they fill dataGridView1 and formsPlot. No checkboxes are made here; the Load handler
        /// builds them later from the same fields.
        /// </summary>
        public SnapshotHarmonics(SnapshotData sd)
        {
            _showLogarithmic = Program
                .Settings["snapshot"]["AxisLogarithmic"]
                .ToBool(false);
            _oddOnly = Program.Settings["snapshot"]["ShowOddOnly"].ToBool(false);
            _showVal = Program.Settings["snapshot"]["ShowVal"].ToBool(false);
            _showPer = Program.Settings["snapshot"]["ShowPercent"].ToBool(true);
            _showPhase = Program.Settings["snapshot"]["ShowPhase"].ToBool(false);
            _showV = Program.Settings["snapshot"]["ShowVolt"].ToBool(true);
            _showA = Program.Settings["snapshot"]["ShowAmpere"].ToBool(false);
            _showL1 = Program.Settings["snapshot"]["ShowL1"].ToBool(true);
            _showL2 = Program.Settings["snapshot"]["ShowL2"].ToBool(true);
            _showL3 = Program.Settings["snapshot"]["ShowL3"].ToBool(true);
            // Only the exact text "RMS" selects RMS; any other stored text falls back to
            // Fundamental. CbCheckedChanged saves the enum name, which matches this test.
            _percentageMode =
                Program.Settings["snapshot"]["PercentageMode"].ToString() == "RMS"
                    ? PercentageMode.RMS
                    : PercentageMode.Fundamental;
            // Same rule: only the text "Interharmonics", the name the enum value saves as, selects
            // interharmonic mode.
            _harmonicsMode =
                Program.Settings["snapshot"]["HarmonicsMode"].ToString() == "Interharmonics"
                    ? HarmonicsDisplayMode.Interharmonics
                    : HarmonicsDisplayMode.Harmonics;
            _data = sd;
            InitializeComponent();

            // Turns off the dock tab's close button for this pane.
            CloseButton = false;
            Text = Properties.Resources.SnapshotHarmonics_Harmonics;

            GuiUtil.DoubleBuffered(dataGridView1, true);
            // Columns size to their cell contents only, ignoring header text width.
            dataGridView1.AutoSizeColumnsMode =
                DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            // The grid and the chart are built independently; each reads only _data and the flags.
            InitDatagrid();
            // Passing true for the title argument turns on subplot titles and axis labels.
            InitChart(
                formsPlot,
                _data,
                _showLogarithmic,
                true,
                _percentageMode,
                _harmonicsMode,
                _showV,
                _showA,
                _showL1,
                _showL2,
                _showL3
            );
            toolStripButton1.Visible = false;
        }

        /// <summary>
        /// Shows a new snapshot in the existing pane. It re-reads the settings so whatever they now
        /// hold takes effect, then rebuilds the grid and the chart as the constructor does, without
        /// InitializeComponent. The checkboxes made by the Load handler are not touched here.
        /// </summary>
        public void LoadData(SnapshotData sd)
        {
            _showLogarithmic = Program
                .Settings["snapshot"]["AxisLogarithmic"]
                .ToBool(false);
            _oddOnly = Program.Settings["snapshot"]["ShowOddOnly"].ToBool(false);
            _showVal = Program.Settings["snapshot"]["ShowVal"].ToBool(false);
            _showPer = Program.Settings["snapshot"]["ShowPercent"].ToBool(true);
            _showPhase = Program.Settings["snapshot"]["ShowPhase"].ToBool(false);
            _showV = Program.Settings["snapshot"]["ShowVolt"].ToBool(true);
            _showA = Program.Settings["snapshot"]["ShowAmpere"].ToBool(false);
            _showL1 = Program.Settings["snapshot"]["ShowL1"].ToBool(true);
            _showL2 = Program.Settings["snapshot"]["ShowL2"].ToBool(true);
            _showL3 = Program.Settings["snapshot"]["ShowL3"].ToBool(true);
            _percentageMode =
                Program.Settings["snapshot"]["PercentageMode"].ToString() == "RMS"
                    ? PercentageMode.RMS
                    : PercentageMode.Fundamental;
            _harmonicsMode =
                Program.Settings["snapshot"]["HarmonicsMode"].ToString() == "Interharmonics"
                    ? HarmonicsDisplayMode.Interharmonics
                    : HarmonicsDisplayMode.Harmonics;
            // The snapshot is replaced before the rebuilds because InitDatagrid, the chart and the
            // mouse tooltips all read _data.
            _data = sd;
            InitDatagrid();
            InitChart(
                formsPlot,
                _data,
                _showLogarithmic,
                true,
                _percentageMode,
                _harmonicsMode,
                _showV,
                _showA,
                _showL1,
                _showL2,
                _showL3
            );
            toolStripButton1.Visible = false;
        }

        /// <summary>
        /// Rebuilds the table rows from _data and decides which of the 20 columns are visible. Each
        /// call creates a fresh data source, so calling it after any flag change is enough to
        /// refresh the table.
        /// </summary>
        private void InitDatagrid()
        {
            var mv = _data.Value; //측정값 보관
            var cm = _data.Setting.ConnMode;
            // The default of 1 survives only for the RMS of a voltage line the connection mode
            // lacks; all six fundamentals are overwritten below without conditions.
            float u1Rms = 1,
                u2Rms = 1,
                u3Rms = 1,
                u1Fund = 1,
                u2Fund = 1,
                u3Fund = 1,
                i1Fund = 1,
                i2Fund = 1,
                i3Fund = 1;

            // The phase-to-neutral voltage is preferred. When the connection has only line-to-line
            // voltages, U12, U23 and U31 serve as the RMS references for L1, L2 and L3.
            if (Value.IsExistCh(cm, MeterCh.U1))
                u1Rms = mv.U1.Rms;
            else if (Value.IsExistCh(cm, MeterCh.U12))
                u1Rms = mv.U12.Rms;
            if (Value.IsExistCh(cm, MeterCh.U2))
                u2Rms = mv.U2.Rms;
            else if (Value.IsExistCh(cm, MeterCh.U23))
                u2Rms = mv.U23.Rms;
            if (Value.IsExistCh(cm, MeterCh.U3))
                u3Rms = mv.U3.Rms;
            else if (Value.IsExistCh(cm, MeterCh.U31))
                u3Rms = mv.U31.Rms;

            // The fundamental is order 1 of Harmonis for every channel, also in interharmonic
            // mode, so interharmonic percentages are still relative to the order-1 value.
            u1Fund = _data.MetChHarm[0].Harmonis[1];
            u2Fund = _data.MetChHarm[1].Harmonis[1];
            u3Fund = _data.MetChHarm[2].Harmonis[1];
            i1Fund = _data.MetChHarm[3].Harmonis[1];
            i2Fund = _data.MetChHarm[4].Harmonis[1];
            i3Fund = _data.MetChHarm[5].Harmonis[1];
            var dataSource = new List<HarmonicParameterSnapshot>();

            // Optional summary row with Order -1. Only the percent cells carry the THD-R values
            // from the meter values; the NaN cells show as "----" through CellFormatting.
            if (_showPer)
            {
                var parameterSnapshot = new HarmonicParameterSnapshot
                {
                    Order = -1,
                    OrderStr = "THD-r",
                    U1Val = float.NaN,
                    U1Percent = _data.Value.U1.ThdR,
                    U1Phase = float.NaN,
                    I1Val = float.NaN,
                    I1Percent = _data.Value.I1.ThdR,
                    I1Phase = float.NaN,
                    U2Val = float.NaN,
                    U2Percent = _data.Value.U2.ThdR,
                    U2Phase = float.NaN,
                    I2Val = float.NaN,
                    I2Percent = _data.Value.I2.ThdR,
                    I2Phase = float.NaN,
                    U3Val = float.NaN,
                    U3Percent = _data.Value.U3.ThdR,
                    U3Phase = float.NaN,
                    I3Val = float.NaN,
                    I3Percent = _data.Value.I3.ThdR,
                    I3Phase = float.NaN
                };
                dataSource.Add(parameterSnapshot);
            }

            // K-factor row with Order -2, present only when current is shown. Its numbers sit in
            // the current percent columns and every voltage cell is NaN.
            if (_showA)
            {
                var parameterSnapshot = new HarmonicParameterSnapshot
                {
                    Order = -2,
                    OrderStr = "KF",
                    U1Val = float.NaN,
                    U1Percent = float.NaN,
                    U1Phase = float.NaN,
                    I1Val = float.NaN,
                    I1Percent = _data.Value.Kf1,
                    I1Phase = float.NaN,
                    U2Val = float.NaN,
                    U2Percent = float.NaN,
                    U2Phase = float.NaN,
                    I2Val = float.NaN,
                    I2Percent = _data.Value.Kf2,
                    I2Phase = float.NaN,
                    U3Val = float.NaN,
                    U3Percent = float.NaN,
                    U3Phase = float.NaN,
                    I3Val = float.NaN,
                    I3Percent = _data.Value.Kf3,
                    I3Phase = float.NaN
                };
                dataSource.Add(parameterSnapshot);
            }

            // Fifty-one rows: DC as 0, the fundamental as 1 and orders 2 to 50, the same index
            // range the chart and the tooltips use.
            for (int i = 0; i < 51; i++)
            {
                // Odd-only skips every even index, DC (0) included, leaving 25 order rows: 1, 3, …
                // 49.
                if (_oddOnly && i % 2 == 0)
                    continue;

                // Choose value getter based on display mode
                var getOrderValue = _harmonicsMode == HarmonicsDisplayMode.Harmonics
                    ? new Func<int, int, float>((channelIndex, order) => _data.MetChHarm[channelIndex].Harmonis[order])
                    : new Func<int, int, float>((channelIndex, order) => _data.MetChHarm[channelIndex].InterHarmonics[order]);
                    
                // Label examples: 0 gives "DC", while 7 gives "07" in harmonic mode and "7.5" in
                // interharmonic mode.
                string orderStr;
                if (i == 0)
                    orderStr = "DC";
                else if (_harmonicsMode == HarmonicsDisplayMode.Interharmonics)
                    orderStr = i + ".5";
                else
                    orderStr = i.ToString("00");
                    
                // Each channel's three cells use the same index i: the value from the selected
                // array, the percentage from CalculatePercentage against the references gathered
                // above, and the angle from the Angle array in both modes. Currents use the I1 to
                // I3 RMS from the meter values directly, with no fallback.
                var parameterSnapshot = new HarmonicParameterSnapshot
                {
                    Order = i,
                    OrderStr = orderStr,
                    U1Val = getOrderValue(0, i),
                    U1Percent = CalculatePercentage(getOrderValue(0, i), u1Rms, u1Fund),
                    U1Phase = _data.MetChHarm[0].Angle[i],
                    I1Val = getOrderValue(3, i),
                    I1Percent = CalculatePercentage(getOrderValue(3, i), (mv.I1.Rms), i1Fund),
                    I1Phase = _data.MetChHarm[3].Angle[i],
                    U2Val = getOrderValue(1, i),
                    U2Percent = CalculatePercentage(getOrderValue(1, i), (u2Rms), u2Fund),
                    U2Phase = _data.MetChHarm[1].Angle[i],
                    I2Val = getOrderValue(4, i),
                    I2Percent = CalculatePercentage(getOrderValue(4, i), (mv.I2.Rms), i2Fund),
                    I2Phase = _data.MetChHarm[4].Angle[i],
                    U3Val = getOrderValue(2, i),
                    U3Percent = CalculatePercentage(getOrderValue(2, i), (u3Rms), u3Fund),
                    U3Phase = _data.MetChHarm[2].Angle[i],
                    I3Val = getOrderValue(5, i),
                    I3Percent = CalculatePercentage(getOrderValue(5, i), (mv.I3.Rms), i3Fund),
                    I3Phase = _data.MetChHarm[5].Angle[i]
                };
                dataSource.Add(parameterSnapshot);
            }
            // Columns are generated from the row type, and the visibility code below addresses
            // them by position. It depends on the order Order, OrderStr, then value, percent and
            // phase for U1, I1, U2, I2, U3 and I3.
            dataGridView1.DataSource = dataSource;

            // loc walks the 20 columns in that order. Each test combines the quantity (V or A),
            // the kind (value, percent or phase), the line checkbox and whether the connection has
            // the channel.
            int loc = 0;
            // The numeric Order column stays hidden and the OrderStr label column is shown.
            dataGridView1.Columns[loc++].Visible = false;
            dataGridView1.Columns[loc++].Visible = true;
            // For L1 voltage either U1 or U12 counts as present, matching the RMS fallback above;
            // L2 and L3 below use U2/U23 and U3/U31 the same way.
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showVal
                && _showL1
                && (Value.IsExistCh(cm, MeterCh.U1) || Value.IsExistCh(cm, MeterCh.U12));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPer
                && _showL1
                && (Value.IsExistCh(cm, MeterCh.U1) || Value.IsExistCh(cm, MeterCh.U12));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPhase
                && _showL1
                && (Value.IsExistCh(cm, MeterCh.U1) || Value.IsExistCh(cm, MeterCh.U12));
            // L1 current needs the I1 channel itself.
            dataGridView1.Columns[loc++].Visible =
                _showA && _showVal && _showL1 && Value.IsExistCh(cm, MeterCh.I1);
            dataGridView1.Columns[loc++].Visible =
                _showA && _showPer && _showL1 && Value.IsExistCh(cm, MeterCh.I1);
            dataGridView1.Columns[loc++].Visible =
                _showA && _showPhase && _showL1 && Value.IsExistCh(cm, MeterCh.I1);

            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showVal
                && _showL2
                && (Value.IsExistCh(cm, MeterCh.U2) || Value.IsExistCh(cm, MeterCh.U23));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPer
                && _showL2
                && (Value.IsExistCh(cm, MeterCh.U2) || Value.IsExistCh(cm, MeterCh.U23));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPhase
                && _showL2
                && (Value.IsExistCh(cm, MeterCh.U2) || Value.IsExistCh(cm, MeterCh.U23));
            dataGridView1.Columns[loc++].Visible =
                _showA && _showVal && _showL2 && Value.IsExistCh(cm, MeterCh.I2);
            dataGridView1.Columns[loc++].Visible =
                _showA && _showPer && _showL2 && Value.IsExistCh(cm, MeterCh.I2);
            dataGridView1.Columns[loc++].Visible =
                _showA && _showPhase && _showL2 && Value.IsExistCh(cm, MeterCh.I2);

            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showVal
                && _showL3
                && (Value.IsExistCh(cm, MeterCh.U3) || Value.IsExistCh(cm, MeterCh.U31));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPer
                && _showL3
                && (Value.IsExistCh(cm, MeterCh.U3) || Value.IsExistCh(cm, MeterCh.U31));
            dataGridView1.Columns[loc++].Visible =
                _showV
                && _showPhase
                && _showL3
                && (Value.IsExistCh(cm, MeterCh.U3) || Value.IsExistCh(cm, MeterCh.U31));
            dataGridView1.Columns[loc++].Visible =
                _showA && _showVal && _showL3 && Value.IsExistCh(cm, MeterCh.I3);
            dataGridView1.Columns[loc++].Visible =
                _showA && _showPer && _showL3 && Value.IsExistCh(cm, MeterCh.I3);
            // This is the last column, so loc is not advanced.
            dataGridView1.Columns[loc].Visible =
                _showA && _showPhase && _showL3 && Value.IsExistCh(cm, MeterCh.I3);

            dataGridView1.Refresh();
        }

        /// <summary>
        /// Rebuilds formsPlot from scratch: a voltage subplot and a current subplot stacked in
        /// rows, each filled by SetupHarmonicsSubplot. It is static and reads none of the pane's
        /// fields, so every flag comes in as a parameter. The defaults draw both quantities, all
        /// three lines, harmonic mode and fundamental-based percentages.
        /// </summary>
        public static void InitChart(
            ScottPlot.WinForms.FormsPlot formsPlot,
            SnapshotData sd,
            bool showLogarithmic,
            bool title = true,
            PercentageMode percentageMode = PercentageMode.Fundamental,
            HarmonicsDisplayMode harmonicsMode = HarmonicsDisplayMode.Harmonics,
            bool showVoltage = true,
            bool showCurrent = true,
            bool showL1 = true,
            bool showL2 = true,
            bool showL3 = true
        )
        {
            var mv = sd.Value;
            var ms = sd.Setting;

            // Clear existing plots
            formsPlot.Reset();

            // Count enabled plot types
            int enabledCount = 0;
            // enabledCount ends as 1 or 2 and sets how many subplots are created.
            if (showVoltage)
                enabledCount++;
            if (showCurrent)
                enabledCount++;

            // With both flags off, voltage is forced on for this call only; the caller's own flag
            // is not changed.
            if (enabledCount == 0)
            {
                // At least one must be enabled - default to voltage
                enabledCount = 1;
                showVoltage = true;
            }

            // Add exactly the needed number of subplots
            formsPlot.Multiplot.AddPlots(enabledCount);

            // Configure layout for vertical arrangement
            formsPlot.Multiplot.Layout = new ScottPlot.MultiplotLayouts.Rows();

            // Map subplots to indices based on enabled plots
            ScottPlot.Plot voltagePlot = null;
            ScottPlot.Plot currentPlot = null;
            // Voltage takes slot 0 when shown, so current lands in slot 0 when it is alone and in
            // slot 1, below voltage, otherwise.
            int plotIndex = 0;

            if (showVoltage)
            {
                voltagePlot = formsPlot.Multiplot.GetPlot(plotIndex);
                plotIndex++;
            }
            if (showCurrent)
            {
                currentPlot = formsPlot.Multiplot.GetPlot(plotIndex);
            }

            // Index 0, 1 and 2 of these arrays are L1, L2 and L3, matching the colours below and
            // MetChHarm indices 0 to 2 for voltage or 3 to 5 for current.
            string[] voltageChannelNames = { "U1", "U2", "U3" };
            string[] currentChannelNames = { "I1", "I2", "I3" };
            MeterCh[] voltageChannels = { MeterCh.U1, MeterCh.U2, MeterCh.U3 };
            MeterCh[] currentChannels = { MeterCh.I1, MeterCh.I2, MeterCh.I3 };

            // For three-phase connections, use U12, U23, U31
            if (ms.ConnMode == ConnMode._3P3W || ms.ConnMode == ConnMode._3P3W2M)
            {
                // In these connection modes the voltage data in MetChHarm 0 to 2 is drawn under
                // the line-to-line names, and existence and RMS are checked for U12, U23 and U31
                // instead.
                voltageChannels[0] = MeterCh.U12;
                voltageChannels[1] = MeterCh.U23;
                voltageChannels[2] = MeterCh.U31;
                voltageChannelNames[0] = "U12";
                voltageChannelNames[1] = "U23";
                voltageChannelNames[2] = "U31";
            }

            // Color scheme for each channel (L1=Black, L2=Red, L3=Blue)
            Color[] channelColors =
            {
                Color.Black, // L1
                Color.Red, // L2
                Color.Blue, // L3
            };

            // Setup configurable chart configurations
            if (showVoltage && voltagePlot != null)
            {
                // isVoltage true makes the subplot read MetChHarm 0 to 2 and leaves out the X axis
                // label.
                SetupHarmonicsSubplot(
                    voltagePlot,
                    sd,
                    voltageChannels,
                    voltageChannelNames,
                    channelColors,
                    ms.ConnMode,
                    true,
                    showLogarithmic,
                    title,
                    percentageMode,
                    harmonicsMode,
                    showL1,
                    showL2,
                    showL3
                ); // Voltage chart
            }

            if (showCurrent && currentPlot != null)
            {
                // isVoltage false shifts the reads to MetChHarm 3 to 5 and adds the X axis label,
                // which therefore sits under the bottom subplot.
                SetupHarmonicsSubplot(
                    currentPlot,
                    sd,
                    currentChannels,
                    currentChannelNames,
                    channelColors,
                    ms.ConnMode,
                    false,
                    showLogarithmic,
                    title,
                    percentageMode,
                    harmonicsMode,
                    showL1,
                    showL2,
                    showL3
                ); // Current chart
            }

            formsPlot.Refresh();
        }

        /// <summary>
        /// Fills one subplot with grouped bars: a THD group at x = -2, then one group per order 0
        /// to 50 centred at x equal to the order. Each group holds a bar for each shown L1, L2 and
        /// L3 channel. All bars go into a single Bars plottable, which is why the legend is built
        /// by hand. Y values are percentages, or their log10 when showLogarithmic is set.
        /// </summary>
        private static void SetupHarmonicsSubplot(
            ScottPlot.Plot plot,
            SnapshotData sd,
            MeterCh[] channels,
            string[] channelNames,
            Color[] colors,
            ConnMode cm,
            bool isVoltage,
            bool showLogarithmic,
            bool showTitle,
            PercentageMode percentageMode,
            HarmonicsDisplayMode harmonicsMode,
            bool showL1,
            bool showL2,
            bool showL3
        )
        {
            int maxHarmonic = 51; // DC, fundamental (1), and harmonics 2-50
            var allBarList = new List<ScottPlot.Bar>();

            // Bar positioning
            double barSize = 0.25;
            // Bar offsets are (channelIndex − 1) × (0.25 + 0.05), that is −0.3, 0 and +0.3 from
            // the group centre, so a group of 0.25-wide bars spans 0.85 of the 1.0 spacing. Order
            // 5 puts L1, L2 and L3 at 4.7, 5.0 and 5.3.
            double groupSpacing = 1.0;
            double barGap = 0.05;
            _ = new ScottPlot.Palettes.Category10();

            // Add THD bars first (at position -2)
            double thdPosition = -2;

            // For each channel in this subplot
            for (int channelIndex = 0; channelIndex < 3; channelIndex++) // U1,U2,U3 or I1,I2,I3
            {
                // Voltage subplots read MetChHarm 0 to 2 and current subplots 3 to 5.
                int actualChannelIndex = isVoltage ? channelIndex : channelIndex + 3;

                // Check if this channel should be displayed based on L1/L2/L3 settings
                bool showThisChannel =
                    (channelIndex == 0 && showL1)
                    || (channelIndex == 1 && showL2)
                    || (channelIndex == 2 && showL3);

                // A bar needs both a channel present in the connection mode and its line checkbox
                // on. A missing channel leaves a gap at its offset instead of moving the other
                // bars.
                if (IsChannelExist(cm, channels[channelIndex]) && showThisChannel)
                {
                    // Calculate THD value
                    double thdYValue = sd.MetChHarm[actualChannelIndex].Thdr;
                    // The THD bar plots the channel's Thdr directly, not through
                    // CalculatePercentage, so the %f/%r choice does not change it. In log mode a
                    // value of 0 or less becomes 0.01 %, which is log10 −2, the axis floor; 5 %
                    // becomes about 0.70.
                    if (showLogarithmic)
                    {
                        // Handle zero or negative values to prevent log10 errors
                        if (thdYValue <= 0)
                            thdYValue = 0.01;
                        thdYValue = Math.Log10(thdYValue);
                    }

                    // Create THD bar
                    double thdBarPosition =
                        thdPosition + (channelIndex - 1) * (barSize + barGap);
                    // In log mode ValueBase is −2, so every bar grows up from the 0.01 % floor set
                    // by SetupLogarithmicYAxis; in linear mode bars start at 0.
                    allBarList.Add(
                        new ScottPlot.Bar
                        {
                            Position = thdBarPosition,
                            Value = thdYValue,
                            ValueBase = showLogarithmic ? Math.Log10(0.01) : 0,
                            FillColor = ScottPlot.Color.FromColor(colors[channelIndex]),
                            Size = barSize,
                        }
                    );
                }
            }

            // For each harmonic order (0-50)
            for (int harmonicOrder = 0; harmonicOrder < maxHarmonic; harmonicOrder++)
            {
                // The group centre equals the order number, which lets the mouse handler round the
                // X coordinate straight to an order.
                double harmonicPosition = harmonicOrder * groupSpacing;

                // For each channel in this subplot
                for (int channelIndex = 0; channelIndex < 3; channelIndex++) // U1,U2,U3 or I1,I2,I3
                {
                    int actualChannelIndex = isVoltage ? channelIndex : channelIndex + 3;

                    // Check if this channel should be displayed based on L1/L2/L3 settings
                    bool showThisChannel =
                        (channelIndex == 0 && showL1)
                        || (channelIndex == 1 && showL2)
                        || (channelIndex == 2 && showL3);

                    // RMS comes from the named channel, so line-to-line modes divide by the U12,
                    // U23 and U31 RMS. The fundamental is order 1 of Harmonis even when the
                    // interharmonic array is plotted.
                    if (IsChannelExist(cm, channels[channelIndex]) && showThisChannel)
                    {
                        // Get RMS value for this channel
                        float rmsValue = GetChannelRms(sd.Value, channels[channelIndex], cm);

                        // Get harmonic data based on mode
                        float harmonicValue = harmonicsMode == HarmonicsDisplayMode.Harmonics
                            ? sd.MetChHarm[actualChannelIndex].Harmonis[harmonicOrder]
                            : sd.MetChHarm[actualChannelIndex].InterHarmonics[harmonicOrder];
                        
                        // Get fundamental value for percentage calculation
                        float fundamentalValue = sd.MetChHarm[actualChannelIndex].Harmonis[1];

                        // Use the existing CalculatePercentage method with user selection
                        double yValue = CalculatePercentage(
                            harmonicValue,
                            rmsValue,
                            fundamentalValue,
                            percentageMode
                        );

                        // Apply logarithmic conversion
                        if (showLogarithmic)
                        {
                            // Handle zero or negative values to prevent log10 errors
                            if (yValue <= 0)
                                yValue = 0.01;
                            // Same clamp as for THD: a percentage of 0 or less is shown as 0.01 %,
                            // and 0.5 % becomes log10 0.5 ≈ −0.30.
                            yValue = Math.Log10(yValue);
                        }

                        // Create bar
                        double barPosition =
                            harmonicPosition + (channelIndex - 1) * (barSize + barGap);
                        allBarList.Add(
                            new ScottPlot.Bar
                            {
                                Position = barPosition,
                                Value = yValue,
                                ValueBase = showLogarithmic ? Math.Log10(0.01) : 0,
                                FillColor = ScottPlot.Color.FromColor(
                                    colors[channelIndex]
                                ),
                                Size = barSize,
                            }
                        );
                    }
                }
            }

            // One call adds every bar, so all channels and orders share one plottable.
            plot.Add.Bars(allBarList.ToArray());

            // Create manual legend items to show all channels
            for (int i = 0; i < 3; i++)
            {
                // Check if this channel should be displayed based on L1/L2/L3 settings
                bool showThisChannel =
                    (i == 0 && showL1) || (i == 1 && showL2) || (i == 2 && showL3);

                // Legend entries pass the same existence and line checks as the bars, so the
                // legend lists exactly the channels drawn, each in its bar colour.
                if (IsChannelExist(cm, channels[i]) && showThisChannel)
                {
                    var manualLegendItem = new ScottPlot.LegendItem
                    {
                        LabelText = channelNames[i],
                        FillColor = ScottPlot.Color.FromColor(colors[i]),
                    };
                    plot.Legend.ManualItems.Add(manualLegendItem);
                }
            }

            // Configure axis with conditional percentage mode text
            if (showTitle)
            {
                // Titles and axis labels appear only when showTitle is set. The Y label says
                // percent in log mode too, because LogTickLabelFormatter turns the log tick values
                // back into percentages.
                string title;
                if (harmonicsMode == HarmonicsDisplayMode.Harmonics)
                {
                    title = isVoltage ? "Voltage Harmonics" : "Current Harmonics";
                }
                else
                {
                    title = isVoltage ? "Voltage Interharmonics" : "Current Interharmonics";
                }
                
                plot.Title(
                    title
                );
                plot.YLabel("Percentage (%)");
                // Only the current subplot gets an X label.
                if (!isVoltage)
                {
                    string xLabel;
                    if (harmonicsMode == HarmonicsDisplayMode.Harmonics)
                    {
                        xLabel = "Harmonic Order";
                    }
                    else
                    {
                        xLabel = "Interharmonic Order";
                    }
                    plot.XLabel(xLabel);
                }
            }

            // Conditional axis configuration based on logarithmic display mode
            if (showLogarithmic)
            {
                // Apply logarithmic-specific Y-axis setup when in logarithmic mode
                SetupLogarithmicYAxis(plot);
            }
            else
            {
                // Use default numeric auto-generator for linear mode to ensure proper range representation
                plot.Axes.Left.TickGenerator = new ScottPlot.TickGenerators.NumericAutomatic();
            }

            // Setup custom X-axis labels for grouped bars
            SetupCustomXAxisLabelsForGroupedBars(plot, harmonicsMode);
            // Light grey major grid lines with lighter minor ones.
            plot.Grid.MajorLineColor = ScottPlot.Color.FromHex("#E0E0E0");
            plot.Grid.MinorLineColor = ScottPlot.Color.FromHex("#F0F0F0");
        }

        /// <summary>
        /// Shared existence check so the bars, the legend and the tooltips decide the same way for
        /// a connection mode.
        /// </summary>
        private static bool IsChannelExist(ConnMode cm, MeterCh channel)
        {
            return Value.IsExistCh(cm, channel);
        }

        /// <summary>
        /// Maps a channel to its RMS from the meter values. A channel outside these nine returns 1,
        /// so in RMS mode its percentage equals the raw harmonic value × 100.
        /// </summary>
        private static float GetChannelRms(
            MeterValue mv,
            MeterCh channel,
            ConnMode cm
        )
        {
            switch (channel)
            {
                case MeterCh.U1:
                    return mv.U1.Rms;
                case MeterCh.U2:
                    return mv.U2.Rms;
                case MeterCh.U3:
                    return mv.U3.Rms;
                case MeterCh.U12:
                    return mv.U12.Rms;
                case MeterCh.U23:
                    return mv.U23.Rms;
                case MeterCh.U31:
                    return mv.U31.Rms;
                case MeterCh.I1:
                    return mv.I1.Rms;
                case MeterCh.I2:
                    return mv.I2.Rms;
                case MeterCh.I3:
                    return mv.I3.Rms;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Labels THD, DC, 5, 10, … 50; in interharmonic mode the groups read "5.5", "10.5" and so
        /// on. DC keeps its own label.
        /// </summary>
        private static void SetupCustomXAxisLabelsForGroupedBars(ScottPlot.Plot plot, HarmonicsDisplayMode harmonicsMode)
        {
            // Create custom tick labels for the grouped bars
            var tickPositions = new List<double>();
            // Positions and labels are kept in two parallel lists and paired by index when the
            // ticks are made.
            var tickLabels = new List<string>();

            // Add THD tick at position -2
            tickPositions.Add(-2);
            // The THD tick is placed at -2, the centre of the THD bar group.
            tickLabels.Add("THD");

            // Add harmonic ticks at regular intervals using the configurable group spacing
            // We want to show labels only for specific harmonics to avoid crowding
            for (int harmonic = 0; harmonic <= 50; harmonic += 5)
            {
                // The loop gives 11 ticks at 0, 5, … 50, so with THD there are 12 labels; the
                // other orders stay unlabeled.
                tickPositions.Add(harmonic);
                if (harmonic == 0)
                {
                    tickLabels.Add("DC");
                }
                else if (harmonicsMode == HarmonicsDisplayMode.Interharmonics)
                {
                    tickLabels.Add(harmonic + ".5");
                }
                else
                {
                    tickLabels.Add(harmonic.ToString());
                }
            }

            // Set custom tick positions and labels
            var customTicks = new List<ScottPlot.Tick>();
            for (int i = 0; i < tickPositions.Count; i++)
            {
                customTicks.Add(new ScottPlot.Tick(tickPositions[i], tickLabels[i]));
            }

            // A manual tick generator shows only these ticks, replacing automatic numbering; the
            // -3 to 51 limits then cover the THD group near -2 and the order-50 bars up to about
            // 50.4.
            plot.Axes.Bottom.TickGenerator = new ScottPlot.TickGenerators.NumericManual(
                customTicks.ToArray()
            );

            // Ensure the axis limits show all the bars properly with proper spacing
            // Use THD position (-2) and maxHarmonic (50) with some padding
            plot.Axes.SetLimitsX(-3, 51);
        }

        // Setup logarithmic-specific Y-axis configuration
        private static void SetupLogarithmicYAxis(ScottPlot.Plot plot)
        {
            // Add log-minor tick generator for logarithmic scale
            var logMinorTickGen = new ScottPlot.TickGenerators.LogMinorTickGenerator();

            // Create main tick generator with log-minor subdivisions
            var mainTickGen = new ScottPlot.TickGenerators.NumericAutomatic
            {
                MinorTickGenerator = logMinorTickGen,
                IntegerTicksOnly = true,
                // Custom label formatter to convert log values back to original scale
                LabelFormatter = LogTickLabelFormatter,
            };

            // Integer-only major ticks across the log range −2 to 2 fall on 0.01, 0.1, 1, 10 and
            // 100 %, labelled by LogTickLabelFormatter, with log-minor ticks between them.
            plot.Axes.Left.TickGenerator = mainTickGen;

            // The Y range is fixed to 0.01 to 100 %; bars for larger percentages extend past the
            // top edge.
            plot.Axes.SetLimitsY(Math.Log10(0.01), Math.Log10(100));
        }

        /// <summary>
        /// Turns a log10 tick position back into a percentage, with more decimals for smaller
        /// values. Examples: y = 2 gives "100", y = 0.5 gives 3.16 shown as "3", y = −1.5 gives
        /// 0.0316 shown as "0.03"; values below 0.01 get three decimals.
        /// </summary>
        private static string LogTickLabelFormatter(double y)
        {
            // Convert log10 values back to normal percentage values for display
            double actualValue = Math.Pow(10, y);

            // Format based on magnitude
            if (actualValue >= 1)
                return $"{actualValue:F0}";
            if (actualValue >= 0.1)
                return $"{actualValue:F1}";
            if (actualValue >= 0.01)
                return $"{actualValue:F2}";
            return $"{actualValue:F3}";
        }

        /// <summary>
        /// Builds the hover text for one rounded X position: -2 is the THD group, 0 is DC and 1 to
        /// 50 are orders. Other positions, such as -1 between the THD and DC groups, produce no
        /// lines. The result is empty unless at least one channel line follows the header, which
        /// the mouse handler treats as a signal to hide.
        /// </summary>
        private string GetTooltipForOrder(int order, SnapshotData data, ConnMode cm, HarmonicsDisplayMode harmonicsMode)
        {
            var mv = data.Value;
            var tooltipLines = new List<string>();

            // Channel arrays for checking (U channels for voltage, I channels for current)
            MeterCh[] voltageChannels = { MeterCh.U1, MeterCh.U2, MeterCh.U3 };
            MeterCh[] currentChannels = { MeterCh.I1, MeterCh.I2, MeterCh.I3 };
            string[] voltageChannelNames = { "U1", "U2", "U3" };
            string[] currentChannelNames = { "I1", "I2", "I3" };

            // For three-phase connections, use U12, U23, U31
            if (cm == ConnMode._3P3W || cm == ConnMode._3P3W2M)
            {
                // Same line-to-line switch as InitChart, so the tooltip lines match the bars that
                // are drawn.
                voltageChannels[0] = MeterCh.U12;
                voltageChannels[1] = MeterCh.U23;
                voltageChannels[2] = MeterCh.U31;
                voltageChannelNames[0] = "U12";
                voltageChannelNames[1] = "U23";
                voltageChannelNames[2] = "U31";
            }

            // THD lines show ThdR from the meter values with two decimals. They follow the V, A
            // and line checkboxes but not the percent checkbox.
            if (order == -2) // THD
            {
                tooltipLines.Add(" THD-R");

                if (_showV && _showL1 && IsChannelExist(cm, voltageChannels[0]))
                    tooltipLines.Add(
                        $" {voltageChannelNames[0]}: {mv.U1.ThdR:F2} %"
                    );
                if (_showV && _showL2 && IsChannelExist(cm, voltageChannels[1]))
                    tooltipLines.Add(
                        $" {voltageChannelNames[1]}: {mv.U2.ThdR:F2} %"
                    );
                if (_showV && _showL3 && IsChannelExist(cm, voltageChannels[2]))
                    tooltipLines.Add(
                        $" {voltageChannelNames[2]}: {mv.U3.ThdR:F2} %"
                    );

                if (_showA && _showL1 && IsChannelExist(cm, currentChannels[0]))
                    tooltipLines.Add($" {currentChannelNames[0]}: {mv.I1.ThdR:F2} %");
                if (_showA && _showL2 && IsChannelExist(cm, currentChannels[1]))
                    tooltipLines.Add($" {currentChannelNames[1]}: {mv.I2.ThdR:F2} %");
                if (_showA && _showL3 && IsChannelExist(cm, currentChannels[2]))
                    tooltipLines.Add($" {currentChannelNames[2]}: {mv.I3.ThdR:F2} %");
            }
            else if (order == 0) // DC
            {
                // DC is index 0 of the same arrays and gets a header without an order number.
                tooltipLines.Add(" DC");
                // Show DC values for all channels
                AddHarmonicValues(
                    tooltipLines,
                    0,
                    data,
                    cm,
                    voltageChannels,
                    currentChannels,
                    voltageChannelNames,
                    currentChannelNames
                );
            }
            else if (order >= 1 && order <= 50) // Harmonics
            {
                // The header matches the grid label: order 7 reads "Order 7.5" or "Order 07".
                if (harmonicsMode == HarmonicsDisplayMode.Interharmonics)
                {
                    tooltipLines.Add($" Order {order}.5");
                }
                else
                {
                    tooltipLines.Add($" Order {order:00}");
                }
                AddHarmonicValues(
                    tooltipLines,
                    order,
                    data,
                    cm,
                    voltageChannels,
                    currentChannels,
                    voltageChannelNames,
                    currentChannelNames
                );
            }

            // A header alone counts as nothing to show; otherwise lines are joined with CR LF.
            return tooltipLines.Count > 1 ? string.Join("\r\n", tooltipLines) : "";
        }

        /// <summary>
        /// Adds up to two lines per shown channel, the percentage first and then the value. It
        /// reads _harmonicsMode and the display flags from the instance, and its percentages go
        /// through the instance CalculatePercentage, so they follow the current %f/%r choice just
        /// like the grid.
        /// </summary>
        private void AddHarmonicValues(
            List<string> tooltipLines,
            int order,
            SnapshotData data,
            ConnMode cm,
            MeterCh[] voltageChs,
            MeterCh[] currentChs,
            string[] voltageChannels,
            string[] currentChannels
        )
        {
            var mv = data.Value;
            // RMS references are the phase voltages unless the connection is 3P3W or 3P3W2M, where
            // the line-to-line RMS replaces them; current references always come from I1 to I3.
            float[] u_rms = { mv.U1.Rms, mv.U2.Rms, mv.U3.Rms };
            float[] i_rms = { mv.I1.Rms, mv.I2.Rms, mv.I3.Rms };
            // Fundamentals are order 1 of Harmonis for MetChHarm 0 to 2 (voltage) and 3 to 5
            // (current).
            float[] u_fund = {
                data.MetChHarm[0].Harmonis[1],
                data.MetChHarm[1].Harmonis[1],
                data.MetChHarm[2].Harmonis[1],
            };
            float[] i_fund = {
                data.MetChHarm[3].Harmonis[1],
                data.MetChHarm[4].Harmonis[1],
                data.MetChHarm[5].Harmonis[1],
            };

            // For three-phase connections, use line-to-line voltages
            if (cm == ConnMode._3P3W || cm == ConnMode._3P3W2M)
            {
                u_rms[0] = mv.U12.Rms;
                u_rms[1] = mv.U23.Rms;
                u_rms[2] = mv.U31.Rms;
            }

            // Voltage harmonics
            for (int i = 0; i < 3; i++)
            {
                // Index i is both the phase line and the MetChHarm voltage index.
                bool showVoltageLine = (i == 0 && _showL1) || (i == 1 && _showL2) || (i == 2 && _showL3);
                if (_showV && showVoltageLine && IsChannelExist(cm, voltageChs[i]))
                {
                    var harmonicValue = _harmonicsMode == HarmonicsDisplayMode.Harmonics
                        ? data.MetChHarm[i].Harmonis[order]
                        : data.MetChHarm[i].InterHarmonics[order];
                    var percentage = CalculatePercentage(
                        harmonicValue,
                        u_rms[i],
                        u_fund[i]
                    );

                    // With both percent and value turned on, one channel yields two lines that
                    // start with the same channel name.
                    if (_showPer)
                        tooltipLines.Add(
                            $" {voltageChannels[i]}: {percentage:F2} %"
                        );
                    if (_showVal)
                        tooltipLines.Add(
                            $" {voltageChannels[i]}: {Value.PrintVoltVal(harmonicValue, data.Setting, true)}"
                        );
                }
            }

            // Current harmonics
            for (int i = 0; i < 3; i++)
            {
                bool showCurrentLine = (i == 0 && _showL1) || (i == 1 && _showL2) || (i == 2 && _showL3);
                if (_showA && showCurrentLine && IsChannelExist(cm, currentChs[i]))
                {
                    // Current channels sit three places later in MetChHarm than the voltage
                    // channel of the same line.
                    var harmonicValue = _harmonicsMode == HarmonicsDisplayMode.Harmonics
                        ? data.MetChHarm[i + 3].Harmonis[order]
                        : data.MetChHarm[i + 3].InterHarmonics[order];
                    var percentage = CalculatePercentage(
                        harmonicValue,
                        i_rms[i],
                        i_fund[i]
                    );

                    if (_showPer)
                        tooltipLines.Add(
                            $" {currentChannels[i]}: {percentage:F2} %"
                        );
                    if (_showVal)
                        tooltipLines.Add(
                            $" {currentChannels[i]}: {Value.PrintAmpsVal(harmonicValue, data.Setting, true)}"
                        );
                }
            }
        }

        /// <summary>
        /// The handler runs on every resize and re-applies the X labels for the current mode and
        /// the -3..51 limits.
        /// </summary>
        private void formsPlot_Resize(object sender, EventArgs e)
        {
            RefreshChartSize(true);
        }

        /// <summary>
        /// Finds the order under the pointer and shows its text 15 pixels below the cursor, hiding
        /// the tooltip whenever no text applies. Any exception ends with the tooltip hidden.
        /// </summary>
        private void formsPlot_MouseMove(object sender, MouseEventArgs e)
        {
            // Repeat events at the same point are ignored. Point.Empty also marks "no previous
            // position", so a pointer resting at (0, 0) is processed every time.
            Point currentMousePos = e.Location;

            // Skip processing if mouse hasn't moved to a new position
            if (!prevPosition.IsEmpty && currentMousePos == prevPosition)
            {
                return;
            }

            // Hide tooltip when mouse is outside the control bounds
            if (
                currentMousePos.X < 0
                || currentMousePos.Y < 0
                || currentMousePos.X >= formsPlot.Width
                || currentMousePos.Y >= formsPlot.Height
            )
            {
                // Outside the plot the tooltip is cleared and the stored position reset, so the
                // next move inside is always processed.
                _myToolTip?.RemoveAll();
                _myToolTip?.Hide(formsPlot);
                prevPosition = Point.Empty; // Reset position when outside
                return;
            }

            // Old text is cleared before any new text is shown.
            _myToolTip?.RemoveAll();
            prevPosition = currentMousePos;

            // Show tooltip for the subplot that contains the mouse position
            try
            {
                // InitChart always creates at least one subplot, so this test only matters before
                // the first chart is built.
                if (
                    formsPlot.Multiplot != null
                    && formsPlot.Multiplot.Subplots.Count > 0
                )
                {
                    bool tooltipShown = false;

                    // Check all subplots to find which one contains the mouse coordinates
                    foreach (var plot in formsPlot.Multiplot.GetPlots())
                    {
                        try
                        {
                            // Get coordinates to check if mouse is within this subplot
                            var coordinates = plot.GetCoordinates(e.X, e.Y);
                            // Rounding picks the nearest group centre: 4.6 gives 5, −2.3 gives −2
                            // and −1.4 gives −1, which produces no text and hides the tooltip.
                            double x = Math.Round(coordinates.X);

                            // Valid range is -2 (THD) to 50 (highest harmonic)
                            if (x >= -2 && x <= 50)
                            {
                                // The text covers voltage and current together and does not depend
                                // on which subplot matched, so the first subplot that yields text
                                // ends the search.
                                string tooltipText = GetTooltipForOrder((int)x, _data, _data.Setting.ConnMode, _harmonicsMode);
                                if (!string.IsNullOrEmpty(tooltipText))
                                {
                                    _myToolTip.Show(tooltipText, formsPlot, e.X, e.Y + 15);
                                    tooltipShown = true;
                                    break; // Stop checking other subplots once we find a match
                                }
                            }
                        }
                        catch
                        {
                            // Skip this subplot if coordinate calculation fails
                            continue;
                        }
                    }

                    // If no subplot contains the mouse, hide tooltip
                    if (!tooltipShown)
                    {
                        _myToolTip?.Hide(formsPlot);
                    }
                }
            }
            catch
            {
                // Hide tooltip on any error
                _myToolTip?.Hide(formsPlot);
            }
        }

        /// <summary>
        /// Reapplies the X ticks and the -3 to 51 X limits on every subplot, then redraws. This
        /// also undoes any horizontal zoom or pan. Exceptions are swallowed.
        /// </summary>
        private void RefreshChartSize(bool showXLabel, bool isForPrint = false)
        {
            try
            {
                // Reapply the custom X-axis labels on every subplot
                if (
                    formsPlot.Multiplot != null
                    && formsPlot.Multiplot.Subplots.Count > 0
                )
                {
                    foreach (ScottPlot.Plot plot in formsPlot.Multiplot.GetPlots())
                    {
                        // Setup custom X-axis labels for grouped bars
                        SetupCustomXAxisLabelsForGroupedBars(plot, _harmonicsMode);
                    }
                }

                // Refresh the display
                formsPlot.Refresh();
            }
            catch (Exception)
            {
                // Silent fail for chart operations
            }
        }

        /// <summary>
        /// Turns raw floats into display text by column name: NaN becomes "----", values use the
        /// volt or ampere formatter, percentages get two decimals and phases one decimal. The Order
        /// and OrderStr cells are not floats and pass through unchanged.
        /// </summary>
        private void dataGridView1_CellFormatting(
            object sender,
            DataGridViewCellFormattingEventArgs e
        )
        {
            // DataPropertyName is the bound property name, for example U1Percent, and drives every
            // format choice below.
            string columnName = dataGridView1.Columns[e.ColumnIndex].DataPropertyName;

            //숫자가 아닌경우 스킵
            if ((e.Value is float) == false)
                return;

            //Nan 인경우 '----'출력
            float fVal = (float)e.Value;
            if (float.IsNaN(fVal))
            {
                e.Value = "----";
                return;
            }

            //value
            if (columnName.IndexOf("Val", StringComparison.Ordinal) >= 0)
            {
                // A name such as U2Val is formatted as volts and I3Val as amperes, since only
                // voltage names contain U.
                if (columnName.IndexOf("U", StringComparison.Ordinal) >= 0)
                    e.Value = Value.PrintVoltVal((float)e.Value, _data.Setting, true);
                else if (columnName.IndexOf("I", StringComparison.Ordinal) >= 0)
                    e.Value = Value.PrintAmpsVal((float)e.Value, _data.Setting, true);
            }
            //%
            else if (columnName.IndexOf("Percent", StringComparison.Ordinal) >= 0)
            {
                // Two decimals in the current culture, so 4.567 shows as 4.57.
                e.Value = fVal.ToString(@"0.00");
            }
            //phase
            else if (columnName.IndexOf("Phase", StringComparison.Ordinal) >= 0)
            {
                e.Value = fVal.ToString(@"0.0");
            }
        }

        /// <summary>
        /// Builds the toolbar checkboxes at runtime from the flags the constructor read, then
        /// refreshes the grid. Each Tag is the key CbCheckedChanged switches on; for Value, Phase,
        /// Odd order and Logarithmic it is also the exact name of the field set by reflection.
        /// Checked is set before CheckedChanged is attached, so building the boxes triggers no
        /// handler.
        /// </summary>
        private void SnapshotHarmonics_Load(object sender, EventArgs e)
        {
            //값 표시
            CheckBox checkBox = new CheckBox
            {
                Text = "Value",
                Checked = _showVal,
                Tag = "_showVal"
            };
            checkBox.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost = new ToolStripControlHost(
                checkBox
            );
            // Value, Phase and odd-order boxes go on the grid toolbar, toolStrip3.
            toolStrip3.Items.Add(toolStripControlHost);

            //하모닉스, 인터하모닉스
            CheckBox checkBox1 = new CheckBox
            {
                Text = Properties.Resources.SnapshotHarmonics_Harmonics,
                Checked = _harmonicsMode == HarmonicsDisplayMode.Harmonics,
                Tag = "_harmonicsMode_Harmonics"
            };
            checkBox1.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost1 = new ToolStripControlHost(
                checkBox1
            );
            // The two mode boxes act as a radio pair and must both stay in toolStrip2, because
            // CbCheckedChanged looks for the partner there.
            toolStrip2.Items.Add(toolStripControlHost1);
            CheckBox checkBox7 = new CheckBox
            {
                Text = "Interharmonics",
                Checked = _harmonicsMode == HarmonicsDisplayMode.Interharmonics,
                Tag = "_harmonicsMode_Interharmonics"
            };
            checkBox7.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost107 = new ToolStripControlHost(
                checkBox7
            );
            toolStrip2.Items.Add(toolStripControlHost107);
            toolStrip2.Items.Add(new ToolStripSeparator { Name = "", Size = new Size(6, 25) });

            // Percentage Mode: %f (Fundamental) and %r (RMS)
            CheckBox checkBox3 = new CheckBox { Text = "%f" };
            // With percentages off, both %f and %r start unchecked; otherwise only the box for the
            // saved mode is checked.
            checkBox3.Checked = _showPer && _percentageMode == PercentageMode.Fundamental;
            checkBox3.Tag = "_showPerFundamental";
            checkBox3.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost3 = new ToolStripControlHost(
                checkBox3
            );
            toolStrip2.Items.Add(toolStripControlHost3);

            CheckBox checkBox2 = new CheckBox { Text = "%r" };
            checkBox2.Checked = _showPer && _percentageMode == PercentageMode.RMS;
            checkBox2.Tag = "_showPerRMS";
            checkBox2.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost2 = new ToolStripControlHost(
                checkBox2
            );
            toolStrip2.Items.Add(toolStripControlHost2);

            //페이즈 표시
            CheckBox checkBox4 = new CheckBox
            {
                Text = Properties.Resources.SnapshotHarmonics_SnapshotHarmonics_Load_Phase,
                Checked = _showPhase,
                Tag = "_showPhase"
            };
            checkBox4.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost4 = new ToolStripControlHost(
                checkBox4
            );
            toolStrip3.Items.Add(toolStripControlHost4);

            //홀수 order만 표시
            CheckBox checkBox5 = new CheckBox
            {
                Text = Properties.Resources.SnapshotHarmonics_SnapshotHarmonics_Load_Odd_order_only,
                Checked = _oddOnly,
                Tag = "_oddOnly"
            };
            checkBox5.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost7 = new ToolStripControlHost(
                checkBox5
            );
            toolStrip3.Items.Add(toolStripControlHost7);
            toolStrip3.Items.Add(new ToolStripSeparator { Name = "", Size = new Size(6, 25) });

            //전압/전류 표시
            CheckBox checkBoxV = new CheckBox { Text = "V", Checked = _showV, Tag = "_showV" };
            checkBoxV.CheckedChanged += CbCheckedChanged;
            var toolStripControlHostV = new ToolStripControlHost(checkBoxV);
            // V and A go next to each other in toolStrip2; CbCheckedChanged keeps at least one of
            // them checked.
            toolStrip2.Items.Add(toolStripControlHostV);

            CheckBox checkBoxA = new CheckBox { Text = "A", Checked = _showA, Tag = "_showA" };
            checkBoxA.CheckedChanged += CbCheckedChanged;
            var toolStripControlHostA = new ToolStripControlHost(checkBoxA);
            toolStrip2.Items.Add(toolStripControlHostA);
            toolStrip2.Items.Add(new ToolStripSeparator { Name = "", Size = new Size(6, 25) });

            //L1, L2, L3 표시
            ConnMode cm = _data.Setting.ConnMode;
            // A line checkbox is added only when the connection has that line's phase voltage,
            // current or line-to-line voltage.
            if (Value.IsExistCh(cm, MeterCh.U1) || Value.IsExistCh(cm, MeterCh.I1) || Value.IsExistCh(cm, MeterCh.U12))
            {
                CheckBox checkBoxL1 = new CheckBox { Text = "L1", Checked = _showL1, Tag = "_showL1" };
                checkBoxL1.CheckedChanged += CbCheckedChanged;
                var toolStripControlHostL1 = new ToolStripControlHost(checkBoxL1);
                toolStrip2.Items.Add(toolStripControlHostL1);
            }
            if (Value.IsExistCh(cm, MeterCh.U2) || Value.IsExistCh(cm, MeterCh.I2) || Value.IsExistCh(cm, MeterCh.U23))
            {
                CheckBox checkBoxL2 = new CheckBox { Text = "L2", Checked = _showL2, Tag = "_showL2" };
                checkBoxL2.CheckedChanged += CbCheckedChanged;
                var toolStripControlHostL2 = new ToolStripControlHost(checkBoxL2);
                toolStrip2.Items.Add(toolStripControlHostL2);
            }
            if (Value.IsExistCh(cm, MeterCh.U3) || Value.IsExistCh(cm, MeterCh.I3) || Value.IsExistCh(cm, MeterCh.U31))
            {
                CheckBox checkBoxL3 = new CheckBox { Text = "L3", Checked = _showL3, Tag = "_showL3" };
                checkBoxL3.CheckedChanged += CbCheckedChanged;
                var toolStripControlHostL3 = new ToolStripControlHost(checkBoxL3);
                toolStrip2.Items.Add(toolStripControlHostL3);
            }

            //로그 스케일 표시
            CheckBox checkBox6 = new CheckBox
            {
                Text = Properties.Resources.SnapshotHarmonics_SnapshotHarmonics_Load_Logarithmic,
                Checked = _showLogarithmic,
                Tag = "_showLogarithmic"
            };
            checkBox6.CheckedChanged += CbCheckedChanged;
            ToolStripControlHost toolStripControlHost6 = new ToolStripControlHost(
                checkBox6
            );
            // Inserted at index 0 so the logarithmic box comes before the PNG button.
            toolStrip4.Items.Insert(0, toolStripControlHost6);

            //data refresh
            InitDatagrid();
        }

        /// <summary>
        /// Central handler for every runtime checkbox. It first applies the rules for the box's
        /// group, which may undo the click and return early, then saves every flag to the
        /// "snapshot" settings and rebuilds whatever the changed flag affects. Programmatic Checked
        /// changes detach this handler first and reattach it afterwards, so they do not recurse.
        /// </summary>
        private void CbCheckedChanged(object sender, EventArgs e)
        {
            if (!(sender is CheckBox checkBox))
                return;

            // Handle special cases where we need to turn off other checkboxes first
            string tag = (string)checkBox.Tag;

            // For harmonics mode: when one is checked, turn off the other and check it
            if (tag == "_harmonicsMode_Harmonics" || tag == "_harmonicsMode_Interharmonics")
            {
                // Radio behaviour: checking one box sets _harmonicsMode and silently unchecks its
                // partner. Unchecking the checked box is undone, with no save and no rebuild.
                if (checkBox.Checked)
                {
                    // Update harmonics mode
                    _harmonicsMode = tag == "_harmonicsMode_Harmonics" ? HarmonicsDisplayMode.Harmonics : HarmonicsDisplayMode.Interharmonics;

                    // Turn off the other checkbox
                    foreach (object control in toolStrip2.Items)
                    {
                        if (control is ToolStripControlHost toolStripControlHost)
                        {
                            if (toolStripControlHost.Control is CheckBox otherCheckBox)
                            {
                                string otherTag = (string)otherCheckBox.Tag;
                                if (otherTag == "_harmonicsMode_Harmonics" || otherTag == "_harmonicsMode_Interharmonics")
                                {
                                    if (otherCheckBox != checkBox)
                                    {
                                        otherCheckBox.CheckedChanged -= CbCheckedChanged;
                                        otherCheckBox.Checked = false;
                                        otherCheckBox.CheckedChanged += CbCheckedChanged;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If trying to uncheck, revert the change and keep it checked
                    checkBox.CheckedChanged -= CbCheckedChanged;
                    checkBox.Checked = true;
                    checkBox.CheckedChanged += CbCheckedChanged;
                    return; // Don't proceed with regular processing
                }
            }

            // For percentage mode: when one is checked, turn off the other and check it
            if (tag == "_showPerRMS" || tag == "_showPerFundamental")
            {
                // Checking %f or %r turns percentages on with that divisor and silently unchecks
                // the other box. Unchecking the checked one turns percentages off, so both boxes
                // can be off at once.
                if (checkBox.Checked)
                {
                    // Update percentage mode
                    _showPer = true;
                    _percentageMode =
                        tag == "_showPerRMS"
                            ? PercentageMode.RMS
                            : PercentageMode.Fundamental;

                    // Turn off the other checkbox
                    foreach (object control in toolStrip2.Items)
                    {
                        if (control is ToolStripControlHost toolStripControlHost)
                        {
                            if (toolStripControlHost.Control is CheckBox otherCheckBox)
                            {
                                string otherTag = (string)otherCheckBox.Tag;
                                if (otherTag == "_showPerRMS" || otherTag == "_showPerFundamental")
                                {
                                    if (otherCheckBox != checkBox)
                                    {
                                        otherCheckBox.CheckedChanged -= CbCheckedChanged;
                                        otherCheckBox.Checked = false;
                                        otherCheckBox.CheckedChanged += CbCheckedChanged;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Hide percentage values
                    _showPer = false;
                }
            }

            // For display options: prevent unchecking V or A if the other is not checked
            else if (tag == "_showV" || tag == "_showA")
            {
                // At least one of V and A stays on: unchecking the only one shown is undone and
                // nothing is saved.
                if (!checkBox.Checked)
                {
                    // Check if trying to uncheck V when A is not checked, or vice versa
                    if (tag == "_showV" && !_showA)
                    {
                        checkBox.CheckedChanged -= CbCheckedChanged;
                        checkBox.Checked = true;
                        checkBox.CheckedChanged += CbCheckedChanged;
                        return;
                    }
                    if (tag == "_showA" && !_showV)
                    {
                        checkBox.CheckedChanged -= CbCheckedChanged;
                        checkBox.Checked = true;
                        checkBox.CheckedChanged += CbCheckedChanged;
                        return;
                    }
                }

                // Update the flag manually
                if (tag == "_showV") _showV = checkBox.Checked;
                if (tag == "_showA") _showA = checkBox.Checked;
            }

            // For L1/L2/L3 display options: prevent unchecking if it would leave all channels off
            else if (tag == "_showL1" || tag == "_showL2" || tag == "_showL3")
            {
                // At least one line stays on. Unchecking L1 when it is the last one is undone.
                // Unchecking L2 or L3 when it is the last one checks the L1 box and sets _showL1
                // instead; for example, with only L3 shown, unchecking L3 leaves L1 on and L3 off.
                if (!checkBox.Checked)
                {
                    bool anotherPhaseShown = false;
                    // Only the two lines other than the one being changed are considered.
                    if (tag != "_showL1" && _showL1) anotherPhaseShown = true;
                    if (tag != "_showL2" && _showL2) anotherPhaseShown = true;
                    if (tag != "_showL3" && _showL3) anotherPhaseShown = true;
                    
                    if (!anotherPhaseShown)
                    {
                        // Re-check the L1 checkbox itself
                        if (tag == "_showL1")
                        {
                            checkBox.CheckedChanged -= CbCheckedChanged;
                            checkBox.Checked = true;
                            checkBox.CheckedChanged += CbCheckedChanged;
                            return;
                        }
                        else
                        {
                            // Find L1 checkbox in toolStrip2 and check it
                            foreach (object control in toolStrip2.Items)
                            {
                                if (control is ToolStripControlHost toolStripControlHost)
                                {
                                    if (toolStripControlHost.Control is CheckBox cb && (string)cb.Tag == "_showL1")
                                    {
                                        cb.CheckedChanged -= CbCheckedChanged;
                                        cb.Checked = true;
                                        cb.CheckedChanged += CbCheckedChanged;
                                        _showL1 = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Update the flag manually
                if (tag == "_showL1") _showL1 = checkBox.Checked;
                if (tag == "_showL2") _showL2 = checkBox.Checked;
                if (tag == "_showL3") _showL3 = checkBox.Checked;
            }
            else
            {
                // Update the flag based on checkbox tag for regular checkboxes
                if (tag != "_harmonicsMode_Harmonics" && tag != "_harmonicsMode_Interharmonics")
                {
                    // The harmonics-mode tags also reach this final branch, because this else-if
                    // chain hangs off the percentage test, so they are excluded above. The
                    // remaining tags set the bool field whose name equals the Tag; a name with no
                    // matching field leaves every flag unchanged.
                    var fieldInfo = typeof(SnapshotHarmonics).GetField(
                        tag,
                        System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance
                    );
                    if (fieldInfo != null)
                    {
                        fieldInfo.SetValue(this, checkBox.Checked);
                    }
                }
            }

            // All flags are saved after each accepted change, not only the one that changed;
            // reverted clicks returned earlier and save nothing.
            Program.Settings["snapshot"]["AxisLogarithmic"] = _showLogarithmic;
            Program.Settings["snapshot"]["ShowOddOnly"] = _oddOnly;
            Program.Settings["snapshot"]["ShowVal"] = _showVal;
            Program.Settings["snapshot"]["ShowPercent"] = _showPer;
            Program.Settings["snapshot"]["ShowPhase"] = _showPhase;
            Program.Settings["snapshot"]["ShowVolt"] = _showV;
            Program.Settings["snapshot"]["ShowAmpere"] = _showA;
            Program.Settings["snapshot"]["ShowL1"] = _showL1;
            Program.Settings["snapshot"]["ShowL2"] = _showL2;
            Program.Settings["snapshot"]["ShowL3"] = _showL3;
            Program.Settings["snapshot"]["PercentageMode"] = _percentageMode.ToString();
            Program.Settings["snapshot"]["HarmonicsMode"] = _harmonicsMode.ToString();
            Program.SettingSave();

            // Log scale affects only the chart, so the grid is left as it is.
            if ((string)checkBox.Tag == "_showLogarithmic")
            {
                InitChart(formsPlot, _data, _showLogarithmic, true, _percentageMode, _harmonicsMode, _showV, _showA, _showL1, _showL2, _showL3);
                GuiUtil.TooltipInitHelper(_myToolTip);
            }
            else if (tag == "_showPerRMS" || tag == "_showPerFundamental")
            {
                // Refresh datagrid and chart when percentage mode changes
                InitDatagrid();
                // Percentage mode, harmonics mode, V/A and line changes alter both the table and
                // the bars, so each of these branches rebuilds both and then calls
                // GuiUtil.TooltipInitHelper on the shared tooltip.
                InitChart(
                    formsPlot,
                    _data,
                    _showLogarithmic,
                    true,
                    _percentageMode,
                    _harmonicsMode,
                    _showV,
                    _showA,
                    _showL1,
                    _showL2,
                    _showL3
                );
                GuiUtil.TooltipInitHelper(_myToolTip);
            }
            else if (tag == "_harmonicsMode_Harmonics" || tag == "_harmonicsMode_Interharmonics")
            {
                // Refresh datagrid and chart when harmonics mode changes
                InitDatagrid();
                InitChart(
                    formsPlot,
                    _data,
                    _showLogarithmic,
                    true,
                    _percentageMode,
                    _harmonicsMode,
                    _showV,
                    _showA,
                    _showL1,
                    _showL2,
                    _showL3
                );
                GuiUtil.TooltipInitHelper(_myToolTip);
            }
            else if (tag == "_showV" || tag == "_showA")
            {
                // Refresh datagrid and chart when voltage/current display options change
                InitDatagrid();
                InitChart(
                    formsPlot,
                    _data,
                    _showLogarithmic,
                    true,
                    _percentageMode,
                    _harmonicsMode,
                    _showV,
                    _showA,
                    _showL1,
                    _showL2,
                    _showL3
                );
                GuiUtil.TooltipInitHelper(_myToolTip);
            }
            else if (tag == "_showL1" || tag == "_showL2" || tag == "_showL3")
            {
                // Refresh datagrid and chart when L1/L2/L3 display options change
                InitDatagrid();
                InitChart(
                    formsPlot,
                    _data,
                    _showLogarithmic,
                    true,
                    _percentageMode,
                    _harmonicsMode,
                    _showV,
                    _showA,
                    _showL1,
                    _showL2,
                    _showL3
                );
                GuiUtil.TooltipInitHelper(_myToolTip);
            }
            else
            {
                // Refresh datagrid for other display changes (Val, Percent, Phase)
                InitDatagrid();
            }
        }

        /// <summary>
        /// Hides and clears the tooltip and forgets the position, so the next entry is processed
        /// fresh; errors are ignored.
        /// </summary>
        private void formsPlot_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                _myToolTip?.RemoveAll();
                _myToolTip?.Hide(formsPlot);
                prevPosition = Point.Empty;
            }
            catch { }
        }

        /// <summary>
        /// Exports the grid to a CSV file named from the snapshot time in yyMMdd_HHmmss form, then
        /// opens it with the shell's default program.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            try
            {
                // Failure to create the report folder is ignored and the dialog still opens.
                Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
            }
            catch (Exception)
            {
            }
            SaveFileDialog saveFileDialog1 = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].Value,
                FileName = "Snapshot_Harm_" + _data.Value.Time.ToString("yyMMdd_HHmmss") + ".csv",
                Filter = Properties.Resources.LogCursor_toolStripButtonSave_Click_CSV_files____csv____csv,
                FilterIndex = 2,
                Title = Properties.Resources.SnapshotHarmonics_toolStripButton2_Click_Save_Snapshot_Harmonics_Data_to_CSV,
            };
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string filePath = saveFileDialog1.FileName;
                // When helper.SafeDeleteFile returns false for the chosen path, nothing is
                // written.
                if (!helper.SafeDeleteFile(filePath))
                    return;

                // The export is written from dataGridView1 as it was last built by InitDatagrid.
                GuiUtil.PrintGridToCsv(dataGridView1, filePath, false);
                try
                {
                    // Opening the file is best effort; errors are ignored.
                    Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                }
                catch { }
            }
        }

        /// <summary>
        /// Replaces the snapshot pane with the icon menu as a document tab. The dock panel link is
        /// cleared before Close, and the shared SnapshotDock reference is set to null.
        /// </summary>
        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            //create home
            Program.MainForm.IconMenu.Show(
                Program.MainForm.dockPanel1,
                WeifenLuo.WinFormsUI.Docking.DockState.Document
            );
            Program.MainForm.SnapshotDock.DockHandler.DockPanel = null;
            Program.MainForm.SnapshotDock.Close();
            Program.MainForm.SnapshotDock = null;
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            // Reapplies the ticks and X limits first, so the saved image shows the full -3 to 51
            // span.
            RefreshChartSize(true, true);
            string defaultFileName = "Harm_Chart_" + _data.Value.Time.ToString("yyMMdd_HHmmss") + ".png";
            SaveScottPlotChart(formsPlot, defaultFileName, "Save Harmonics Chart");
        }

        /// <summary>
        /// Asks for a PNG path and saves the whole multiplot of formsPlot, with every subplot in
        /// one 1920 × 1080 image, then opens the file. Exceptions are written to the console
        /// instead of being shown.
        /// </summary>
        private void SaveScottPlotChart(
            ScottPlot.WinForms.FormsPlot chart,
            string defaultFileName,
            string dialogTitle
        )
        {
            try
            {
                // Ensure the report directory exists
                try
                {
                    Directory.CreateDirectory(
                        Program.Settings["main"]["ReportPath"].ToString()
                    );
                }
                catch (Exception)
                {
                    // Ignore if directory already exists or other issues
                }

                SaveFileDialog saveFileDialog1 = new SaveFileDialog
                {
                    InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                    FileName = defaultFileName,
                    Filter = Properties.Resources.GuiUtil_SaveControlImage2_PNG_files____png____png,
                    FilterIndex = 1,
                    Title = dialogTitle,
                };

                if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                    return;

                string filePath = saveFileDialog1.FileName;

                // For multi-plot FormsPlot, we need to save the complete image including all subplots
                formsPlot.Multiplot.SavePng(filePath, 1920, 1080);

                try
                {
                    Process.Start(
                        new ProcessStartInfo(filePath) { UseShellExecute = true }
                    );
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Handle any other exceptions that might occur
                Console.WriteLine("이미지 저장 오류: " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the designer components, then clears, hides and disposes the shared tooltip
        /// before the base class disposes the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Remove the tooltip
            if (_myToolTip != null)
            {
                // Hide any active tooltips
                _myToolTip.RemoveAll();

                // Hide the tooltip
                _myToolTip.Hide(this);
                _myToolTip.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a split container with the grid and toolStrip3 in the first panel and
        /// formsPlot with toolStrip4 in the second, plus toolStrip2 and toolStrip1 on the form
        /// itself. It wires the grid formatting, the plot mouse and resize events, the button
        /// clicks and the form Load handler; the checkboxes are added later by that Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(PQA_PC.SnapshotHarmonics)
                );
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 =
                new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.formsPlot = new ScottPlot.WinForms.FormsPlot();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(
                this.components
            );
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1))
                .BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1))
                .BeginInit();
            this.toolStrip3.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.formsPlot);
            this.splitContainer1.Panel2.Controls.Add(this.toolStrip4);
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode =
                System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            dataGridViewCellStyle1.Alignment =
                System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.CellFormatting +=
                new System.Windows.Forms.DataGridViewCellFormattingEventHandler(
                    this.dataGridView1_CellFormatting
                );
            // 
            // toolStrip3
            // 
            resources.ApplyResources(this.toolStrip3, "toolStrip3");
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2});
            this.toolStrip3.Name = "toolStrip3";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle =
                System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = global::PQA_PC.Properties.Resources.CSV28;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new System.EventHandler(
                this.toolStripButton2_Click
            );
            // 
            // formsPlot
            // 
            this.formsPlot.DisplayScale = 1F;
            resources.ApplyResources(this.formsPlot, "formsPlot");
            this.formsPlot.Name = "formsPlot";
            this.formsPlot.MouseLeave += new System.EventHandler(this.formsPlot_MouseLeave);
            this.formsPlot.MouseMove +=
                new System.Windows.Forms.MouseEventHandler(this.formsPlot_MouseMove);
            this.formsPlot.Resize += new System.EventHandler(this.formsPlot_Resize);
            // 
            // toolStrip4
            // 
            resources.ApplyResources(this.toolStrip4, "toolStrip4");
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton3});
            this.toolStrip4.Name = "toolStrip4";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle =
                System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = global::PQA_PC.Properties.Resources.PNG28;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Click += new System.EventHandler(
                this.toolStripButton3_Click
            );
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripSeparator2});
            this.toolStrip2.Name = "toolStrip2";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle =
                System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::PQA_PC.Properties.Resources.HOME28;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(
                this.toolStripButton1_Click_1
            );
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBox1,
            this.toolStripSeparator1});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            resources.ApplyResources(this.toolStripComboBox1, "toolStripComboBox1");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // SnapshotHarmonics
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SnapshotHarmonics";
            this.Load += new System.EventHandler(this.SnapshotHarmonics_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1))
                .EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1))
                .EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
