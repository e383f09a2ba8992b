/*
 * Hosts a live view of a connected meter. The toolbar switches the shared connection between USB
 * and Bluetooth. On load, the form docks a transfer pane with meter, harmonics and waveform panes
 * and starts a background worker. About once a second the worker reads the connection state. While
 * connected with auto refresh on, it fetches remote data and, on the UI thread, updates the title,
 * replaces Bc and pushes the result to the three display panes. The report button reports from Bc,
 * and closing the form closes every docked pane.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ScottPlot.Plottables;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    public partial class RemoteDock : DockContent
    {
        private BackgroundWorker _bw;
        private SnapshotHarmonics _harm;
        private SnapshotMeter _meter;
        private RemoteTransfer _transfer;
        private SnapshotWave _wave;
        private Button _connButton;
        private Label _status;
        /// <summary>
        /// Starts as an empty SnapshotData and is replaced by each fetched result; the display
        /// panes are constructed with this initial instance.
        /// </summary>
        public SnapshotData Bc { get; private set; }
        /// <summary>
        /// Set from the toolbar checkbox and read by the worker thread, which only fetches data
        /// while it is true.
        /// </summary>
        public bool AutoRefresh { get; set; }

        public RemoteDock()
        {
            InitializeComponent();
            Bc = new SnapshotData();
            Text = Properties.Resources.RemoteDock_RemoteDock_실시간;
            helper.AddToolStripButton(toolStrip1, "USB", async (sender, e) =>
            {
                // Switching to USB first tears down an existing Bluetooth link and clears its
                // record and snapshot lists.
                if (Program.MainForm.comm.State == CommState.BluetoothConnected)
                {
                    Program.MainForm.comm.Disconnect();
                    Program.MainForm.comm.RecordList.Clear();
                    Program.MainForm.comm.SnapshotList.Clear();
                    Program.MainForm.comm.State = CommState.NotConnected;
                }

                // The search runs under a wait dialog with progress and cancellation, and a
                // message box is shown when no device is found.
                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    if (!await Program.MainForm.comm.FindDeviceAsync(progress, cancellationToken))
                    {
                        MessageBox.Show(Properties.Resources.DeviceNotFoundOrConnectionFailed);
                        return;
                    }
                }, "Searching for device...");
            });

            // Mirrors the USB button, dropping a USB link before searching over Bluetooth.
            helper.AddToolStripButton(toolStrip1, "Bluetooth", async (sender, e) =>
            {
                if (Program.MainForm.comm.State == CommState.UsbConnected)
                {
                    Program.MainForm.comm.Disconnect();
                    Program.MainForm.comm.RecordList.Clear();
                    Program.MainForm.comm.SnapshotList.Clear();
                    Program.MainForm.comm.State = CommState.NotConnected;
                }

                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    if (!await Program.MainForm.comm.FindDeviceAsyncBT(progress, cancellationToken))
                    {
                        MessageBox.Show(Properties.Resources.DeviceNotFoundOrConnectionFailed);
                        return;
                    }
                }, "Searching for device...");
            });

            var cb = new CheckBox()
                {Text = Properties.Resources.RemoteDock_RemoteDock_Auto_Refresh, Checked = AutoRefresh};
            // The tag holds the property name so that CbCheckedChanged can map the checkbox back
            // to its property.
            cb.Tag = nameof(AutoRefresh);
            cb.CheckedChanged += CbCheckedChanged;
            var h = new ToolStripControlHost(cb);
            toolStrip1.Items.Add(h);
            // Starts empty and is filled later through SetStatusText.
            _status = new Label() {Text = "", TextAlign = ContentAlignment.MiddleLeft};
            h = new ToolStripControlHost(_status);
            toolStrip1.Items.Add(h);
        }

        private void CbCheckedChanged(object sender, EventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb == null) return;
            var name = (string) cb.Tag;
            // Any other tag name is ignored.
            if (name == nameof(AutoRefresh)) AutoRefresh = cb.Checked;
        }

        private void SnapshotDock_Load(object sender, EventArgs e)
        {
            // The report button is shown only when the current culture is ko-KR.
            toolStripButton1.Visible = Thread.CurrentThread.CurrentCulture.Equals(new System.Globalization.CultureInfo("ko-KR"));
            _transfer = new RemoteTransfer(Program.MainForm.comm, this);
            _transfer.Show(dockPanel1, DockState.Document);
            _meter = new SnapshotMeter(Bc);
            _meter.Show(dockPanel1, DockState.Document);
            _harm = new SnapshotHarmonics(Bc);
            _harm.Show(dockPanel1, DockState.Document);
            _wave = new SnapshotWave(Bc);
            _wave.Show(dockPanel1, DockState.Document);
            // Transfer is activated after all panes are docked, so it is the front tab.
            _transfer.Activate();
            _bw = new BackgroundWorker();
            _bw.WorkerSupportsCancellation = true;
            _bw.DoWork += DoBackgroundwork;
            // The worker runs until cancellation is requested and checks for it at the top of each
            // pass.
            _bw.RunWorkerAsync();
        }

        private void DoBackgroundwork(object sender, DoWorkEventArgs e)
        {
            // The first poll happens five seconds after load.
            Thread.Sleep(5000); // wait for 5 sec
            while (true)
            {
                if (_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                BeginInvoke(new Action(() => { }));

                switch (Program.MainForm.comm.State)
                {
                    case CommState.UsbConnected:
                    case CommState.BluetoothConnected:
                        if (AutoRefresh)
                        {
                            var sd = Program.MainForm.comm.GetRemoteData();
                            // A null response or a null result leaves the previous data and title
                            // in place.
                            if (sd != null && sd.Result != null)
                            {
                                // Controls belong to the UI thread, so the worker queues these
                                // updates with BeginInvoke.
                                BeginInvoke(new Action(() =>
                                {
                                    // The title joins the connected text and the reading time, for
                                    // example a reading at 14:05:09 ends with "|14:05:09".
                                    Text = Properties.Resources.RemoteDock_DoBackgroundwork_실시간_연결됨 + "|" +
                                           sd.Result.Value.Time.ToString("HH:mm:ss");
                                    // The report button reports the latest reading.
                                    Bc = sd.Result;
                                    _meter.LoadData(sd.Result);
                                    _harm.LoadData(sd.Result);
                                    _wave.LoadData(sd.Result);
                                }));
                            }
                        }
                        else
                        {
                            // When auto refresh is off, the title shows connected without a time.
                            BeginInvoke(new Action(() => { Text = Properties.Resources.RemoteDock_DoBackgroundwork_실시간_연결됨; }));
                        }

                        break;
                    // Every state other than the two connected ones shows the not connected title.
                    default:
                        BeginInvoke(new Action(() => { Text = Properties.Resources.RemoteDock_RemoteDock_실시간_연결안됨; }));
                        break;
                }

                // Polling pauses while the form is hidden, rechecking visibility once a second.
                Thread.Sleep(1000); // wait for 1 sec
                while (!Visible) Thread.Sleep(1000);
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            // The second argument is true only for the two three-phase three-wire connection
            // modes.
            var rr = new KrReport(Bc, Bc.Setting.ConnMode == ConnMode._3P3W || Bc.Setting.ConnMode == ConnMode._3P3W2M, null);
            rr.ShowDialog();
        }

        private void SnapshotDock_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Important: Dispose all panes.
            for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                dockPanel1.Contents[i].DockHandler.Close();
                Thread.Sleep(100);
            }
        }

        public void SetStatusText(string s)
        {
            // Callers on another thread are marshalled to the label's thread once its handle
            // exists; otherwise the text is set directly.
            if (_status.InvokeRequired && _status.IsHandleCreated)
            {
                _status.Invoke(new MethodInvoker(() => { _status.Text = s; }));
            }
            else
            {
                _status.Text = s;
            }
        }
    }
}
