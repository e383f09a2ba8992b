/*
 * Shows a borderless modal progress dialog while asynchronous work runs, with a main progress bar
 * and an optional sub progress bar, each paired with elapsed and estimated remaining time.
 * ShowAsync builds the form, starts the caller's work from the Shown event, and hands it an
 * IProgress wrapper and a CancellationToken. Progress reports flow through the _updateProgress
 * delegate, which updates labels and bars on the UI thread, stores the latest percentages and
 * refreshes the time labels. A one-second WinForms timer refreshes the time labels between
 * reports. The cancel button signals the token while work runs; once work finishes it becomes an
 * OK button whose click completes _closeTaskSource so the dialog can close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace PQA_PC
{
    public class WaitForm : Form
    {
        private readonly Label _mainLabel;
        private readonly Label _subLabel;
        private readonly Label _timeLabel;
        private readonly Label _subTimeLabel;
        private readonly ProgressBar _mainProgressBar;
        private readonly ProgressBar _subProgressBar;
        private readonly Panel _containerPanel;
        private readonly Button _cancelButton;
        private readonly IWin32Window _owner;
        /// <summary>
        /// Holds the lambda built at the end of the constructor; it re-invokes itself through
        /// Invoke when called off the UI thread, so it must be assigned before any report arrives.
        /// </summary>
        private Action<string, int, string, int> _updateProgress;
        /// <summary>
        /// Main stopwatch: started on Load, stopped when the work completes, and feeds the main
        /// elapsed and remaining labels.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _stopwatch;
        /// <summary>
        /// Restarted whenever a new sub step begins (see the subValue == 0 check), so sub timings
        /// cover only the current step.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _subStopwatch;
        private DateTime _startTime;
        private readonly bool _useSubProgress;
        private readonly bool _showCancelButton;
        /// <summary>
        /// Cancelled by the cancel button; its token is what ShowAsync passes to the work and to
        /// the closing delay.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Completed by the button click once the button has been switched to OK; ShowAsync awaits
        /// this before setting DialogResult.
        /// </summary>
        private TaskCompletionSource<bool> _closeTaskSource;
        private readonly System.Windows.Forms.Timer _elapsedTimer; // 명시적 Timer 사용
        private Label _mainElapsedLabel;
        private Label _mainRemainingLabel;
        private Label _subElapsedLabel;
        private Label _subRemainingLabel;
        /// <summary>
        /// Latest main and sub percentages reported, or -1 while none has been reported;
        /// UpdateTimeDisplay reads them to decide which time labels to fill.
        /// </summary>
        private int _currentMainValue = -1;
        private int _currentSubValue = -1;

        /// <summary>
        /// Builds the whole layout in code. The owner is only used on Load, to center the dialog
        /// over a Form owner. useSubProgress and showCancelButton decide which sections are added
        /// and how tall the form is.
        /// </summary>
        public WaitForm(IWin32Window owner, string initialMessage = null, bool useSubProgress = true, bool showCancelButton = true)
        {
            _owner = owner;
            _stopwatch = new System.Diagnostics.Stopwatch();
            _subStopwatch = new System.Diagnostics.Stopwatch();
            _startTime = DateTime.Now;
            _useSubProgress = useSubProgress;
            _showCancelButton = showCancelButton;
            _cancellationTokenSource = new CancellationTokenSource();
            _closeTaskSource = new TaskCompletionSource<bool>();

            // 타이머 초기화 (Timer 사용)
            _elapsedTimer = new System.Windows.Forms.Timer();
            // Ticks on the UI thread every second so elapsed and remaining times keep moving
            // between progress reports; it is started on Load and stopped on FormClosing or when
            // the work completes.
            _elapsedTimer.Interval = 1000; // 1초
            _elapsedTimer.Tick += ElapsedTimer_Tick;

            if (initialMessage == null)
            {
                // A null message falls back to the resource text; ShowAsync applies the same
                // default before calling here.
                initialMessage = Properties.Resources.WaitForm_PleaseWait;
            }

            // Basic form setup
            this.Text = Properties.Resources.WaitForm_PleaseWaitTitle;
            // Height depends on which sections exist: 200 with sub progress and button, 160 with
            // sub progress only, 120 with the button only, 80 with neither; width is always 400.
            this.Size = new Size(400, _useSubProgress ? (_showCancelButton ? 200 : 160) : (_showCancelButton ? 120 : 80));
            this.FormBorderStyle = FormBorderStyle.None; // Remove title bar
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false; // No close button
            // With no border style, the black showing through the 1 px padding of outerPanel draws
            // a thin frame around the control-colored content.
            this.BackColor = Color.FromArgb(0, 0, 0); // Black border color

            // Create outer container with black border
            var outerPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(1),
                BackColor = Color.Black
            };

            // Create main container
            _containerPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(5),
                BackColor = SystemColors.Control
            };

            // Main task label
            _mainLabel = new Label
            {
                Text = initialMessage,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Height = 25,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // Main percentage label - right bottom
            var mainPercentLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                Dock = DockStyle.Right,
                Width = 70,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // Main label container
            var mainLabelPanel = new Panel
            {
                Height = 25,
                Dock = DockStyle.Top,
                BackColor = SystemColors.Control
            };
            // mainPercentLabel is a local captured by the _updateProgress lambda below, which
            // writes the percentage text into it; subPercentLabel is used the same way.
            mainLabelPanel.Controls.Add(mainPercentLabel);
            mainLabelPanel.Controls.Add(_mainLabel);

            // Sub task label
            _subLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Height = 25,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // Sub percentage label - right bottom
            var subPercentLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                Dock = DockStyle.Right,
                Width = 70,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // Sub label container
            var subLabelPanel = new Panel
            {
                Height = 25,
                Dock = DockStyle.Top,
                BackColor = SystemColors.Control
            };
            subLabelPanel.Controls.Add(subPercentLabel);
            subLabelPanel.Controls.Add(_subLabel);

            // Progress bars
            _mainProgressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Continuous,
                Height = 23,
                Dock = DockStyle.Top,
                Value = 0,
                Maximum = 100,
                Margin = new Padding(0, 5, 0, 10)  // 아래쪽에 10픽셀 margin 추가
            };

            _subProgressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Continuous,
                Height = 23,
                Dock = DockStyle.Top,
                Value = 0,
                Maximum = 100
            };

            // 상세 정보를 위한 TableLayoutPanel (2 columns)
            var mainInfoLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 25,
                BackColor = SystemColors.Control,
                ColumnCount = 2,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            // Two equal columns: elapsed time on the left, remaining time on the right.
            mainInfoLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            mainInfoLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            // 메인 진행바의 경과 시간 레이블
            _mainElapsedLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // 메인 진행바의 남은 시간 레이블
            _mainRemainingLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // mainInfoLayout에 레이블 추가
            mainInfoLayout.Controls.Add(_mainElapsedLabel, 0, 0);
            mainInfoLayout.Controls.Add(_mainRemainingLabel, 1, 0);

            var subInfoLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 25,
                BackColor = SystemColors.Control,
                ColumnCount = 2,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            subInfoLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            subInfoLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            // 서브 진행바의 경과 시간 레이블
            _subElapsedLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // 서브 진행바의 남은 시간 레이블
            _subRemainingLabel = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Control,
                Font = new Font(DefaultFont, FontStyle.Regular)
            };

            // subInfoLayout에 레이블 추가
            subInfoLayout.Controls.Add(_subElapsedLabel, 0, 0);
            subInfoLayout.Controls.Add(_subRemainingLabel, 1, 0);

            // 추가: 진행바와 텍스트 사이에 구분선 추가
            var mainDivider = new Panel
            {
                Height = 1,
                Dock = DockStyle.Top,
                BackColor = Color.LightGray,
                Margin = new Padding(0, 5, 0, 5)
            };

            // 메시지 컨테이너
            _containerPanel.Controls.Add(mainInfoLayout);
            // 메인 진행바
            _containerPanel.Controls.Add(_mainProgressBar);
            // Every section is docked, and WinForms resolves docking by each control's position in
            // Controls, so the order of these Add calls sets the vertical order of label, bar and
            // time row.
            _containerPanel.Controls.Add(mainLabelPanel);

            // Add controls to container
            if (_useSubProgress)
            {
                // The sub section and its divider are only added when useSubProgress is set; the
                // sub controls are still created, and the update delegate and UpdateTimeDisplay
                // skip them when the flag is off.
                _containerPanel.Controls.Add(mainDivider); // 메인과 서브 사이 구분선
                _containerPanel.Controls.Add(subInfoLayout);
                _containerPanel.Controls.Add(_subProgressBar);
                _containerPanel.Controls.Add(subLabelPanel);
            }

            // Cancel button panel at bottom
            if (_showCancelButton)
            {
                // Docked to the bottom, so it stays below the top-docked sections whatever the add
                // order.
                var buttonPanel = new Panel
                {
                    Height = 40,
                    Dock = DockStyle.Bottom,
                    BackColor = SystemColors.Control,
                    Padding = new Padding(0, 5, 0, 0)
                };

                // Cancel button
                _cancelButton = new Button
                {
                    Text = Properties.Resources.LogListDock_CancelButton,
                    Width = 120,
                    Height = 30,
                    Anchor = AnchorStyles.Right,
                    Location = new Point(buttonPanel.Width - 120, 5),
                    BackColor = SystemColors.Control
                };

                // Set up cancel button click event
                _cancelButton.Click += (s, e) => {
                    // ShowAsync sets Tag to OK only after the work has finished, so the same
                    // button first requests cancellation and later closes the dialog.
                    if ((string)_cancelButton.Tag == "OK")
                    {
                        // Complete the task to close the form
                        _closeTaskSource.SetResult(true);
                    }
                    else
                    {
                        // Disabling the button blocks a second cancel click. The dialog stays open
                        // until the work observes the token and ShowAsync sets DialogResult.
                        _cancelButton.Enabled = false;
                        _cancelButton.Text = Properties.Resources.WaitForm_Canceling;
                        _cancellationTokenSource.Cancel();
                    }
                };

                buttonPanel.Controls.Add(_cancelButton);
                _containerPanel.Controls.Add(buttonPanel);
            }

            // Assemble form
            outerPanel.Controls.Add(_containerPanel);
            this.Controls.Add(outerPanel);

            // Position relative to owner form
            this.Load += (s, e) => {
                // Only a Form owner supplies a position; any other IWin32Window keeps
                // CenterScreen. Example: an owner at (100, 100) sized 800x600 and this 400x200
                // form give X = 100 + 200 = 300 and Y = 100 + 200 + 50 = 350, centered and shifted
                // 50 px down.
                if (_owner is Form ownerForm)
                {
                    this.Location = new Point(
                        ownerForm.Location.X + (ownerForm.Width - this.Width) / 2,
                        ownerForm.Location.Y + (ownerForm.Height - this.Height) / 2 + 50);
                }
                // 폼이 로드되면 타이머 시작
                _stopwatch.Start();
                // Timing starts when the form loads, not when it is constructed, so setup time
                // before showing is not counted.
                _subStopwatch.Start();
                _elapsedTimer.Start();
            };

            // 폼이 닫힐 때 타이머 정지
            this.FormClosing += (s, e) => {
                // Stopping here keeps ticks from reaching UpdateTimeDisplay while the form is
                // being closed.
                _elapsedTimer.Stop();
            };

            // Create update delegate for progress reporting
            _updateProgress = (mainMessage, mainValue, subMessage, subValue) => {
                // Reports may come from any thread; Invoke reruns this same delegate synchronously
                // on the UI thread, so the reporting thread waits until the update is applied.
                if (this.InvokeRequired)
                {
                    this.Invoke(_updateProgress, mainMessage, mainValue, subMessage, subValue);
                    return;
                }

                System.Diagnostics.Trace.WriteLine($"Progress: '{mainMessage}' ({mainValue}%), / '{subMessage}' ({subValue}%)");

                // 메인 진행바 정보 업데이트
                if (mainMessage != null)
                    _mainLabel.Text = mainMessage;
                // The bar value is clamped to 0-100 while the label shows the raw value, so 150
                // fills the bar and reads 150%.
                if (mainValue >= 0)
                {
                    _mainProgressBar.Value = Math.Min(100, Math.Max(0, mainValue));
                    mainPercentLabel.Text = $"{mainValue}%";
                }
                else if (mainValue == -2)
                {
                    // -2 turns the main bar into a marquee and clears its percentage. Other
                    // negatives such as -1 change neither, so a caller can update only the
                    // message.
                    _mainProgressBar.Value = 0;
                    _mainProgressBar.Style = ProgressBarStyle.Marquee;
                    mainPercentLabel.Text = "";
                }

                // 서브 진행바 정보 업데이트
                if (_useSubProgress)
                {
                    // A null message keeps the current text, so callers can send only numbers.
                    if (subMessage != null)
                        _subLabel.Text = subMessage;
                    if (subValue >= 0)
                    {
                        // 새로운 서브 진행바가 시작될 때 스톱워치 리셋
                        if (subValue == 0 && (_currentSubValue == 100 || _currentSubValue < 0))
                        {
                            // A 0 that follows a finished step (100) or comes as the first report
                            // begins a new step. Reporting 0 through 100 and then 0 restarts the
                            // sub stopwatch, but 40 then 0 does not.
                            _subStopwatch.Restart();
                        }

                        _subProgressBar.Value = Math.Min(100, Math.Max(0, subValue));
                        subPercentLabel.Text = $"{subValue}%";
                    }
                }

                // 값 저장 후 시간 표시 업데이트
                if (mainValue >= 0) _currentMainValue = mainValue;
                // Only non-negative values are stored, so -1 or -2 keep the last percentage for
                // the remaining-time estimate.
                if (subValue >= 0) _currentSubValue = subValue;

                // 시간 표시 업데이트
                UpdateTimeDisplay();
            };
        }

        // TimeSpan을 적절한 형식으로 변환하는 함수 추가
        private string FormatTimeSpan(TimeSpan ts)
        {
            // Example: 3725 s gives TotalHours 1.03 and so 1h 2m 5s; hours use the truncated
            // total, so 26 hours show as 26h rather than rolling into days, and 45 s shows as 45s.
            if (ts.TotalHours >= 1)
                return $"{(int)ts.TotalHours}h {ts.Minutes}m {ts.Seconds}s";
            else if (ts.TotalMinutes >= 1)
                return $"{ts.Minutes}m {ts.Seconds}s";
            else
                return $"{ts.Seconds}s";
        }

        // Timer Tick 이벤트핸들러 (Timer 사용)
        private void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread once a second, so times advance even when no report arrives.
            UpdateTimeDisplay();
        }

        // Timer UI 확인 및 업데이트
        private void UpdateTimeDisplay()
        {
            // UI 핸들이 없거나 폼이 폐기된 경우 처리하지 않음
            if (IsDisposed || !IsHandleCreated)
                return;

            // 경과 시간 레이블 업데이트
            var mainElapsed = _stopwatch.Elapsed;

            // Main elapsed time is shown in both branches, so it appears from the first tick
            // before any percentage is reported; only the remaining-time label needs a stored
            // value above zero.
            if (_currentMainValue >= 0)
            {
                _mainElapsedLabel.Text = Properties.Resources.WaitForm_Elapsed + " " + FormatTimeSpan(mainElapsed);

                if (_currentMainValue > 0)
                {
                    try
                    {
                        double progressRatio = _currentMainValue / 100.0;
                        if (progressRatio >= 0.01) // 1% 이상일 때만 계산 (너무 낮은 값으로 나누면 매우 큰 수가 나옴)
                        {
                            // Remaining time scales elapsed time by 100/percent and subtracts what
                            // has passed. Example: 30 s elapsed at 25% gives 30 / 0.25 = 120 s
                            // total, so 90 s remain and the label reads 1m 30s.
                            var remainingTime = TimeSpan.FromTicks((long)(mainElapsed.Ticks / progressRatio)) - mainElapsed;
                            _mainRemainingLabel.Text = Properties.Resources.WaitForm_Remaining + " " + FormatTimeSpan(remainingTime);
                        }
                        else
                        {
                            _mainRemainingLabel.Text = "";
                        }
                    }
                    catch
                    {
                        // Any exception from the estimate blanks the label instead of escaping
                        // into the timer tick or the progress update.
                        _mainRemainingLabel.Text = "";
                    }
                }
                else
                {
                    _mainRemainingLabel.Text = "";
                }
            }
            else
            {
                _mainElapsedLabel.Text = Properties.Resources.WaitForm_Elapsed + " " + FormatTimeSpan(mainElapsed);
                _mainRemainingLabel.Text = "";
            }

            // 서브 진행바 시간 업데이트
            if (_useSubProgress)
            {
                // Sub times come from _subStopwatch, which restarts per step, so they describe
                // only the current step; unlike the main row, nothing shows until a sub value
                // arrives.
                var subElapsed = _subStopwatch.Elapsed;

                if (_currentSubValue >= 0)
                {
                    _subElapsedLabel.Text = Properties.Resources.WaitForm_Elapsed + " " + FormatTimeSpan(subElapsed);

                    if (_currentSubValue > 0)
                    {
                        try
                        {
                            double subProgressRatio = _currentSubValue / 100.0;
                            if (subProgressRatio >= 0.01) // 1% 이상일 때만 계산
                            {
                                var subRemainingTime = TimeSpan.FromTicks((long)(subElapsed.Ticks / subProgressRatio)) - subElapsed;
                                _subRemainingLabel.Text = Properties.Resources.WaitForm_Remaining + " " + FormatTimeSpan(subRemainingTime);
                            }
                            else
                            {
                                _subRemainingLabel.Text = "";
                            }
                        }
                        catch
                        {
                            _subRemainingLabel.Text = "";
                        }
                    }
                    else
                    {
                        _subRemainingLabel.Text = "";
                    }
                }
                else
                {
                    _subElapsedLabel.Text = "";
                    _subRemainingLabel.Text = "";
                }
            }
        }

        /// <summary>
        /// Each read creates a new Progress&lt;T&gt;, which captures the SynchronizationContext
        /// current at that moment. ShowAsync reads it inside the Shown handler on the UI thread, so
        /// reports made from worker threads are posted back there and then pass through
        /// _updateProgress.
        /// </summary>
        public IProgress<(string mainMessage, int mainValue, string subMessage, int subValue)> Progress
        {
            get
            {
                return new Progress<(string, int, string, int)>(status =>
                {
                    _updateProgress(status.Item1, status.Item2, status.Item3, status.Item4);
                });
            }
        }

        /// <summary>
        /// The token is cancelled only by a cancel click before the button has been switched to OK.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Runs work inside a modal dialog and returns only after the dialog closes. Exceptions
        /// from work are caught and mapped to DialogResult: OK when it completes, Cancel on
        /// OperationCanceledException, Abort on anything else. None reach the caller, which gets
        /// that DialogResult instead.
        /// </summary>
        public static async Task<DialogResult> ShowAsync(IWin32Window owner, Func<IProgress<(string mainMessage, int mainValue, string subMessage, int subValue)>, CancellationToken, Task> work, string initialMessage = null, bool useSubProgress = true, bool showCancelButton = true)
        {
            if (initialMessage == null)
            {
                initialMessage = Properties.Resources.WaitForm_PleaseWait;
            }

            // The using declaration disposes the form when ShowAsync returns, after ShowDialog has
            // come back.
            using var form = new WaitForm(owner, initialMessage, useSubProgress, showCancelButton);

            try
            {
                // Make sure this form is always showing above the owner.
                form.TopMost = true;

                // Add event handler to start the task when the form is shown
                form.Shown += async (s, e) =>
                {
                    // The work starts from Shown, so the dialog is visible and Load has started
                    // the timers before any report arrives. Because this handler runs on the UI
                    // thread, the work itself runs there until its first await.
                    try
                    {
                        await work(form.Progress, form.CancellationToken);

                        // Stop the timer and stopwatch
                        form._elapsedTimer.Stop();
                        // Freezing the main stopwatch and the timer leaves the final elapsed time
                        // on screen while the dialog waits for OK.
                        form._stopwatch.Stop();

                        // With a button, the dialog stays open until the user confirms; without
                        // one, it closes by itself one second later.
                        if (showCancelButton)
                        {
                            // Change button to OK
                            form._cancelButton.Enabled = true;
                            form._cancelButton.Text = Properties.Resources.WaitForm_OkButton;
                            form._cancelButton.Tag = "OK";

                            // Wait for user to click OK
                            await form._closeTaskSource.Task;
                        }
                        else
                        {
                            // Delay 1 seconds
                            await Task.Delay(1000, form.CancellationToken);
                        }

                        // Setting DialogResult on a modal form closes it, which makes ShowDialog
                        // below return this value.
                        form.DialogResult = DialogResult.OK;
                    }
                    catch (OperationCanceledException)
                    {
                        // Reached when the work throws on the cancelled token, including
                        // TaskCanceledException, which derives from OperationCanceledException.
                        form.DialogResult = DialogResult.Cancel;
                    }
                    catch (Exception)
                    {
                        form.DialogResult = DialogResult.Abort;
                    }
                };

                // Start showing dialog
                var result = form.ShowDialog(owner);

                // ShowDialog runs its own message loop and blocks until the form closes. The short
                // delay then makes the method continue asynchronously before it returns the
                // result.
                await Task.Delay(1);
                return result;
            }
            finally
            {
                // form dispose is handled by using statement
            }
        }
    }
}
