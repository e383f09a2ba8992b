/*
 * Connects to a measuring device over a COM port or another link type and exchanges text commands
 * whose replies may carry length-prefixed binary blocks. The constructor starts three loops: a
 * task that refreshes the scanned device list every second, a BackgroundWorker that tracks
 * connection state, and a task that polls the open device for incoming bytes. FindDeviceAsync and
 * FindDeviceAsyncBT pick a matching device, open it, query its identity, check its firmware
 * version and then load the snapshot and record lists. Request methods take a one-slot semaphore,
 * send a command through SendCmd and poll IsWaitRemoteData until the receive path parses a reply
 * and clears it. List results pass through _responceObjects, binary payloads through _binaryData
 * and _binaryIdx, and file data is written under the application data transfer folder, one
 * subfolder per device serial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Dynamic;

using System.Threading;

using PQA_PC.Properties;

namespace PQA_PC
{
    public class Comm
    {
        /// <summary>
        /// Runs CommWorker_DoWork, the state-tracking loop, for as long as CancellationPending
        /// stays false.
        /// </summary>
        private BackgroundWorker commWorker;
        /// <summary>
        /// Both token sources are created when their loops start; cancelling one ends that loop at
        /// its next Task.Delay.
        /// </summary>
        private CancellationTokenSource _recvCancellationTokenSource;
        private CancellationTokenSource _scanCancellationTokenSource;

        /// <summary>
        /// Completed binary payloads in arrival order, kept in step with _binaryIdx: entry i of
        /// _binaryIdx is the block number of _binaryData[i]. Handlers find a block with
        /// _binaryIdx.IndexOf(number) and remove both entries once the block is consumed.
        /// </summary>
        private readonly List<byte[]> _binaryData = new List<byte[]>();
        /// <summary>
        /// Read by Write, SendCmd, the receive loop and the worker loop; set by the connect
        /// methods, Disconnect and the worker when a USB port closes.
        /// </summary>
        public CommState State;
        public bool NoRadio = false;

        private Task _recvTask;

        private Task _scanTask;

        /// <summary>
        /// Payload bytes of the binary block currently being received.
        /// </summary>
        private readonly List<byte> _blockBuffer = new List<byte>();
        /// <summary>
        /// Running count of received binary bytes that no handler has consumed yet; SendCmd reads
        /// it for download progress, and each handler subtracts the length of every block it
        /// removes.
        /// </summary>
        private int _binaryDataSize = 0;

        /// <summary>
        /// True between a '#' byte and the last payload byte of that block.
        /// </summary>
        private bool _block;
        private readonly List<int> _binaryIdx = new List<int>();
        /// <summary>
        /// Number the next completed block will get. It goes up by one per block and ResetState
        /// does not touch it, so numbers keep rising across commands.
        /// </summary>
        private int _blockIdx;
        /// <summary>
        /// ASCII digits of the block length, collected one byte at a time.
        /// </summary>
        private string _byteCntStr = "";
        /// <summary>
        /// Bytes of the text line being assembled, including any "&lt;binary_block:n&gt;"
        /// placeholders.
        /// </summary>
        private readonly List<byte> _lineBuffer = new List<byte>();
        /// <summary>
        /// -1 means the next block byte is the digit count, a positive value is the number of
        /// length digits still to read, and 0 means payload bytes follow.
        /// </summary>
        private int _numDigit = -1;
        /// <summary>
        /// Once set, HandleDataReceived drops every byte until ResetState clears it.
        /// </summary>
        private bool _error;
        /// <summary>
        /// Payload bytes still expected for the current block; -1 until the length has been read.
        /// </summary>
        private int _remainByteCnt = -1;

        /// <summary>
        /// Hands parsed list results from the receive path to the request that is waiting;
        /// GetSnapshotList, GetRecordList and GetDir read entry 0 and then clear the whole list.
        /// </summary>
        private readonly List<object> _responceObjects = new List<object>();
        /// <summary>
        /// Complete text lines waiting for HandleResponce.
        /// </summary>
        private readonly List<string> _responseList = new List<string>();
        /// <summary>
        /// Lets one request at a time wait for a reply, so replies cannot be matched to the wrong
        /// caller. SendCmd does not take it itself; the public request methods do.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Result of the last realtime request; null after a timeout, when not connected, or when
        /// the BIN data fails to parse.
        /// </summary>
        private SnapshotData _remoteData;

        /// <summary>
        /// These three are filled from the identity reply in HandleResponce. The firmware version
        /// gates the connection, and the serial names the per-device transfer folder.
        /// </summary>
        public string _connectedDevFwVer = null;
        public string _connectedDevHwVer = null;
        public string _connectedDevSerial = null;
        public string _tmpbif = null;
        public string _tmpbin = null;
        public string _tmpbmp = null;

        /// <summary>
        /// SnapshotList and RecordList are refilled from the device during connect; each item's
        /// Text is the file name and its Tag is the full device path.
        /// </summary>
        public BindingList<ListViewItem> SnapshotList = new BindingList<ListViewItem>();
        public BindingList<ListViewItem> RecordList = new BindingList<ListViewItem>();
        public BindingList<ListViewItem> RecordListSd = new BindingList<ListViewItem>();
        public BindingList<ListViewItem> SnapshotListSd = new BindingList<ListViewItem>();
        public BindingList<ListViewItem> SnapshotListLocal = new BindingList<ListViewItem>();
        public BindingList<ListViewItem> RecordListLocal = new BindingList<ListViewItem>();

        /// <summary>
        /// Started in InitDevScanner and polled every second by ScanDevicesAsync.
        /// </summary>
        private BTCOM.DevScanner devScanner = null;
        /// <summary>
        /// The open link. The connect methods set it, and it is set to null after a failed open or
        /// when the worker sees the USB port closed.
        /// </summary>
        private BTCOM.IDevComm Device;
        /// <summary>
        /// Replaced with a new list on every scan pass; the connect methods copy it before
        /// iterating so a swap mid-loop does not affect them.
        /// </summary>
        private List<BTCOM.DevInfo> devList = new List<BTCOM.DevInfo>();

        /// <summary>
        /// Scanning, the state worker and the receive loop all start here; the receive loop idles
        /// until a connect method sets a connected state.
        /// </summary>
        public Comm()
        {
            InitDevScanner();
            InitCommWorker();

            StartReceiving();
        }

        private void InitDevScanner()
        {
            devScanner = new BTCOM.DevScanner();
            // The scanner is started before the polling task so the first GetDeviceList call has a
            // running scan behind it.
            devScanner.ScanStart();
            StartScanning();
        }
        private void StartScanning()
        {
            _scanCancellationTokenSource = new CancellationTokenSource();
            _scanTask = ScanDevicesAsync(_scanCancellationTokenSource.Token);
        }
        /// <summary>
        /// Replaces devList once per second. When the token is cancelled, Task.Delay throws
        /// OperationCanceledException and the task ends as canceled.
        /// </summary>
        private async Task ScanDevicesAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                devList = devScanner.GetDeviceList();
                await Task.Delay(1000, cancellationToken);
            }
        }

        private void InitCommWorker()
        {
            // The worker's DoWork loop ends only when CancellationPending is set or the state
            // switch throws.
            commWorker = new BackgroundWorker();
            commWorker.DoWork += CommWorker_DoWork;
            commWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Takes the part of the device name before the first '|' as the port name, so "COM5|x"
        /// gives "COM5", and returns the system bus description of that port. FindDeviceAsync uses
        /// the result to recognise the device. Non-COM devices and ports that are not found yield
        /// "".
        /// </summary>
        private string GetComportBusDescription(BTCOM.DevInfo dev)
        {
            if (dev.Type != BTCOM.DeviceType.COMPORT)
                return "";

            string comport = dev.Name.Split('|')[0];
            foreach (var port in Win32DeviceMgmt.GetAllCOMPorts())
            {
                if (port.name == comport)
                    return port.bus_description;
            }

            return "";
        }

        /// <summary>
        /// Connects to a device that is not a COM port and recognises it by its scanned name; a
        /// call made while already connected this way only reloads the two lists. Any other state,
        /// including a USB connection, returns false. The first device whose name matches decides
        /// the result: every failure after that match returns false rather than trying later
        /// devices.
        /// </summary>
        public async Task<bool> FindDeviceAsyncBT(IProgress<(string StatusText, int GlobalProgress, string LocalStatusText, int LocalProgress)> progress = null, CancellationToken cancellationToken = default)
        {
            if (State == CommState.NotConnected)
            {
                progress?.Report((Resources.Comm_Progress_SearchingForDevice, 0, "", 0));
                Trace.WriteLine("Searching for device...");

                List<BTCOM.DevInfo> devices = new List<BTCOM.DevInfo>(devList);
                int totalDevices = devices.Count;
                int currentDevice = 0;

                foreach (BTCOM.DevInfo dev in devices)
                {
                    currentDevice++;
                    // Scanning fills 0–20 of the global bar, using integer division. With 3
                    // devices, device 2 gives 2*100/3 = 66 and 66/5 = 13. The count cannot be zero
                    // inside the loop, so the division is always defined.
                    int progressPercentage = (currentDevice * 100) / totalDevices / 5;
                    progress?.Report((string.Format(Resources.Comm_Progress_ScanningDevices, currentDevice, totalDevices), progressPercentage,  string.Format(Resources.Comm_Progress_CheckingDevice, currentDevice), currentDevice*100/totalDevices));

                    // COM-port entries are skipped here and handled by FindDeviceAsync.
                    if (dev.Type != BTCOM.DeviceType.COMPORT)
                    {
                        {
                            Trace.WriteLine(string.Format("{0} : {1} : {2}", dev.Type, dev.Name, dev.Name));
                            if (dev.Name.Contains("DALNELOR560") || dev.Name.Contains("DALNELOR570") || dev.Name.Contains("EA1000"))
                            {
                                progress?.Report((Resources.Comm_Progress_DeviceFound, 20, Resources.Comm_Progress_OpeningDevice, 0));

                                Trace.WriteLine(string.Format("{0} : {1} : {2}", dev.Type, dev.Name, dev.Name));
                                // Both connect paths open the link at 9600 baud.
                                Device = BTCOM.DevCommFactory.CreateDevComm(dev, 9600);

                                try
                                {
                                    // Open runs on the thread pool so a slow open does not hold
                                    // the caller. An exception thrown inside goes to the catch
                                    // below while State is still NotConnected, so no Close is
                                    // attempted.
                                    await Task.Run(() =>
                                    {
                                        Trace.WriteLine($"{Device.devInfo.Name} OPEN baud:");
                                        if (!Device.Open())
                                        {
                                            progress?.Report((Resources.Comm_Progress_DeviceConnectionFailed, 100, Resources.Comm_Progress_ConnectionFailed, 100));
                                            throw new Exception("Device Connection failed");
                                        }
                                        Trace.WriteLine($"COM Port opened.");
                                        progress?.Report((null, 40,  null, 100));
                                    });

                                    // State must be connected before the identity query, because
                                    // SendCmd and the receive loop do nothing in other states.
                                    State = CommState.BluetoothConnected;
                                    {
                                        progress?.Report((Resources.Comm_Progress_IdentifyingDevice, 40, Resources.Comm_Progress_CheckingDeviceID, 0));

                                        bool idnSuccess = false;
                                        // Up to three identity attempts 100 ms apart. Each SendCmd
                                        // waits at most 5000 ms by default, so the worst case is
                                        // about 15.3 s. GetIdn succeeds when any reply clears the
                                        // wait flag, not only an identity reply.
                                        await Task.Run(async () =>
                                        {
                                            for (int i = 0; i < 3; i++)
                                            {
                                                if (await GetIdn())
                                                {
                                                    idnSuccess = true;
                                                    break;
                                                }
                                                await Task.Delay(100);
                                            }
                                        });
                                        progress?.Report((null, 50, null, 100));

                                        // Every failure exit closes the device, shows the
                                        // disconnected status and resets State, so the worker and
                                        // receive loops go idle.
                                        if (!idnSuccess)
                                        {
                                            progress?.Report((Resources.Comm_Progress_DeviceIdentificationFailed, 100, Resources.Comm_Progress_ConnectionFailed, 100));
                                            Device.Close();
                                            Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);

                                            State = CommState.NotConnected;

                                            return false;
                                        }

                                        String[] ver = _connectedDevFwVer?.Split('.');
                                        if (ver != null && ver.Length != 4)
                                        {
                                            progress?.Report((Resources.Comm_Progress_DeviceVersionCheckFailed, 100, Resources.Comm_Progress_VersionCheckFailed, 100));
                                            Device.Close();
                                            Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);
                                            State = CommState.NotConnected;

                                            return false;
                                        }
                                        if (Convert.ToInt32(ver[0]) * 10000 + Convert.ToInt32(ver[1]) * 100 +
                                            Convert.ToInt32(ver[2]) < 10202)
                                        {
                                            // The message box is shown on a pool thread and the
                                            // await lasts until the user dismisses it; the device
                                            // is closed only after that.
                                            await Task.Run(() =>
                                            {
                                                MessageBox.Show("Real time feature requires FW update.( > FW v1.2.2)");
                                            });

                                            Device.Close();
                                            Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);
                                            State = CommState.NotConnected;

                                            return false;
                                        }

                                        // Get snapshot file list
                                        await Task.Run(async () =>
                                        {
                                            progress?.Report((Resources.Comm_Progress_SnapshotListLoading,50, Resources.Comm_Progress_LoadingSnapshotList, 0));
                                            // The two list loads run one after the other, and each
                                            // takes the semaphore in turn.
                                            await GetSnapshotList(SnapshotList);
                                            progress?.Report((Resources.Comm_Progress_RecordListLoading,75, Resources.Comm_Progress_LoadingRecordList, 0));
                                            await GetRecordList(RecordList);
                                        });
                                        progress?.Report((null,100, null, 100));

                                        return true;
                                    }
                                }
                                catch (Exception x)
                                {
                                    // Reached when opening fails or the version parse throws.
                                    // An opened link is closed and State is reset here.
                                    Trace.WriteLine("COM Port opening failed. Port: " + Device.devInfo.Name + " Exception: " + x.GetType().ToString());
                                    // Close only when State shows the open succeeded; a failed
                                    // Open leaves State at NotConnected.
                                    if (State == CommState.BluetoothConnected)
                                        Device.Close();
                                    State = CommState.NotConnected;
                                    Device = null;
                                    return false;
                                }
                            }
                        }
                    }
                }

                // Reached when no scanned device matched.
                progress?.Report((null, 100, null, 100));
                return false;
            }
            else if (State == CommState.BluetoothConnected)
            {
                // Already connected: only the snapshot and record lists are refreshed.
                await Task.Run(async () =>
                {
                    progress?.Report((Resources.Comm_Progress_SnapshotListLoading, 75, Resources.Comm_Progress_LoadingSnapshotList, 75));
                    await GetSnapshotList(SnapshotList);
                    progress?.Report((Resources.Comm_Progress_RecordListLoading,100, Resources.Comm_Progress_LoadingRecordList, 100));
                    await GetRecordList(RecordList);
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same sequence as FindDeviceAsyncBT, but for COM ports: the device is recognised by its
        /// port's bus description and the state becomes UsbConnected, which the worker then watches
        /// for the port closing. A call made while already USB-connected only reloads the lists;
        /// any other state returns false.
        /// </summary>
        public async Task<bool> FindDeviceAsync(IProgress<(string StatusText, int GlobalProgress, string LocalStatusText, int LocalProgress)> progress = null, CancellationToken cancellationToken = default)
        {
            if (State == CommState.NotConnected)
            {
                progress?.Report((Resources.Comm_Progress_SearchingForDevice, 0, "", 0));
                Trace.WriteLine("Searching for device...");

                List<BTCOM.DevInfo> devices = new List<BTCOM.DevInfo>(devList);
                int totalDevices = devices.Count;
                int currentDevice = 0;

                foreach (BTCOM.DevInfo dev in devices)
                {
                    currentDevice++;
                    int progressPercentage = (currentDevice * 100) / totalDevices / 5;
                    progress?.Report((string.Format(Resources.Comm_Progress_ScanningDevices, currentDevice, totalDevices), progressPercentage, string.Format(Resources.Comm_Progress_CheckingDevice, currentDevice), currentDevice * 100 / totalDevices));

                    // Non-COM devices get "", and the Contains tests below are false for it, so
                    // only COM ports can match.
                    string busdes = GetComportBusDescription(dev);

                    Trace.WriteLine(string.Format("{0} : {1} : {2}", dev.Type, dev.Name, busdes));
                    if (busdes.Contains("DALNELOR560") || busdes.Contains("DALNELOR570") || busdes.Contains("EA1000"))
                    {
                        // This path reports literal English texts where the other connect path
                        // uses resource strings.
                        progress?.Report(("Device found, attempting to connect...", 20, "Opening device...", 0));

                        Trace.WriteLine(string.Format("{0} : {1} : {2}", dev.Type, dev.Name, busdes));
                        Device = BTCOM.DevCommFactory.CreateDevComm(dev, 9600);

                        try
                        {
                            await Task.Run(() =>
                            {
                                Trace.WriteLine($"{Device.devInfo.Name} OPEN baud:");
                                if (!Device.Open())
                                {
                                    progress?.Report(("Device Connection failed", 100, "Connection failed", 100));
                                    throw new Exception("Device Connection failed");
                                }
                                Trace.WriteLine($"COM Port opened.");
                                progress?.Report((null, 40, null, 100));
                            });

                            // From here on, the worker loop checks Device.IsOpen on every pass and
                            // drops the connection if the port has gone.
                            State = CommState.UsbConnected;
                            {
                                progress?.Report(("Identifying device...", 40, "Checking device ID...", 0));
                                bool idnSuccess = false;
                                await Task.Run(async () =>
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        if (await GetIdn())
                                        {
                                            idnSuccess = true;
                                            break;
                                        }
                                        await Task.Delay(100);
                                    }
                                });
                                progress?.Report((null, 50, null, 100));
                                if (!idnSuccess)
                                {
                                    progress?.Report(("Device identification failed", 100, "Connection failed", 100));
                                    Device.Close();
                                    Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);

                                    State = CommState.NotConnected;

                                    return false;
                                }

                                // As in the other path, a null version skips this check and fails
                                // at the index below, landing in the catch.
                                String[] ver = _connectedDevFwVer?.Split('.');
                                if (ver != null && ver.Length != 4)
                                {
                                    progress?.Report((Resources.Comm_Progress_DeviceVersionCheckFailed, 100, Resources.Comm_Progress_VersionCheckFailed, 100));
                                    Device.Close();
                                    Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);
                                    State = CommState.NotConnected;

                                    return false;
                                }

                                // Same 10202 threshold as the other path: "1.2.2.x" passes and
                                // "1.2.1.x" fails.
                                if (Convert.ToInt32(ver[0]) * 10000 + Convert.ToInt32(ver[1]) * 100 + Convert.ToInt32(ver[2]) < 10202)
                                {
                                    await Task.Run(() =>
                                    {
                                        MessageBox.Show("Real time feature requires FW update.( > FW v1.2.2)");
                                    });

                                    Device.Close();
                                    Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);
                                    State = CommState.NotConnected;

                                    return false;
                                }

                                // Get snapshot file list
                                await Task.Run(async () =>
                                {
                                    progress?.Report((Resources.Comm_Progress_SnapshotListLoading, 50, Resources.Comm_Progress_LoadingSnapshotList, 0));
                                    await GetSnapshotList(SnapshotList);
                                    progress?.Report((Resources.Comm_Progress_RecordListLoading, 75, Resources.Comm_Progress_LoadingRecordList, 0));
                                    await GetRecordList(RecordList);
                                });
                                progress?.Report((null, 100, null, 100));
                                return true;
                            }
                        }
                        catch (Exception x)
                        {
                            Trace.WriteLine("COM Port opening failed. Port: " + Device.devInfo.Name + " Exception: " +
                                            x.GetType().ToString());
                            // The port is closed only if the open got far enough to set the USB
                            // state.
                            if (State == CommState.UsbConnected)
                                Device.Close();
                            State = CommState.NotConnected;
                            Device = null;
                            return false;
                        }
                    }
                }

                progress?.Report((null, 100, null, 100));
                return false;
            }
            else if (State == CommState.UsbConnected)
            {
                // Already USB-connected: only the lists are refreshed.
                await Task.Run(async () =>
                {
                    progress?.Report((Resources.Comm_Progress_SnapshotListLoading, 75, Resources.Comm_Progress_LoadingSnapshotList, 75));
                    await GetSnapshotList(SnapshotList);
                    progress?.Report((Resources.Comm_Progress_RecordListLoading, 100, Resources.Comm_Progress_LoadingRecordList, 100));
                    await GetRecordList(RecordList);
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loops until cancellation. It turns NotInit into NotConnected once, drops a USB
        /// connection whose port is gone, and sleeps 5000, 1 or 50 ms depending on the state. Only
        /// USB links are checked for a closed port here. An unknown state throws, which ends the
        /// worker; BackgroundWorker hands that exception to its completion event.
        /// </summary>
        private void CommWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!commWorker.CancellationPending)
            {
                if (State == CommState.UsbConnected)
                {
                    // Clearing Device and State here makes the receive loop stop reading, and lets
                    // a later connect call start from the NotConnected branch.
                    if (Device == null || Device.IsOpen == false)
                    {
                        Program.MainForm.RemoteDock?.SetStatusText(Resources.Comm_Work_연결_끊김);
                        State = CommState.NotConnected;
                        Device = null;
                    }
                }

                switch (State)
                {
                case CommState.NotInit:
                    Trace.WriteLine("Initializing...");
                    Device = null;
                    State = CommState.NotConnected;
                    break;
                case CommState.NotConnected:
                    Thread.Sleep(5000);
                    break;
                case CommState.UsbConnected:
                    Thread.Sleep(1);
                    break;
                case CommState.BluetoothConnected:
                    Thread.Sleep(50);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void CommWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Trace.WriteLine("CommWorker_ProgressChanged");
        }

        /// <summary>
        /// 원격제어기의 데이터 수신 대기 변수
        /// </summary>
        public bool IsWaitRemoteData { get; set; }
        
        /// <summary>
        /// Sends the text as UTF-8. In the NotInit and NotConnected states nothing is written and
        /// no error is raised.
        /// </summary>
        public void Write(string s)
        {
            switch (State)
            {
                case CommState.UsbConnected:
                case CommState.BluetoothConnected:
                    var bytes = Encoding.UTF8.GetBytes(s);
                    Device.Write(bytes, 0, bytes.Length);
                    break;
                case CommState.NotInit:
                case CommState.NotConnected:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Closes the link in either connected state and always ends in NotConnected, which stops
        /// the receive loop from reading.
        /// </summary>
        public void Disconnect()
        {
            if (State == CommState.UsbConnected)
            {
                Device.Close();
            }
            else if(State == CommState.BluetoothConnected)
            {
                Device.Close();
            }
            State = CommState.NotConnected;
        }

        public void Discard()
        {
        }

        /// <summary>
        /// Called after a timeout so a half-received line or block does not merge into the next
        /// reply. It clears the parser flags and buffers and zeroes the byte counter, but keeps
        /// _blockIdx, the stored blocks and any queued lines.
        /// </summary>
        private void ResetState()
        {
            _error = false;
            _block = false;
            _numDigit = -1;
            _remainByteCnt = -1;
            _byteCntStr = "";
            _lineBuffer.Clear();
            _blockBuffer.Clear();
            _binaryDataSize = 0;
            Discard();
        }

        /// <summary>
        /// Both paths pass through GetFullPath, so ".." segments are resolved before the prefix
        /// test. The trailing separator stops "C:\t\A" from accepting "C:\t\AB\f". The comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string filePath)
        {
            var basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void HandleResponce()
        {
            HashSet<string> markForRemove = new HashSet<string>();
            foreach (string resp in _responseList)
            {
                Trace.WriteLine(resp);
                MatchCollection m;
                // From "\"@LS\",0,..." the first match gives cmd "@LS" and retcode 0. A non-zero
                // return code is only logged, and the handler still runs.
                if ((m = Regex.Matches(resp, @"""(?<cmd>@[^""]+)"",(?<retcode>[-0-9]+)")).Count > 0)
                {
                    var retCode = Convert.ToInt32(m[0].Groups["retcode"].Value);
                    var cmd = m[0].Groups["cmd"].Value;

                    Trace.WriteLine(cmd + " " + retCode);

                    if (retCode != 0)
                        Trace.WriteLine(resp);

                    var rspList = new List<Dictionary<string, string>>();

                    switch (cmd)
                    {
                        // Builds one entry per FILE/DIR triple. The list is added even when it is
                        // empty, so GetDir sees a result with no entries rather than none.
                        case "@LS":
                            {
                                if ((m = Regex.Matches(resp, @"""(?<type>FILE|DIR)"",""(?<path>[^""]+)"",(?<size>[0-9]+)")).Count > 0)
                                {
                                    foreach (Match matchinfo in m)
                                    {
                                        var type = matchinfo.Groups["type"].Value;
                                        var path = matchinfo.Groups["path"].Value;
                                        var size = matchinfo.Groups["size"].Value;
                                        var dic = new Dictionary<string, string>
                                        {
                                            {"type", type}, {"path", path}, {"size", size}
                                        };
                                        rspList.Add(dic);
                                        Console.WriteLine("{0} {1} {2}", type, path, size);
                                    }
                                }
                                _responceObjects.Add(rspList);
                                IsWaitRemoteData = false;
                                break;
                            }
                        // Expects a BIF and a BIN block placeholder, maps their block numbers to
                        // stored positions with IndexOf, and parses the BIF into a new snapshot
                        // and the BIN into that snapshot; a non-zero BIN result nulls the
                        // snapshot. If the line does not match, the wait flag stays set and
                        // GetRemoteData times out.
                        case "@REALTIME":
                            {
                                if ((m = Regex.Matches(
                                    resp,
                                        @"""@REALTIME"",0,""BIF"",<binary_block:(?<bif>[0-9]+)>,""BIN"",<binary_block:(?<bin>[0-9]+)>"
                                    )).Count > 0)
                                {
                                    Console.WriteLine("{0} {1}", m[0].Groups["bif"], m[0].Groups["bin"]);
                                    var bifIdx = Convert.ToInt32(m[0].Groups["bif"].Value);
                                    var binIdx = Convert.ToInt32(m[0].Groups["bin"].Value);
                                    var bif = _binaryData[_binaryIdx.IndexOf(bifIdx)];
                                    var bin = _binaryData[_binaryIdx.IndexOf(binIdx)];
                                    _remoteData = Snapshot.ReadSnapshotBif2(new MemoryStream(bif));
                                    if (Snapshot.ReadSnapshotBin(new MemoryStream(bin), _remoteData) != 0)
                                    {
                                        _remoteData = null;
                                    }
                                    IsWaitRemoteData = false;
                                    // Both blocks leave both parallel lists, and their lengths
                                    // come off the pending byte count.
                                    _binaryIdx.Remove(bifIdx);
                                    _binaryIdx.Remove(binIdx);
                                    _binaryDataSize -= bif.Length;
                                    _binaryData.Remove(bif);
                                    _binaryDataSize -= bin.Length;
                                    _binaryData.Remove(bin);
                                }
                                break;
                            }
                        // Collects each ",idx,\"path\"" pair. For "\"@SNAPSHOT
                        // LIST\",0,1,\"/S/A.BIF\",2,\"/S/B.BIF\"" it yields (1, /S/A.BIF) and (2,
                        // /S/B.BIF); the return code is skipped because a digit, not a quote,
                        // follows it.
                        case "@SNAPSHOT LIST":
                            {
                                m = Regex.Matches(resp, @",(?<idx>[0-9]+),""(?<path>[^""]+)""");

                                foreach (Match matchinfo in m)
                                {
                                    var idx = matchinfo.Groups["idx"].Value;
                                    var path = matchinfo.Groups["path"].Value;
                                    Console.WriteLine(idx + " / " + path);
                                    var dic = new Dictionary<string, string>
                                    {
                                        {"idx", idx}, {"path", path}
                                    };
                                    rspList.Add(dic);
                                }
                                _responceObjects.Add(rspList);
                                IsWaitRemoteData = false;

                                break;
                            }
                        // Record lists use the same pair format as snapshot lists.
                        case "@RECORD LIST":
                            {
                                m = Regex.Matches(resp, @",(?<idx>[0-9]+),""(?<path>[^""]+)""");

                                foreach (Match matchinfo in m)
                                {
                                    var idx = matchinfo.Groups["idx"].Value;
                                    var path = matchinfo.Groups["path"].Value;
                                    Console.WriteLine(idx + " / " + path);
                                    var dic = new Dictionary<string, string>
                                        {
                                            {"idx", idx}, {"path", path}
                                        };
                                    rspList.Add(dic);
                                }
                                _responceObjects.Add(rspList);
                                IsWaitRemoteData = false;

                                break;
                            }
                        case "@SNAPSHOT DATA":
                            {
                                m = Regex.Matches(resp, @"""(?<path>[^""]+)"",<binary_block:(?<bin>[0-9]+)>");
                                foreach (Match matchinfo in m)
                                {
                                    var path = matchinfo.Groups["path"].Value;
                                    var idx = Convert.ToInt32(matchinfo.Groups["bin"].Value);
                                    var block = _binaryData[_binaryIdx.IndexOf(idx)];
                                    var splitstr = path.Split('/');
                                    var fileName = splitstr[splitstr.Length - 1];
                                    var appDataPath = Program.GetAppDataPath();
                                    // CreateDirectory returns the existing folder when it is
                                    // already there, so repeating these calls for every file is
                                    // harmless.
                                    var transferDir = Directory.CreateDirectory(appDataPath + "\\transfer");
                                    var devDir = appDataPath + "\\transfer\\" + _connectedDevSerial;
                                    Directory.CreateDirectory(devDir);
                                    // A name that resolves outside the serial folder, such as
                                    // "..", fails this test and is not written.
                                    if (IsInsideFolder(devDir, devDir + "\\" + fileName))
                                    {
                                        Trace.WriteLine("Write file " + devDir + "\\" + fileName);
                                        File.WriteAllBytes(devDir + "\\" + fileName, block);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Ignored file outside transfer folder: " + path);
                                    }
                                    // The block is discarded whether it was written or ignored.
                                    _binaryIdx.Remove(idx);
                                    _binaryDataSize -= block.Length;
                                    _binaryData.Remove(block);
                                }
                                IsWaitRemoteData = false;

                                break;
                            }
                        // Handles one chunk of a partial transfer: the path, offset, byte count
                        // and a block. The device folders are kept, so "/SNAP/A.BIF" is saved as
                        // "<appdata>\transfer\<serial>\SNAP\A.BIF". The block's own length decides
                        // how many bytes are written.
                        case "@FILE":
                            {
                                if ((m = Regex.Matches(resp, @"""@FILE"",0,""(?<path>[^""]+)"",(?<offset>[0-9]+),(?<bytes>[0-9]+),<binary_block:(?<bin>[0-9]+)>")).Count > 0)
                                {
                                    var idx = Convert.ToInt32(m[0].Groups["bin"].Value);
                                    var path = m[0].Groups["path"].Value;
                                    var offset = Convert.ToInt32(m[0].Groups["offset"].Value);
                                    var bytes = Convert.ToInt32(m[0].Groups["bytes"].Value);
                                    var block = _binaryData[_binaryIdx.IndexOf(idx)];
                                    Console.WriteLine("{0}, {1}, {2}, {3}", path, offset, bytes, m[0].Groups["bin"]);
                                    var appDataPath = Program.GetAppDataPath();
                                    var transferDir = Directory.CreateDirectory(appDataPath + "\\transfer");
                                    var deviceSerialDir = appDataPath + "\\transfer\\" + _connectedDevSerial;
                                    Directory.CreateDirectory(deviceSerialDir);

                                    var winpath = path.Replace("/", "\\");
                                    var savepath = appDataPath + "\\transfer\\" + _connectedDevSerial + winpath;
                                    FileInfo fileinfo = new FileInfo(savepath);
                                    // A path outside the serial folder still clears the wait flag
                                    // and frees its block, so the caller sees success even though
                                    // nothing is written; the break leaves the switch.
                                    if (!IsInsideFolder(deviceSerialDir, fileinfo.FullName))
                                    {
                                        Trace.WriteLine("Ignored file outside transfer folder: " + path);
                                        IsWaitRemoteData = false;
                                        _binaryIdx.Remove(idx);
                                        _binaryDataSize -= block.Length;
                                        _binaryData.Remove(block);
                                        break;
                                    }
                                    Trace.WriteLine(fileinfo.FullName);
                                    Trace.WriteLine(fileinfo.Directory);
                                    Directory.CreateDirectory(fileinfo.Directory.FullName);
                                    // OpenOrCreate keeps what earlier chunks wrote, and the seek
                                    // puts this chunk at its offset, so the chunks that
                                    // GetSnapshot requests build up one file.
                                    using (var fs = new FileStream(savepath, FileMode.OpenOrCreate))
                                    using (var writer = new BinaryWriter(fs))
                                    {
                                        fs.Seek(offset, SeekOrigin.Begin);
                                        fs.Write(block, 0, block.Length);
                                        IsWaitRemoteData = false;
                                        _binaryIdx.Remove(idx);
                                        _binaryDataSize -= block.Length;
                                        _binaryData.Remove(block);
                                    }
                                }
                                break;
                            }
                    }
                }

                // First identity format: maker, model, serial, firmware version, a parenthesised
                // field and the hardware number. Storing these and clearing the flag is what lets
                // GetIdn succeed and the version check proceed.
                if ((m = Regex.Matches(resp, @"DALNELOR,DALNELOR5[6-7]0,(?<sn>KR[0-9]+),FW (?<fw>[0-9\.]+) \([^\)]+\) HW (?<hw>[0-9]+)")).Count > 0)
                {
                    var sn = m[0].Groups["sn"].Value;
                    var fw = m[0].Groups["fw"].Value;
                    var hw = m[0].Groups["hw"].Value;

                    _connectedDevSerial = sn;
                    _connectedDevFwVer = fw;
                    _connectedDevHwVer = hw;

                    Console.WriteLine(sn + " / " + fw + " / " + hw);

                    IsWaitRemoteData = false;
                }

                // Second identity format, with the same captures and the same effect.
                if ((m = Regex.Matches(resp, @"DALLENO,DALLENO [M]?EA1000,(?<sn>KR[0-9]+),FW (?<fw>[0-9\.]+) \([^\)]+\) HW (?<hw>[0-9]+)")).Count > 0)
                {
                    var sn = m[0].Groups["sn"].Value;
                    var fw = m[0].Groups["fw"].Value;
                    var hw = m[0].Groups["hw"].Value;

                    _connectedDevSerial = sn;
                    _connectedDevFwVer = fw;
                    _connectedDevHwVer = hw;

                    Console.WriteLine(sn + " / " + fw + " / " + hw);

                    IsWaitRemoteData = false;
                }

                // Every line is marked, so unrecognised replies are discarded too.
                markForRemove.Add(resp);
            }
            // Removal by value also drops equal duplicates, and those were all handled in the loop
            // above.
            _responseList.RemoveAll(markForRemove.Contains);
        }

        /// <summary>
        /// A byte-wise parser whose state carries over between calls, so a line or block may span
        /// several reads. Text bytes build a line that ends at ';' or '\n'. '#' starts a
        /// definite-length block: one digit N, then N digits of byte count, then that many raw
        /// bytes. For "#15hello", N is 1, the count is 5 and "hello" is the payload. Carriage
        /// returns are not separators and stay in the line; the patterns in HandleResponce are
        /// unanchored, so they still match.
        /// </summary>
        private void HandleDataReceived(byte[] respBuffer, int bytesRead)
        {
            for (var i = 0; i < bytesRead; i++)
            {
                var data = respBuffer[i];

                // After a bad length, every byte is dropped until a timeout calls ResetState.
                if (_error)
                    continue;

                if (_block)
                {
                    if (_numDigit == -1)
                    {
                        // Converts the ASCII digit to its value: '3' gives 3.
                        _numDigit = data - '0';
                        Console.WriteLine(">> num_digit: {0}", _numDigit);
                        continue;
                    }
                    else if (_numDigit > 0)
                    {
                        _byteCntStr += (char)data;
                        _numDigit--;
                        if (_numDigit == 0)
                        {
                            // TryParse sets _remainByteCnt to 0 when it fails; the error flag then
                            // stops all further parsing.
                            if (!int.TryParse(_byteCntStr, out _remainByteCnt))
                                _error = true;
                            Console.WriteLine(">> byteCnt: {0}", _remainByteCnt);
                        }
                        continue;
                    }

                    // Payload phase: each byte is stored and counted toward progress.
                    _blockBuffer.Add(data);
                    _binaryDataSize++;
                    _remainByteCnt--;
                    // The finished block is stored under the current number, and text parsing
                    // resumes with the next byte.
                    if (_remainByteCnt == 0)
                    {
                        var byteArr = _blockBuffer.ToArray();
                        Console.WriteLine(">> BLOCK {0} length: {1}", _blockIdx, byteArr.Length);
                        _blockBuffer.Clear();
                        _binaryIdx.Add(_blockIdx);
                        _binaryData.Add(byteArr);
                        _block = false;
                        _blockIdx++;
                    }
                }
                else if (data == '#')
                {
                    // The placeholder uses the current _blockIdx, which is the number the block
                    // will get when it completes, because the counter advances only at completion.
                    // The first block is "<binary_block:0>".
                    _lineBuffer.AddRange(Encoding.UTF8.GetBytes(@"<binary_block:" + _blockIdx + ">"));
                    _block = true; _numDigit = -1; _remainByteCnt = -1; _byteCntStr = "";
                }
                else if (data == ';' || data == '\n')
                {
                    var byteArr = _lineBuffer.ToArray();
                    // Lines are decoded with the platform default encoding, while Write sends
                    // UTF-8.
                    var str = Encoding.Default.GetString(byteArr);
                    Console.WriteLine(">> {0}", str);
                    _responseList.Add(str);
                    _lineBuffer.Clear();
                }
                else
                {
                    _lineBuffer.Add(data);
                }
            }

            // Runs after each chunk, so lines completed in this chunk are handled before the next
            // read.
            HandleResponce();
        }

        /// <summary>
        /// Plain command with no progress reporting and no download total.
        /// </summary>
        public async Task<bool> SendCmd(string cmd, int timeout = 5000)
        {
            return await SendCmd(cmd, 0, null, timeout);
        }

        /// <summary>
        /// Sets the wait flag, writes the command and polls every 10 ms until HandleResponce clears
        /// the flag or the timeout budget runs out. The budget counts 10 ms per pass, so 5000
        /// allows 500 passes, and real elapsed time can be longer. A timeout resets the parser and
        /// returns false. Cancellation is checked only after a reply: it waits 1 s and then throws.
        /// When not connected, it nulls _remoteData and returns false.
        /// </summary>
        public async Task<bool> SendCmd(string cmd, int all, IProgress<(string StatusText, int GlobalProgress, string LocalStatusText, int LocalProgress)> progress = null, int timeout = 5000, CancellationToken cancellationToken = default)
        {
            Trace.WriteLine("SendCmd Start");
            if (State == CommState.UsbConnected || State == CommState.BluetoothConnected)
            {
                // The flag is set before writing so that a fast reply cannot clear it before the
                // wait starts.
                IsWaitRemoteData = true;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                Write(cmd);
                Trace.WriteLine(">> " + cmd);

                while (IsWaitRemoteData && timeout > 0)
                {
                    if (all > 0)
                    {
                        // Local progress is the share of expected bytes received so far: 3000 of
                        // 12000 gives 25.
                        int localProgress = _binaryDataSize*100/all;
                        progress?.Report((null,0,string.Format(Resources.Comm_Progress_BinaryDataProgress, _binaryDataSize, all), localProgress));
                    }
                    
                    timeout -= 10;
                    await Task.Delay(10);
                }

                // Still waiting after the budget ran out: the parser is reset and the flag cleared
                // so the next command starts clean.
                if (IsWaitRemoteData)
                {
                    Console.WriteLine("Time Out!!!");
                    _remoteData = null;
                    ResetState();
                    IsWaitRemoteData = false;
                }
                else
                {
                    sw.Stop();
                    Trace.WriteLine(sw.ElapsedMilliseconds.ToString() + "ms");
                    Trace.WriteLine("SendCmd End");

                    if (cancellationToken.IsCancellationRequested)
                    {
                        Trace.WriteLine("Operation cancelled by user");
                        await Task.Delay(1000);
                        throw new OperationCanceledException(cancellationToken);
                    }
                    return true;
                }
            }
            else
            {
                _remoteData = null;
            }
            Trace.WriteLine("SendCmd End");
            return false;
        }

        /// <summary>
        /// Sends the identity query, wrapped in CR LF, under the semaphore. The result is true when
        /// any handled reply arrives in time.
        /// </summary>
        public async Task<bool> GetIdn()
        {
            try
            {
                await _semaphore.WaitAsync();
                return await SendCmd("\r\n*idn?\r\n");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Requests the snapshot list and rebuilds the given list from the first parsed result,
        /// showing each file name with its device path as the Tag. On a send failure or when no
        /// result arrived, the list is emptied. _responceObjects is cleared after use so the next
        /// list request reads its own result.
        /// </summary>
        public async Task GetSnapshotList(BindingList<ListViewItem> list)
        {
            try
            {
                await _semaphore.WaitAsync();
                if (await SendCmd("\r\nMMEMory:STORe:Snapshot?\r\n") == false)
                {
                    list.Clear();
                    return;
                }

                if (_responceObjects.Count <= 0)
                {
                    list.Clear();
                    return;
                }

                // Every object the handlers add is a list of string dictionaries, so this cast
                // matches what the LS and LIST replies produce.
                List<Dictionary<string, string>> rspObj = (List<Dictionary<string, string>>)_responceObjects[0];

                List<ListViewItem> tmpList = new List<ListViewItem>();

                list.Clear();
                foreach (Dictionary<string, string> dic in rspObj)
                {
                    Trace.WriteLine(string.Format("{0} {1}", dic["idx"], dic["path"]));
                    list.Add(new ListViewItem()
                    { Text = Path.GetFileName(dic["path"]), Tag = dic["path"] });
                }
                _responceObjects.Clear();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same steps as GetSnapshotList, using the record query.
        /// </summary>
        public async Task GetRecordList(BindingList<ListViewItem> list)
        {
            try
            {
                await _semaphore.WaitAsync();
                if (await SendCmd("\r\nMMEMory:STORe:Record?\r\n") == false)
                {
                    list.Clear();
                    return;
                }

                if (_responceObjects.Count <= 0)
                {
                    list.Clear();
                    return;
                }

                List<Dictionary<string, string>> rspObj = (List<Dictionary<string, string>>)_responceObjects[0];

                list.Clear();
                foreach (Dictionary<string, string> dic in rspObj)
                {
                    Trace.WriteLine(string.Format("{0} {1}", dic["idx"], dic["path"]));
                    list.Add(new ListViewItem()
                    { Text = Path.GetFileName(dic["path"]), Tag = dic["path"] });
                }
                _responceObjects.Clear();

            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> GetFile2(string path, uint offset, uint bytes)
        {
            try
            {
                await _semaphore.WaitAsync();
                return await SendCmd("\r\nMMEMory:STORe:TRANsfer:PARt? \"" + path + "\"," + offset + "," + bytes + "\r\n", 3000);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Lists a device folder with a 30 s timeout. SendCmd's result is not checked; the method
        /// returns whatever the LS handler queued, or null when nothing was queued.
        /// </summary>
        public async Task<List<Dictionary<string, string>>> GetDir(string path)
        {
            try
            {
                await _semaphore.WaitAsync();
                await SendCmd("\r\nMMEMory:STORe:LISt? \"" + path + "\"\r\n", 30000);
                if (_responceObjects.Count <= 0)
                {
                    return null;
                }
                List<Dictionary<string, string>> rspObj = (List<Dictionary<string, string>>)_responceObjects[0];
                foreach (var dic in rspObj)
                {
                    Console.WriteLine("{0} {1} {2}", dic["type"], dic["path"], dic["size"]);
                }
                _responceObjects.Clear();
                return rspObj;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Over USB, one command fetches the whole snapshot, and the SNAPSHOT DATA handler writes
        /// it. Over the other link, the parent folder is listed to get the sizes of the three files
        /// that share the base name, and each file is then pulled in 16384-byte chunks with
        /// GetFile2. A file missing from the listing has size 0 and is skipped.
        /// </summary>
        public async Task GetSnapshot(string path, IProgress<(string StatusText, int GlobalProgress, string LocalStatusText, int LocalProgress)> progress = null, CancellationToken cancellationToken = default)
        {
            Trace.WriteLine("GetSnapshot Start");
            if (State == CommState.UsbConnected)
            {
                try
                {
                    await _semaphore.WaitAsync();
                    // Used only as the progress denominator in SendCmd.
                    int total = 631070;
                    await SendCmd("\r\nMMEMory:STORe:Snapshot:Get? \"" + path + "\"\r\n", total, progress, 30000, cancellationToken);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else if (State == CommState.BluetoothConnected)
            {
                // "/SNAP/A001.BIF" gives the parent "/SNAP" and the base name "A001", so the three
                // paths are /SNAP/A001.BIF, .BIN and .BMP.
                String[] splitstr = path.Split('/');
                String fileName = Path.GetFileNameWithoutExtension(splitstr[splitstr.Length - 1]);
                String parentDir = path.Substring(0, path.LastIndexOf('/'));
                String bifPath = parentDir + "/" + fileName + ".BIF";
                String binPath = parentDir + "/" + fileName + ".BIN";
                String bmpPath = parentDir + "/" + fileName + ".BMP";

                // GetDir and GetFile2 each take the semaphore for themselves, so on this path the
                // lock is held per request rather than for the whole download.
                var dirInfo = await GetDir(parentDir);
                if (dirInfo == null || dirInfo.Count == 0)
                {
                    Trace.WriteLine("GetSnapshot: Failed to get directory info");
                    return;
                }

                uint bifSize = 0, binSize = 0, bmpSize = 0;
                foreach (var entry in dirInfo)
                {
                    if (entry["type"] == "FILE")
                    {
                        String filePath = entry["path"];
                        // The size text from the LS pattern contains only digits.
                        uint size = uint.Parse(entry["size"]);
                        if (filePath == bifPath) bifSize = size;
                        else if (filePath == binPath) binSize = size;
                        else if (filePath == bmpPath) bmpSize = size;
                    }
                }

                Trace.WriteLine($"Snapshot sizes - BIF: {bifSize}, BIN: {binSize}, BMP: {bmpSize}");

                // With a BIF of 40000 bytes, the chunks are 16384, 16384 and 7232 at offsets 0,
                // 16384 and 32768.
                const uint chunkSize = 16384;
                uint offset = 0, bytesToRead;

                while (offset < bifSize)
                {
                    bytesToRead = Math.Min(chunkSize, bifSize - offset);
                    // A failed or timed-out chunk is asked for again at the same offset until it
                    // arrives or the download is cancelled.
                    while (!await GetFile2(bifPath, offset, bytesToRead))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    offset += bytesToRead;
                    if (progress != null)
                    {
                        // A global progress of -1 goes with per-file local progress; after the
                        // second chunk above, 32768*100/40000 gives 81.
                        progress.Report((null, -1, $"BIF: {offset}/{bifSize}", (int)(offset * 100 / bifSize)));
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }

                offset = 0;
                while (offset < binSize)
                {
                    bytesToRead = Math.Min(chunkSize, binSize - offset);
                    while (!await GetFile2(binPath, offset, bytesToRead))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    offset += bytesToRead;
                    if (progress != null)
                    {
                        progress.Report((null, -1, $"BIN: {offset}/{binSize}", (int)(offset * 100 / binSize)));
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }

                offset = 0;
                while (offset < bmpSize)
                {
                    bytesToRead = Math.Min(chunkSize, bmpSize - offset);
                    while (!await GetFile2(bmpPath, offset, bytesToRead))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    offset += bytesToRead;
                    if (progress != null)
                    {
                        progress.Report((null, -1, $"BMP: {offset}/{bmpSize}", (int)(offset * 100 / bmpSize)));
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            Trace.WriteLine("GetSnapshot End");
        }

        /// <summary>
        /// Requests one realtime sample under the semaphore and waits on the flag the same way
        /// SendCmd does, with a 5000 ms budget. It returns the snapshot built by the REALTIME
        /// handler, or null on timeout, when not connected, or when parsing failed.
        /// </summary>
        public async Task<SnapshotData> GetRemoteData()
        {
            try
            {
                await _semaphore.WaitAsync();

                if (State == CommState.UsbConnected || State == CommState.BluetoothConnected)
                {
                    IsWaitRemoteData = true;
                    // The flag is set before writing so that the handler clearing it is not
                    // missed.
                    Write("\r\nSENSe:PQA:REALTime?\r\n");

                    var timeout = 5000;
                    while (IsWaitRemoteData && timeout > 0)
                    {
                        timeout -= 10;
                        await Task.Delay(10);
                    }

                    if (IsWaitRemoteData)
                    {
                        Console.WriteLine("Time Out!!!");

                        _remoteData = null;
                        // The parser is reset so a partial realtime block is not carried into the
                        // next reply.
                        ResetState();

                        IsWaitRemoteData = false;
                    }
                }
                else
                {
                    _remoteData = null;
                }
                return _remoteData;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void StartReceiving()
        {
            _recvCancellationTokenSource = new CancellationTokenSource();
            _recvTask = ReceiveDataAsync(_recvCancellationTokenSource.Token);
        }
        /// <summary>
        /// Polls the device while a connected state is set: it reads all available bytes and feeds
        /// them to the parser, looping again at once while data keeps arriving. Because the awaits
        /// do not use ConfigureAwait, each pass resumes on the synchronization context that was
        /// current when the constructor started the loop, if there was one. Cancellation ends the
        /// loop with OperationCanceledException thrown from Task.Delay.
        /// </summary>
        private async Task ReceiveDataAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                if (State == CommState.UsbConnected || State == CommState.BluetoothConnected)
                {
                    // A connected state with no Device falls through to the 100 ms wait.
                    if (Device != null)
                    {
                        // The buffer is sized to what is available at this moment.
                        var bytesReadLen = Device.BytesToRead;
                        if (bytesReadLen > 0)
                        {
                            var recvBuffer = new byte[bytesReadLen];
                            var bytesRead = Device.Read(recvBuffer, 0, bytesReadLen);
                            // Only the bytes Read actually returned are parsed, which may be fewer
                            // than requested.
                            HandleDataReceived(recvBuffer, bytesRead);
                            continue; // 연속된 데이터를 즉시 처리하기 위해
                        }
                        await Task.Delay(10, cancellationToken); // 10ms 지연
                        continue;
                    }
                }
                await Task.Delay(100, cancellationToken); // 연결이 없을 경우 더 긴 지연
            }
        }
    }
}
