/*
 * Shows the RMS samples of one recorded event as time charts. SetEventIdx is the entry point. It
 * clears both plots and calls EvfFileRead, which opens the record's LiteDB database read-only,
 * checks an EVF file and fills seven parallel time/value lists. It then puts voltage channels on
 * plot 0 and current channels on plot 1, keeping each series in _scatterPlots and the mode's
 * channel names in _currentChannels. Mouse moves use those to show tooltips. The toolbar saves the
 * plots as a PNG or the same lists as a CSV, rounded with the record's connection mode and
 * settings.
 */
using LiteDB;
using ScottPlot;
using ScottPlot.Plottables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Color = System.Drawing.Color;


namespace PQA_PC
{
    public partial class EventRmsDock : DockContent
    {
        /// <summary>
        /// Supplies RecordData, whose DbPath locates the event file and whose RecSnapshot.Setting
        /// gives connection mode, nominal voltage and display resolution; plotting, tooltips and
        /// CSV export all read it.
        /// </summary>
        private readonly RecordDock _recordDock;
        /// <summary>
        /// One list per channel slot 0–6, holding absolute sample times; _timeMs[ch][k] pairs with
        /// _rms[ch][k]. Both arrays stay null until the first EvfFileRead, which always replaces
        /// all seven lists, even on failure.
        /// </summary>
        private readonly List<DateTime>[] _timeMs = new List<DateTime>[7];
        /// <summary>
        /// RMS values per channel slot, in file order and index-aligned with _timeMs.
        /// </summary>
        private readonly List<float>[] _rms = new List<float>[7];
        private readonly ToolTip _tooltip = new ToolTip();
        /// <summary>
        /// Keyed by channel name such as "U1" or "I2"; the mouse handler decides from the key's
        /// prefix which plot the series lives on, so keys must stay plain channel names.
        /// </summary>
        private readonly Dictionary<string, Scatter> _scatterPlots = new Dictionary<string, Scatter>();

        /// <summary>
        /// Event start in UTC, set by EvfFileRead; sample times are offsets from it, and the save
        /// dialogs build default file names from it.
        /// </summary>
        DateTime eventtime;
        /// <summary>
        /// Channel names of the current connection mode by slot, with "" for unused slots; set by
        /// SetEventIdx and read by SaveCsvData, which writes no file while it is null.
        /// </summary>
        string[] _currentChannels;

        public EventRmsDock(RecordDock recordDock)
        {
            _recordDock = recordDock;
            // InitializeComponent must run first because it creates the chart control that
            // InitializeChart configures.
            InitializeComponent();
            Text = Properties.Resources.EventRmsDock_EventHrms;
            InitializeChart();
        }

        /// <summary>
        /// Sets up the two plots once per dock and hooks redraw and tooltip handlers; SetEventIdx
        /// later only clears and refills these same plots.
        /// </summary>
        private void InitializeChart()
        {
            // ScottPlot MultiPlot 초기화
            chart.Multiplot.AddPlots(2); // 2개의 서브플롯 추가
            
            // 리사이즈 이벤트 추가
            chart.Resize += this.chart_Resize;
            chart.MouseMove += chart_MouseMove;
            
            // 툴팁 설정
            _tooltip.InitialDelay = 500;
            _tooltip.AutoPopDelay = 5000;
            _tooltip.ReshowDelay = 100;
            
            // 각 서브플롯 레이아웃 설정
            SetupSubplotLayout();
        }
        
        /// <summary>
        /// Gives both plots the same fixed padding so their data areas have equal margins and the
        /// shared time axes line up, and switches both bottom axes to date-time ticks because X
        /// values are OLE Automation dates.
        /// </summary>
        private void SetupSubplotLayout()
        {
            var firstPlot = chart.Multiplot.GetPlot(0);
            var secondPlot = chart.Multiplot.GetPlot(1);
            
            // 여백 설정
            var padding = new ScottPlot.PixelPadding(60, 20, 40, 5); // left, right, top, bottom
            firstPlot.Layout.Fixed(padding);
            secondPlot.Layout.Fixed(padding);
            
            // 시간축(X축) 설정을 데이터타임으로 변경
            firstPlot.Axes.DateTimeTicksBottom();
            secondPlot.Axes.DateTimeTicksBottom();
            
            // 제목 설정
            firstPlot.Title("");
            secondPlot.Title("");
        }

        /// <summary>
        /// Only the flag has an effect: true pins the left axis of every plot to 0.1–1000; false
        /// leaves the axes as they are.
        /// </summary>
        public void AddChartArea(string name = "", bool yAxisIsLogarithmic = false)
        {
            if (yAxisIsLogarithmic)
            {
                // 여기서는 기본적으로 최소값을 0.1로 설정하여 로그 스케일 유사한 효과
                foreach (var plot in chart.Multiplot.GetPlots())
                {
                    plot.Axes.Left.Min = 0.1;
                    plot.Axes.Left.Max = 1000;
                }
            }
        }

        /// <summary>
        /// Parses the file into _timeMs/_rms. Any exception, such as a missing file, bad marker,
        /// old version, checksum mismatch or short data, lands in the catch, which leaves all seven
        /// lists empty so later plotting draws nothing.
        /// </summary>
        public void EvfFileRead(RecordData rd, int idx)
        {
            try
            {
                string connectionString = $"Filename={rd.DbPath};ReadOnly=true";
                using ( var db = new LiteDatabase(connectionString) )
                {
                    // The index is zero-padded to eight digits, e.g. idx 42 gives "00000042.EVF";
                    // if that name is not stored, the lowercase extension is used instead.
                    string fileName = $"{idx:00000000}.EVF";
                    if (!db.FileStorage.Exists(fileName))
                    {
                        fileName = $"{idx:00000000}.evf"; // Try lowercase too
                    }
                        
                    using (var fileStream = db.FileStorage.OpenRead(fileName))
                    {
                        if (fileStream.FileInfo.Length == 0)
                            throw new Exception("File Error");

                        using (var reader = new BinaryReader(fileStream))
                        {
                            // 파일 헤더 처리
                            if (reader.ReadByte() != 0xD4)  // EVF_FILE_MAGIC_NUMBER
                                throw new Exception("File Error");

                            // The header starts with one marker byte followed by the three
                            // characters "EVF"; either mismatch aborts the read.
                            string magic = new string(reader.ReadChars(3));
                            if (magic != "EVF")
                                throw new Exception("File Error");

                            // 버전 정보 읽기
                            ushort version1 = reader.ReadUInt16();
                            ushort version2 = reader.ReadUInt16();

                            // Accepts version 1.1 or later and any major version above 1; for
                            // example 1.0 and 0.9 are rejected, while 1.1 and 2.0 pass.
                            if ((version1 == 1 && version2 < 1) || version1 < 1)
                            {
                                throw new Exception("File Version Low");
                            }

                            // 헤더 정보 읽기
                            uint headerSize = reader.ReadUInt32();
                            // The header block is length-prefixed and followed by a stored uint
                            // checksum; the block is verified before it is parsed.
                            long headerStartPos = reader.BaseStream.Position;
                            byte[] headerData = reader.ReadBytes((int)headerSize);

                            // 체크섬 계산 및 검증
                            uint storedHeaderChecksum = reader.ReadUInt32();
                            // Stm32Crc.Compute runs over exactly the bytes just read; a mismatch
                            // with the stored value throws, so a damaged header is never parsed.
                            uint computedHeaderChecksum = Stm32Crc.Compute(headerData);
                            if (storedHeaderChecksum != computedHeaderChecksum)
                                throw new Exception("File Error");

                            // 헤더 데이터 파싱
                            uint eventTimeInSeconds;
                            ushort eventTimeInMs;
                            uint[] rmsCount;

                            using (var headerStream = new MemoryStream(headerData))
                            using (var headerReader = new BinaryReader(headerStream))
                            {
                                // Header layout: uint reserved, uint Unix seconds, ushort
                                // milliseconds, two index bytes, then seven uint sample counts,
                                // one per channel slot. A header shorter than this throws on read
                                // and ends in the catch.
                                uint reserved = headerReader.ReadUInt32();
                                eventTimeInSeconds = headerReader.ReadUInt32();
                                eventTimeInMs = headerReader.ReadUInt16();
                                byte event_idx1 = headerReader.ReadByte();
                                byte event_idx2 = headerReader.ReadByte();

                                rmsCount = new uint[7];
                                for (int i = 0; i < 7; i++)
                                {
                                    rmsCount[i] = headerReader.ReadUInt32();
                                }
                            }

                            // 데이터 섹션 처리
                            uint dataSize = reader.ReadUInt32();
                            // The data section mirrors the header: uint length, payload, then a
                            // uint checksum over the payload.
                            long dataStartPos = reader.BaseStream.Position;
                            byte[] dataBuffer = reader.ReadBytes((int)dataSize);

                            // 체크섬 계산 및 검증
                            uint storedDataChecksum = reader.ReadUInt32();
                            uint computedDataChecksum = Stm32Crc.Compute(dataBuffer);
                            if (storedDataChecksum != computedDataChecksum)
                                throw new Exception("File Error");

                            // 데이터를 리스트로 읽기
                            using (var dataStream = new MemoryStream(dataBuffer))
                            using (var dataReader = new BinaryReader(dataStream))
                            {
                                // 리스트 초기화
                                for (int i = 0; i < 7; i++)
                                {
                                    // Lists are recreated only after both checksums pass, so an
                                    // earlier failure goes to the catch, which builds empty lists
                                    // instead.
                                    _timeMs[i] = new List<DateTime>();
                                }

                                for (int ch = 0; ch < 7; ch++)
                                {
                                    _rms[ch] = new List<float>();
                                }

                                // 시간 계산
                                eventtime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(eventTimeInSeconds)).UtcDateTime.AddMilliseconds(Convert.ToDouble(eventTimeInMs));

                                // 데이터 읽기
                                for (int ch = 0; ch < 7; ch++)
                                {
                                    // Records are stored channel by channel: all rmsCount[0]
                                    // records of slot 0, then slot 1, and so on. Each record is 8
                                    // bytes (int16 ms offset, int16 skipped, float32 RMS). If the
                                    // counts claim more records than the payload holds, the read
                                    // throws.
                                    for (int i = 0; i < rmsCount[ch]; i++)
                                    {
                                        // The offset is signed, so samples can fall up to 32768 ms
                                        // before or 32767 ms after the event time.
                                        short msOffset = dataReader.ReadInt16();
                                        _timeMs[ch].Add(eventtime.AddMilliseconds(msOffset));
                                        dataReader.ReadInt16(); // dummy
                                        _rms[ch].Add(dataReader.ReadSingle());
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
                // 오류 발생 시 빈 리스트 생성
                for (int ch = 0; ch < 7; ch++)
                {
                    _timeMs[ch] = new List<DateTime>();
                }

                for (int ch = 0; ch < 7; ch++)
                {
                    _rms[ch] = new List<float>();
                }
            }
        }

        private void chart_Resize(object sender, EventArgs e)
        {
            // Redraws at the new size; the plots keep their data and axis limits.
            chart.Refresh();
        }

        /// <summary>
        /// Finds the sample nearest the cursor across all series and shows its value and time. Any
        /// exception just hides the tooltip.
        /// </summary>
        private void chart_MouseMove(object sender, MouseEventArgs e)
        {
            // ScottPlot의 마우스 이동 이벤트 처리
            if (_scatterPlots.Count == 0 || _recordDock.RecordData?.RecSnapshot == null)
            {
                _tooltip.Hide(chart);
                return;
            }

            try
            {
                // 마우스 위치에서 가장 가까운 데이터 포인트 찾기
                var mousePoint = new ScottPlot.Pixel(e.X, e.Y);
                ScottPlot.DataPoint nearestPoint = ScottPlot.DataPoint.None;
                double minDistance = double.MaxValue;
                string nearestSeriesName = "";

                // 각 Scatter 시리즈에서 가장 가까운 점 찾기
                foreach (var kvp in _scatterPlots)
                {
                    string seriesName = kvp.Key;
                    var scatter = kvp.Value;

                    // 시리즈가 어떤 플롯에 속하는지 확인
                    int plotIndex = seriesName.StartsWith("U") && !seriesName.StartsWith("UN") ? 0 : 1;
                    var plot = chart.Multiplot.GetPlot(plotIndex);

                    // 마우스 좌표를 데이터 좌표로 변환
                    var mouseCoords = plot.GetCoordinates(mousePoint);

                    // Searches within a 15-pixel radius using the plot's last render; the
                    // Euclidean pixel distance is then recomputed so candidates from different
                    // series can be compared.
                    var nearestDataPoint = scatter.Data.GetNearest(mouseCoords, plot.LastRender, 15.0f);
                    
                    if (nearestDataPoint.IsReal)
                    {
                        // 픽셀 거리 계산
                        var pixelCoords = plot.GetPixel(nearestDataPoint.Coordinates);
                        double distance = Math.Sqrt(Math.Pow(pixelCoords.X - mousePoint.X, 2) +
                                                  Math.Pow(pixelCoords.Y - mousePoint.Y, 2));

                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            nearestPoint = nearestDataPoint;
                            nearestSeriesName = seriesName;
                        }
                    }
                }

                // 가장 가까운 점이 20픽셀 이내에 있으면 툴팁 표시
                if (nearestPoint.IsReal && minDistance < 20)
                {
                    double value = nearestPoint.Y;
                    // X values are stored as OLE Automation dates (see ToOADate in SetEventIdx),
                    // so FromOADate recovers the sample time; only minutes, seconds and
                    // milliseconds are shown.
                    DateTime time = DateTime.FromOADate(nearestPoint.X);
                    string timeStr = time.ToString("mm:ss:fff");

                    // 전압인지 전류인지 판단하여 적절한 형식 표시
                    string tooltipText;
                    if (nearestSeriesName.StartsWith("U") && !nearestSeriesName.StartsWith("UN"))
                    {
                        // 전압의 경우: 퍼센트와 볼트 표시
                        float nominalVoltage = _recordDock.RecordData.RecSnapshot.Setting.VoltNorminal;
                        // Percent of nominal; for example 207 V with a nominal 230 V gives 90.0%.
                        double percent = (value / nominalVoltage) * 100.0;
                        tooltipText = $"{value:F1} V({percent:F1}%)\n{timeStr}";
                    }
                    else
                    {
                        // 전류의 경우: A로 표시
                        tooltipText = $"{value:F2} A\n{timeStr}";
                    }

                    // Offsets the tooltip 15 px right and up from the cursor so it does not cover
                    // the point under it.
                    _tooltip.Show(tooltipText, chart, e.X + 15, e.Y - 15);
                }
                else
                {
                    _tooltip.Hide(chart);
                }
            }
            catch
            {
                _tooltip.Hide(chart);
            }
        }
        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            try
            {
                // 파일명 생성: event_rms_yyMMdd_HHmmss.png 형식
                string defaultFileName = $"event_rms_{eventtime.ToString("yyMMdd_HHmmss")}.png";

                using (SaveFileDialog saveDialog = new SaveFileDialog())
                {
                    saveDialog.Filter = "PNG Image|*.png";
                    saveDialog.Title = "Save Event RMS Chart";
                    saveDialog.FileName = defaultFileName;

                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        // ScottPlot을 사용한 이미지 저장
                        chart.Multiplot.SavePng(saveDialog.FileName, 800, 600);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Image Save Failed: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            try
            {
                // SaveCsvData reads the connection mode and nominal voltage from
                // RecSnapshot.Setting, so export is refused without it.
                if (_recordDock.RecordData?.RecSnapshot == null)
                {
                    MessageBox.Show("No data to export", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 파일명 생성: event_rms_yyMMdd_HHmmss.csv 형식
                string defaultFileName = $"event_rms_{eventtime.ToString("yyMMdd_HHmmss")}.csv";

                using (SaveFileDialog saveDialog = new SaveFileDialog())
                {
                    saveDialog.Filter = "CSV File|*.csv";
                    saveDialog.Title = "Save Event RMS Data";
                    saveDialog.FileName = defaultFileName;

                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Any exception from writing the file is caught below and reported in a
                        // message box.
                        SaveCsvData(saveDialog.FileName);
                        MessageBox.Show("CSV file saved successfully", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"CSV Save Failed: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes three metadata lines and a blank line, then a table with one row per distinct
        /// sample time across the shown channels. Values are rounded the same way as the plotted
        /// series.
        /// </summary>
        private void SaveCsvData(string filePath)
        {
            var setting = _recordDock.RecordData.RecSnapshot.Setting;

            // CSV 헤더 정보 추가
            StringBuilder csvContent = new StringBuilder();
            
            // 첫 번째 줄: 메타 정보 (Event 시간, 연결모드, 정격전압)
            csvContent.AppendLine($"Event Time,{eventtime:yyyy-MM-ddTHH:mm:ss.fff}");
            csvContent.Append("Connection Mode,");
            csvContent.Append(GetConnectionModeName(setting.ConnMode));
            csvContent.AppendLine();
            csvContent.Append("Nominal Voltage,");
            csvContent.Append(setting.VoltNorminal);
            csvContent.Append(" V");
            csvContent.AppendLine();
            csvContent.AppendLine(); // 빈 줄

            // 현재 표시된 채널들만 필터링
            string[] currentChannels = _currentChannels;
            // Before any event has been shown there are no channel names, so nothing is written to
            // filePath.
            if (currentChannels == null) return;

            // 채널 헤더 생성
            List<string> headers = new List<string> { "Time" };
            List<int> voltageIndices = new List<int>();
            List<int> currentIndices = new List<int>();

            // Columns follow slot order: voltages as "(V)" and other named channels as "(A)". For
            // 3P4W the header is Time, U1 (V), U2 (V), U3 (V), I1 (A), I2 (A), I3 (A), IN (A),
            // followed by the percent columns added below.
            for (int i = 0; i < 7; i++)
            {
                if (currentChannels[i] != "")
                {
                    if (currentChannels[i].StartsWith("U") && !currentChannels[i].StartsWith("UN"))
                    {
                        headers.Add(currentChannels[i] + " (V)");
                        voltageIndices.Add(i); // 전압 채널 인덱스 저장
                    }
                    else if (!currentChannels[i].StartsWith("UN"))
                    {
                        headers.Add(currentChannels[i] + " (A)");
                        currentIndices.Add(i); // 전류 채널 인덱스 저장
                    }
                    else
                    {
                        currentIndices.Add(i); // 전류(N) 채널 인덱스 저장
                        // UN 채널은 개별 컬럼 추가하지 않음 (전류 비율 계산에서만 사용)
                    }
                }
            }

            // 전압 퍼센트 컬럼을 전압 다음에 추가
            foreach (int voltageIndex in voltageIndices)
            {
                // One percentage column per voltage channel, placed after all value columns and in
                // the same order as the voltages.
                headers.Add(currentChannels[voltageIndex] + " (%)");
            }

            csvContent.AppendLine(string.Join(",", headers));

            // 모든 시간을 경과시간 순으로 정렬
            var allTimes = new SortedSet<DateTime>();
            
            // 1. 모든 활성 채널의 시간값들 수집 (오른쪽 채널까지)
            for (int i = 0; i < 7; i++)
            {
                // SortedSet both orders the times ascending and merges equal times, so channels
                // sampled at the same instant share one row.
                if (currentChannels[i] != "" && _timeMs[i] != null)
                {
                    foreach (var time in _timeMs[i])
                    {
                        allTimes.Add(time); // SortedSet은 자동으로 정렬됨
                    }
                }
            }

            // 각 시간에 대해 RMS 값들을 수집
            foreach (var time in allTimes)
            {
                List<string> rowData = new List<string>();
                rowData.Add(time.ToString("yyyy-MM-ddTHH:mm:ss.fff"));

                // 모든 채널의 RMS 값들을 임시 저장 (퍼센트 계산용)
                var channelRmsValues = new Dictionary<int, float?>();

                // 각 채널의 해당 시간 RMS 값 찾기
                for (int ch = 0; ch < 7; ch++)
                {
                    if (currentChannels[ch] != "" && _timeMs[ch] != null)
                    {
                        // IndexOf returns the first match only, so if a channel holds the same
                        // time twice, only its first value is written. A channel without that time
                        // gets an empty cell.
                        int indexOfTime = _timeMs[ch].IndexOf(time);
                        if (indexOfTime >= 0 && indexOfTime < _rms[ch].Count)
                        {
                            // 채널별 해상도 계산 및 반올림 처리
                            int resolutionIndex = (int)Math.Log10(Value.ValueGuiResolution(
                                (int)GetMeterChannelForIndex(ch, setting.ConnMode) < 4
                                    ? ChartSeries.RMS_UI : ChartSeries.RMS_IN, setting, true));

                            float rmsValue = _rms[ch][indexOfTime];

                            if (resolutionIndex <= 0)
                            {
                                // A negative or zero index rounds to that many decimals; for
                                // example, index -2 turns 230.456 into 230.46.
                                rmsValue = (float)Math.Round(rmsValue, resolutionIndex * -1);
                            }
                            else
                            {
                                // A positive index rounds to a multiple of a power of ten; for
                                // example, index 1 turns 234.7 into 230.
                                rmsValue = (float)(Math.Round(rmsValue / Math.Pow(10, resolutionIndex)) * Math.Pow(10, resolutionIndex));
                            }

                            channelRmsValues[ch] = rmsValue;
                        }
                        else
                        {
                            channelRmsValues[ch] = null;
                        }
                    }
                }

                // 일반 채널들 먼저 추가
                for (int ch = 0; ch < 7; ch++)
                {
                    // This loop keeps the same slot order and "UN" filter as the header loop, so
                    // each value lands under its own column.
                    if (currentChannels[ch] != "" && (!currentChannels[ch].StartsWith("UN")))
                    {
                        if (channelRmsValues.ContainsKey(ch) && channelRmsValues[ch] != null)
                        {
                            rowData.Add(channelRmsValues[ch].Value.ToString("F2"));
                        }
                        else
                        {
                            rowData.Add("");
                        }
                    }
                }

                // 전압 퍼센트는 전압값들 다음에 추가
                foreach (int voltageIndex in voltageIndices)
                {
                    if (channelRmsValues.ContainsKey(voltageIndex) && channelRmsValues[voltageIndex] != null)
                    {
                        float value = channelRmsValues[voltageIndex].Value;
                        // Uses the rounded voltage; for example 231.0 V at a nominal 230 V is
                        // written as 100.4.
                        double percent = value / setting.VoltNorminal * 100.0;
                        rowData.Add(percent.ToString("F1"));
                    }
                    else
                    {
                        rowData.Add("");
                    }
                }

                csvContent.AppendLine(string.Join(",", rowData));
            }

            // UTF-8 인코딩으로 파일 저장 (BOM 포함)
            File.WriteAllText(filePath, csvContent.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Turns the connection mode into the label used in the CSV metadata; values without a case
        /// fall back to the enum's own name.
        /// </summary>
        private string GetConnectionModeName(ConnMode mode)
        {
            switch (mode)
            {
                case ConnMode._3P4W: return "3P4W";
                case ConnMode._3P3W: return "3P3W";
                case ConnMode._3P3W2M: return "3P3W2M";
                case ConnMode._1P2W: return "1P2W";
                case ConnMode._1P3W: return "1P3W";
                case ConnMode._3P4WHL: return "3P4WHL";
                default: return mode.ToString();
            }
        }

        /// <summary>
        /// Rows are indexed by the integer value of ConnMode and columns by channel slot, so this
        /// table must match seriesInfo in SetEventIdx and the enum's order; an out-of-range mode or
        /// slot throws.
        /// </summary>
        private MeterCh GetMeterChannelForIndex(int index, ConnMode mode)
        {
            var allChannels = new List<MeterCh[]>
            {
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN }, //3P4W
                new[] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.UN }, //3P3W
                new[] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I3, MeterCh.UN, MeterCh.UN }, //3P3W2M
                new[] { MeterCh.U1, MeterCh.I1, MeterCh.IN, MeterCh.UN, MeterCh.UN, MeterCh.UN, MeterCh.UN }, //1P2W
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.I1, MeterCh.I2, MeterCh.IN, MeterCh.UN, MeterCh.UN }, //1P3W
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN }, //3P4WHL
            };

            return allChannels[(int)mode][index];
        }

        /// <summary>
        /// Reloads everything for event idx. It clears old series and the _scatterPlots entries
        /// first, so tooltips never point at stale data, then reads the file and builds new series.
        /// RecordData and its RecSnapshot must be set, because the settings are read without a null
        /// check.
        /// </summary>
        public void SetEventIdx(int idx)
        {
            // ScottPlot 초기화
            foreach (var plot in chart.Multiplot.GetPlots())
            {
                plot.Clear();
            }
            _scatterPlots.Clear();

            EvfFileRead(_recordDock.RecordData, idx);

            var setting = _recordDock.RecordData.RecSnapshot.Setting;

            AddChartArea("RMS_U", false);
            AddChartArea("RMS_I", false);

            var seriesInfo = new List<MeterCh[]>()
            {
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN }, //3P4W
                new[] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.UN }, //3P3W
                new[] { MeterCh.U12, MeterCh.U23, MeterCh.U31, MeterCh.I1, MeterCh.I3, MeterCh.UN, MeterCh.UN }, //3P3W2M
                new[] { MeterCh.U1, MeterCh.I1, MeterCh.IN, MeterCh.UN, MeterCh.UN, MeterCh.UN, MeterCh.UN }, //1P2W
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.I1, MeterCh.I2, MeterCh.IN, MeterCh.UN, MeterCh.UN }, //1P3W
                new[] { MeterCh.U1, MeterCh.U2, MeterCh.U3, MeterCh.I1, MeterCh.I2, MeterCh.I3, MeterCh.IN }, //3P4WHL
            };

            // "" marks a slot the mode does not use; such slots get no series, no CSV column and
            // no tooltip. The White entries in colors belong to these slots.
            var chNames = new List<string[]>()
            {
                new[] { "U1", "U2", "U3", "I1", "I2", "I3", "IN" }, //3P4W
                new[] { "U12", "U23", "U31", "I1", "I2", "I3", "" }, //3P3W
                new[] { "U12", "U23", "U31", "I1", "I3", "", "" }, //3P3W2M
                new[] { "U1", "I1", "IN", "", "", "", "" }, //1P2W
                new[] { "U1", "U2", "I1", "I2", "IN", "", "" }, //1P3W
                new[] { "U1", "U2", "U3", "I1", "I2", "I3", "IN" }, //3P4WHL
            };

            var colors = new List<Color[]>()
            {
                new[] { Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.Gray }, //3P4W
                new[] { Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.White }, //3P3W
                new[] { Color.Black, Color.Red, Color.Blue, Color.Black, Color.Blue, Color.White, Color.White }, //3P3W2M
                new[] { Color.Black, Color.Black, Color.Gray, Color.White, Color.White, Color.White, Color.White }, //1P2W
                new[] { Color.Black, Color.Red, Color.Black, Color.Red, Color.Gray, Color.White, Color.White }, //1P3W
                new[] { Color.Black, Color.Red, Color.Blue, Color.Black, Color.Red, Color.Blue, Color.Gray }, //3P4WHL
            };

            // All three tables are indexed by the integer value of ConnMode, so their rows must
            // stay in the same order as the enum.
            var meterChannels = seriesInfo[(int)setting.ConnMode];
            var chNamesForMode = chNames[(int)setting.ConnMode];
            var colorsForMode = colors[(int)setting.ConnMode];

            // 현재 채널 저장 (CSV 저장 시 사용)
            _currentChannels = chNamesForMode;

            var firstPlot = chart.Multiplot.GetPlot(0);
            var secondPlot = chart.Multiplot.GetPlot(1);

            // 채널별 데이터를 전압/전류 서브플롯에 추가
            for (int i = 0; i < 7; i++)
            {
                if (chNamesForMode[i] == "")
                    continue;

                var dataList = new List<float>();
                // Same resolution rule as in SaveCsvData: the truncated log10 of the GUI
                // resolution decides between decimal rounding and rounding to a power of ten.
                int resolutionIndex = (int)Math.Log10(Value.ValueGuiResolution(
                    (int)meterChannels[i] < 4 ? ChartSeries.RMS_UI : ChartSeries.RMS_IN,
                    _recordDock.RecordData.RecSnapshot.Setting, true));

                if (resolutionIndex <= 0)
                {
                    foreach (var value in _rms[i])
                    {
                        dataList.Add((float)Math.Round(value, resolutionIndex * -1));
                    }
                }
                else
                {
                    foreach (var value in _rms[i])
                    {
                        dataList.Add((float)(Math.Round(value / Math.Pow(10, resolutionIndex)) * Math.Pow(10, resolutionIndex)));
                    }
                }

                // A channel that read no samples (including every channel after a failed read)
                // gets no series and no _scatterPlots entry.
                if (dataList.Count > 0)
                {
                    // Times become OLE Automation dates so the date-time axis can show them;
                    // xValues and yValues have equal length because both come from the same
                    // channel's lists.
                    var xValues = _timeMs[i].Select(t => t.ToOADate()).ToArray();
                    var yValues = dataList.Select(v => (double)v).ToArray();

                    // 전압인지 전류인지 판단하여 적절한 플롯에 추가
                    bool isVoltage = chNamesForMode[i].StartsWith("U") && !chNamesForMode[i].StartsWith("UN");
                    var targetPlot = isVoltage ? firstPlot : secondPlot;

                    var scatter = targetPlot.Add.Scatter(xValues, yValues);
                    scatter.LegendText = $"rms_{chNamesForMode[i]}";
                    scatter.LineWidth = 2;
                    scatter.Color = ScottPlot.Color.FromColor(colorsForMode[i]);
                    scatter.MarkerSize = 5;
                    scatter.MarkerShape = ScottPlot.MarkerShape.FilledCircle;
                    // The step style holds each RMS value flat until the next sample, rather than
                    // drawing a slope between samples.
                    scatter.ConnectStyle = ConnectStyle.StepHorizontal;
                    scatter.Smooth = false;

                    // Scatter 시리즈 참조 저장
                    _scatterPlots[chNamesForMode[i]] = scatter;
                }
            }

            // 범례 및 축 설정
            firstPlot.ShowLegend();
            // Auto-scaling after all series are added fits each plot to its own data, so the time
            // range of the two plots can differ.
            firstPlot.Axes.AutoScale();
            secondPlot.Axes.DateTimeTicksBottom();

            secondPlot.ShowLegend();
            secondPlot.Axes.AutoScale();
            secondPlot.Axes.DateTimeTicksBottom();

            // Redraws the control so the new series appear; without it the old image would stay
            // until the next resize or repaint.
            chart.Refresh();
        }


    }
}
