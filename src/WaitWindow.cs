/*
 * Runs a synchronous worker method on a background thread while a small borderless window sits
 * near the top right of the primary screen, then returns the worker's result to the caller.
 * WaitWindow.Show stores the worker and its arguments, creates WaitWindowGui and shows it modally.
 * The window's OnShown starts DoWork through a delegate's BeginInvoke, and WorkComplete marshals
 * back to the UI thread, records the result or exception and closes the window. Show then rethrows
 * that exception or returns the result. While the work runs, the worker can change the text
 * through WaitWindow.Message, which marshals onto the UI thread.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PQA_PC
{
    public class WaitWindowEventArgs : EventArgs
    {
        /// <summary>
        /// Window is the WaitWindow the worker reports through, Arguments is the list built from
        /// Show's params, and Result is what the worker sets for Show to return.
        /// </summary>
        public WaitWindowEventArgs(WaitWindow GUI, List<object> args)
        {
            Window = GUI;
            Arguments = args;
        }

        public WaitWindow  Window { get; }
        public List<object> Arguments { get; }
        public object Result { get; set; }
    }

    class WaitWindowGui : Form
    {
        private readonly WaitWindow _parent;
        private IAsyncResult _threadResult;
        /// <summary>
        /// Set by WorkComplete when EndInvoke rethrows the worker's exception; Show throws it after
        /// the dialog closes.
        /// </summary>
        internal Exception Error = null;
        private DateTime estimatedEndTime;
        private TimeSpan estimatedRemain;
        private double estimatedRemainSec;
        private int procMax;
        private int procVal;
        internal object Result;
        private DateTime startTime;
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Label MessageLabel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.ProgressBar Marque;
        public System.Windows.Forms.Label labelProcess;
        public System.Windows.Forms.Label labelTimeLeft;
        public System.Windows.Forms.Label labelTimeVal;
        public System.Windows.Forms.Label labelProcVal;

        public WaitWindowGui(WaitWindow parent)
        {
            InitializeComponent();
            _parent = parent;
            // Position at top right.
            Top = Screen.PrimaryScreen.WorkingArea.Top + 32;
            // Places the window 32 px inside the top right corner of the primary working area.
            // Example: a working area ending at x = 1920 and a 300 px wide window give Left =
            // 1588.
            Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width - 32;
        }

        /// <summary>
        /// The form has no border style, so a raised 3D border is painted around the client area
        /// after normal drawing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Do default drawing
            base.OnPaint(e);
            // Draw 3D border
            ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.Raised);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // setup worker thread and call BeginInvoke()
            FunctionInvoker<object> worker = new FunctionInvoker<object>(DoWork);
            // The worker runs on a thread pool thread through the delegate's asynchronous call.
            // WorkComplete is the callback and receives the delegate back as AsyncState so it can
            // call EndInvoke.
            _threadResult = worker.BeginInvoke(new AsyncCallback(WorkComplete), worker);
        }

        internal object DoWork()
        {
            WaitWindowEventArgs e = new WaitWindowEventArgs(_parent, _parent.Args);
            // The worker receives this window as sender and may set e.Result; with no worker, the
            // result stays null.
            _parent.WorkerMethod?.Invoke(this, e);
            return e.Result;
        }

        private void WorkComplete(IAsyncResult results)
        {
            // If the window was already closed and disposed, for example through button1, the late
            // completion does nothing.
            if (!IsDisposed)
            {
                if (InvokeRequired)
                    Invoke(new WaitWindow.MethodInvoker<IAsyncResult>(WorkComplete), results);
                else
                {
                    try
                    {
                        // EndInvoke returns DoWork's result or rethrows what the worker threw,
                        // which is kept in Error instead.
                        Result = ((FunctionInvoker<object>)results.AsyncState).EndInvoke(results);
                    }
                    catch (Exception ex)
                    {
                        Error = ex;
                    }

                    Close();
                }
            }
        }

        public void SetProgress(int val, int max)
        {
            // Set start time as current time
            if (val == 0 && max != 0)
            {
                // A report with val 0 restarts the estimate's clock, so a new run of progress is
                // measured from its own start.
                startTime = DateTime.Now;
            }


            // Starting to report progress
            if (procMax == 0 && max != 0)
            {
                // The first nonzero max after none reveals the progress and time labels.
                startTime = DateTime.Now;
                Invoke(new MethodInvoker(() =>
                {
                    labelProcess.Visible = true;
                }));
                Invoke(new MethodInvoker(() =>
                {
                    labelProcVal.Visible = true;
                }));
                Invoke(new MethodInvoker(() =>
                {
                    labelTimeLeft.Visible = true;
                }));
                Invoke(new MethodInvoker(() =>
                {
                    labelTimeVal.Visible = true;
                }));
            }

            // Do progress calculation when val != 0
            // below format is hh:mm:ss
            // 0:03:02.6031104
            if (val != 0)
            {
                // Reset timer when value update occur
                if (procVal != val)
                {
                    // Each new val pushes the timer's next tick 3 s away, which delays showing
                    // button1.
                    Invoke(new MethodInvoker(() =>
                    {
                        timer1.Stop();
                        timer1.Interval = 3000;
                        timer1.Start();
                    }));
                    // Buffer real val data
                    procVal = val;
                }

                // Calcuate elapsed time ellapsed (millisec)
                double timeElapsedMs = DateTime.Now.Subtract(startTime).TotalMilliseconds;

                // estimated task end time = start time + ( elapsed (ms) * max / val )
                estimatedEndTime = startTime.AddMilliseconds(timeElapsedMs * max / val);

                // Calculate estimated time to end and assign value to TimerLabel
                estimatedRemainSec = estimatedEndTime.Subtract(DateTime.Now).TotalSeconds;
                // Example: 20 s elapsed at val 50 of max 200 gives end = start + 20000 * 200 / 50
                // ms = start + 80 s, so about 60 s remain. The int cast drops the fraction, and
                // the label shows 00:01:00.
                estimatedRemain = new TimeSpan(0, 0, (int)estimatedRemainSec);
            }

            // Buffer process val
            procMax = max;

            // Set progress bar max value
            Invoke(new MethodInvoker(() =>
            {
                Marque.Maximum = max;
            }));
            Invoke(new MethodInvoker(() =>
            {
                Marque.Value = val;
            }));
            Invoke(new MethodInvoker(() =>
            {
                Marque.Style = ProgressBarStyle.Continuous;
            }));

            // Set progress value
            Invoke(new MethodInvoker(() =>
            {
                // Percent of max, truncated: val 50 of max 200 shows 25%.
                labelProcVal.Text = $"{(int)(val * 100d / max)}%";
            }));

            Invoke(new MethodInvoker(() =>
            {
                // Make it to view only sec level
                labelTimeVal.Text = $"{estimatedRemain}";
            }));
        }

        internal void SetMessage(string message)
        {
            this.MessageLabel.Text = message;
        }

        internal void Cancel()
        {
            Invoke(new MethodInvoker(() =>
            {
                Close();
            }));
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // button1 appears on the first tick (15000 ms by the designer setting unless
            // SetProgress has shortened it) and lets the user close the window before the worker
            // finishes.
            this.button1.Visible = true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Closing here ends ShowDialog in WaitWindow.Show while the worker may still be
            // running; Show then returns whatever Result holds at that moment.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitWindowGui));
            this.Marque = new System.Windows.Forms.ProgressBar();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.labelProcess = new System.Windows.Forms.Label();
            this.labelTimeLeft = new System.Windows.Forms.Label();
            this.labelTimeVal = new System.Windows.Forms.Label();
            this.labelProcVal = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Marque
            // 
            resources.ApplyResources(this.Marque, "Marque");
            this.Marque.MarqueeAnimationSpeed = 10;
            this.Marque.Name = "Marque";
            this.Marque.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // MessageLabel
            // 
            resources.ApplyResources(this.MessageLabel, "MessageLabel");
            this.MessageLabel.BackColor = System.Drawing.Color.Transparent;
            this.MessageLabel.Name = "MessageLabel";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 15000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // labelProcess
            // 
            resources.ApplyResources(this.labelProcess, "labelProcess");
            this.labelProcess.BackColor = System.Drawing.Color.Transparent;
            this.labelProcess.Name = "labelProcess";
            // 
            // labelTimeLeft
            // 
            resources.ApplyResources(this.labelTimeLeft, "labelTimeLeft");
            this.labelTimeLeft.BackColor = System.Drawing.Color.Transparent;
            this.labelTimeLeft.Name = "labelTimeLeft";
            // 
            // labelTimeVal
            // 
            resources.ApplyResources(this.labelTimeVal, "labelTimeVal");
            this.labelTimeVal.BackColor = System.Drawing.Color.Transparent;
            this.labelTimeVal.Name = "labelTimeVal";
            // 
            // labelProcVal
            // 
            resources.ApplyResources(this.labelProcVal, "labelProcVal");
            this.labelProcVal.BackColor = System.Drawing.Color.Transparent;
            this.labelProcVal.Name = "labelProcVal";
            // 
            // WaitWindowGui
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.labelProcVal);
            this.Controls.Add(this.labelTimeVal);
            this.Controls.Add(this.labelTimeLeft);
            this.Controls.Add(this.Marque);
            this.Controls.Add(this.labelProcess);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.MessageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WaitWindowGui";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Private delegate type whose BeginInvoke and EndInvoke run DoWork asynchronously.
        /// </summary>
        private delegate T FunctionInvoker<T>();
    }
}

namespace PQA_PC
{
    /// <summary>
    /// Runs a worker method while WaitWindowGui is shown modally, and returns the worker's Result.
    /// The worker reports through e.Window.Message; an exception it throws is rethrown here.
    /// </summary>
    public class WaitWindow
    {
        public delegate void MethodInvoker<T>(T arg);

        internal List<object> Args;
        internal EventHandler<WaitWindowEventArgs> WorkerMethod;
        private WaitWindowGui _gui;

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod, string message, params object[] args)
        {
            // The params array is copied into a list, which the worker sees as e.Arguments.
            var window = new WaitWindow { WorkerMethod = workerMethod, Args = new List<object>(args) };
            using (window._gui = new WaitWindowGui(window))
            {
                window._gui.SetMessage(message);
                window._gui.ShowDialog();
                // ShowDialog returns once WorkComplete closes the window; an exception from the
                // worker is rethrown here on the calling thread.
                if (window._gui.Error != null) throw window._gui.Error;
                return window._gui.Result;
            }
        }

        public string Message
        {
            set
            {
                // The worker sets this from its background thread, so the update is marshalled
                // with Invoke and the worker waits until the label has changed.
                if (_gui.InvokeRequired) _gui.Invoke(new MethodInvoker<string>(_gui.SetMessage), value);
                else _gui.SetMessage(value);
            }
        }
    }
}
