using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PQA_PC;

/// <summary>
/// A generated meter card and the meter stand-in (MeterSim.exe, built beside the tests) serving it on a
/// free loopback port; the program finds it through PQA_METER_USB / PQA_METER_BT. The card holds two
/// snapshots (upper-case extensions, as the meter writes them) and one record; the names of the maker
/// folders come from the program's own constants.
/// </summary>
public sealed class MeterCard : IDisposable
{
    public static string Maker1 => Constants.VERSION_PATH.Split('\\')[0];
    public static string Maker2 => Constants.SD_LOG_PATH_DALLENO.Split('\\')[0];
    public const string Serial = "KR0000004711";

    public readonly string Root;
    public readonly SnapshotTrio[] Snaps;
    public readonly RecordGen.Record Record;
    public readonly MeterProcess Sim;

    public MeterCard()
    {
        TestEnv.Init();
        Root = Path.Combine(TestEnv.Root, "meter_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        string snapDir = Path.Combine(Root, Maker1, "PQA", "SNAPSHOT"), tag = Path.GetFileName(Root).Substring(6);
        Snaps = new[] { 221f, 232f }.Select((u1, i) =>
        {
            var spec = new SnapshotSpec { SerialNo = Serial, Time = 1700000000 + 3600 * i };
            spec.Values["U1.RMS"] = u1;
            var t = SnapshotGen.Write(snapDir, "S" + tag + i, spec);
            foreach (var f in new[] { t.Bif, t.Bin, t.Bmp })
                File.Move(f, Upper(f));
            return new SnapshotTrio { Bif = Upper(t.Bif), Bin = Upper(t.Bin), Bmp = Upper(t.Bmp), Spec = spec };
        }).ToArray();
        Record = RecordGen.Write(Path.Combine(Root, Maker2, "PQA", "LOG"), "R" + tag, count: 6, serial: Serial, session: "M" + tag);
        File.WriteAllText(Path.Combine(Root, Maker1, "VERSION"), Maker1 + "560\r\n" + Serial + "\r\n1.2.2\r\n1");
        Sim = new MeterProcess(Root);
    }

    /// <summary>The meter's own path of a card file ("/ROOT/PQA/...").</summary>
    public string DevicePath(string file) => file.Substring(Root.Length).Replace('\\', '/');

    public static string Upper(string path) => Path.ChangeExtension(path, Path.GetExtension(path).ToUpperInvariant());

    public void Dispose()
    {
        Sim.Dispose();
        Environment.SetEnvironmentVariable("PQA_METER_USB", null);
        Environment.SetEnvironmentVariable("PQA_METER_BT", null);
    }
}

/// <summary>One running MeterSim process on a free loopback port; its log lines are kept.</summary>
public sealed class MeterProcess : IDisposable
{
    public readonly int Port = FreePort();
    public string Endpoint => "127.0.0.1:" + Port;
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    readonly Process _process;

    public MeterProcess(string card, params string[] identity)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeterSim.exe");
        var serving = new ManualResetEventSlim();
        _process = new Process
        {
            StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" \"{card}\" {Port} " + string.Join(" ", identity))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }
        };
        _process.OutputDataReceived += (s, e) => { if (e.Data == null) return; Log.Enqueue(e.Data); if (e.Data.StartsWith("serving")) serving.Set(); };
        _process.ErrorDataReceived += (s, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        if (!serving.Wait(20000))
            throw new InvalidOperationException("MeterSim did not start: " + string.Join("\n", Log));
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit(5000);
        _process.Dispose();
    }
}

/// <summary>
/// A loopback relay between the program and a MeterSim that follows the reply framing ('#', the digit
/// count, the length digits, the block) and pauses inside each block header and block, so that the
/// program reads every header and block in several pieces. CutNext makes it stop forwarding the next
/// reply halfway through its first block (the rest of that reply is dropped).
/// </summary>
public sealed class SplitRelay : IDisposable
{
    readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    readonly int _target;
    public volatile bool CutNext;

    public SplitRelay(int targetPort)
    {
        _target = targetPort;
        _listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    var meter = new TcpClient("127.0.0.1", _target) { NoDelay = true };
                    client.NoDelay = true;
                    new Thread(() => Copy(client.GetStream(), meter.GetStream())) { IsBackground = true }.Start();
                    new Thread(() => Replies(meter.GetStream(), client.GetStream())) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();
    }

    public string Endpoint => "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

    static void Copy(Stream from, Stream to)
    {
        try { from.CopyTo(to); } catch (IOException) { } catch (ObjectDisposedException) { }
    }

    void Replies(Stream from, Stream to)
    {
        var pending = new MemoryStream();
        int state = 0, digits = 0, b;   // 0 text, 1 digit count, 2 length digits, 3 block
        string len = "";
        long left = 0, half = 0;
        bool drop = false;
        void Send(bool pause)
        {
            to.Write(pending.ToArray(), 0, (int)pending.Length);
            pending.SetLength(0);
            if (pause) Thread.Sleep(40);
        }
        try
        {
            while ((b = from.ReadByte()) >= 0)
            {
                bool pause = false;
                if (state == 0) { if (b == '#') { state = 1; pause = true; } else if (b == '\n' && drop) { drop = false; continue; } }
                else if (state == 1) { digits = b - '0'; len = ""; state = 2; pause = true; }
                else if (state == 2) { len += (char)b; pause = len.Length == 1; if (len.Length == digits) { left = long.Parse(len); half = left / 2; state = left == 0 ? 0 : 3; } }
                else if (--left == 0) state = 0;
                else if (left == half) { pause = true; if (CutNext) { CutNext = false; drop = true; pending.WriteByte((byte)b); Send(false); continue; } }
                if (drop) continue;
                pending.WriteByte((byte)b);
                if (pause || (from is NetworkStream ns && !ns.DataAvailable)) Send(pause);
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    public void Dispose() => _listener.Stop();
}
