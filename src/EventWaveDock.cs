/*
 * Shows one recorded event's waveforms in a docked window with two stacked plots, voltage on top
 * and current below. SetEventIdx clears both plots and has EwaFileRead load the event file from
 * the record's LiteDB file storage into seven per-channel time and value lists. It then picks
 * labels and colours by the meter's connection mode and draws each labelled, non-empty channel as
 * a line. X values are OLE Automation day numbers from ToOADatePrecise, so the axes can show
 * date-time ticks. The toolbar saves the current plots as a PNG named after the event time, and an
 * enum extension returns Description attribute text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LiteDB;
using PQA_PC;
using ScottPlot;
using WeifenLuo.WinFormsUI.Docking;
using System.Reflection;
using Color = System.Drawing.Color;

namespace PQA_PC
{
    public partial class EventWaveDock : DockContent
    {
        /// <summary>
        /// Source of the database path and settings snapshot that SetEventIdx reads on every call.
        /// </summary>
        private readonly RecordDock _recordDock;
        /// <summary>
        /// Event start time in UTC, set only after both CRC checks pass; the PNG default file name
        /// uses it, so after a failed read it still holds the previous event's time.
        /// </summary>
        private DateTime eventtime = new DateTime();
        /// <summary>
        /// Per-channel sample timestamps and scaled values, indexed by channel position in the file
        /// (0-6); the arrays start with null slots, and EwaFileRead replaces every list on each
        /// call, leaving all seven empty when a read fails.
        /// </summary>
        private readonly List<DateTime>[] _time = new List<DateTime>[7];
        private readonly List<float>[] _chData = new List<float>[7];
        
        /// <summary>
        /// Day zero of the OLE Automation date scale that ScottPlot's date-time axis expects.
        /// </summary>
        private static readonly DateTime OaEpoch = new DateTime(1899, 12, 30);
        
        /// <summary>
        /// DateTime을 OADate로 변환 (OADate는 윈도우 환경에서 오해의 소지가 있으므로, 자체 변환 함수 사용)
        /// </summary>
        public static double ToOADatePrecise(DateTime dt)
        {
            // Earlier times would give negative day numbers, so they are rejected instead.
            if (dt < OaEpoch)
                throw new ArgumentOutOfRangeException("날짜가 OLE 자동화 기준 날짜보다 이전일 수 없습니다.");

            // Days are counted from ticks, so fractions below a millisecond survive; for example,
            // the epoch plus 36 hours gives 1.5.
            TimeSpan ts = dt - OaEpoch;
            return (double)ts.Ticks / TimeSpan.TicksPerDay;
        }

        public EventWaveDock(RecordDock recordDock)
        {
            _recordDock = recordDock;
            // InitializeComponent creates the chart control, so the title and chart setup must
            // come after it.
            InitializeComponent();

            this.Text = PQA_PC.Properties.Resources.EventWaveDock_EventWaveDock_Event_WAVE;
            InitializeChart();
        }

        #region Initialize
        private void InitializeChart()
        {
            // Sets up the subplots; SetEventIdx draws voltage channels into plot 0 and current
            // channels into plot 1.
            chart.Multiplot.AddPlots(2);
            // Redraws on every resize so the plots follow the docked window's size.
            chart.Resize += chart_Resize;
            SetupSubplotLayout();
        }
        private void SetupSubplotLayout()
        {
            Plot topPlot = chart.Multiplot.GetPlot(0);
            Plot bottomPlot = chart.Multiplot.GetPlot(1);
            // The same fixed padding on both plots keeps their data areas equally wide so the two
            // time axes line up, and stops automatic layout from shifting them when tick labels
            // change.
            var padding = new PixelPadding(60, 20, 40, 5);
            topPlot.Layout.Fixed(padding);
            bottomPlot.Layout.Fixed(padding);
            topPlot.Title("");
            bottomPlot.Title("");
        }
        #endregion Initialize

        /// <summary>
        /// The name argument is not read; only a logarithmic request changes anything, setting
        /// every plot's left axis to 0.1-1000, and SetEventIdx calls it with the default false.
        /// </summary>
        public void AddChartArea(string name = "", bool yAxisIsLogarithmic = false)
        {
            if (yAxisIsLogarithmic)
            {
                foreach (var plot in chart.Multiplot.GetPlots())
                {
                    plot.Axes.Left.Min = 0.1;
                    plot.Axes.Left.Max = 1000.0;
                }
            }
        }

        /// <summary>
        /// The file is a marker byte, a three-character signature, a version, a length-prefixed
        /// header with its CRC, then a length-prefixed wave block with its CRC; any exception,
        /// including a short read, is caught and leaves all seven lists empty.
        /// </summary>
        public void EwaFileRead(RecordData rd, int idx)
        {
            // Fresh lists on every call, so samples from a previous event never mix in.
            for (int i = 0; i < 7; ++i) _time[i] = new List<DateTime>();
            for (int i = 0; i < 7; ++i) _chData[i] = new List<float>();

            try
            {
                // Opened read-only; the database closes when the using block ends, after all
                // samples have been copied into memory.
                using (var db = new LiteDatabase($"Filename={rd.DbPath};ReadOnly=true"))
                {
                    // Eight-digit zero-padded name, e.g. idx 42 gives 00000042.EWA; the lowercase
                    // extension is tried when the uppercase one is not stored.
                    string fn = $"{idx:D8}.EWA";
                    if (!db.FileStorage.Exists(fn))
                        fn = $"{idx:D8}.ewa";

                    using (var fs = db.FileStorage.OpenRead(fn))
                    {
                        // An empty stored file is treated like a corrupt one.
                        if (fs.FileInfo.Length == 0)
                            throw new Exception("File Error");

                        using (var br = new BinaryReader(fs))
                        {
                            // marker
                            byte marker = br.ReadByte();
                            if (marker != 0xD4) throw new Exception("File Error");

                            // signature
                            string signature = new string(br.ReadChars(3));
                            if (string.CompareOrdinal(signature, "EWA") != 0) throw new Exception("File Error");

                            // major minor version
                            var majorbytes = br.ReadUInt16();
                            var minorbytes = br.ReadUInt16();
                            // Accepts version 1.1 or later: 1.0 and any 0.x are rejected, while
                            // 1.1 and 2.0 pass.
                            if ((majorbytes == 1 && minorbytes < 1) || majorbytes < 1) throw new Exception("File Version Low");

                            // header_length
                            uint headerLen = br.ReadUInt32();

                            // CRC(32bits for header)
                            long headerStart = br.BaseStream.Position;
                            // The header is read whole so its CRC is checked before any field is
                            // used; if headerLen runs past the end, fewer bytes come back and the
                            // following CRC read throws.
                            byte[] headerData = br.ReadBytes((int)headerLen);
                            uint headerCrc = br.ReadUInt32();
                            // The stored CRC must match Stm32Crc.Compute over exactly the header
                            // bytes.
                            uint calHeaderCrc = Stm32Crc.Compute(headerData);
                            if (headerCrc != calHeaderCrc) throw new Exception("File Error");

                            // Header 파싱
                            uint eventUnixtimesec;
                            ushort eventUnixtimems;
                            uint wavelength;
                            using (var ms = new MemoryStream(headerData))
                            using (var rdr = new BinaryReader(ms))
                            {
                                // Header layout: 4 skipped bytes, event seconds, milliseconds, two
                                // skipped flag bytes, then the per-channel sample count; a header
                                // shorter than 16 bytes throws here.
                                rdr.ReadUInt32(); // eventsetup_flag (nb)
                                eventUnixtimesec = rdr.ReadUInt32();
                                eventUnixtimems = rdr.ReadUInt16();
                                rdr.ReadByte(); // limit_flag
                                rdr.ReadByte(); // ia_limit_flag
                                wavelength = rdr.ReadUInt32();
                            }

                            uint eventslotlen = br.ReadUInt32();

                            // CRC(32bits for event data)
                            long waveStart = br.BaseStream.Position;
                            // The wave block is checked the same way; it must hold 7 × wavelength
                            // little-endian Int16 samples (e.g. wavelength 1000 needs 14000
                            // bytes), otherwise ReadInt16 throws and the whole read is discarded.
                            byte[] waveData = br.ReadBytes((int)eventslotlen);
                            uint eventDataCheckSum = br.ReadUInt32();
                            uint eventdatacrc = Stm32Crc.Compute(waveData);
                            if (eventDataCheckSum != eventdatacrc) throw new Exception("File Error");

                            using (var ms = new MemoryStream(waveData))
                            using (var rdr = new BinaryReader(ms))
                            {
                                // Unix seconds plus milliseconds, kept as UTC, so the axis labels
                                // and the PNG name show UTC time.
                                eventtime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(eventUnixtimesec)).UtcDateTime.AddMilliseconds(Convert.ToDouble(eventUnixtimems));
                                // Samples are stored channel after channel: all of channel 0, then
                                // all of channel 1, and so on.
                                for (int i = 0; i < 7; i++)
                                {
                                    // Raw counts are scaled by the voltage ratio for channels 0-2
                                    // and by the current ratio for channels 3-6; e.g. raw 1000
                                    // with ratio 0.01 gives 10.
                                    float ratio = rd.RecSnapshot.Setting.VoltCalcRatio;
                                    if (i >= 3)
                                        ratio = rd.RecSnapshot.Setting.AmpsCalcRatio;
                                    for (int j = 0; j < wavelength; j++)
                                    {
                                        // Sample j lies j/11718.75 s after the event start,
                                        // converted to 100 ns ticks and truncated: j = 1 gives
                                        // 853.33 → 853 ticks, and j = 3 gives exactly 2560.
                                        double timeins = j * 10000000.0d / 11718.75f;
                                        _time[i].Add(eventtime.AddTicks((long)timeins));
                                        _chData[i].Add(rdr.ReadInt16() * ratio);
                                    }
                                }
                            }
                            Console.WriteLine("OK");
                        }
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Error");
                // Failure clears the data, so SetEventIdx finds every list empty and draws
                // nothing.
                for (int i = 0; i < 7; i++) _chData[i] = new List<float>();
                for (int i = 0; i < 7; i++) _time[i] = new List<DateTime>();
            }
        }

        /// <summary>
        /// Re-renders so the plot fills the new control size.
        /// </summary>
        private void chart_Resize(object sender, EventArgs e)
        {
            chart.Refresh();
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
           
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            try
            {
                // Default name is the UTC event time as two-digit year, month, day, an underscore,
                // then hours, minutes and seconds.
                string defaultFileName = "event_wave_" + eventtime.ToString("yyMMdd_HHmmss") + ".png";

                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = "PNG Image|*.png";
                    saveFileDialog.Title = "Save Event Wave Chart";
                    saveFileDialog.FileName = defaultFileName;  // 파일 이름을 date_time 형식으로 설정

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Exports both subplots together into one 800 × 600 image.
                        chart.Multiplot.SavePng(saveFileDialog.FileName, 800, 600);
                    }
                }
            }
            catch (Exception ex)
            {
                // Dialog or file-write errors are shown to the user instead of escaping the click
                // handler.
                MessageBox.Show("Image Save Failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Redraws the dock for event idx by clearing both plots, reloading the data and adding one
        /// line per labelled channel that has samples; it touches the chart, so it belongs on the
        /// UI thread.
        /// </summary>
        public void SetEventIdx(int idx)
        {
            foreach (Plot plot in chart.Multiplot.GetPlots())
            {
                plot.Clear();
            }
            EwaFileRead(_recordDock.RecordData, idx);
            MeterSetting setting = _recordDock.RecordData.RecSnapshot.Setting;
            AddChartArea("WAVE_U");
            AddChartArea("WAVE_I");

            var chConnection = new List<MeterCh[]>
            {
                new [] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN},
                new [] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.UN},
                new [] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I3, MeterCh.UN, MeterCh.UN},
                new [] { MeterCh.U1, MeterCh.I1, MeterCh.IN, MeterCh.UN, MeterCh.UN, MeterCh.UN, MeterCh.UN},
                new [] { MeterCh.U1, MeterCh.U2, MeterCh.I1, MeterCh.I2, MeterCh.IN, MeterCh.UN, MeterCh.UN},
                new [] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN}
            };
            // Rows are indexed by connection mode and columns by stored channel position; an empty
            // label hides that channel even when it has data.
            var labelList = new List<string[]>
            {
                new [] { "U1", "U2", "U3", "I1", "I2", "I3", "IN"},
                new [] { "U12", "U23", "U31", "I1", "I2", "I3", ""},
                new [] { "U12", "U23", "U31", "I1", "I3", "", ""},
                new [] { "U1", "I1", "IN", "", "", "", ""},
                new [] { "U1", "U2", "I1", "I2", "IN", "",""},
                new [] { "U1", "U2", "U3", "I1", "I2", "I3", "IN"}
            };
            var colorList = new List<Color[]>
            {
                new [] {Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.Gray },
                new [] {Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.White },
                new [] {Color.Black, Color.Red, Color.Blue, Color.Black, Color.Blue, Color.White, Color.White },
                new [] {Color.Black, Color.Black, Color.Gray, Color.White, Color.White, Color.White, Color.White },
                new [] {Color.Black, Color.Red, Color.Black, Color.Red, Color.Gray, Color.White, Color.White },
                new [] {Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.Gray },
            };

            // ConnMode must be 0-5; any other value makes the list indexer throw
            // ArgumentOutOfRangeException.
            var channel = chConnection[(int)setting.ConnMode];
            var label = labelList[(int)setting.ConnMode];
            var color = colorList[(int)setting.ConnMode];
            var uplot = chart.Multiplot.GetPlot(0);
            var iplot = chart.Multiplot.GetPlot(1);
            for (int i = 0; i < 7; ++i)
            {
                // For mode 3, only columns 0-2 are drawn: U1 goes to the top plot in black, and I1
                // and IN go to the bottom plot in black and gray.
                if (label[i] != "" && _chData[i].Count != 0)
                {
                    var wave_time = _time[i].Select(DateTime => ToOADatePrecise(DateTime)).ToArray();
                    var wave_ch = _chData[i].Select(x => (double)x).ToArray();
                    // Labels starting with U, except UN, go to the voltage plot; all others go to
                    // the current plot.
                    var wave = (label[i].StartsWith("U") && !label[i].StartsWith("UN") ? uplot : iplot).Add.Scatter(wave_time, wave_ch);

                    wave.LegendText = "wave_" + label[i];
                    wave.LineWidth = 2.0f;
                    wave.Color = ScottPlot.Color.FromColor(color[i]);
                    // Marker size 0 draws a bare line, and Smooth off keeps straight segments
                    // between samples.
                    wave.MarkerSize = 0f;
                    wave.Smooth = false;
                }
            }

            uplot.ShowLegend();
            // Auto-scaling after all lines are added fits both axes to the data; the date-time
            // ticks read the X values as OLE Automation days.
            uplot.Axes.AutoScale();
            uplot.Axes.DateTimeTicksBottom();
            iplot.ShowLegend();
            iplot.Axes.AutoScale();
            iplot.Axes.DateTimeTicksBottom();
   
            // Refresh re-renders the control so the new lines appear.
            chart.Refresh();
        }
    }

    // Enum.GetDescription 씌우기...
    public static class Extensions
    {
        /// <summary>
        /// Returns the enum field's Description text, or the plain name when it has none; when the
        /// value has no single named field, GetField returns null and ToString is used as well.
        /// </summary>
        public static string GetDescription(this ConnMode value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            return fi?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
