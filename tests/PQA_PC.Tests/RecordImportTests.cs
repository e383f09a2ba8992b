/*
 * Builds card records with RecordGen, runs the program's own import on them and reads the
 * resulting .tpr back through LogFileReader and RecordData. Every test goes through the same path:
 * write the record under Card, call LogImport on a pool thread, then look for the .tpr under
 * DataPath\LOG by the record's TprName. Record and session names get a random suffix because Card
 * and the LOG folder are shared by every test, and ReportTests imports through the same helpers.
 * Error cases check both parts of the result: the returned message and whether a .tpr exists.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PQA_PC;
using Xunit;

/// <summary>
/// Importing a card record into its .tpr (RemoteListDock.LogImport) and reading it back the way the
/// record window does (LogFileReader, RecordData).
/// </summary>
public class RecordImportTests
{
    /// <summary>
    /// TestEnv.Init runs first so that TestEnv.Root is set before the path is combined.
    /// </summary>
    internal static string Card { get { TestEnv.Init(); return Path.Combine(TestEnv.Root, "card"); } }

    /// <summary>Imports with the program's own import, off the UI thread as the record list runs it, and
    /// returns the .tpr it wrote.</summary>
    internal static string Import(RecordGen.Record r)
    {
        TestEnv.Init();
        // GetResult blocks the test thread until LogImport finishes on the pool thread; its string
        // result is null on success, otherwise the error text.
        var err = Task.Run(() => RemoteListDock.LogImport(r.Inp)).GetAwaiter().GetResult();
        // The error text doubles as the assertion message, so a failing import shows why it
        // failed.
        Assert.True(err == null, err);
        var tpr = Path.Combine(TestEnv.DataPath, "LOG", r.TprName);
        Assert.True(File.Exists(tpr), tpr);
        return tpr;
    }

    /// <summary>
    /// Appends the first six hex digits of a new GUID, so "A" becomes "A" plus six characters and
    /// repeated runs don't collide in the shared folders.
    /// </summary>
    static string Unique(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 6);

    [Fact]
    public void ImportKeepsEveryColumnOfTheV12LayoutWithItsOwnValues()
    {
        var r = RecordGen.Write(Card, Unique("A"), count: 12, session: Unique("all"));
        var tpr = Import(r);
        // The setting comes from the snapshot .bif that RecordGen writes beside the record; if
        // that read fails, ?. passes null on to the reader.
        var setting = Snapshot.ReadSnapshotBif(Path.Combine(r.Folder, r.Name + ".bif"))?.Setting;
        var cache = new ConcurrentBag<SeriesData>();
        // UseHarmValue is static program state, so the old value is saved here and restored in the
        // finally block for later tests.
        bool harm = Program.UseHarmValue;
        Program.UseHarmValue = true;   // absolute harmonic values, as the harmonics setting shows them
        try
        {
            var times = LogFileReader.GetTimeData(tpr, "inp");
            Assert.Equal(Enumerable.Range(0, r.Count).Select(r.Time), times);
            // The harmonics and interharmonics tables must carry the same time axis as the main
            // table.
            Assert.Equal(times, LogFileReader.GetTimeData(tpr, "inh"));
            Assert.Equal(times, LogFileReader.GetTimeData(tpr, "iih"));
            // Column indices follow the generator's layout: the INP columns from 0, then the
            // harmonics block from InhFirst, then the interharmonics from IihFirst.
            var columns = Enumerable.Range(0, RecordGen.InpColumns)
                .Concat(Enumerable.Range(RecordGen.InhFirst, RecordGen.InhColumns))
                .Concat(Enumerable.Range(RecordGen.IihFirst, RecordGen.IihColumns));
            foreach (int c in columns)
            {
                var data = LogFileReader.RecordGetSeriseData(cache, tpr, (ChartSeries)c, setting, null);
                // The message shows the first three values read, which makes a shifted column easy
                // to spot.
                Assert.True(Enumerable.Range(0, r.Count).Select(i => r.Value(c, i)).SequenceEqual(data), $"column {c} ({(ChartSeries)c}) reads {string.Join(",", data.Take(3))}");
            }
        }
        finally { Program.UseHarmValue = harm; }
        var rd = new RecordData(tpr);
        Assert.True(rd.IsIncludeHarm && rd.IsIncludeIntHarm);
        Assert.Equal(new[] { "IN 7 U1 Dip", "OUT 8 U1 Dip", "IN 9 U2 Swell" }, rd.RecEvents.Select(e => $"{e.InOut.ToString().ToUpper()} {e.Index} {e.Line} {e.Type}"));
        Assert.Equal(r.Events.Select(e => e.Time), rd.RecEvents.Select(e => e.Time));
        Assert.Equal(new[] { true, false, false }, rd.RecEvents.Select(e => e.Wave && e.Rms));
    }

    [Fact]
    public void ImportSkipsRecordsWithABadCrcAndStopsAtTheSixthInARow()
    {
        // 3 alone is skipped; 10..15 are six in a row: 10..14 are skipped and 15 ends the import
        var r = RecordGen.Write(Card, Unique("C"), count: 20, badCrc: new[] { 3, 10, 11, 12, 13, 14, 15 }, harmonics: false, session: Unique("crc"));
        var tpr = Import(r);
        // Record 3 and records 10 to 19 are absent: 10 to 14 are skipped, 15 ends the import, and
        // 16 to 19 are never read even though their CRCs are good.
        var kept = new[] { 0, 1, 2, 4, 5, 6, 7, 8, 9 };
        Assert.Equal(kept.Select(r.Time), LogFileReader.GetTimeData(tpr, "inp"));
        Assert.Equal(kept.Select(i => r.Value((int)ChartSeries.U1Rms_Avg, i)), LogFileReader.GetSeriseData2(tpr, ChartSeries.U1Rms_Avg));
    }

    [Fact]
    public void RecordHeaderCrcIsCheckedByTheReaderAndTheImport()
    {
        var r = RecordGen.Write(Card, Unique("H"), count: 2, harmonics: false, events: false, snapshot: false, session: Unique("hdr"));
        // With its last argument true, Header builds a header with a valid CRC; the tuple below
        // comes from the generator's defaults (3P4W, 60 s).
        var info = LogFileReader.ExtractRecordInfo(RecordGen.Header(r, "INP", true));
        Assert.Equal((r.Session, r.Serial, ConnMode._3P4W, 60u, r.Time(0)), (info.SessionName, info.DevSerial, info.Conn, info.IntervalSec, info.StarTime));
        Assert.Null(LogFileReader.ExtractRecordInfo(RecordGen.Header(r, "INP", false)));

        // A record whose header CRC is bad must make the import fail, and the error must name the
        // .inp file.
        r = RecordGen.Write(Card, Unique("H"), count: 2, headerCrcOk: false, harmonics: false, events: false, snapshot: false, session: Unique("hdr"));
        var err = Task.Run(() => RemoteListDock.LogImport(r.Inp)).GetAwaiter().GetResult();
        Assert.StartsWith(r.Name + ".inp: ", err);
        Assert.False(File.Exists(Path.Combine(TestEnv.DataPath, "LOG", r.TprName)));
    }

    [Theory]
    [InlineData(1, 2, true)]
    [InlineData(1, 4, true)]
    [InlineData(1, 5, false)]
    [InlineData(2, 0, false)]
    public void ImportAcceptsVersionsUpTo104(int major, int minor, bool accepted)
    {
        // Cases 1.2 and 1.4 are accepted, while 1.5 and 2.0 are refused and leave no .tpr.
        var r = RecordGen.Write(Card, Unique("V"), count: 4, major: (ushort)major, minor: (ushort)minor, harmonics: false, events: false, session: Unique("ver"));
        var err = Task.Run(() => RemoteListDock.LogImport(r.Inp)).GetAwaiter().GetResult();
        var tpr = Path.Combine(TestEnv.DataPath, "LOG", r.TprName);
        Assert.Equal(accepted, err == null);
        Assert.Equal(accepted, File.Exists(tpr));
        if (accepted)
            Assert.Equal(Enumerable.Range(0, r.Count).Select(i => r.Value((int)ChartSeries.U1Rms_Avg, i)), LogFileReader.GetSeriseData2(tpr, ChartSeries.U1Rms_Avg));
        if (accepted && minor >= 4)   // the signalling voltages come from their own fields at the payload's end
            foreach (var (k, s) in new[] { (0, ChartSeries.MsV1_U1), (1, ChartSeries.MsV2_U1) })
                Assert.Equal(Enumerable.Range(0, r.Count).Select(i => RecordGen.TailValue(k, i)), LogFileReader.GetSeriseData2(tpr, s));
    }

    /// <summary>Opening a record drops (and deletes from the file) the series its wiring cannot have.</summary>
    [Theory]
    [InlineData(ConnMode._3P4W, ChartSeries.U12HRms_Avg, ChartSeries.U1HRms_Avg)]
    [InlineData(ConnMode._3P3W, ChartSeries.U1HRms_Avg, ChartSeries.U12HRms_Avg)]
    [InlineData(ConnMode._3P3W, ChartSeries.INRms_Avg, ChartSeries.I1Rms_Avg)]
    [InlineData(ConnMode._1P2W, ChartSeries.U2Rms_Avg, ChartSeries.U1Rms_Avg)]
    [InlineData(ConnMode._1P2W, ChartSeries.Harm_U2_05_Avg, ChartSeries.Harm_U1_05_Avg)]
    [InlineData(ConnMode._1P3W, ChartSeries.U3Rms_Avg, ChartSeries.U2Rms_Avg)]
    public void OpeningARecordPrunesTheSeriesItsWiringCannotHave(ConnMode conn, ChartSeries dropped, ChartSeries kept)
    {
        // Harmonic columns are only generated when the dropped series is a harmonic one (at or
        // after Harm_U1_00_Min), so that it exists in the file before the record is opened.
        var r = RecordGen.Write(Card, Unique("W"), count: 3, conn: conn, harmonics: dropped >= ChartSeries.Harm_U1_00_Min, events: false, snapshot: false, session: Unique("wire"));
        var tpr = Import(r);
        // Before RecordData opens the file, the series still holds data; the later asserts show
        // that opening removed it from the .tpr itself.
        Assert.NotEmpty(LogFileReader.GetSeriseData2(tpr, dropped));
        var rd = new RecordData(tpr);
        Assert.Equal(conn, rd.RecInfo.Conn);
        Assert.DoesNotContain(dropped, rd.DispSeries);
        Assert.Contains(kept, rd.DispSeries);
        Assert.Empty(LogFileReader.GetSeriseData2(tpr, dropped));
        Assert.NotEmpty(LogFileReader.GetSeriseData2(tpr, kept));
    }
}
