// Stands in for the meter: answers Comm's remote-control commands from a card folder, over a loopback TCP port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MeterSim
{
    /// <summary>
    /// Usage: MeterSim.exe cardFolder port [maker=..] [model=..] [serial=..] [fw=..] [hw=..]
    /// The card folder is laid out like the meter's card: &lt;ROOT&gt;/PQA/SNAPSHOT/*.BIF|BIN|BMP,
    /// &lt;ROOT&gt;/PQA/LOG/&lt;R&gt;/&lt;R&gt;.inp (+ siblings), &lt;ROOT&gt;/VERSION (model, serial, FW, HW lines).
    /// The identity comes from VERSION, the maker from the folder holding it; arguments override.
    /// Device paths are "/ROOT/PQA/..." and are looked up case-insensitively, as on the FAT card.
    /// </summary>
    internal static class Program
    {
        private static DirectoryInfo card;
        private static string idn;
        private static int realtimeNext;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: MeterSim.exe <cardFolder> <port> [maker=..] [model=..] [serial=..] [fw=..] [hw=..]");
                return 2;
            }
            card = new DirectoryInfo(args[0]);
            var id = new Dictionary<string, string>();
            var version = card.GetDirectories().Select(d => Child(d, "VERSION") as FileInfo).FirstOrDefault(f => f != null);
            if (version != null)
            {
                var lines = File.ReadAllText(version.FullName).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                id["maker"] = version.Directory.Name;
                string[] keys = { "model", "serial", "fw", "hw" };
                for (var i = 0; i < keys.Length && i < lines.Length; i++)
                    id[keys[i]] = lines[i].Trim();
            }
            foreach (var a in args.Skip(2).Where(a => a.Contains('=')))
                id[a.Substring(0, a.IndexOf('='))] = a.Substring(a.IndexOf('=') + 1);
            if (new[] { "maker", "model", "serial", "fw", "hw" }.Any(k => !id.ContainsKey(k)))
            {
                Console.Error.WriteLine("identity incomplete: need a <ROOT>/VERSION file or maker=, model=, serial=, fw=, hw=");
                return 2;
            }
            var fw = id["fw"].Split('.').ToList();
            while (fw.Count < 4) fw.Add("0");
            idn = $"{id["maker"]},{id["model"]},{id["serial"]},FW {string.Join(".", fw)} (sim) HW {id["hw"]}";

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine($"serving {card.FullName} on {listener.LocalEndpoint} as {idn}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            var who = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine($"{who} connected");
            using (client)
            using (var stream = client.GetStream())
            {
                var line = new List<byte>();
                var buf = new byte[4096];
                int n;
                try
                {
                    while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                        for (var i = 0; i < n; i++)
                        {
                            if (buf[i] != '\n') { line.Add(buf[i]); continue; }
                            var cmd = Encoding.UTF8.GetString(line.ToArray()).Trim();
                            line.Clear();
                            if (cmd.Length == 0) continue;
                            var reply = Answer(cmd);
                            if (reply == null)
                            {
                                Console.Error.WriteLine($"{who} unknown command: {cmd}");
                                continue;
                            }
                            stream.Write(reply, 0, reply.Length);
                            Console.WriteLine($"{who} {cmd} -> {reply.Length} bytes");
                        }
                }
                catch (IOException) { }
            }
            Console.WriteLine($"{who} closed");
        }

        private static byte[] Answer(string cmd)
        {
            Match m;
            if (Regex.IsMatch(cmd, @"^\*idn\?$", RegexOptions.IgnoreCase))
                return Reply(idn);
            if (Regex.IsMatch(cmd, @"^MMEMory:STORe:Snapshot\?$", RegexOptions.IgnoreCase))
                return Reply(List("\"@SNAPSHOT LIST\",0", Snapshots()));
            if (Regex.IsMatch(cmd, @"^MMEMory:STORe:Record\?$", RegexOptions.IgnoreCase))
                return Reply(List("\"@RECORD LIST\",0", Records()));
            if ((m = Regex.Match(cmd, @"^MMEMory:STORe:LISt\? ""(.*)""$", RegexOptions.IgnoreCase)).Success)
            {
                if (!(Resolve(m.Groups[1].Value) is DirectoryInfo dir))
                    return Reply("\"@LS\",-1");
                var sb = new StringBuilder("\"@LS\",0");
                foreach (var e in dir.GetFileSystemInfos().OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase))
                    sb.Append(e is FileInfo f ? $",\"FILE\",\"{DevPath(f)}\",{f.Length}" : $",\"DIR\",\"{DevPath(e)}\",0");
                return Reply(sb.ToString());
            }
            if ((m = Regex.Match(cmd, @"^MMEMory:STORe:TRANsfer:PARt\? ""(.*)"",([0-9]+),([0-9]+)$", RegexOptions.IgnoreCase)).Success)
            {
                var path = m.Groups[1].Value;
                var offset = long.Parse(m.Groups[2].Value);
                var count = long.Parse(m.Groups[3].Value);
                if (!(Resolve(path) is FileInfo f) || offset >= f.Length || count == 0)
                    return Reply($"\"@FILE\",-1,\"{path}\"");
                var chunk = new byte[Math.Min(count, f.Length - offset)];
                using (var fs = f.OpenRead())
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    for (int got = 0, r; got < chunk.Length && (r = fs.Read(chunk, got, chunk.Length - got)) > 0; got += r) { }
                }
                return Reply($"\"@FILE\",0,\"{path}\",{offset},{chunk.Length},", chunk);
            }
            if ((m = Regex.Match(cmd, @"^MMEMory:STORe:Snapshot:Get\? ""(.*)""$", RegexOptions.IgnoreCase)).Success)
            {
                var set = Resolve(m.Groups[1].Value) is FileInfo f ? SnapshotSet(f) : null;
                if (set == null)
                    return Reply("\"@SNAPSHOT DATA\",-1");
                var parts = new List<object> { "\"@SNAPSHOT DATA\",0" };
                foreach (var p in set)
                    parts.AddRange(new object[] { $",\"{DevPath(p)}\",", File.ReadAllBytes(p.FullName) });
                return Reply(parts.ToArray());
            }
            if (Regex.IsMatch(cmd, @"^SENSe:PQA:REALTime\?$", RegexOptions.IgnoreCase))
            {
                // Live values are played back from the card's snapshots in turn.
                var snaps = Snapshots();
                if (snaps.Count == 0)
                    return Reply("\"@REALTIME\",-1");
                var set = SnapshotSet(snaps[(Interlocked.Increment(ref realtimeNext) - 1) % snaps.Count]);
                return Reply("\"@REALTIME\",0,\"BIF\",", File.ReadAllBytes(set[0].FullName), ",\"BIN\",", File.ReadAllBytes(set[1].FullName));
            }
            return null;
        }

        // Text parts as UTF-8, byte[] parts as IEEE-488.2 definite-length blocks, then CRLF.
        private static byte[] Reply(params object[] parts)
        {
            var ms = new MemoryStream();
            foreach (var p in parts)
            {
                var bytes = p as byte[];
                var head = bytes == null ? (string)p : "#" + bytes.Length.ToString().Length + bytes.Length;
                ms.Write(Encoding.UTF8.GetBytes(head), 0, Encoding.UTF8.GetByteCount(head));
                if (bytes != null) ms.Write(bytes, 0, bytes.Length);
            }
            ms.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
            return ms.ToArray();
        }

        private static string List(string head, List<FileInfo> files)
        {
            return head + string.Concat(files.Select((f, i) => $",{i},\"{DevPath(f)}\""));
        }

        // <ROOT>/PQA/SNAPSHOT/<stem>.BIF of every complete BIF/BIN/BMP set.
        private static List<FileInfo> Snapshots()
        {
            return Roots("SNAPSHOT").SelectMany(d => d.GetFiles())
                .Where(f => f.Extension.Equals(".bif", StringComparison.OrdinalIgnoreCase) && SnapshotSet(f) != null)
                .OrderBy(f => f.FullName, StringComparer.OrdinalIgnoreCase).ToList();
        }

        // <ROOT>/PQA/LOG/<R>/<R>.inp of every record folder.
        private static List<FileInfo> Records()
        {
            return Roots("LOG").SelectMany(d => d.GetDirectories().OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase))
                .Select(r => Child(r, r.Name + ".inp") as FileInfo).Where(f => f != null).ToList();
        }

        private static IEnumerable<DirectoryInfo> Roots(string kind)
        {
            return card.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal)
                .Select(d => Child(d, "PQA") as DirectoryInfo).Where(d => d != null)
                .Select(d => Child(d, kind) as DirectoryInfo).Where(d => d != null);
        }

        // BIF, BIN and BMP beside the given file with the same stem, or null when one is missing.
        private static FileInfo[] SnapshotSet(FileInfo any)
        {
            var stem = Path.GetFileNameWithoutExtension(any.Name);
            var set = new[] { ".bif", ".bin", ".bmp" }.Select(e => Child(any.Directory, stem + e) as FileInfo).ToArray();
            return set.All(f => f != null) ? set : null;
        }

        private static FileSystemInfo Child(DirectoryInfo dir, string name)
        {
            return dir.GetFileSystemInfos().FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        // Device path ("/A/B" or "\A\B") to the file or folder in the card folder; ".." is refused.
        private static FileSystemInfo Resolve(string devicePath)
        {
            FileSystemInfo at = card;
            foreach (var seg in devicePath.Split('/', '\\').Where(s => s.Length > 0))
                if (seg == "." || seg == ".." || !(at is DirectoryInfo d) || (at = Child(d, seg)) == null)
                    return null;
            return at;
        }

        private static string DevPath(FileSystemInfo e)
        {
            return e.FullName.Substring(card.FullName.TrimEnd('/').Length).Replace('\\', '/');
        }
    }
}
