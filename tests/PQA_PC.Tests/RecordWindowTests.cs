/*
 * Opens one generated 30-record log per class through the record list's load, then checks the
 * record window's tabs: trend charts and their series, the table and its CSV, the cursor and its
 * CSV, the event wave and RMS plots, linked zoom, and how the period snaps to record times. The
 * fixture writes the record under random names, imports it, loads it and waits until the table
 * shows every row. Each test then reads or changes that same RecordDock, so a test that depends on
 * the period sets it itself through Period. Expected values come from RecordGen's Time and Value,
 * the functions that wrote the record, and private controls are reached by name through Ui.Get.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PQA_PC;
using ScottPlot;
using ScottPlot.DataSources;
using ScottPlot.Plottables;
using Xunit;

/// <summary>
/// One imported record opened as the record list opens it (LogListDock.LoadFromLocal → RecordDock and its
/// trend, table, cursor and event tabs), shared by the window's jobs below.
/// </summary>
public class RecordWindowFixture : IDisposable
{
    /// <summary>
    /// The generated record; Time(i) and Value(series, i) give each row's expected time and value.
    /// </summary>
    public readonly RecordGen.Record Rec;
    public readonly RecordDock Dock;
    /// <summary>
    /// The messages of any dialog shown during the load; each test's constructor asserts it empty,
    /// so a load error fails every test.
    /// </summary>
    public readonly List<string> LoadMessages;

    public RecordWindowFixture()
    {
        var form = TestEnv.MainForm();
        // Random suffixes keep the record name and session unique, so a leftover import cannot
        // collide with this one.
        Rec = RecordGen.Write(RecordImportTests.Card, "WIN" + Guid.NewGuid().ToString("N").Substring(0, 6), count: 30, session: "win" + Guid.NewGuid().ToString("N").Substring(0, 6));
        var tpr = RecordImportTests.Import(Rec);
        using (var modal = new RecordModal())
        {
            Dock = form.LogListDock.LoadFromLocal(tpr);
            // When the load returns null, the collected messages become the failure text.
            Assert.True(Dock != null, string.Join("; ", modal.Messages));
            // The load counts as finished only once the table exists and holds all Rec.Count rows.
            RecordModal.Pump(() => Ui.Content<TableDock>(Dock) != null && Ui.Get<DataGridView>(Ui.Content<TableDock>(Dock), "dataGridView1").Rows.Count == Rec.Count);
            LoadMessages = modal.Messages;
        }
    }

    public void Dispose()
    {
        Dock?.Close();
        // Snapshot windows opened on this record's snapshot are closed too; ToList copies first
        // because closing changes Contents.
        foreach (var d in Program.MainForm.dockPanel1.Contents.OfType<SnapshotDock>().Where(d => d.Bc == Dock?.RecordData.RecSnapshot).ToList()) d.Close();
        RecordModal.Pump(() => true);
    }
}

public class RecordWindowTests : IClassFixture<RecordWindowFixture>
{
    readonly RecordWindowFixture _w;
    RecordGen.Record Rec => _w.Rec;
    RecordDock Dock => _w.Dock;
    /// <summary>
    /// The record's meter setting, which PrintVoltVal needs to format voltages as the exports print
    /// them.
    /// </summary>
    MeterSetting Setting => Dock.RecordData.RecSnapshot.Setting;
    string ReportPath => Program.Settings["main"]["ReportPath"].ToString();
    /// <summary>
    /// The CSV file names carry the snapshot time as yyMMdd_HHmmss.
    /// </summary>
    string SnapTime => Dock.RecordData.RecSnapshot.Value.Time.ToString("yyMMdd_HHmmss");

    public RecordWindowTests(RecordWindowFixture w)
    {
        _w = w;
        Assert.Empty(w.LoadMessages);
        Assert.NotNull(Dock);
    }

    /// <summary>
    /// Sets start and end to exact record times and waits until the table shows to - from + 1 rows;
    /// for example, Period(5, 10) waits for 6.
    /// </summary>
    void Period(int from, int to)
    {
        Dock.StartDateTime = Rec.Time(from);
        Dock.EndDateTime = Rec.Time(to);
        RecordModal.Pump(() => Ui.Get<DataGridView>(Ui.Content<TableDock>(Dock), "dataGridView1").Rows.Count == to - from + 1);
    }

    [Fact]
    public void OpeningARecordShowsItsPeriodChartsTableCursorAndEventTabs()
    {
        // The full range runs from the first record's time to the last one's.
        Assert.Equal((Rec.Time(0), Rec.Time(Rec.Count - 1)), (Dock.FullStartDateTime, Dock.FullEndDateTime));
        Assert.Contains(Dock, Program.MainForm.dockPanel1.Contents);
        foreach (var t in new[] { typeof(LogTrend), typeof(TableDock), typeof(LogCursor), typeof(EventWaveDock), typeof(EventRmsDock), typeof(EventDock), typeof(LogInfoDock) })
            Assert.Contains(Ui.Contents(Dock), c => c.GetType() == t);
        // the first chart row is the voltage RMS preset, with the record's values on the record's times
        var chart = Ui.Charts(Ui.Content<LogTrend>(Dock)).First(c => c.GetSeriesPlottables().ContainsKey(ChartSeries.U1Rms_Avg));
        // AssertHolds needs exactly these three series on the chart, each with every record's time
        // and value.
        AssertHolds(chart, ChartSeries.U1Rms_Min, ChartSeries.U1Rms_Max, ChartSeries.U1Rms_Avg);
    }

    [Fact]
    public void AddingAPresetBuildsChartsThatHoldItsSeries()
    {
        var trend = Ui.Content<LogTrend>(Dock);
        var combo = Ui.Get<ToolStrip>(trend, "toolStrip1").Items.OfType<ToolStripComboBox>().First();
        combo.SelectedItem = PQA_PC.Properties.Resources.PRESET_NAMES.Split('|')[11];   // active power
        // Add builds charts for the chosen preset; the wait ends once a chart holds the total
        // power average.
        Ui.Click(trend, "toolStrip1", PQA_PC.Properties.Resources.Add);
        RecordModal.Pump(() => Ui.Charts(trend).Any(c => c.GetSeriesPlottables().ContainsKey(ChartSeries.PSum_Avg)));
        // The preset yields a per-phase row and a total row, each with max, min and average; each
        // row's chart is found by its first series.
        foreach (var row in new[] { new[] { ChartSeries.P1_Max, ChartSeries.P1_Min, ChartSeries.P1_Avg }, new[] { ChartSeries.PSum_Max, ChartSeries.PSum_Min, ChartSeries.PSum_Avg } })
            AssertHolds(Ui.Charts(trend).Single(c => c.GetSeriesPlottables().ContainsKey(row[0])), row);
        // The preset's P2 average is also listed in the dock's selected series.
        Assert.Contains(ChartSeries.P2_Avg, Dock.SelectedSeries);
    }

    [Fact]
    public void ASeriesRemovedWithItsRowButtonAndAddedBackHoldsItsData()
    {
        var chart = Ui.Charts(Ui.Content<LogTrend>(Dock)).First(c => c.GetSeriesPlottables().ContainsKey(ChartSeries.U1Rms_Avg));
        // Each series has a row in the chart's legend table, tagged with its ChartSeries, and its
        // ✖ button removes that series.
        var row = Ui.Get<TableLayoutPanel>(chart, "tableLayoutPanel1").Controls.Cast<Control>().Single(p => Equals(p.Tag, ChartSeries.U1Rms_Avg));
        var remove = row.Controls.OfType<Button>().Single(b => b.Text == "✖");
        Dock.Activate();                                  // the trend tab in front, so the row's button can be clicked
        Ui.Content<LogTrend>(Dock).Activate();
        // Button.PerformClick does nothing on a button that cannot be selected, hence the wait for
        // it to become visible after the tabs come forward.
        RecordModal.Pump(() => remove.Visible);
        remove.PerformClick();
        Assert.DoesNotContain(ChartSeries.U1Rms_Avg, chart.GetSeriesPlottables().Keys);
        var menu = Ui.Get<ContextMenu>(chart, "_cmsAddSeries");   // Voltage > U RMS > U1 > Avg
        MenuItem Item(Menu m, string text) => m.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
        // After the menu adds it back, the chart must again hold the min, max and average, with
        // the average carrying its full data.
        Item(Item(Item(Item(menu, "Voltage"), "U RMS"), "U1"), "Avg").PerformClick();
        AssertHolds(chart, ChartSeries.U1Rms_Min, ChartSeries.U1Rms_Max, ChartSeries.U1Rms_Avg);
    }

    void AssertHolds(TrendPlotControl chart, params ChartSeries[] series)
    {
        // X values are record times as OLE Automation dates, the unit the trend plots use for
        // time.
        var xs = Enumerable.Range(0, Rec.Count).Select(i => Rec.Time(i).ToOADate());
        Assert.Equal(series.OrderBy(s => s), chart.GetSeriesPlottables().Keys.OrderBy(s => s));
        foreach (var s in series)
        {
            // Each series is a SignalXY plot over a double-array source, whose Xs and Ys are read
            // by reflection.
            var data = (SignalXYSourceDoubleArray)((SignalXY)chart.GetSeriesPlottables()[s]).Data;
            Assert.Equal(xs, Ui.Get<double[]>(data, "Xs"));
            // The ChartSeries value is passed to RecordGen.Value as the series index.
            Assert.Equal(Enumerable.Range(0, Rec.Count).Select(i => (double)Rec.Value((int)s, i)), Ui.Get<double[]>(data, "Ys"));
        }
    }

    [Fact]
    public void TableCsvHoldsTheRowsOfThePeriod()
    {
        // Records 5 to 10 give six rows, and the CSV must hold exactly those, in order.
        Period(5, 10);
        string csv = Path.Combine(ReportPath, "Log_" + SnapTime + ".csv");
        // Deleting first makes sure the file read below is the one this click wrote.
        File.Delete(csv);
        using (var modal = new RecordModal())
        {
            Ui.Get<ToolStripButton>(Ui.Content<TableDock>(Dock), "toolStripButton1").PerformClick();
            Assert.Empty(modal.Messages);
        }
        var lines = File.ReadAllLines(csv);
        var head = lines[0].Split(',');
        // The column is found by its header "U1 RMS Avg"; Time must be the first column.
        int u1 = Array.IndexOf(head, "U1 RMS Avg");
        Assert.Equal("Time", head[0]);
        Assert.True(u1 > 0, lines[0]);
        // Each row pairs the time as yyyy-MM-dd HH:mm:ss:fff, with milliseconds after a colon, and
        // Rec.Value(8, i) formatted by PrintVoltVal with the record's setting.
        Assert.Equal(Enumerable.Range(5, 6).Select(i => Rec.Time(i).ToString("yyyy-MM-dd HH:mm:ss:fff") + "|" + Value.PrintVoltVal(Rec.Value(8, i), Setting, true)),
            lines.Skip(1).Select(l => l.Split(',')).Select(c => c[0] + "|" + c[u1]));
    }

    [Fact]
    public void TickingASeriesInTheTableTreeAddsItsColumnAndUntickingRemovesIt()
    {
        var table = Ui.Content<TableDock>(Dock);
        var grid = Ui.Get<DataGridView>(table, "dataGridView1");
        IEnumerable<TreeNode> Nodes(TreeNodeCollection n) => n.Cast<TreeNode>().SelectMany(x => new[] { x }.Concat(Nodes(x.Nodes)));
        // Nodes flattens the tree depth first, so the KF1 average leaf is found at any depth by
        // its Tag.
        var leaf = Nodes(Ui.Get<TreeView>(table, "treeView1").Nodes).Single(n => Equals(n.Tag, ChartSeries.KF1_Avg));
        // The column counts as shown when a header equals the series' enum description.
        bool Shown() => grid.Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText == ChartUtil.GetEnumDescription(ChartSeries.KF1_Avg));
        foreach (var tick in new[] { true, false })
        {
            // no rebuild running or due, so the tick's own refresh is the one that runs
            RecordModal.Pump(() => !Ui.Get<bool>(table, "refreshing") && !Ui.Get<System.Windows.Forms.Timer>(table, "timer1").Enabled);
            // Ticked first, then unticked; each step waits for the grid to show or drop the
            // column.
            leaf.Checked = tick;
            RecordModal.Pump(() => Shown() == tick);
        }
    }

    [Fact]
    public void CursorCsvHoldsTheValuesAtTheCursor()
    {
        Period(0, Rec.Count - 1);
        Dock.CursorDateTime = Rec.Time(7).AddSeconds(20);     // snaps to record 7
        // The cursor moves to the nearest record time, so 20 s past record 7 lands on Time(7); the
        // wait also needs the cursor pane to have values.
        RecordModal.Pump(() => Dock.CursorDateTime == Rec.Time(7) && Ui.Content<LogCursor>(Dock).Vals.Count > 0);
        string csv = Path.Combine(ReportPath, "Cursor_" + SnapTime + ".csv");
        File.Delete(csv);
        using (var modal = new RecordModal())
        {
            Ui.Click(Ui.Content<LogCursor>(Dock), "toolStrip1", PQA_PC.Properties.Resources.LogCursor_LogCursor_Load_CSV_Save);
            Assert.Empty(modal.Messages);
        }
        // The CSV may start with a byte-order mark and hold blank lines; both are dropped before
        // the rows are split into cells.
        var rows = File.ReadAllLines(csv).Where(l => l.Trim('\uFEFF') != "").Select(l => l.Trim('\uFEFF').Split(',')).ToList();
        // The L1 Avg and L3 Avg columns are found in the first row and must lie past the label
        // column.
        int l1 = Array.IndexOf(rows[0], "L1 Avg"), l3 = Array.IndexOf(rows[0], "L3 Avg");
        Assert.True(l1 > 0 && l3 > 0, string.Join(",", rows[0]));
        var volt = rows.Single(r => r[0] == PQA_PC.Properties.Resources.LogCursor_GetDataGridVals_Voltage_L_N_);
        // The voltage row prints the U1 and U3 averages at record 7 through PrintVoltVal, with a
        // "V" suffix.
        Assert.Equal((Value.PrintVoltVal(Rec.Value((int)ChartSeries.U1Rms_Avg, 7), Setting, true) + "V", Value.PrintVoltVal(Rec.Value((int)ChartSeries.U3Rms_Avg, 7), Setting, true) + "V"),
            (volt[l1], volt[l3]));
        var freq = rows.Single(r => r[0] == PQA_PC.Properties.Resources.LogCursor_GetDataGridVals_Frequency);
        // Frequency is printed with a leading space, three decimals and " Hz"; for example, 50
        // becomes " 50.000 Hz".
        Assert.Equal(Rec.Value((int)ChartSeries.Freq_Avg, 7).ToString(" 0.000") + " Hz", freq[l1]);
    }

    [Fact]
    public void ClickingATableRowMovesTheCursorToIt()
    {
        Period(0, Rec.Count - 1);
        Dock.CursorDateTime = Rec.Time(2);
        var table = Ui.Content<TableDock>(Dock);
        table.Activate();
        var grid = Ui.Get<DataGridView>(table, "dataGridView1");
        Period(1, Rec.Count - 1);       // the table's own refresh selects the cursor's row and leaves the cursor
        // With the period starting at record 1, the cursor's record 2 is table row 1.
        RecordModal.Pump(() => grid.SelectedRows.Count == 1 && grid.SelectedRows[0].Index == 1);
        Assert.Equal(Rec.Time(2), Dock.CursorDateTime);
        // Row 4 of the table is record 5, because the period starts at record 1; the click goes to
        // that row's column 1.
        var cell = grid.GetCellDisplayRectangle(1, 4, false);
        Assert.Equal(Rec.Time(5), grid.Rows[4].Cells[0].Value);
        // The grid's mouse-down and mouse-up handlers are called directly, 2 px inside the cell,
        // as a click would.
        Ui.Mouse(grid, "OnMouseDown", cell.X + 2, cell.Y + 2);
        Ui.Mouse(grid, "OnMouseUp", cell.X + 2, cell.Y + 2);
        // The cursor pane must follow too, showing record 5's U1 RMS average as L1 of its voltage
        // row.
        RecordModal.Pump(() => Dock.CursorDateTime == Rec.Time(5)
            && Ui.Content<LogCursor>(Dock).Vals.Any(v => v.Tag == "Voltage(L-N)" && v.L1Avg == Rec.Value((int)ChartSeries.U1Rms_Avg, 5)));
    }

    [Fact]
    public void SelectingAnEventLoadsItsWaveAndRms()
    {
        var ev = Rec.WaveEvent;
        Dock.LogEventSeletedIdx = ev.Idx;    // what a click on the event's marker sets
        var wave = Ui.Get<ScottPlot.WinForms.FormsPlot>(Ui.Content<EventWaveDock>(Dock), "chart").Multiplot;
        var rms = Ui.Get<ScottPlot.WinForms.FormsPlot>(Ui.Content<EventRmsDock>(Dock), "chart").Multiplot;
        // The wave and RMS plots fill later, so the wait ends once the first plot of each has
        // plottables.
        RecordModal.Pump(() => wave.GetPlot(0).GetPlottables().Any() && rms.GetPlot(0).GetPlottables().Any());

        // 3P4W slots: U1 U2 U3 on the top plot, I1 I2 I3 IN below; volts and amps scaled by the bif ratios
        string[] names = { "U1", "U2", "U3", "I1", "I2", "I3", "IN" };
        for (int ch = 0; ch < 7; ch++)
        {
            // Channels 0 to 2 are the voltages on plot 0, and channels 3 to 6 are the currents and
            // neutral on plot 1.
            int p = ch < 3 ? 0 : 1;
            var w = wave.GetPlot(p).GetPlottables().OfType<Scatter>().Single(s => s.LegendText == "wave_" + names[ch]).Data.GetScatterPoints();
            // Wave samples are scaled by the snapshot's volt or amps ratio; the RMS samples below
            // are compared unscaled.
            float ratio = ch < 3 ? Rec.Snapshot.Spec.VoltRatio : Rec.Snapshot.Spec.AmpsRatio;
            Assert.Equal(Enumerable.Range(0, RecordGen.WaveLength).Select(k => (double)(RecordGen.WaveSample(ch, k) * ratio)), w.Select(c => c.Y));
            // The first wave point sits at the event start, converted by the wave dock's own
            // precise OA date helper.
            Assert.Equal(EventWaveDock.ToOADatePrecise(ev.Start), w[0].X);
            var r = rms.GetPlot(p).GetPlottables().OfType<Scatter>().Single(s => s.LegendText == "rms_" + names[ch]).Data.GetScatterPoints();
            Assert.Equal(Enumerable.Range(0, RecordGen.RmsCount).Select(k => (double)RecordGen.RmsSample(ch, k)), r.Select(c => c.Y));
            // Each RMS point sits at the event start plus that sample's millisecond offset.
            Assert.Equal(Enumerable.Range(0, RecordGen.RmsCount).Select(k => ev.Start.AddMilliseconds(RecordGen.RmsOffset(k)).ToOADate()), r.Select(c => c.X));
        }
    }

    [Fact]
    public void ZoomingOneChartMovesTheOtherChartsAndThePeriod()
    {
        Period(0, Rec.Count - 1);
        var charts = Ui.Charts(Ui.Content<LogTrend>(Dock)).ToList();
        var a = Ui.Get<ScottPlot.WinForms.FormsPlot>(charts[0], "_formsPlot");
        var b = Ui.Get<ScottPlot.WinForms.FormsPlot>(charts[1], "_formsPlot");
        Dock.Activate();                                  // the record's tab and its trend tab in front, as the user sees them
        Ui.Content<LogTrend>(Dock).Activate();
        // Waits until both plots are visible and the first is over 200 px wide, so the mapping
        // between pixels and coordinates holds before the drag.
        RecordModal.Pump(() => a.Visible && b.Visible && a.ClientSize.Width > 200);
        a.Refresh();
        // a left drag across records 5..12 on the first chart
        var y = a.Height / 2;
        // The pixel x of records 5 and 12 on the first chart; the drag runs from one to the other
        // at mid-height.
        float x1 = a.Plot.GetPixel(new ScottPlot.Coordinates(Rec.Time(5).ToOADate(), 0)).X, x2 = a.Plot.GetPixel(new ScottPlot.Coordinates(Rec.Time(12).ToOADate(), 0)).X;
        Ui.Mouse(a, "OnMouseDown", (int)x1, y);
        Ui.Mouse(a, "OnMouseUp", (int)x2, y);
        var dragged = a.Plot.Axes.GetLimits();
        // Pixel rounding lets the dragged limits miss the record times, so up to 30 s either way
        // is accepted.
        Assert.InRange(DateTime.FromOADate(dragged.Left), Rec.Time(5).AddSeconds(-30), Rec.Time(5).AddSeconds(30));
        Assert.InRange(DateTime.FromOADate(dragged.Right), Rec.Time(12).AddSeconds(-30), Rec.Time(12).AddSeconds(30));
        // the other chart follows at once, through the TimeAxisChanged event
        Assert.Equal((dragged.Left, dragged.Right), (b.Plot.Axes.GetLimits().Left, b.Plot.Axes.GetLimits().Right));
        // The period must snap the dragged limits to records 5 and 12 exactly.
        Assert.Equal((Rec.Time(5), Rec.Time(12)), (Dock.StartDateTime, Dock.EndDateTime));
    }

    [Fact]
    public void PeriodSnapsToRecordTimesWithinTheRecord()
    {
        // Times round to the nearest record: 20 s past record 3 stays at 3 and 40 s past moves to
        // 4. Times outside the record clamp to its first or last time, and 29 s before record 20
        // rounds up to 20.
        Dock.StartDateTime = Rec.Time(3).AddSeconds(20);
        Assert.Equal(Rec.Time(3), Dock.StartDateTime);
        Dock.StartDateTime = Rec.Time(3).AddSeconds(40);
        Assert.Equal(Rec.Time(4), Dock.StartDateTime);
        Dock.StartDateTime = Rec.Time(0).AddHours(-1);
        Assert.Equal(Rec.Time(0), Dock.StartDateTime);
        Dock.EndDateTime = Rec.Time(Rec.Count - 1).AddDays(1);
        Assert.Equal(Rec.Time(Rec.Count - 1), Dock.EndDateTime);
        Dock.EndDateTime = Rec.Time(20).AddSeconds(-29);
        Assert.Equal(Rec.Time(20), Dock.EndDateTime);
    }
}
