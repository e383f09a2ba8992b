/*
 * Builds the figures, pass flags and chart images of a power-quality report for the time window of
 * a RecordDock. The constructor does all the work in one pass. It reads client details from an XML
 * blob in the record's LiteDB file and derives frequency and voltage limits from the recording
 * settings. It then loads each stored series, keeps the points between StartDateTime and
 * EndDateTime, optionally averages them into buckets, and reduces them with Percentile, Min or Max
 * into public fields. Recorded events are tallied into the Interrupt, Dip and Swell tables, and
 * charts are rendered on the UI thread by GetChartImage and kept as prefixed base64 strings.
 */
using ClosedXML.Excel;
using Deedle;
using LiteDB;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Color = System.Drawing.Color;

using w = MigraDocCore.DocumentObjectModel;
using pdf = MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Tables;


namespace PQA_PC
{
    /// <summary>
    /// Results are plain public fields filled once by the constructor; nothing here recalculates
    /// them later, so a different window needs a new instance.
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// Supplies the record data, the time window and the UI thread; GetChartImageStr passes it
        /// on to GetChartImage.
        /// </summary>
        public RecordDock _recordDock;

        /// <summary>
        /// Percent limits indexed the same way as the second index of HarmPer; the harmonic check
        /// reads only indexes 0 to 25.
        /// </summary>
        public readonly float[] HarmLimit = { 100, 100, 2, 5, 1, 6, 0.5f, 5, 0.5f, 1.5f, 0.5f, 3.5f, 0.5f, 3, 0.5f, 0.5f, 0.5f, 2, 0.5f, 1.5f, 0.5f, 0.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f };

        public string ClientAddress1;
        public string ClientAddress2;
        public string ClientCompany;
        public string ClientEmail;
        public string ClientName;
        public string ClientPhone;
        public int[,] Dip;
        public int DipAll;
        public double Freq;
        public double Freq00_5;
        public double Freq99_5;
        public double FreqLimit100Max;
        public double FreqLimit100Min;
        public double FreqLimit99_5Max;
        public double FreqLimit99_5Min;
        public double FreqMax;
        public double FreqMin;
        public bool FreqPass100;
        public bool FreqPass99_5;
        /// <summary>
        /// Per phase (0 to 2) and harmonic index (0 to 25); entries left unvisited after an empty
        /// series keep the default false.
        /// </summary>
        public bool[,] HarmPass;
        public bool HarmPassAll;
        /// <summary>
        /// 95th-percentile harmonic level as a percentage of vn, per phase and index.
        /// </summary>
        public double[,] HarmPer;
        public string ImgFreq;
        public string ImgH1;
        public string ImgH2;
        public string ImgH3;
        public string ImgIH1;
        public string ImgIH2;
        public string ImgIH3;
        public string ImgPlt1;
        public string ImgPlt2;
        public string ImgPlt3;
        public string ImgStr;
        public string ImgUunb;
        public string ImgVoltL1;
        public string ImgVoltL2;
        public string ImgVoltL3;
        public int[] Interrupt;
        public int InterruptlAll;
        public double[,] IntHarmAvgPer;
        public double[,] IntHarmMaxPer;
        public double[,] IntHarmPer;
        public double PltL1;
        public double PltL2;
        public double PltL3;
        public bool PltPass;
        public int[,] Swell;
        public int SwellAll;
        public double Uunb;
        public bool UunbPass;
        public double VL1Max100;
        public double VL1Max95;
        public double VL1Min100;
        public double VL1Min95;
        public double VL2Max100;
        public double VL2Max95;
        public double VL2Min100;
        public double VL2Min95;
        public double VL3Max100;
        public double VL3Max95;
        public double VL3Min100;
        public double VL3Min95;
        public double VLimit100Max;
        public double VLimit100Min;
        public double VLimit95Max;
        public double VLimit95Min;
        /// <summary>
        /// Nominal voltage scaled by the Pt setting; every voltage limit and every percentage in
        /// this class is relative to it.
        /// </summary>
        public double vn;
        public bool VPass100;
        public bool VPass95;

        /// <summary>
        /// The optional wait-window argument only receives progress text; when it is null the work
        /// runs the same, just without messages.
        /// </summary>
        public ReportData(RecordDock recordDock, WaitWindowEventArgs e = null)
        {
            if (e != null) e.Window.Message = "Preparing document content...";

            this._recordDock = recordDock;
            var setting = recordDock.RecordData.RecSnapshot.Setting;
            var dir = recordDock.RecordData.DataDir;
            var dbPath = recordDock.RecordData.DbPath;
            var info = recordDock.RecordData.RecInfo;
            var sdt = recordDock.StartDateTime;
            var edt = recordDock.EndDateTime;

            // The recording interval drives chart resampling and the frequency statistics, while
            // the fixed bucket below drives the other averaged statistics.
            var calcResample = info.IntervalSec;
            var calcResampleSec = 600; //10분(600초)

            #region 고객정보
            // Empty strings are the fallback when the database holds no "xml" entry or an element
            // is absent.
            ClientName = "";
            ClientCompany = "";
            ClientAddress1 = "";
            ClientAddress2 = "";
            ClientPhone = "";
            ClientEmail = "";

            try
            {
                var xd = new XmlDocument();
                // Opened read-only, so reading client details cannot alter the record file.
                using (var database = new LiteDatabase("Filename=" + _recordDock.RecordData.DbPath + ";ReadOnly=true"))
                    if (database.FileStorage.Exists("xml"))
                        using (var stream = database.FileStorage.OpenRead("xml"))
                        {
                            xd.Load(stream);

                            // Only direct children of the root are matched, by exact element name;
                            // unknown names are ignored and a repeated name keeps its last value.
                            foreach (XmlNode node in xd.DocumentElement.ChildNodes)
                                switch (node.Name)
                                {
                                    case "Name":
                                        ClientName = node.InnerText;
                                        break;
                                    case "Company":
                                        ClientCompany = node.InnerText;
                                        break;
                                    case "Address1":
                                        ClientAddress1 = node.InnerText;
                                        break;
                                    case "Address2":
                                        ClientAddress2 = node.InnerText;
                                        break;
                                    case "Phone":
                                        ClientPhone = node.InnerText;
                                        break;
                                    case "E-mail":
                                        ClientEmail = node.InnerText;
                                        break;
                                }
                        }
            }
            catch (IOException ioex)
            {
                // Only I/O failures are caught; any client fields already read stay set and the
                // rest remain empty.
                Console.WriteLine(ioex.ToString());
            }

            #endregion

            #region Freq, Limit, Volt, Limit
            Freq = setting.FreqMode;
            // With a FreqMode of 50 the 99.5% band is 49.5 to 50.5 and the 100% band is 47 to 52;
            // with 60 it is 59.4 to 60.6 and 56.4 to 62.4.
            FreqLimit99_5Max = Math.Round(Freq * 1.01, 2);
            FreqLimit99_5Min = Math.Round(Freq * 0.99, 2);
            FreqLimit100Max = Math.Round(Freq * 1.04, 2);
            FreqLimit100Min = Math.Round(Freq * 0.94, 2);

            // For example a nominal 220 with Pt 1 gives vn 220, a 95% band of 198 to 242 and a
            // 100% band of 187 to 242.
            vn = setting.VoltNorminal * setting.Pt;
            VLimit95Max = vn * 1.1;
            VLimit95Min = vn * 0.9;
            VLimit100Max = vn * 1.1;
            VLimit100Min = vn * 0.85;

            // First index is the phase (0 to 2), second the harmonic index (0 to 25).
            HarmPer = new double[3, 26];
            HarmPass = new bool[3, 26];
            HarmPassAll = true;
            IntHarmPer = new double[3, 26];
            IntHarmAvgPer = new double[3, 26];
            IntHarmMaxPer = new double[3, 26];
            Interrupt = new int[2]; //0 ~ 2second, 2second~
            Dip = new int[5, 5]; // duration(10ms ~ 200ms, 200ms~500ms, 500ms ~ 1second, 1 second ~ 5 second, 5second~1min) x residual volt(80%~90%, 70%~80%, 40%~70%, 5%~40%, 0%~5%)
            Swell = new int[3, 2]; //duration(10ms~500ms, 500ms~5second, 5second~) x magnitude(1.1~1.2, 1.2~)

            var wave = recordDock.InpTimeSeries;
            var wave2 = recordDock.InhTimeSeries;
            var wave3 = recordDock.IihTimeSeries;
            #endregion

            #region 고조파각차수별 95%확률값 구하기
            if (e != null) e.Window.Message = "Preparing document content... (harmonics)";
            // Counts both failed orders and phases whose data ran out; any nonzero total clears
            // HarmPassAll.
            var cnt = 0;
            for (var i = 0; i < 3; i++)
            {
                var seriesType = ChartSeries.Harm_U1_00_Avg;
                switch (i)
                {
                    case 0:
                        seriesType = ChartSeries.Harm_U1_00_Avg;
                        break;
                    case 1:
                        seriesType = ChartSeries.Harm_U2_00_Avg;
                        break;
                    case 2:
                        seriesType = ChartSeries.Harm_U3_00_Avg;
                        break;
                }

                for (var j = 0; j < 26; j++)
                {
                    // The series key advances by three enum steps per index j, starting from the
                    // phase's _00 member.
                    var data = LogFileReader.GetSeriseData(dbPath, seriesType + j * 3, setting, info, true);
                    // An empty series stops this phase: later indexes keep zero levels and false
                    // pass flags, and the phase counts as a failure.
                    if (data.Count == 0)
                    {
                        cnt++;
                        break;
                    }

                    // The key divides whole seconds since DateTime ticks zero by 600, so points
                    // fall into ten-minute buckets aligned to that epoch and each bucket becomes
                    // its mean.
                    var ser = new Series<DateTime, float>(wave2.Values, data).Where(x => x.Key >= sdt && x.Key <= edt)
                        .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
                    // Dividing by vn and multiplying by 100 turns the level into a percentage; an
                    // empty window gives 0 from Percentile.
                    HarmPer[i, j] = Percentile(ser.Values.ToArray(), 0.95f) / vn * 100 /* 퍼센트 단위로 변경 */;
                    // At or below the limit passes, so a value exactly equal to HarmLimit[j] is
                    // accepted.
                    HarmPass[i, j] = HarmPer[i, j] <= HarmLimit[j];
                    if (!HarmPass[i, j])
                        cnt++;
                }
            }

            if (cnt > 0) HarmPassAll = false;
            #endregion

            #region 간고조파각차수별
            if (e != null) e.Window.Message = "Preparing document content... (interharmonics)";
            for (var i = 0; i < 3; i++)
            {
                var seriesType = ChartSeries.IntHarm_U1_00_Avg;
                switch (i)
                {
                    case 0:
                        seriesType = ChartSeries.IntHarm_U1_00_Avg;
                        break;
                    case 1:
                        seriesType = ChartSeries.IntHarm_U2_00_Avg;
                        break;
                    case 2:
                        seriesType = ChartSeries.IntHarm_U3_00_Avg;
                        break;
                }

                for (var j = 0; j < 26; j++)
                {
                    var data = LogFileReader.GetSeriseData(dbPath, seriesType + j * 3, setting, info, true);
                    // Unlike the harmonic loop, running out of data here only stops the phase and
                    // does not affect any pass flag.
                    if (data.Count == 0)
                        break;

                    var ser = new Series<DateTime, float>(wave3.Values, data).Where(x => x.Key >= sdt && x.Key <= edt)
                        .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
                    IntHarmPer[i, j] = Percentile(ser.Values.ToArray(), 0.95f) / vn * 100 /* 퍼센트 단위로 변경 */;
                    // DefaultIfEmpty makes an empty window yield 0 instead of throwing in Average
                    // or Max.
                    IntHarmAvgPer[i, j] = ser.Values.DefaultIfEmpty().Average() / vn * 100;
                    IntHarmMaxPer[i, j] = ser.Values.DefaultIfEmpty().Max() / vn * 100;
                }
            }
            #endregion

            #region 주파수, Limit, DC 전압, Limit
            if (e != null) e.Window.Message = "Preparing document content... (statistics)";

            //주파수
            var dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.Freq10s_Avg, setting, info);
            // Frequency is bucketed by the recording interval rather than ten minutes, and Min and
            // Max below need at least one point in the window, since they throw on an empty
            // sequence.
            var sef = new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt)
              .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (recordDock.RecordData.RecInfo.IntervalSec), x => x.Values.Average());
            FreqMin = sef.Values.Min();
            FreqMax = sef.Values.Max();
            // The 0.5% and 99.5% points bound the central 99% of frequency values that the 99.5%
            // band is tested against.
            Freq00_5 = Percentile(sef.Values.ToArray(), 0.005f);
            Freq99_5 = Percentile(sef.Values.ToArray(), 0.995f);

            // Limits are cast to float before the strict comparisons, so a percentile exactly on a
            // limit fails.
            if ((float)FreqLimit99_5Max > Freq99_5 && (float)FreqLimit99_5Min < Freq00_5)
                FreqPass99_5 = true;
            else
                FreqPass99_5 = false;
            if ((float)FreqLimit100Max > FreqMax && (float)FreqLimit100Min < FreqMin)
                FreqPass100 = true;
            else
                FreqPass100 = false;

            //95%
            if (setting.ConnMode == ConnMode._3P3W || setting.ConnMode == ConnMode._3P3W2M)
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U12Rms_Avg, setting, info);
            else
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U1Rms_Avg, setting, info);

            // Three-wire connection modes use the line-to-line series (U12, U23, U31); other modes
            // use the phase series.
            sef = new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt)
                .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
            VL1Min100 = sef.Values.Min();
            VL1Max100 = sef.Values.Max();
            // The 5% and 95% points give the band holding 90% of the ten-minute averages, checked
            // against the 95% limits.
            VL1Min95 = Percentile(sef.Values.ToArray(), 0.05f);
            VL1Max95 = Percentile(sef.Values.ToArray(), 0.95f);

            if (setting.ConnMode == ConnMode._3P3W || setting.ConnMode == ConnMode._3P3W2M)
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U23Rms_Avg, setting, info);
            else
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U2Rms_Avg, setting, info);

            sef = new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt)
                .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
            VL2Min100 = sef.Values.Min();
            VL2Max100 = sef.Values.Max();
            VL2Min95 = Percentile(sef.Values.ToArray(), 0.05f);
            VL2Max95 = Percentile(sef.Values.ToArray(), 0.95f);

            if (setting.ConnMode == ConnMode._3P3W || setting.ConnMode == ConnMode._3P3W2M)
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U31Rms_Avg, setting, info);
            else
                dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.U3Rms_Avg, setting, info);

            sef = new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt)
                .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
            VL3Min100 = sef.Values.Min();
            VL3Max100 = sef.Values.Max();
            VL3Min95 = Percentile(sef.Values.ToArray(), 0.05f);
            VL3Max95 = Percentile(sef.Values.ToArray(), 0.95f);

            // All three lines must lie strictly inside the band; one value touching a limit fails
            // the whole check.
            if (VLimit100Max > VL1Max100 && VLimit100Min < VL1Min100 && VLimit100Max > VL2Max100 && VLimit100Min < VL2Min100 && VLimit100Max > VL3Max100 && VLimit100Min < VL3Min100)
                VPass100 = true;
            else
                VPass100 = false;
            if (VLimit95Max > VL1Max95 && VLimit95Min < VL1Min95 && VLimit95Max > VL2Max95 && VLimit95Min < VL2Min95 && VLimit95Max > VL3Max95 && VLimit95Min < VL3Min95)
                VPass95 = true;
            else
                VPass95 = false;
            #endregion

            #region Plt
            dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.Plt1_Avg, setting, info);
            // Flicker uses the raw stored values inside sdt–edt, with no resampling.
            PltL1 = Percentile(new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt).Values.ToArray(), 0.95f);

            dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.Plt2_Avg, setting, info);
            PltL2 = Percentile(new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt).Values.ToArray(), 0.95f);

            dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.Plt3_Avg, setting, info);
            PltL3 = Percentile(new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt).Values.ToArray(), 0.95f);

            // Each phase's 95th-percentile Plt must be at most 1 for the flicker check to pass.
            if (PltL1 <= 1 && PltL2 <= 1 && PltL3 <= 1)
                PltPass = true;
            else
                PltPass = false;
            #endregion

            #region Uunb
            dataf = LogFileReader.GetSeriseData(dbPath, ChartSeries.UUnb_Avg, setting, info);
            sef = new Series<DateTime, float>(wave.Values, dataf).Where(x => x.Key >= sdt && x.Key <= edt)
                .ResampleEquivalence(x => (x.Ticks / TimeSpan.TicksPerSecond) / (calcResampleSec), x => x.Values.Average());
            Uunb = Percentile(sef.Values.ToArray(), 0.95f);

            // The 95th percentile of ten-minute unbalance must be at most 2 to pass.
            if (Uunb <= 2)
                UunbPass = true;
            else
                UunbPass = false;
            #endregion

            #region 전압변동(순시flicker)
            if (e != null) e.Window.Message = "Preparing document content... (event)";
            foreach (var recInfo in _recordDock.RecordData.RecEvents)
            {
                // Only Out entries are tallied, so each event is counted once, with the Period and
                // Worst it carries.
                if (recInfo.InOut != LogEventInOut.Out)
                    continue;

                // The whole duration in milliseconds picks the duration row.
                var duration = (int)recInfo.Period.TotalMilliseconds;
                // Worst relative to vn; a Worst of 150 against vn 220 gives about 68.2%.
                var percent = recInfo.Worst / vn * 100;
                var row = 0;
                int col;
                switch (recInfo.Type)
                {
                    case LogEventType.Interrupt:
                        // Interrupts are split only by duration: up to and including 2000 ms goes
                        // to index 0, anything longer to index 1.
                        if (duration <= 2000)
                            Interrupt[0]++;
                        else
                            Interrupt[1]++;
                        InterruptlAll++;
                        break;
                    case LogEventType.Dip:
                        //0 : 10ms ~ 200ms
                        if (duration >= 10 && duration < 200) row = 0;
                        //1 : 200ms ~ 500ms
                        else if (duration >= 200 && duration < 500) row = 1;
                        //2 : 500ms ~ 1sec
                        else if (duration >= 500 && duration < 1000) row = 2;
                        //3 : 1sec ~ 5sec
                        else if (duration >= 1000 && duration < 5000) row = 3;
                        //4 : 5sec ~ 1min
                        else if (duration >= 5000 && duration < 60000) row = 4;
                        else continue;

                        //80~90 : 80% 이상 90 % 미만인지 여부
                        if (percent >= 80 && percent < 90) col = 0;
                        //70~80
                        else if (percent >= 70 && percent < 80) col = 1;
                        //40~70
                        else if (percent >= 40 && percent < 70) col = 2;
                        //5~40
                        else if (percent >= 5 && percent < 40) col = 3;
                        //0~5
                        else if (percent < 5) col = 4;
                        else continue;

                        // Example: a 350 ms dip at 68.2% lands in row 1, column 2. Dips shorter
                        // than 10 ms, 60 s or longer, or at 90% and above are skipped by the
                        // continue statements, which move on to the next event.
                        Dip[row, col]++;
                        DipAll++;
                        break;
                    case LogEventType.Swell:
                        //0 : 10 ms ~ 0.5sec
                        if (duration >= 10 && duration < 500)
                            row = 0;
                        //1 : 0.5 sec ~ 5sec
                        else if (duration >= 500 && duration < 5000)
                            row = 1;
                        //2 : 5 sec ~ 1min
                        else if (duration >= 5000 && duration < 60000)
                            row = 2;
                        else
                            continue;

                        // ~120
                        if (percent <= 120)
                            col = 0;
                        // 120~
                        else if (percent > 120)
                            col = 1;
                        else
                            continue;
                        // The magnitude split has no gap, so the last continue above is reached
                        // only when percent is NaN.
                        Swell[row, col]++;
                        SwellAll++;
                        break;
                }
            }
            #endregion

            #region chart-images

            if (e != null) e.Window.Message = "Preparing chart images...";

            // Min, max and average of phase 1 share one chart with automatic axis range; NaN
            // arguments leave range and grid to the chart.
            this.ImgStr = GetChartImageStr(new[] { ChartSeries.U1Rms_Max, ChartSeries.U1Rms_Min, ChartSeries.U1Rms_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgFreq = GetChartImageStr(new[] { ChartSeries.Freq_Avg }, null, FreqLimit100Min, FreqLimit100Max, double.NaN, calcResample);

            if (setting.ConnMode == ConnMode._3P3W || setting.ConnMode == ConnMode._3P3W2M)
            {
                this.ImgVoltL1 = GetChartImageStr(new[] { ChartSeries.U12Rms_Avg }, new[] { ColorTranslator.FromHtml("#000000") }, double.NaN, double.NaN, double.NaN, calcResample);
                this.ImgVoltL2 = GetChartImageStr(new[] { ChartSeries.U23Rms_Avg }, new[] { ColorTranslator.FromHtml("#f44336") }, double.NaN, double.NaN, double.NaN, calcResample);
                this.ImgVoltL3 = GetChartImageStr(new[] { ChartSeries.U31Rms_Avg }, new[] { ColorTranslator.FromHtml("#2196f3") }, double.NaN, double.NaN, double.NaN, calcResample);
            }
            else
            {
                this.ImgVoltL1 = GetChartImageStr(new[] { ChartSeries.U1Rms_Avg }, new[] { ColorTranslator.FromHtml("#000000") }, double.NaN, double.NaN, double.NaN, calcResample);
                this.ImgVoltL2 = GetChartImageStr(new[] { ChartSeries.U2Rms_Avg }, new[] { ColorTranslator.FromHtml("#f44336") }, double.NaN, double.NaN, double.NaN, calcResample);
                this.ImgVoltL3 = GetChartImageStr(new[] { ChartSeries.U3Rms_Avg }, new[] { ColorTranslator.FromHtml("#2196f3") }, double.NaN, double.NaN, double.NaN, calcResample);
            }

            // Flicker charts use a fixed 0 to 1 axis with 0.2 grid steps, matching the Plt pass
            // limit; unbalance uses 0 to 2.
            this.ImgPlt1 = GetChartImageStr(new[] { ChartSeries.Plt1_Avg }, new[] { ColorTranslator.FromHtml("#000000") }, 0, 1, 0.2, calcResample);
            this.ImgPlt2 = GetChartImageStr(new[] { ChartSeries.Plt2_Avg }, new[] { ColorTranslator.FromHtml("#f44336") }, 0, 1, 0.2, calcResample);
            this.ImgPlt3 = GetChartImageStr(new[] { ChartSeries.Plt3_Avg }, new[] { ColorTranslator.FromHtml("#2196f3") }, 0, 1, 0.2, calcResample);
            this.ImgUunb = GetChartImageStr(new[] { ChartSeries.UUnb_Avg }, null, 0, 2, 0.5, calcResample);

            this.ImgH1 = GetChartImageStr(new[] { ChartSeries.Harm_U1_03_Avg, ChartSeries.Harm_U1_05_Avg, ChartSeries.Harm_U1_07_Avg, ChartSeries.Harm_U1_09_Avg, ChartSeries.Harm_U1_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgH2 = GetChartImageStr(new[] { ChartSeries.Harm_U2_03_Avg, ChartSeries.Harm_U2_05_Avg, ChartSeries.Harm_U2_07_Avg, ChartSeries.Harm_U2_09_Avg, ChartSeries.Harm_U2_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgH3 = GetChartImageStr(new[] { ChartSeries.Harm_U3_03_Avg, ChartSeries.Harm_U3_05_Avg, ChartSeries.Harm_U3_07_Avg, ChartSeries.Harm_U3_09_Avg, ChartSeries.Harm_U3_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgIH1 = GetChartImageStr(new[] { ChartSeries.IntHarm_U1_03_Avg, ChartSeries.IntHarm_U1_05_Avg, ChartSeries.IntHarm_U1_07_Avg, ChartSeries.IntHarm_U1_09_Avg, ChartSeries.IntHarm_U1_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgIH2 = GetChartImageStr(new[] { ChartSeries.IntHarm_U2_03_Avg, ChartSeries.IntHarm_U2_05_Avg, ChartSeries.IntHarm_U2_07_Avg, ChartSeries.IntHarm_U2_09_Avg, ChartSeries.IntHarm_U2_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);
            this.ImgIH3 = GetChartImageStr(new[] { ChartSeries.IntHarm_U3_03_Avg, ChartSeries.IntHarm_U3_05_Avg, ChartSeries.IntHarm_U3_07_Avg, ChartSeries.IntHarm_U3_09_Avg, ChartSeries.IntHarm_U3_11_Avg }, null, double.NaN, double.NaN, double.NaN, calcResample);

            #endregion
        }

        /// <summary>
        /// Renders the series at 262 by 50 and returns the PNG bytes as base64 behind a "base64:"
        /// prefix, the form MigraDoc accepts in place of an image file name.
        /// </summary>
        private string GetChartImageStr(ChartSeries[] seriesArr, Color[] seriesColors = null, double min = double.NaN, double max = double.NaN, double grid = double.NaN, uint resampleSec = 600)
        {
            var stream = GetChartImage(_recordDock, seriesArr, seriesColors, min, max, grid, resampleSec, 262, 50);
            stream.Seek(0, SeekOrigin.Begin);
            return "base64:" + Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Builds a temporary trend chart, draws the requested series and returns a PNG positioned
        /// at its start. Control.Invoke runs the delegate synchronously on the dock's UI thread, so
        /// the stream is filled when Invoke returns, and exceptions thrown inside reach the caller.
        /// </summary>
        public static MemoryStream GetChartImage(RecordDock recordDock, ChartSeries[] seriesArr, Color[] seriesColors, double min, double max, double grid, uint resampleSec, int width, int height)
        {
            var pngStream = new MemoryStream();
            // UI 스레드에서 실행되도록 Invoke 사용
            recordDock.Invoke(new Action(() =>
            {
                // The created control is only used when its trend chart can be obtained; otherwise
                // the render stops with an exception.
                var chartControl = TrendChartFactory.CreateTrendChart(recordDock);
                var tc = TrendChartFactory.GetTrendChart(chartControl);
                
                if (tc == null)
                    throw new InvalidOperationException("TrendChart 생성 실패");

                // 크기 설정
                int w = (int)Unit.FromMillimeter(width).Point * 4 / 3;
                // Millimetres become points and then pixels at 4/3 per point, with the int cast
                // applied first: 262 mm is about 742.7 pt, cast to 742, giving 989 px; 50 mm gives
                // 141 and then 188 px.
                int h = (int)Unit.FromMillimeter(height).Point * 4 / 3;
                chartControl.Width = w;
                chartControl.Height = h;

                // 시리즈 추가
                if (seriesColors == null)
                {
                    foreach (var ser in seriesArr)
                        tc.AddSeries(ser);
                }
                else
                {
                    // When colours are given there must be at least one per series, indexed in the
                    // same order.
                    for (int i = 0; i < seriesArr.Length; i++)
                        tc.AddSeries(seriesArr[i], seriesColors[i]);
                }

                // 차트 새로고침
                tc.RefreshChart2(min, max, grid, resampleSec);
                tc.ChartSizeRefresh(); // 크기 강제 적용

                // Pumps pending UI messages so the chart can start refreshing before the polling
                // loop below waits on the Refreshing flag.
                Application.DoEvents();

                // Wait for Refreshing = false
                while (tc.Refreshing)
                    Thread.Sleep(10);

                // Exports at 300 dpi using the pixel size set on the control.
                var pi = new PrintOption { Width = w, Height = h, Dpi = 300 };
                using (var bmp = tc.ExportBitmap(pi))
                    bmp.Save(pngStream, ImageFormat.Png);

                // 정리
                tc.Removing();
                chartControl.Dispose();
            }));
            
            // Rewound so callers can read the PNG from its start.
            pngStream.Seek(0, SeekOrigin.Begin);
            return pngStream;
        }

        /// <summary>
        /// Get percentile p from series
        /// </summary>
        /// <param name="sequence"> data series</param>
        /// <param name="excelPercentile">percentile</param>
        /// <returns></returns>
        public float Percentile(float[] sequence, float excelPercentile)
        {
            // An empty input yields 0 instead of throwing, which is what every caller above sees
            // for an empty window.
            if (sequence.Length == 0)
                return 0;

            // Sorts the caller's array in place; the callers here always pass a fresh ToArray
            // copy.
            Array.Sort(sequence);
            int N = sequence.Length;
            // Rank is one-based, as in Excel's PERCENTILE: N values give ranks 1 to N, and p
            // spreads linearly over them.
            float n = (N - 1) * excelPercentile + 1;

            if (n == 1d) return sequence[0];
            if (n == N) return sequence[N - 1];
            else
            {
                int k = (int)n;
                float d = n - k;
                // Example: values 1 to 5 with p 0.95 give n = 4.8, k = 4 and d = 0.8, so the
                // result is 4 + 0.8 × (5 − 4) = 4.8.
                return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
            }
        }
    }
}
