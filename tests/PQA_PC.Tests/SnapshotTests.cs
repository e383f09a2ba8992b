/*
 * Writes .bif/.bin/.bmp trios with SnapshotGen and drives the snapshot list and snapshot window of
 * the shared MainForm, with RecordModal answering every dialog. A trio goes either into a per-test
 * temporary folder, to be imported through Browse, or straight into DataPath\SNAPSHOT, where the
 * list picks it up on refresh. Open loads a trio the way the list's Load does, and View picks one
 * view out of the resulting SnapshotDock. Each view's grid, CSV or plot is then compared with the
 * SnapshotSpec that produced the files. The reader tests feed ReadSnapshotBif and ReadSnapshotBin
 * corrupted bytes and expect a refusal; Dispose closes every snapshot window so the next test
 * starts without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PQA_PC;
using Xunit;

/// <summary>
/// Snapshot jobs: import and open from the snapshot list, the meter, harmonics and wave views, rename
/// and delete, and the rules of the .bif/.bin readers. Modal windows (file dialogs, message boxes, the
/// wait form, the rename box) are answered by <see cref="RecordModal"/>.
/// </summary>
public class SnapshotTests : IDisposable
{
    /// <summary>
    /// This is the folder the list reads, so files written here appear after RefreshLocalList
    /// without an import.
    /// </summary>
    static string SnapDir => Path.Combine(TestEnv.DataPath, "SNAPSHOT");
    static string NoFiles => PQA_PC.Properties.Resources.SnapshotListDock_button1_Click_Some_files_could_not_be_found_;

    readonly MainForm _form = TestEnv.MainForm();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own fresh temporary
    /// folder.
    /// </summary>
    readonly string _tmp = Directory.CreateDirectory(Path.Combine(TestEnv.Root, "snap_" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// The random stem keeps names apart inside the shared SnapDir.
    /// </summary>
    readonly string _stem = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public void Dispose()
    {
        foreach (var d in _form.dockPanel1.Contents.OfType<SnapshotDock>().ToList()) d.Close();
        // Pumping lets the pending Close calls finish before the next test.
        RecordModal.Pump();
    }

    [Fact]
    public void BifReadsBackThroughReadSnapshotBif()
    {
        var spec = new SnapshotSpec { Connection = "1P3W" };
        var bc = Snapshot.ReadSnapshotBif(SnapshotGen.Write(_tmp, _stem, spec).Bif);

        Assert.NotNull(bc);
        var s = bc.Setting;
        Assert.Equal(("1P3W", ConnMode._1P3W, 50, "VOLT_RANGE_600", "AMPS_RANGE_100", 230f, 2, 4),
            (s.ConnModeStr, s.ConnMode, s.FreqMode, s.VoltRange, s.AmpsRange, s.VoltNorminal, s.VoltPga, s.AmpsPga));
        Assert.Equal((1f, 1f, 0.25f, 0.5f, "CLAMP 100A", 100f), (s.Pt, s.Ct, s.VoltCalcRatio, s.AmpsCalcRatio, s.ClampName, s.ClampRange));
        var e = bc.Event;
        Assert.Equal((true, true, true, false, true), (e.SwellEn, e.DipEn, e.InterruptEn, e.InrushEn, e.TransientEn));
        Assert.Equal(((byte)110, (byte)90, (byte)5, 150u, 700u), (e.SwellThreshold, e.DipThreshold, e.InterruptThreshold, e.InrushThreshold, e.TransiThresholdt));
        Assert.Equal(("2.0.1.100", (byte)3, "SN0000012345"), (bc.FwVersion, bc.HwVersion, bc.SerialNo));
        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, 250, DateTimeKind.Utc), bc.Value.Time);
        // every float of the "Value" object lands in the field of the same name ("U1.HalfRMS Max" -> U1.HalfRmsMax)
        foreach (var kv in spec.Values)
        {
            // Walks the dotted key one public instance field at a time, ignoring case and spaces,
            // so "U1.HalfRMS Max" reaches the field U1 and then HalfRmsMax.
            object o = bc.Value;
            foreach (string part in kv.Key.Split('.'))
                o = o.GetType().GetField(part.Replace(" ", ""), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).GetValue(o);
            // The comparison is exact: the reader must hand back the very float that was written.
            Assert.True(kv.Value == (float)o, kv.Key + ": " + o);
        }
    }

    [Fact]
    public void BifRulesBlankSerialZeroNominalAndRefusals()
    {
        var t = SnapshotGen.Write(_tmp, _stem, new SnapshotSpec { SerialNo = "", VoltNominal = 0 });
        var bc = Snapshot.ReadSnapshotBif(t.Bif);
        // A blank serial is read as "KR0000000000" and a zero nominal voltage as 220.
        Assert.Equal(("KR0000000000", 220f), (bc.SerialNo, bc.Setting.VoltNorminal));

        byte[] good = File.ReadAllBytes(t.Bif);
        byte[] bad = (byte[])good.Clone();
        bad[20] ^= 1;                                   // inside the CRC'd object
        File.WriteAllBytes(t.Bif, bad);
        Assert.Null(Snapshot.ReadSnapshotBif(t.Bif));
        bad = (byte[])good.Clone();
        // Writes the whole file length as the size prefix at the start, which claims more bytes
        // than follow it.
        BitConverter.GetBytes(good.Length).CopyTo(bad, 0);   // size prefix beyond the file
        File.WriteAllBytes(t.Bif, bad);
        Assert.Null(Snapshot.ReadSnapshotBif(t.Bif));
    }

    [Fact]
    public void BrowseImportsTheTrioIntoDataPathAndOpensIt()
    {
        var t = SnapshotGen.Write(_tmp, _stem);
        var list = _form.SnapshotListDock;
        string browse = PQA_PC.Properties.Resources.LogListDock_LogListDock_Browse___;

        // Importing the same file twice checks the name-clash rule as well as the copy.
        for (int n = 1; n <= 2; n++)
        {
            using (var modal = new RecordModal(fileName: t.Bif))
            {
                Ui.Click(list, "toolStrip1", browse);
                RecordModal.Pump();
                Assert.Empty(modal.Messages);
            }
            string stem = n == 1 ? _stem : _stem + " (2)";   // a second import of the same name gets " (2)"
            foreach (string ext in new[] { ".bif", ".bin", ".bmp" })
                Assert.Equal(File.ReadAllBytes(Path.ChangeExtension(t.Bif, ext)), File.ReadAllBytes(Path.Combine(SnapDir, stem + ext)));
            var dock = _form.SnapshotDock;
            Assert.NotNull(dock);
            Assert.Contains(dock, _form.dockPanel1.Contents);
            Assert.Equal(t.Spec.SerialNo, dock.Bc.SerialNo);
            // The private _bifPath shows that the window opened the copy in SnapDir, not the
            // source file.
            Assert.Equal(Path.Combine(SnapDir, stem + ".bif"), Ui.Get<string>(dock, "_bifPath"));
        }
    }

    [Fact]
    public void MeterGridShowsTheBifValues()
    {
        // With units turned off, the cells hold bare numbers with an optional "k", which Near can
        // parse.
        Program.Settings["snapshot"]["MeterShowUnit"] = false;
        var t = SnapshotGen.Write(_tmp, _stem);
        var grid = Ui.Get<DataGridView>(View<SnapshotMeter>(Open(t)), "dataGridView1");
        // Rows are keyed by their name in column 1; columns 2 to 6 are L1, L2, L3, N and total,
        // taken as formatted and trimmed text.
        var shown = grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells[1].Value,
            r => Enumerable.Range(2, 5).Select(c => ((string)r.Cells[c].FormattedValue).Trim()).ToArray());

        // row -> L1, L2, L3, N, total: the .bif's "Value" entries ("" = no value, shown as "----")
        string[] Ch(string k, bool n = false, string total = "") => new[] { "1", "2", "3" }.Select(i => k[0] + i + k.Substring(1))
            .Concat(new[] { n ? "IN" + k.Substring(1) : "", total }).ToArray();
        // For example, Ch("I.RMS", true, "IAvg") gives I1.RMS, I2.RMS, I3.RMS, IN.RMS, IAvg.
        var expect = new Dictionary<string, string[]>
        {
            ["Voltage(L-N)"] = Ch("U.RMS", total: "UPhaseAvg"),
            ["Voltage(L-L)"] = new[] { "U12.RMS", "U23.RMS", "U31.RMS", "", "ULineAvg" },
            ["Current"] = Ch("I.RMS", true, "IAvg"),
            ["V Peak+(L-N)"] = Ch("U.Max"),
            ["A Peak-"] = Ch("I.Min", true),
            ["A Crest Factor"] = Ch("I.CF", true),
            ["Active Power"] = Ch("P.P", total: "PSum.P"),
            ["Reactive Power"] = Ch("P.Q", total: "PSum.Q"),
            ["DPF"] = Ch("P.DPF", total: "PSum.DPF"),
            ["Frequency"] = new[] { "Freq", "", "", "", "" },
            ["k-Factor"] = new[] { "KF1", "KF2", "KF3", "", "" },
            ["V THD-r"] = Ch("U.THDr"),
            ["A THD-f"] = Ch("I.THDf"),
            ["V Unbalance0"] = new[] { "", "", "", "", "Uunb0" },
        };
        foreach (var row in expect)
            for (int c = 0; c < 5; c++)
            {
                string cell = shown[row.Key][c], key = row.Value[c];
                if (key == "") Assert.True(cell == "----", $"{row.Key}[{c}] = {cell}");
                else Assert.True(Near(cell, t.Spec.Values[key]), $"{row.Key}[{c}] = {cell}, {key} = {t.Spec.Values[key]}");
            }
    }

    /// <summary>A shown number ("01.20k", "49.875") equals value to within half its last digit.</summary>
    static bool Near(string shown, float value)
    {
        // For "01.20k": mult is 1000, num is "01.20", dot is 2 and the length is 5, so unit is
        // 10^(2-5+1)*1000 = 10. For "49.875" unit is 0.001, and a number without a dot gets unit
        // 1. The 0.5001 factor leaves room for float rounding at exactly half a digit.
        double mult = shown.EndsWith("k") ? 1000 : 1;
        string num = shown.TrimEnd('k');
        int dot = num.IndexOf('.');
        double unit = Math.Pow(10, dot < 0 ? 0 : dot - num.Length + 1) * mult;
        return double.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)
            && Math.Abs(d * mult - value) <= unit * 0.5001;
    }

    [Fact]
    public void HarmonicsCsvHoldsTheBinHarmonics()
    {
        var snap = Program.Settings["snapshot"];
        // These settings put a % column and a phase column for each of U1 to I3 into the export,
        // with percentages taken of the fundamental.
        foreach (var k in new[] { "ShowPercent", "ShowPhase", "ShowVolt", "ShowAmpere", "ShowL1", "ShowL2", "ShowL3" }) snap[k] = true;
        foreach (var k in new[] { "ShowVal", "ShowOddOnly" }) snap[k] = false;
        snap["PercentageMode"] = "Fundamental";
        snap["HarmonicsMode"] = "Harmonics";
        var t = SnapshotGen.Write(_tmp, _stem);
        var harm = View<SnapshotHarmonics>(Open(t));
        string csv = Path.Combine(_tmp, "harm.csv");

        using (new RecordModal(fileName: csv))
            Ui.Get<ToolStripButton>(harm, "toolStripButton2").PerformClick();

        var lines = File.ReadAllLines(csv).Select(l => l.Split(',')).ToList();
        var col = lines[0].Select((h, i) => (h, i)).ToDictionary(x => x.h, x => x.i);
        var row = lines.Skip(1).ToDictionary(l => l[0]);
        string[] chans = { "U1", "U2", "U3", "I1", "I2", "I3" };
        for (int c = 0; c < 6; c++)
        {
            for (int h = 0; h <= 50; h++)
            {
                // Order 0 is labelled "DC"; the other orders use two digits, as in "05".
                var r = row[h == 0 ? "DC" : h.ToString("00")];
                // The percentage is harmonic over fundamental times 100, so 11.5 against 230 gives
                // "5.00".
                Assert.Equal((t.Spec.Harm[c][h] / t.Spec.Harm[c][1] * 100).ToString("0.00"), r[col[chans[c] + " %"]]);
                Assert.Equal(t.Spec.Angle[c][h].ToString("0.0"), r[col[chans[c] + " Phase °"]]);
            }
            Assert.Equal(t.Spec.Values[chans[c] + ".THDr"].ToString("0.00"), row["THD-r"][col[chans[c] + " %"]]);
        }
    }

    [Theory]
    [InlineData(512)]
    [InlineData(586)]
    public void WavePlotHoldsTheSamplesScaledByTheBifRatios(int samples)
    {
        // amps shown to 0.001 (clamp 10 A), volts to 0.01: each channel keeps its own resolution
        var t = SnapshotGen.Write(_tmp, _stem, new SnapshotSpec { Samples = samples, AmpsRatio = 0.125f, ClampRange = 10 });
        var wave = View<SnapshotWave>(Open(t));

        // Scatter plots from both subplots are keyed by legend text; ToDictionary throws if two of
        // them share a legend.
        var series = new[] { 0, 1 }.SelectMany(p => ScottPlot.IMultiplotExtensions.GetPlot(wave.chart.Multiplot, p).GetPlottables()
            .OfType<ScottPlot.Plottables.Scatter>().Select(s => (p, s))).ToDictionary(x => x.s.LegendText);
        var names = new[] { "U1", "U2", "U3", "IN", "I1", "I2", "I3" };
        Assert.Equal(names.OrderBy(n => n), series.Keys.OrderBy(n => n));
        for (int j = 0; j < names.Length; j++)
        {
            int ch = j + 1;   // wave slots UN,U1,U2,U3,IN,I1,I2,I3
            var (plot, sc) = series[names[j]];
            // U1 to U3 sit on plot 0, and IN and I1 to I3 on plot 1.
            Assert.Equal(j < 3 ? 0 : 1, plot);
            var pts = sc.Data.GetScatterPoints();
            Assert.Equal(samples, pts.Count);
            // X is in ms at 11718.75 samples per second, so the 512th sample lies at
            // 511*1000/11718.75 ≈ 43.6053.
            Assert.Equal((samples - 1) * 1000 / 11718.75, pts[samples - 1].X, 4);
            for (int i = 0; i < samples; i++)
                Assert.True(t.Spec.Scaled(ch, i) == pts[i].Y, $"{names[j]}[{i}] {pts[i].Y} != {t.Spec.Scaled(ch, i)}");
        }
    }

    [Fact]
    public void RenameAndDeleteMoveTheThreeFilesTogether()
    {
        // Written straight into SnapDir so that Select can find it in the refreshed list.
        var t = SnapshotGen.Write(SnapDir, _stem);
        var list = _form.SnapshotListDock;
        string renamed = _stem + "_new";
        // Kept so the renamed .bin can be checked for unchanged content.
        byte[] bin = File.ReadAllBytes(t.Bin);

        Select(list, t.Bif);
        // RecordModal types renamed into the rename box.
        using (new RecordModal(rename: renamed))
            Ui.Click(list, "toolStrip2", PQA_PC.Properties.Resources.LogListDock_Rename);
        foreach (string ext in new[] { ".bif", ".bin", ".bmp" })
        {
            Assert.False(File.Exists(Path.Combine(SnapDir, _stem + ext)), _stem + ext);
            Assert.True(File.Exists(Path.Combine(SnapDir, renamed + ext)), renamed + ext);
        }
        Assert.Equal(bin, File.ReadAllBytes(Path.Combine(SnapDir, renamed + ".bin")));

        Select(list, Path.Combine(SnapDir, renamed + ".bif"));
        // The confirmation is answered Yes, and it must be the only message shown.
        using (var modal = new RecordModal(answer: DialogResult.Yes))
        {
            Ui.Click(list, "toolStrip2", PQA_PC.Properties.Resources.LogListDock_LogListDock_Delete);
            Assert.Equal(new[] { PQA_PC.Properties.Resources.LogListDock_button3_Click_Are_you_sure_you_want_to_delete_ }, modal.Messages);
        }
        // No file with the new stem and any extension may remain after the delete.
        Assert.Empty(Directory.GetFiles(SnapDir, renamed + ".*"));
    }

    [Theory]
    [InlineData(13320 - 4, 1)]     // length must be 13320 or 14504
    [InlineData(13320 + 4, 1)]
    [InlineData(100, 3)]           // a byte of each CRC'd section: tag, buffer, harmonics, wave
    [InlineData(128 + 500, 3)]
    [InlineData(1024 + 2000, 3)]
    [InlineData(5120 + 5000, 3)]
    public void BinOfWrongLengthOrCrcIsRefused(int at, int code)
    {
        // The generated .bin is one of the two accepted lengths, so each case breaks exactly one
        // rule. The return code is 1 for a wrong length and 3 for a failed CRC.
        byte[] bin = SnapshotGen.BinBytes(new SnapshotSpec());
        if (code == 1) Array.Resize(ref bin, at);
        else bin[at] ^= 0x40;
        var bc = new SnapshotData();

        Assert.Equal(code, Snapshot.ReadSnapshotBin(new MemoryStream(bin), bc));
        // After a refusal the data object still holds its initial 512-sample zero waves and zero
        // harmonics.
        Assert.All(bc.Wave, w => Assert.True(w.Count == 512 && w.All(v => v == 0)));
        Assert.All(bc.MetChHarm, h => Assert.True(h.Harmonis.All(v => v == 0)));
    }

    [Theory]
    [InlineData(".bmp")]
    [InlineData(".bin")]
    public void TrioLackingAFileIsRefusedWithTheCodesMessage(string missing)
    {
        var t = SnapshotGen.Write(SnapDir, _stem);
        // One file of the trio is removed, so only the other two remain.
        File.Delete(Path.ChangeExtension(t.Bif, missing));
        var list = _form.SnapshotListDock;
        var before = _form.SnapshotDock;

        list.RefreshLocalList();
        // The refreshed list must leave out the incomplete trio.
        Assert.DoesNotContain(_form.comm.SnapshotListLocal, i => (string)i.Tag == t.Bif);

        using (var modal = new RecordModal())
        {
            // Opening it directly must still show the missing-files message and keep the current
            // window.
            list.OpenSnapshotLocal(t.Bif);
            Assert.Equal(new[] { NoFiles }, modal.Messages);
        }
        Assert.Same(before, _form.SnapshotDock);

        // Browsing an incomplete source must refuse it before anything is copied into SnapDir.
        var src = SnapshotGen.Write(_tmp, _stem + "_src");
        File.Delete(Path.ChangeExtension(src.Bif, missing));
        using (var modal = new RecordModal(fileName: src.Bif))
        {
            Ui.Click(list, "toolStrip1", PQA_PC.Properties.Resources.LogListDock_LogListDock_Browse___);
            RecordModal.Pump();
            Assert.Equal(new[] { NoFiles }, modal.Messages);
        }
        Assert.Empty(Directory.GetFiles(SnapDir, _stem + "_src*"));
        Assert.Same(before, _form.SnapshotDock);
    }

    // --- helpers ---

    /// <summary>Opens a trio as the list's Load does and returns the snapshot window.</summary>
    SnapshotDock Open(SnapshotTrio t)
    {
        using (var modal = new RecordModal())
        {
            _form.SnapshotListDock.OpenSnapshotLocal(t.Bif);
            RecordModal.Pump();
            Assert.Empty(modal.Messages);
        }
        return _form.SnapshotDock;
    }

    /// <summary>
    /// Single throws unless the dock holds exactly one view of type T.
    /// </summary>
    static T View<T>(SnapshotDock dock) => Ui.Contents(dock).OfType<T>().Single();

    static void Select(SnapshotListDock list, string bif)
    {
        list.RefreshLocalList();
        var box = Ui.Get<ListBox>(list, "listBoxSnapshotLocal");
        // List items carry the full .bif path in Tag; Single requires exactly one match.
        box.SelectedItem = box.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == bif);
    }
}
