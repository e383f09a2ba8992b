using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using PQA_PC;
using Xunit;
using R = PQA_PC.Properties.Resources;

/// <summary>
/// The three reports on a generated record opened as the record list opens it: the EN50160 PDF
/// (the record window's button), the measurement PDF (home page Report, then Create) and the Korean
/// report's xlsx (the record window's ko-KR button); and the rules behind them: EN50160 pass/fail
/// against its limits with the dip table, and the checked items choosing the measurement report's
/// sections. Dialogs are answered by RecordModal (save dialogs keep the proposed name in ReportPath).
/// </summary>
public class ReportTests : IDisposable
{
    readonly MainForm _form = TestEnv.MainForm();
    static string ReportPath => Program.Settings["main"]["ReportPath"].ToString();

    public void Dispose()
    {
        foreach (var d in _form.dockPanel1.Contents.Where(c => c is RecordDock || c is SnapshotDock || c is CreateReport).ToList())
            ((Form)d).Close();
        RecordModal.Pump(() => true);
    }

    /// <summary>
    /// A record within every EN50160 limit: the L1 10-minute means are 224.5/234.5/244.5 V (L2, L3 1 and
    /// 2 V higher), 50 Hz, Plt 0.5, unbalance 1 %, H5 at 5 % of 230 V, the other voltage harmonics and
    /// the interharmonics at 1 and 0.5 V; the largest |total P| is record 17's -5000 W.
    /// </summary>
    static float Good(int c, int i)
    {
        var s = (ChartSeries)c;
        switch (s)
        {
            case ChartSeries.U1Rms_Avg: return 220 + i;
            case ChartSeries.U2Rms_Avg: return 221 + i;
            case ChartSeries.U3Rms_Avg: return 222 + i;
            case ChartSeries.Freq_Avg: case ChartSeries.Freq10s_Avg: return 50;
            case ChartSeries.Plt1_Avg: case ChartSeries.Plt2_Avg: case ChartSeries.Plt3_Avg: return 0.5f;
            case ChartSeries.UUnb_Avg: return 1;
            case ChartSeries.PSum_Avg: return i == 17 ? -5000 : 1000 + i;
        }
        string n = s.ToString();   // Harm_U1_05_Avg, IntHarm_U2_03_Max
        if (n.StartsWith("IntHarm_U")) return 0.5f;
        if (!n.StartsWith("Harm_U")) return RecordGen.Value(c, i);
        int h = int.Parse(n.Substring(8, 2));
        return h == 1 ? 230 : h == 5 ? 11.5f : 1;
    }

    /// <summary>
    /// Each EN50160 item just past one of its limits: one 10-minute mean of L1 at 200 V (inside the 100 %
    /// band, outside the 95 % band), one 10 s frequency of 50.6 Hz (inside 47-52 Hz, but the 99.5 % value
    /// passes 50.5 Hz), Plt L1 1.2 from record 10 on (0.5 before), unbalance 2.5 %, U1 H5 at 7 % and U3 H5 at
    /// 6.2 % (limit 6 %).
    /// </summary>
    static float Bad(int c, int i)
    {
        switch ((ChartSeries)c)
        {
            case ChartSeries.U1Rms_Avg: return i < 10 ? 200 : 230;
            case ChartSeries.U2Rms_Avg: case ChartSeries.U3Rms_Avg: return 230;
            case ChartSeries.Freq10s_Avg: return i == 29 ? 50.6f : 50;
            case ChartSeries.Plt1_Avg: return i < 10 ? 0.5f : 1.2f;
            case ChartSeries.UUnb_Avg: return 2.5f;
            case ChartSeries.Harm_U1_05_Avg: return 16.1f;
            case ChartSeries.Harm_U3_05_Avg: return 14.26f;
        }
        return Good(c, i);
    }

    /// <summary>Two U3 swells, each an IN and an OUT record: 125 % of 230 V for 2 s and 115 % for 0.3 s.</summary>
    static IEnumerable<RecordGen.Event> Swells()
    {
        var t = RecordGen.T0.AddMinutes(20);
        foreach (var (idx, worst, ms) in new[] { (10, 287.5f, 2000), (12, 264.5f, 300) })
            foreach (var io in new[] { "IN", "OUT" })
                yield return new RecordGen.Event { Idx = io == "IN" ? idx : idx + 1, Line = "U3", Type = "SWELL", Io = io, Val = worst, Worst = worst, Start = t.AddSeconds(idx), End = t.AddSeconds(idx).AddMilliseconds(ms) };
    }

    [Fact]
    public void En50160ButtonWritesThePdfWithTheRecordsFigures()
    {
        var dock = Open(Good);
        using (var modal = new RecordModal())
        {
            Ui.Click(dock, "toolStrip1", "EN50160 Report");
            Assert.Empty(modal.Messages);
        }

        string text = PdfText(Made("Report_*.pdf"));
        Assert.Contains("Nominal voltage: 230.0 V", text);
        Assert.Contains("Interval: 60s", text);
        // summary: every item passes; one dip ended (the swell has only its start)
        foreach (var item in new[] { "Power Frequency", "Supply Voltage Variations", "Flicker Severity", "Valtage Unbalnce", "Harmonic Voltage" })
            Assert.Contains(item + ": Pass ", text);
        Assert.Contains("Dip: 1 interrupt: 0 Swell: 0", text);
        // 95 % of the 10-minute means of L1 lie in 225.5..243.5 V, all of them in 224.5..244.5 V
        Assert.Contains("95% of week: 207.0 V~ 253.0 V 225.5 V~ 243.5 V 226.5 V~ 244.5 V 227.5 V~ 245.5 V Pass", text);
        Assert.Contains("100% of week: 195.5 V~ 253.0 V 224.5 V~ 244.5 V", text);
    }

    [Fact]
    public void En50160PassFailFollowsItsLimitsAndTheDipTable()
    {
        var dock = Open(Bad, Swells());
        var rd = new ReportData(dock);

        Assert.Equal((230.0, 207.0, 253.0, 195.5), (rd.vn, Math.Round(rd.VLimit95Min, 1), Math.Round(rd.VLimit95Max, 1), Math.Round(rd.VLimit100Min, 1)));
        Assert.Equal((200.0, 203.0), (rd.VL1Min100, Math.Round(rd.VL1Min95, 3)));
        Assert.Equal((true, false), (rd.VPass100, rd.VPass95));
        Assert.Equal((50.6, true, false), (Math.Round(rd.FreqMax, 3), rd.FreqPass100, rd.FreqPass99_5));
        Assert.Equal((1.2, false), (Math.Round(rd.PltL1, 3), rd.PltPass));
        Assert.Equal((2.5, false), (Math.Round(rd.Uunb, 3), rd.UunbPass));
        // harmonics in % of the nominal voltage: U1 H5 at 7 % and U3 H5 at 6.2 % fail their 6 %, H3 at 1 V
        // and U2 H5 at 5 % pass
        Assert.Equal(7.0, Math.Round(rd.HarmPer[0, 5], 1));
        Assert.Equal((false, true, true, false, false), (rd.HarmPass[0, 5], rd.HarmPass[0, 3], rd.HarmPass[1, 5], rd.HarmPass[2, 5], rd.HarmPassAll));
        // the dip (1.775 s, worst 170.25 V = 74 % of 230 V) counts once, at its end, in 1-5 s x 70-80 %
        Assert.Equal((1, 1), (rd.DipAll, rd.Dip[3, 1]));
        // each swell counts once, at its end: 125 % for 2 s in 0.5-5 s x over 120 %, 115 % for 0.3 s in 10-500 ms x up to 120 %
        Assert.Equal((2, 1, 1, 0), (rd.SwellAll, rd.Swell[1, 1], rd.Swell[0, 0], rd.InterruptlAll));
        using (var modal = new RecordModal())
        {
            Ui.Click(dock, "toolStrip1", "EN50160 Report");
            Assert.Empty(modal.Messages);
        }
        string text = PdfText(Made("Report_*.pdf"));
        Assert.Contains("U ≥ 120 0 1 0 ", text);
        Assert.Contains("120 > U > 110 1 0 0 ", text);

        // a report of the first ten records alone: their Plt L1 of 0.5 passes
        dock.StartDateTime = dock.FullStartDateTime;
        dock.EndDateTime = dock.FullStartDateTime.AddMinutes(9);
        RecordModal.Pump(() => Ui.Get<DataGridView>(Ui.Content<TableDock>(dock), "dataGridView1").Rows.Count == 10);
        rd = new ReportData(dock);
        Assert.Equal((0.5, true), (Math.Round(rd.PltL1, 3), rd.PltPass));
    }

    [Fact]
    public void MeasurementReportHoldsTheCheckedSectionsOnly()
    {
        var dock = Open(Good, Swells());
        Program.Settings["Report"]["CheckedItems"] = "chkMeasurementSettings,chkEventSummary,chkFrequency,chkAvg";

        _form.IconMenu.Activate();   // the home page's tab; the record window stays open
        RecordModal.Pump(() => _form.IconMenu.Visible);
        using (var modal = new RecordModal())
        {
            Ui.Get<FlowLayoutPanel>(_form.IconMenu, "flowLayoutPanel1").Controls.OfType<Button>().Single(b => b.Text == R.IconMenu_Report).PerformClick();
            var page = _form.dockPanel1.Contents.OfType<CreateReport>().Single();
            page.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == R.CreateReport_CreateReport).PerformClick();
            RecordModal.Pump(() => Directory.GetFiles(ReportPath, "Report_*.pdf").Any() && !Application.OpenForms.OfType<WaitForm>().Any());
            Assert.Empty(modal.Messages);
        }

        string text = PdfText(Made("Report_*.pdf"));
        Assert.Contains("Measurement settings Connection 3P4W Nominal voltage 230.0 V Nominal frequency 50 Hz Interval 60s", text);
        // each event counts once, at its end (the usual swell has only its start)
        Assert.Contains("Interval data 30 Dip 1 Swell 2 Interrupt 0", text);
        Assert.Contains(" Frequency ", text);   // the chart section's title
        foreach (var absent in new[] { "Client information", "Instrument information", "Measurement information", "Voltage RMS" })
            Assert.DoesNotContain(absent, text);

        // the Event section's chart: the U3 swells are blue markers
        using (var png = ReportDataM.GetChartImage(dock, new[] { ChartSeries.LogEvent }, null, double.NaN, double.NaN, double.NaN, 0, 262, 93))
        using (var bmp = new System.Drawing.Bitmap(png))
        {
            int blue = 0;
            for (int x = 0; x < bmp.Width; x += 2)
                for (int y = 0; y < bmp.Height; y += 2)
                    if (bmp.GetPixel(x, y).ToArgb() == unchecked((int)0xFF0000FF)) blue++;
            Assert.True(blue > 20, blue + " marker pixels");
        }
    }

    [Fact]
    public void KoreanReportXlsxHoldsTheIntervalOfTheLargestTotalPower()
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");   // as started with LANG=ko_KR.UTF-8
        RecordDock dock;
        try { dock = Open(Good); }
        finally { Thread.CurrentThread.CurrentCulture = culture; }

        Exception error = null;
        using (new RecordModal())
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            // the report window: its Excel button, then closed
            timer.Tick += (s, e) =>
            {
                var kr = Application.OpenForms.OfType<KrReport>().FirstOrDefault(f => f.Visible);
                if (kr == null) return;
                timer.Stop();
                try { kr.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text == "Excel").PerformClick(); }
                catch (Exception ex) { error = ex; }
                kr.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            Ui.Click(dock, "toolStrip1", "Korean Report");
        }
        Assert.Null(error);

        using (var wb = new XLWorkbook(Made("Report_*.xlsx")))
        {
            var rows = wb.Worksheet(1).RowsUsed().Skip(1).ToDictionary(r => r.Cell(1).GetString(), r => r.Cell(2));
            Assert.Equal(RecordGen.T0.AddMinutes(17), rows["Interval of max. total P"].GetDateTime());
            Assert.Equal(-5000, rows["Psum Avg"].GetDouble());
            Assert.Equal(237, rows["U1 RMS Avg"].GetDouble());
            Assert.Equal(11.5, rows["U1 H5 Avg"].GetDouble());
            Assert.Equal(RecordGen.T0, rows["Record start"].GetDateTime());
            Assert.Equal(dock.RecordData.RecSnapshot.SerialNo, rows["Serial No"].GetString());
        }
    }

    // --- helpers ---

    /// <summary>Writes a 30-record 3P4W card record, imports it and opens it as the record list's Load does;
    /// earlier reports are removed from ReportPath.</summary>
    RecordDock Open(Func<int, int, float> value, IEnumerable<RecordGen.Event> moreEvents = null)
    {
        if (Directory.Exists(ReportPath))
            foreach (var f in Directory.GetFiles(ReportPath, "Report_*")) File.Delete(f);
        string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        var tpr = RecordImportTests.Import(RecordGen.Write(RecordImportTests.Card, "REP" + id, count: 30, session: "rep" + id, value: value, moreEvents: moreEvents));
        using (var modal = new RecordModal())
        {
            var dock = _form.LogListDock.LoadFromLocal(tpr);
            RecordModal.Pump(() => Ui.Content<TableDock>(dock) != null && !Application.OpenForms.OfType<WaitForm>().Any());
            Assert.Empty(modal.Messages);
            return dock;
        }
    }

    /// <summary>The one report the save dialog's proposed name gave.</summary>
    static string Made(string pattern) => Assert.Single(Directory.GetFiles(ReportPath, pattern));

    /// <summary>The PDF's text as pdftotext lays it out, each run of white space as one space.</summary>
    static string PdfText(string pdf)
    {
        var p = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true });
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return Regex.Replace(text, @"\s+", " ");
    }
}
