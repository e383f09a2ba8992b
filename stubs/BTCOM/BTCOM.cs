// Stands in for the BTCOM library: device scan and links over System.IO.Ports serial ports or loopback TCP endpoints;
// also for Win32DeviceMgmt, the COM-port list that the Windows device registry gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BTCOM
{
    public enum DeviceType
    {
        COMPORT,
        BLUETOOTH
    }

    public class DevInfo
    {
        public DeviceType Type { get; }
        /// <summary>COMPORT: "port|description"; BLUETOOTH: the remote device name.</summary>
        public string Name { get; }
        internal string Address { get; }   // "/dev/ttyACM0", "COM3" or "tcp:host:port"
        internal string Description { get; }

        internal DevInfo(DeviceType type, string address, string description)
        {
            Type = type;
            Address = address;
            Description = description;
            Name = type == DeviceType.COMPORT ? address + "|" + description : description;
        }
    }

    public interface IDevComm
    {
        DevInfo devInfo { get; }
        bool Open();
        void Close();
        bool IsOpen { get; }
        int BytesToRead { get; }
        int Read(byte[] buf, int off, int count);
        void Write(byte[] buf, int off, int count);
    }

    public static class DevCommFactory
    {
        public static IDevComm CreateDevComm(DevInfo dev, int baud)
        {
            if (dev.Address.StartsWith("tcp:"))
                return new TcpLink(dev);
            return new SerialLink(dev, baud);
        }
    }

    /// <summary>
    /// Lists serial ports (description from sysfs) and the loopback meter endpoints named in
    /// PQA_METER_USB (listed as a COM port) and PQA_METER_BT (listed as a Bluetooth device),
    /// each "host:port". An endpoint is listed once it answers *idn?; its model and serial
    /// from that answer make up the description or name.
    /// </summary>
    public class DevScanner
    {
        private const string UsbVariable = "PQA_METER_USB";
        private const string BtVariable = "PQA_METER_BT";

        private static readonly object sync = new object();
        private static List<DevInfo> devices = new List<DevInfo>();
        private static readonly Dictionary<string, string> idnCache = new Dictionary<string, string>();
        private Timer timer;

        public void ScanStart()
        {
            Scan();
            timer = new Timer(_ => Scan(), null, 2000, 2000);
        }

        public List<DevInfo> GetDeviceList()
        {
            lock (sync) return new List<DevInfo>(devices);
        }

        internal static List<DevInfo> ComPorts()
        {
            lock (sync) return devices.FindAll(d => d.Type == DeviceType.COMPORT);
        }

        private static void Scan()
        {
            var list = new List<DevInfo>();
            foreach (var port in SerialPort.GetPortNames())
                list.Add(new DevInfo(DeviceType.COMPORT, port, SysfsDescription(port)));
            AddEndpoint(list, UsbVariable, DeviceType.COMPORT);
            AddEndpoint(list, BtVariable, DeviceType.BLUETOOTH);
            lock (sync) devices = list;
        }

        // USB interface or product string of a tty, the Linux counterpart of the bus-reported description.
        private static string SysfsDescription(string port)
        {
            var dev = "/sys/class/tty/" + Path.GetFileName(port) + "/device/";
            foreach (var f in new[] { dev + "interface", dev + "../product" })
                if (File.Exists(f))
                    return File.ReadAllText(f).Trim();
            return "";
        }

        private static void AddEndpoint(List<DevInfo> list, string variable, DeviceType type)
        {
            var endpoint = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(endpoint))
                return;
            string idn;
            lock (sync) idnCache.TryGetValue(endpoint, out idn);
            if (idn == null && (idn = AskIdn(endpoint)) == null)
                return;
            lock (sync) idnCache[endpoint] = idn;
            // maker,model,serial,FW ... : the model names the port's bus description and the BT device name
            var f = idn.Split(',');
            var model = f.Length > 1 ? f[1] : idn;
            var serial = f.Length > 2 ? f[2] : "";
            list.Add(type == DeviceType.COMPORT
                ? new DevInfo(type, "tcp:" + endpoint, model + " (tcp " + endpoint + ")")
                : new DevInfo(type, "tcp:" + endpoint, model + " " + serial));
        }

        private static string AskIdn(string endpoint)
        {
            var link = new TcpLink(new DevInfo(DeviceType.COMPORT, "tcp:" + endpoint, ""));
            if (!link.Open())
                return null;
            try
            {
                var cmd = Encoding.UTF8.GetBytes("\r\n*idn?\r\n");
                link.Write(cmd, 0, cmd.Length);
                var line = new List<byte>();
                var deadline = DateTime.Now.AddSeconds(2);
                while (DateTime.Now < deadline)
                {
                    if (link.BytesToRead == 0) { Thread.Sleep(10); continue; }
                    var buf = new byte[link.BytesToRead];
                    var n = link.Read(buf, 0, buf.Length);
                    for (var i = 0; i < n; i++)
                    {
                        if (buf[i] != '\n') { line.Add(buf[i]); continue; }
                        var s = Encoding.UTF8.GetString(line.ToArray()).Trim();
                        if (s.Length > 0) return s;
                        line.Clear();
                    }
                }
                return null;
            }
            finally
            {
                link.Close();
            }
        }
    }

    internal class TcpLink : IDevComm
    {
        private TcpClient client;
        private NetworkStream stream;
        private readonly object readLock = new object();

        public TcpLink(DevInfo dev) { devInfo = dev; }

        public DevInfo devInfo { get; }

        public bool Open()
        {
            var hp = devInfo.Address.Substring(4);
            var colon = hp.LastIndexOf(':');
            client = new TcpClient();
            // A blocking connect: under Mono an asynchronous one completes on a thread-pool thread,
            // and the pool threads that Comm's workers keep busy can hold it back past any wait.
            try
            {
                client.Connect(hp.Substring(0, colon), int.Parse(hp.Substring(colon + 1)));
            }
            catch (SocketException)
            {
                client.Close();
                return false;
            }
            client.NoDelay = true;
            stream = client.GetStream();
            return true;
        }

        public void Close() { client?.Close(); }

        // A readable socket with nothing to read means the peer has closed. Read takes the same lock,
        // so that a reader on another thread cannot empty the socket between Poll and Available.
        public bool IsOpen
        {
            get
            {
                lock (readLock)
                    try
                    {
                        return client?.Client != null && client.Connected &&
                               !(client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0);
                    }
                    catch (ObjectDisposedException) { return false; }
                    catch (SocketException) { return false; }
            }
        }

        public int BytesToRead => IsOpen ? client.Client.Available : 0;   // 0 once closed (a closed client keeps its disposed socket)
        public int Read(byte[] buf, int off, int count) { lock (readLock) return stream.Read(buf, off, count); }
        public void Write(byte[] buf, int off, int count) => stream.Write(buf, off, count);
    }

    // Mono never raises DataReceived; Comm polls BytesToRead, which reads the driver's queue.
    internal class SerialLink : IDevComm
    {
        private readonly SerialPort port;

        public SerialLink(DevInfo dev, int baud)
        {
            devInfo = dev;
            port = new SerialPort(dev.Address, baud);
        }

        public DevInfo devInfo { get; }

        public bool Open()
        {
            try
            {
                port.Open();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException || e is ArgumentException)
            {
                return false;
            }
        }

        public void Close() { port.Close(); }
        public bool IsOpen => port.IsOpen;
        public int BytesToRead => port.BytesToRead;
        public int Read(byte[] buf, int off, int count) => port.Read(buf, off, count);
        public void Write(byte[] buf, int off, int count) => port.Write(buf, off, count);
    }
}

namespace PQA_PC
{
    /// <summary>
    /// Stands in for the SetupAPI COM-port lister: the COM ports BTCOM's scanner knows, with the
    /// description it found (sysfs product/interface string, or the loopback meter's model).
    /// </summary>
    public static class Win32DeviceMgmt
    {
        public struct DeviceInfo
        {
            public string name;
            public string bus_description;
        }

        public static List<DeviceInfo> GetAllCOMPorts()
        {
            return BTCOM.DevScanner.ComPorts().ConvertAll(d => new DeviceInfo { name = d.Address, bus_description = d.Description });
        }
    }
}
