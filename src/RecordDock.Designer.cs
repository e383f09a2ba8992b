using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PQA_PC.Properties;
using System.Diagnostics;
using SkiaSharp;
using WeifenLuo.WinFormsUI.Docking;
using Color = System.Drawing.Color;
using DockContent = WeifenLuo.WinFormsUI.Docking.DockContent;
using File = System.IO.File;
using Image = System.Drawing.Image;

namespace PQA_PC
{
    //Log 보기
    public class RecordDock : DockContent
    {

        private DateTimePicker _dateTimePickerE;
        private DateTimePicker _dateTimePickerS;
        private DateTimePicker _dateTimePickerC;
        private LogCursor _logCursor;
        public DateTime EndDateTimeBak { get; private set; } = DateTime.Now;
        public DateTime StartDateTimeBak { get; private set; } = DateTime.Now;
        public DateTime CursorDateTimeBak { get; private set; } = DateTime.Now;
        public DateTime FullEndDateTime;
        public DateTime FullStartDateTime;
        public Deedle.Series<int, DateTime>IihTimeSeries;
        public Deedle.Series<int, DateTime>InhTimeSeries;
        public Deedle.Series<int, DateTime> InpTimeSeries;
        public ObservableCollection<ChartSeries> SelectedSeries;
        public readonly RecordData RecordData; //이 기록이 갖고 있는 데이터. DB경로도 포함한다.
        public readonly bool IsBlank;
        public int CursorIdx = 0;

        public ConcurrentBag<SeriesData> CachedSeriesDatas = new();

        private IContainer components;
        private DockPanel dockPanel1;
        private ToolStrip toolStrip1;


        public DateTime EndDateTime
        {
            get => _endDateTime;
            set
            {
                //범위 필터
                if (value < FullStartDateTime) value = FullStartDateTime;
                if (value > FullEndDateTime) value = FullEndDateTime;
                //스냅 => 실제로 DB상으로 유효한 위치로 보정. 가장 가까운 값으로 변경
                List<DateTime> temp = InpTimeSeries.Values.ToList();
                value = temp.Aggregate((x, y) => Math.Abs((x - value).Ticks) < Math.Abs((y - value).Ticks) ? x : y);
                temp.IndexOf(value);
                if (_endDateTime == value) return;
                EndDateTimeBak = _endDateTime;

                _endDateTime = value;
                BeginInvoke((Action)(() =>
                {
                    _dateTimePickerE.Value = _endDateTime;

                })); //컨트롤 업데이트. 
                BeginInvoke((Action)(() =>
                {
                    for (var i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        // LogTrend 변경 - 
                        (dockPanel1.Contents[i] as LogTrend)?.SetCursorRange(_startDateTime, _endDateTime);
                        // DataTable변경 - 
                        (dockPanel1.Contents[i] as TableDock)?.ReserveRefreshDatagrid();
                    }
                }));
            }
        }

        public DateTime StartDateTime
        {
            get => _startDateTime;
            set
            {
                //범위 필터
                if (value < FullStartDateTime) value = FullStartDateTime;
                if (value > FullEndDateTime) value = FullEndDateTime;
                //스냅 => 실제로 DB상으로 유효한 위치로 보정. 가장 가까운 값으로 변경
                List<DateTime> temp = InpTimeSeries.Values.ToList();
                value = temp.Aggregate((x, y) => (Math.Abs((x - value).Ticks) < Math.Abs((y - value).Ticks)) ? x : y);
                temp.IndexOf(value);
                if (_startDateTime == value) return;
                StartDateTimeBak = _startDateTime;
                _startDateTime = value;
                BeginInvoke((Action)(() =>
                {
                    _dateTimePickerS.Value = _startDateTime;

                })); //컨트롤 업데이트. 
                BeginInvoke((Action)(() =>
                {
                    for (var i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        // LogTrend 변경 - 
                        (dockPanel1.Contents[i] as LogTrend)?.SetCursorRange(_startDateTime, _endDateTime);
                        // DataTable변경 - 
                        (dockPanel1.Contents[i] as TableDock)?.ReserveRefreshDatagrid();
                    }
                }));
            }
        }

        public DateTime CursorDateTime
        {
            get => _cursorDateTime;
            set
            {
                //범위 필터
                if (value < FullStartDateTime) value = FullStartDateTime;
                if (value > FullEndDateTime) value = FullEndDateTime;


                //스냅 => 실제로 DB상으로 유효한 위치로 보정. 가장 가까운 값으로 변경
                List<DateTime> temp = InpTimeSeries.Values.ToList();
                value = temp.Aggregate((x, y) => (Math.Abs((x - value).Ticks) < Math.Abs((y - value).Ticks)) ? x : y);
                int CursorIdx = temp.IndexOf(value);
                if (_cursorDateTime == value) return;

                CursorDateTimeBak = _cursorDateTime;
                _cursorDateTime = value;

                if (_cursorDateTime < StartDateTime||  _cursorDateTime > EndDateTime)
                {
                    TimeSpan temp2 = _endDateTime - StartDateTime;
                    StartDateTime = _cursorDateTime - new TimeSpan(temp2.Ticks/2);
                    EndDateTime = _cursorDateTime + new TimeSpan(temp2.Ticks/2);
                }
                //_logCursor에게 위치가 바뀌었다고 알려줌
                BeginInvoke((Action)(() =>
                {
                    BeginInvoke((Action)(() =>
                    {
                        _dateTimePickerC.Value = _cursorDateTime;
                    })); //컨트롤 업데이트.
                    _logCursor?.SetPosition(_cursorDateTime, CursorIdx);
                    //LogTrend, DataTable, EventDock 에게 위치가 바뀌었다고 알려줌
                    for (var i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        if (dockPanel1.Contents[i] is LogTrend) ((LogTrend)dockPanel1.Contents[i]).SetCursorPosition(_cursorDateTime);
                        if (dockPanel1.Contents[i] is TableDock) ((TableDock)dockPanel1.Contents[i]).SetCursorPosition(_cursorDateTime, CursorIdx);
                        if (dockPanel1.Contents[i] is EventDock) ((EventDock)dockPanel1.Contents[i]).SetCursorPosition(_cursorDateTime);

                    }
                }));


            }
        }

        public Report Report { get; }

        public RecordDock(RecordData recordData, bool isBlank = false)
        {
            RecordData = recordData;
            IsBlank = isBlank;

            InitializeComponent();
            toolStrip1.Items.Add(new ToolStripButton(Resources.CreateReport_Home, Resources.HOME28, toolStripButtonHome_Click) { DisplayStyle = ToolStripItemDisplayStyle.Image, ImageScaling = ToolStripItemImageScaling.None });
            toolStrip1.Items.Add(new ToolStripButton(Resources.RecordDock_AddTrend, Resources.Trend, toolStripButtonCursor_Click) { DisplayStyle = ToolStripItemDisplayStyle.Image, ImageScaling = ToolStripItemImageScaling.None });
            dockPanel1.DocumentStyle = DocumentStyle.DockingSdi;
            SelectedSeries = new ObservableCollection<ChartSeries>();
            SelectedSeries.CollectionChanged += SelectedSeriesChanged;

            Text = Resources.RecordDock_RecordDock_Record_ + " " + RecordData.RecInfo.SessionName + " (" + RecordData.RecInfo.DevSerial + ")";
            Report = new Report(this);
        }

        private int _logEventSeletedIdx = -1;
        public int LogEventSeletedIdx
        {
            get => _logEventSeletedIdx;
            set
            {

                _logEventSeletedIdx = value;
                BeginInvoke((Action)(() =>
                {
                    for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        if (dockPanel1.Contents[i] is EventDock)
                        {
                            (dockPanel1.Contents[i] as EventDock).SetEventRow(_logEventSeletedIdx);
                        }
                    }
                    for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        if (dockPanel1.Contents[i] is EventWaveDock)
                        {
                            (dockPanel1.Contents[i] as EventWaveDock).SetEventIdx(_logEventSeletedIdx);
                        }
                    }
                    for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
                    {
                        if (dockPanel1.Contents[i] is EventRmsDock)
                        {
                            (dockPanel1.Contents[i] as EventRmsDock).SetEventIdx(_logEventSeletedIdx);
                        }
                    }
                }));
            }
        }
        private DateTime _cursorDateTime = DateTime.Now;
        private DateTime _endDateTime = DateTime.Now;
        private DateTime _startDateTime = DateTime.Now;

        private void RecordDock_Load(object sender, EventArgs e)
        {
            #region ToolStrip 날짜 선택자
            var labelPeriod = new ToolStripLabel()
            {
                Name = "toolStripLabel1",
                Size = new Size(88, 22),
                Text = Resources.RecordDock_RecordDock_Load_period
            };
            toolStrip1.Items.Add(labelPeriod);
            _dateTimePickerS = new DateTimePicker()
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "yyyy/MM/dd HH:mm:ss",
                Value = StartDateTime,
                Width = 180
            };
            var host0 = new ToolStripControlHost(_dateTimePickerS)
            {
                Name = "ToolStripDatePickerS"
            };
            toolStrip1.Items.Add(host0);
            _dateTimePickerE = new DateTimePicker()
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "yyyy/MM/dd HH:mm:ss",
                Value = _endDateTime,
                Width = 180
            };
            var host1 = new ToolStripControlHost(_dateTimePickerE)
            {
                Name = "ToolStripDatePickerE"
            };
            toolStrip1.Items.Add(host1);
            var toolStButApply = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.apply_img,
                ImageTransparentColor = Color.Magenta,
                Name = "toolStripButton1",
                ImageScaling = ToolStripItemImageScaling.None,
                Size = new Size(28, 28),
                Text = Resources.RecordDock_RecordDock_Load_Apply
            };
            toolStButApply.Click += toolStripButtonApply_Click;
            toolStrip1.Items.Add(toolStButApply);

            // Full
            toolStButApply = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.FULLTIME,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = Color.Magenta,
                Name = "toolStripButton1",
                Size = new Size(28, 28),
                Text = Resources.RecordDock_RecordDock_Load_FullTime
            };
            toolStButApply.Click += toolStripButtonFullTime_Click;
            toolStrip1.Items.Add(toolStButApply);


            // 분리
            var sep3 = new ToolStripSeparator();
            toolStrip1.Items.Add(sep3);


            // 커서정보
            var labelCursor = new ToolStripLabel()
            {
                Name = "toolStripLabel1",
                Size = new Size(88, 22),
                Text = Resources.RecordDock_RecordDock_Load_Cursor
            };
            toolStrip1.Items.Add(labelCursor);
            _dateTimePickerC = new DateTimePicker()
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "yyyy/MM/dd HH:mm:ss",
                Value = CursorDateTime,
                Width = 180
            };
            host0 = new ToolStripControlHost(_dateTimePickerC)
            {
                Name = "ToolStripDatePickerC"
            };
            toolStrip1.Items.Add(host0);

            toolStButApply = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.apply_img,
                ImageTransparentColor = Color.Magenta,
                Name = "toolStripButton1",
                ImageScaling = ToolStripItemImageScaling.None,
                Size = new Size(28, 28),
                Text = Resources.RecordDock_RecordDock_Load_Apply
            };
            toolStButApply.Click += (object o, EventArgs args) =>
            {
                CursorDateTime = _dateTimePickerC.Value;
            };
            toolStrip1.Items.Add(toolStButApply);




            // 분리
            var sep4 = new ToolStripSeparator();
            toolStrip1.Items.Add(sep4);


            // EN50160
            toolStButApply = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageTransparentColor = Color.Magenta,
                Image = Resources.EN50160,
                ImageScaling = ToolStripItemImageScaling.None,
                Name = "toolStripButton1",
                Size = new Size(28, 28),
                Text = "EN50160 Report"
            };
            toolStButApply.Click += delegate
            {
                if (RecordData.RecInfo.IntervalSec > 600)
                {
                    MessageBox.Show(Resources.RecordDock_RecordDock_Load_);
                    MessageBox.Show(Resources.RecordDock_RecordDock_Load_3);
                    return;
                }
                if (!RecordData.IsIncludeHarm ||
                    !RecordData.IsIncludeIntHarm ||
                    !RecordData.RecSnapshot.Event.SwellEn ||
                    !RecordData.RecSnapshot.Event.DipEn ||
                    !RecordData.RecSnapshot.Event.InterruptEn)
                {
                    MessageBox.Show(Resources.RecordDock_RecordDock_Load_);
                    if (MessageBox.Show(Resources.RecordDock_RecordDock_Load_2, "", MessageBoxButtons.YesNo) == DialogResult.No) return;
                }
                try
                {
                    Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
                }
                catch (Exception)
                {
                    // ignored
                }

                var dialog = new SaveFileDialog()
                {
                    InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                    FileName = "Report_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf",
                    Filter = Resources.CreateReport_toolStripButtonCreate_Click_PDF_files____pdf____pdf,
                    FilterIndex = 2,
                    Title = Resources.RecordDock_RecordDock_Load_Save_EN50160_Report
                };
                if (dialog.ShowDialog() != DialogResult.OK) return;
                var savePath = dialog.FileName;
                if (!helper.SafeDeleteFile(savePath)) return;

                StartDateTime = FullStartDateTime;
                EndDateTime = FullEndDateTime;
                Invoke(new MethodInvoker(() =>
                {
                    WaitWindow.Show(Report.ReportWorkerMethod, "Creating report...", savePath);
                }));

                try
                {
                    Process.Start(new ProcessStartInfo(savePath)
                    {
                        UseShellExecute = true
                    });
                }
                catch
                {
                    // ignored
                }
            };
            if (RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P2W && RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P3W)
            {
                toolStrip1.Items.Add(toolStButApply);
            }

            // 한국식 EN50160 보고서
            toolStButApply = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageTransparentColor = Color.Magenta,
                Image = Resources.pq_report,
                ImageScaling = ToolStripItemImageScaling.None,
                Name = "toolStripButton1",
                Size = new Size(28, 28),
                Text = "Korean Report"
            };
            toolStButApply.Click += delegate
            {
                #region 
                //PSum 평균값의 절대값이 가장 큰 위치를 찾는다
                List<float> p10mPSumAvg = LogFileReader.RecordGetSeriseData(CachedSeriesDatas, RecordData.DbPath, ChartSeries.PSum_Avg,
                RecordData.RecSnapshot.Setting, RecordData.RecInfo);

                int maxidx = 0;
                float max = float.MinValue;
                int temp = 0;
                foreach (var p in p10mPSumAvg)
                {
                    var sum = Math.Abs(p);
                    if (sum > max)
                    {
                        max = sum;
                        maxidx = temp;
                    }
                    temp++;
                }
                // 중심 구간 찾기 
                        DateTime start = RecordData.RecInfo.StarTime;
                DateTime end = RecordData.RecInfo.EndTime;
                DateTime inpTimeStamp;

                float[] meterValuesArray = LogFileReader.RecordGetIntervalData(RecordData, maxidx, out inpTimeStamp);
                MeterSetting meterSetting = RecordData.RecSnapshot.Setting;
                MeterValue meterValue = RecordData.RecSnapshot.Value;

                // null체크
                if (meterValue.PSum == null)
                {
                    meterValue.PSum = new MeterPowValue();
                }
                if (meterValue.U1 == null)
                {
                    meterValue.U1 = new MeterChValue();
                }
                if (meterValue.U2 == null)
                {
                    meterValue.U2 = new MeterChValue();
                }
                if (meterValue.U3 == null)
                {
                    meterValue.U3 = new MeterChValue();
                }
                if (meterValue.U12 == null)
                {
                    meterValue.U12 = new MeterChValue();
                }
                if (meterValue.U23 == null)
                {
                    meterValue.U23 = new MeterChValue();
                }
                if (meterValue.U31 == null)
                {
                    meterValue.U31 = new MeterChValue();
                }
                if (meterValue.I1 == null)
                {
                    meterValue.I1 = new MeterChValue();
                }
                if (meterValue.I2 == null)
                {
                    meterValue.I2 = new MeterChValue();
                }
                if (meterValue.I3 == null)
                {
                    meterValue.I3 = new MeterChValue();
                }
                bool is3ph = (meterSetting.ConnMode == ConnMode._3P3W || meterSetting.ConnMode == ConnMode._3P3W2M);
                var report = new KrReport(RecordData.RecSnapshot, is3ph,start,end,inpTimeStamp, meterValuesArray, this);
                report.ShowDialog();
                #endregion
            };
            if (RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P2W && RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P3W)
            {
                toolStrip1.Items.Add(toolStButApply);
                toolStButApply.Visible = Equals(Thread.CurrentThread.CurrentCulture, new CultureInfo("ko-KR"));
            }

            #endregion

            var temp = LogFileReader.GetTimeData2(RecordData, "inp");
            InpTimeSeries = new Deedle.Series<int, DateTime>(Enumerable.Range(0, temp.Count), temp);
            DateTime min = InpTimeSeries.Values.Min();
            DateTime max = InpTimeSeries.Values.Max();

            if (RecordData.IsIncludeHarm)
            {
                var temp0 = LogFileReader.GetTimeData2(RecordData, "inh");
                InhTimeSeries = new Deedle.Series<int, DateTime>(Enumerable.Range(0, temp0.Count), temp0);
                if (InhTimeSeries.KeyCount > 0 && min > InhTimeSeries.Values.Min())
                    min = InhTimeSeries.Values.Min();
                if (InhTimeSeries.KeyCount > 0 && max < InhTimeSeries.Values.Max())
                    max = InhTimeSeries.Values.Max();
            }
            if (RecordData.IsIncludeIntHarm)
            {
                var temp0 = LogFileReader.GetTimeData2(RecordData, "iih");
                IihTimeSeries = new Deedle.Series<int, DateTime>(Enumerable.Range(0, temp0.Count), temp0);
                if (IihTimeSeries.KeyCount > 0 && min > IihTimeSeries.Values.Min())
                    min = IihTimeSeries.Values.Min();
                if (IihTimeSeries.KeyCount > 0 && max < IihTimeSeries.Values.Max())
                    max = IihTimeSeries.Values.Max();
            }

            FullStartDateTime = min;
            FullEndDateTime = max;

            StartDateTime = min;
            EndDateTime = max;

            InitRecordDock();
        }

        public async Task InitRecordDock()
        {
            await WaitForm.ShowAsync(Program.MainForm, async (progress, token) =>
            {
                await Task.Delay(100);
                await WorkerMethod(progress, token);
            }, "Loading...");
        }
        public async Task WorkerMethod(IProgress<(string, int, string, int)> progress, CancellationToken cancellationToken)
        {
            try
            {
                progress?.Report((Resources.RecordDock_InitializingUI, 0, "", 0));

                // RecordDock_Load가 UI 스레드에서 실행되고 있다고 가정함.
                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating Dock...");
                    progress?.Report((Resources.RecordDock_CreatingDock, 10, "", 0));
                });
                LogInfoDock HomeDock = null;
                await InvokeAsync(() =>
                {
                    HomeDock = new LogInfoDock(this);
                    HomeDock.Show(dockPanel1, DockState.Document);
                });

                await Task.Run(() =>
                {
                    Trace.WriteLine("Add trend");
                    progress?.Report((Resources.RecordDock_AddTrend, 15, "", 0));
                });

                // 파형 트랜드 만들기 
                LogTrend logWaveTrend = null;
                await InvokeAsync(() =>
                {
                    logWaveTrend = new LogTrend(this);
                    logWaveTrend.Show(dockPanel1, DockState.Document);
                });

                await Task.Delay(100, cancellationToken);

                await Task.Run(() =>
                {
                    Trace.WriteLine("Initializing graph");
                    progress?.Report((Resources.RecordDock_InitializingGraph, 20, "", 0));
                });

                //차트 UI 업데이트 
                await InvokeAsync(() =>
                {
                    logWaveTrend.InitChart(progress, cancellationToken, IsBlank);
                });



                // 이벤트 파형 Dock 
                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating event wave tab");
                    progress?.Report((Resources.RecordDock_CreatingEventWaveTab, 50, "", 0));
                });

                EventWaveDock eventDock = null;

                await InvokeAsync(() =>
                {
                    eventDock = new EventWaveDock(this);
                    eventDock.Show(dockPanel1, DockState.Document);
                });

                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating event rms tab");
                    progress?.Report((Resources.RecordDock_CreatingEventRmsTab, 55, "", 0));
                });

                EventRmsDock eventRmsDock = null;
                await InvokeAsync(() =>
                {
                    eventRmsDock = new EventRmsDock(this);
                    eventRmsDock.Show(dockPanel1, DockState.Document);
                });
                // Cursor Dock
                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating cursor tab...");
                    progress?.Report((Resources.RecordDock_CreatingCursorTab, 60, "", 0));
                });
                await InvokeAsync(() =>
                {
                    _logCursor = new LogCursor(this);
                    _logCursor.Show(logWaveTrend.Pane, DockAlignment.Left, 0.25);

                });

                // 이벤트 Event Dock
                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating event tab...");
                    progress?.Report((Resources.RecordDock_CreatingEventTab, 70, "", 0));
                });
                await InvokeAsync(() =>
                {
                    var eventListDock = new EventDock(this);
                    eventListDock.Show(_logCursor.Pane, DockAlignment.Top, 0.5);
                });

                // 데이터 테이블 만들기 

                await Task.Run(() =>
                {
                    Trace.WriteLine("Creating data table...");
                    progress?.Report((Resources.RecordDock_CreatingDataTable, 75, "", 0));
                });

                TableDock tableDock = null;
                await InvokeAsync(() =>
                {
                    //데이터테이블
                    tableDock = new TableDock(this);
                    tableDock.Show(logWaveTrend.Pane, DockAlignment.Bottom, 0.33);
                });

                await InvokeAsync(() =>
                {
                    eventDock.DockTo(tableDock.Pane, DockStyle.Fill, 1);
                    eventRmsDock.DockTo(tableDock.Pane, DockStyle.Fill, 2);
                    HomeDock.DockTo(tableDock.Pane, DockStyle.Fill, 3);
                });

                //첫 데이터 테이블 표시
                await Task.Run(() => tableDock.RefreshDatagridAsync(progress, cancellationToken));

                await InvokeAsync(() =>
                {
                    tableDock.Activate();
                });
                progress?.Report((Resources.RecordDock_LoadingComplete, 100, "", 100));
            }
            catch (Exception ex)
            {

                await InvokeAsync(() =>
                {
                    MessageBox.Show(
                        "An error occurred: " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                });
            }
        }

        private Task InvokeAsync(Action action)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            BeginInvoke((MethodInvoker)(() =>
            {
                try
                {
                    action();              // 실제 UI 갱신 수행
                    tcs.SetResult(null);   // 성공적으로 실행되면 Task 완료 신호
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);  // 예외 발생 시 Task에 예외 전달
                }
            }));
            return tcs.Task;
        }

        #region 툴바 클릭
        private void toolStripButtonCursor_Click(object sender, EventArgs e)
        {
            var logWaveTrend = new LogTrend(this);
            logWaveTrend.Show(dockPanel1, DockState.Document);
        }

        private void toolStripButtonApply_Click(object sender, EventArgs e)
        {
            StartDateTime = _dateTimePickerS.Value;
            EndDateTime = _dateTimePickerE.Value;
        }
        private void toolStripButtonFullTime_Click(object sender, EventArgs e)
        {
            StartDateTime = FullStartDateTime;
            EndDateTime = FullEndDateTime;
        }


        private void toolStripButtonHome_Click(object sender, EventArgs e)
        {
            Program.MainForm.IconMenu.Show(Program.MainForm.dockPanel1, DockState.Document);
            DockHandler.DockPanel = null;
            Close();
        }
        #endregion

        private void RecordDock_FormClosing(object sender, FormClosingEventArgs e)
        {
            for (var i = dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                dockPanel1.Contents[i].DockHandler.Close();
                Thread.Sleep(100);
            }
        }

        private void dockPanel1_ActiveContentChanged(object sender, EventArgs e)
        {
        }

        #region 시리즈추가,삭제 : 모든 데이터테이블에 반영한다
        private void SelectedSeriesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            foreach (IDockContent c in dockPanel1.Contents)
            {
                if (c is TableDock) ((TableDock)c).ReserveRefreshDatagrid();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            if (!IsDisposed) base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            dockPanel1 = new DockPanel();
            dockPanel1.Theme = new VS2015LightTheme();
            toolStrip1 = new ToolStrip();
            SuspendLayout();
            // 
            // dockPanel1
            // 
            dockPanel1.Dock = DockStyle.Fill;
            dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
            dockPanel1.Location = new Point(0, 30);
            dockPanel1.Name = "dockPanel1";
            dockPanel1.Size = new Size(815, 827);
            dockPanel1.TabIndex = 0;
            dockPanel1.ActiveContentChanged += dockPanel1_ActiveContentChanged;
            // 
            // toolStrip1
            // 
            toolStrip1.AutoSize = false;
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(815, 36);
            toolStrip1.TabIndex = 1;
            toolStrip1.Text = "toolStrip1";
            // 
            // RecordDock
            // 
            AutoScaleDimensions = new SizeF(7F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(815, 857);
            Controls.Add(dockPanel1);
            Controls.Add(toolStrip1);
            Name = "RecordDock";
            Text = "RecordDock";
            FormClosing += RecordDock_FormClosing;
            Load += RecordDock_Load;
            ResumeLayout(false);
        }
    }
}
