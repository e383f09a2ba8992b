using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PQA_PC;

/// <summary>
/// Writes a meter record folder as the card holds it: &lt;D&gt;/&lt;D&gt;.inp with .inh and .iih on the same
/// times, the .evn event stream, one event's .EVF/.EWA and the run's .bif/.bin/.bmp. The column layout
/// is written from the format's own numbering (v1.2: .inp columns 0-279, .inh 512-3265, .iih 3266-4183),
/// not from the program's lists, and the CRC is computed here on its own, so reading the files back
/// tests both. Every cell holds Value(series, record) unless another value function is given.
/// </summary>
public static class RecordGen
{
    public const int InpColumns = 280, InhFirst = 512, InhColumns = 2754, IihFirst = 3266, IihColumns = 918;
    public static readonly DateTime T0 = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);

    /// <summary>The default cell value: record*10000 + series number + 0.5, exact in a float and after the
    /// program's 0.1 rounding.</summary>
    public static float Value(int series, int rec) => rec * 10000 + series + 0.5f;

    public sealed class Event
    {
        public int Idx; public string Line, Type, Io; public float Val, Worst;
        public DateTime Start, End;
        public DateTime Time => Io == "IN" ? Start : End;
    }

    public sealed class Record
    {
        public string Folder, Inp, Name, Serial, Session;
        public ushort Major, Minor;
        public ConnMode Conn;
        public uint IntervalSec;
        public int Count;
        public HashSet<int> BadCrc;
        public Func<int, int, float> Value;
        /// <summary>The run's snapshot files (null when written without them).</summary>
        public SnapshotTrio Snapshot;
        public List<Event> Events = new List<Event>();
        /// <summary>The event that has .EVF and .EWA files.</summary>
        public Event WaveEvent => Events.FirstOrDefault(e => e.Idx == WaveIdx);
        public int WaveIdx = -1;
        public DateTime Time(int rec) => T0.AddSeconds(rec * (double)IntervalSec);
        public string TprName => Serial + "_" + Session + ".tpr";
    }

    /// <summary>
    /// Writes &lt;parent&gt;/&lt;name&gt;/&lt;name&gt;.* and returns what was written. minor 2, 3 or 4 picks the record
    /// layout (v1.3: 8 words after the values; v1.4: 1532-byte payload with its tail fields).
    /// badCrc: records whose CRC is written wrong; headerCrcOk false writes a wrong header CRC; spec: the
    /// run's snapshot content (its wiring, serial and time are set from the record); moreEvents: events written after the three usual ones.
    /// </summary>
    public static Record Write(string parent, string name = "R0001", int count = 30, ushort major = 1, ushort minor = 2,
        ConnMode conn = ConnMode._3P4W, uint intervalSec = 60, string session = "Run", string serial = "SN0000000001",
        IEnumerable<int> badCrc = null, bool headerCrcOk = true, bool harmonics = true, bool events = true,
        bool snapshot = true, SnapshotSpec spec = null, Func<int, int, float> value = null, IEnumerable<Event> moreEvents = null)
    {
        var r = new Record
        {
            Folder = Path.Combine(parent, name), Name = name, Serial = serial, Session = session, Major = major, Minor = minor,
            Conn = conn, IntervalSec = intervalSec, Count = count, BadCrc = new HashSet<int>(badCrc ?? new int[0]), Value = value ?? Value
        };
        Directory.CreateDirectory(r.Folder);
        r.Inp = Path.Combine(r.Folder, name + ".inp");
        byte[] header = Header(r, "INP", headerCrcOk);
        WriteRecords(r.Inp, header, r, Enumerable.Range(0, InpColumns), minor);
        if (harmonics)
        {
            // The harmonic files keep the v1.2 row layout whatever the .inp version; their own magic
            // keeps the reader from taking them for a v1.3+ .inp.
            WriteRecords(Path.Combine(r.Folder, name + ".inh"), Header(r, "INH", true), r, Enumerable.Range(InhFirst, InhColumns), 2);
            WriteRecords(Path.Combine(r.Folder, name + ".iih"), Header(r, "IIH", true), r, Enumerable.Range(IihFirst, IihColumns), 2);
        }
        if (events) WriteEvents(r, moreEvents);
        if (snapshot) WriteSnapshot(r, spec);
        return r;
    }

    /// <summary>4096-byte header block: magic, version, size 100, content, CRC.</summary>
    public static byte[] Header(Record r, string kind, bool crcOk)
    {
        var content = new MemoryStream();
        var w = new BinaryWriter(content);
        w.Write(Unix(r.Time(0))); w.Write(Unix(r.Time(r.Count - 1))); w.Write((ushort)0); w.Write((ushort)0);
        w.Write(r.IntervalSec); w.Write((ushort)r.Conn); w.Write((ushort)0);
        w.Write(Fixed(r.Session, 64)); w.Write(Fixed(r.Serial, 16));
        var block = new byte[4096];
        var h = new BinaryWriter(new MemoryStream(block));
        h.Write((byte)0xD4); h.Write(Encoding.ASCII.GetBytes(kind));
        h.Write(r.Major); h.Write(r.Minor); h.Write((uint)content.Length); h.Write(content.ToArray());
        h.Write(Crc(content.ToArray()) ^ (crcOk ? 0u : 1u));
        return block;
    }

    /// <summary>v1.4 tail float k of record i, counted back from the interval words: 0 signalling 1 on U1 (end -32),
    /// 1 signalling 2, 2 Pinst max, 3 5th harmonic, 4 5th interharmonic, 5 flagging (end -52).</summary>
    public static float TailValue(int k, int i) => 100 * (k + 1) + i;

    static void WriteRecords(string path, byte[] header, Record r, IEnumerable<int> columns, int minor)
    {
        var cols = columns.ToArray();
        int size = minor >= 4 ? 1532 : (cols.Length + (minor == 3 ? 10 : 2)) * 4;
        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write(header);
            for (int i = 0; i < r.Count; i++)
            {
                var payload = new byte[size];
                var p = new BinaryWriter(new MemoryStream(payload));
                p.Write(Unix(r.Time(i))); p.Write(0u);
                foreach (int c in cols) p.Write(r.Value(c, i));
                // interval start (s, ms), interval and block counters: v1.3 after the values (then the
                // flicker max), v1.4 counted back from the payload end
                uint[] words = { Unix(r.Time(i)) - r.IntervalSec, 0, (uint)i, (uint)i / 10, 0, 0, 0 };
                if (minor == 3) { foreach (var v in words) p.Write(v); p.Write(0.5f); }
                if (minor >= 4)
                {
                    p.Seek(size - 52, SeekOrigin.Begin);
                    for (int k = 5; k >= 0; k--) p.Write(TailValue(k, i));
                    foreach (var v in Enumerable.Reverse(words)) p.Write(v);
                }
                w.Write(payload);
                w.Write(Crc(payload) ^ (r.BadCrc.Contains(i) && path.EndsWith(".inp") ? 1u : 0u));
            }
        }
    }

    // ------------------------------------------------------------------ events
    /// <summary>Sample k of wave channel ch in the .EWA (raw int16, scaled by the bif ratios on read).</summary>
    public static short WaveSample(int ch, int k) => (short)Math.Round(1000 * Math.Sin(2 * Math.PI * k / 32 + ch * 2 * Math.PI / 3) + ch);
    public const int WaveLength = 64, RmsCount = 10;
    /// <summary>RMS sample k of channel ch in the .EVF: offset in ms from the event time and value.</summary>
    public static short RmsOffset(int k) => (short)(-100 + 20 * k);
    public static float RmsSample(int ch, int k) => ch < 3 ? 230 - 10 * k + ch : 5 + k + ch;

    static void WriteEvents(Record r, IEnumerable<Event> more)
    {
        var t = r.Time(Math.Min(5, r.Count - 1));
        r.Events.Add(new Event { Idx = 7, Line = "U1", Type = "DIP", Io = "IN", Val = 180.5f, Worst = 170.25f, Start = t.AddMilliseconds(12345), End = t.AddMilliseconds(14120) });
        r.Events.Add(new Event { Idx = 8, Line = "U1", Type = "DIP", Io = "OUT", Val = 200.5f, Worst = 170.25f, Start = t.AddMilliseconds(12345), End = t.AddMilliseconds(14120) });
        r.Events.Add(new Event { Idx = 9, Line = "U2", Type = "SWELL", Io = "IN", Val = 260.5f, Worst = 270.75f, Start = t.AddSeconds(90), End = t.AddSeconds(91) });
        r.Events.AddRange(more ?? new Event[0]);
        r.WaveIdx = 7;
        using (var w = new BinaryWriter(File.Create(Path.Combine(r.Folder, r.Name + ".evn"))))
            foreach (var e in r.Events)
            {
                var payload = new byte[252];
                var obj = new BinnWriter().Add("idx", e.Idx).Add("line", e.Line).Add("type", e.Type).Add("io", e.Io)
                    .Add("val", e.Val).Add("worst", e.Worst)
                    .Add("Start", Unix(e.Start)).Add("StartMs", (ushort)e.Start.Millisecond)
                    .Add("End", Unix(e.End)).Add("EndMs", (ushort)e.End.Millisecond).ToArray();
                Array.Copy(obj, payload, obj.Length);
                w.Write(payload); w.Write(Crc(payload));
            }

        var ev = r.WaveEvent;
        var wave = new MemoryStream();
        var ww = new BinaryWriter(wave);
        for (int ch = 0; ch < 7; ch++) for (int k = 0; k < WaveLength; k++) ww.Write(WaveSample(ch, k));
        var wh = new MemoryStream();
        var hw = new BinaryWriter(wh);
        hw.Write(0u); hw.Write(Unix(ev.Start)); hw.Write((ushort)ev.Start.Millisecond); hw.Write((byte)0); hw.Write((byte)0); hw.Write((uint)WaveLength);
        File.WriteAllBytes(Path.Combine(r.Folder, $"{ev.Idx:D8}.EWA"), EventFile("EWA", wh.ToArray(), wave.ToArray()));

        var rms = new MemoryStream();
        var rw = new BinaryWriter(rms);
        for (int ch = 0; ch < 7; ch++) for (int k = 0; k < RmsCount; k++) { rw.Write(RmsOffset(k)); rw.Write((short)0); rw.Write(RmsSample(ch, k)); }
        var rh = new MemoryStream();
        var hr = new BinaryWriter(rh);
        hr.Write(0u); hr.Write(Unix(ev.Start)); hr.Write((ushort)ev.Start.Millisecond); hr.Write((byte)0); hr.Write((byte)0);
        for (int ch = 0; ch < 7; ch++) hr.Write((uint)RmsCount);
        File.WriteAllBytes(Path.Combine(r.Folder, $"{ev.Idx:D8}.EVF"), EventFile("EVF", rh.ToArray(), rms.ToArray()));
    }

    /// <summary>0xD4, signature, version 1.1, header with its CRC, data with its CRC.</summary>
    static byte[] EventFile(string sig, byte[] header, byte[] data)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write((byte)0xD4); w.Write(Encoding.ASCII.GetBytes(sig)); w.Write((ushort)1); w.Write((ushort)1);
        w.Write((uint)header.Length); w.Write(header); w.Write(Crc(header));
        w.Write((uint)data.Length); w.Write(data); w.Write(Crc(data));
        return m.ToArray();
    }

    /// <summary>The run's .bif/.bin/.bmp: the snapshot taken at the start, with the record's wiring and serial.</summary>
    static void WriteSnapshot(Record r, SnapshotSpec spec)
    {
        spec = spec ?? new SnapshotSpec();
        spec.Connection = r.Conn.GetDescription();
        spec.SerialNo = r.Serial;
        spec.Time = (int)Unix(r.Time(0));
        r.Snapshot = SnapshotGen.Write(r.Folder, r.Name, spec);
    }

    // ------------------------------------------------------------------ helpers
    public static uint Unix(DateTime t) => (uint)new DateTimeOffset(t).ToUnixTimeSeconds();

    static byte[] Fixed(string s, int n)
    {
        var b = new byte[n];
        var a = Encoding.ASCII.GetBytes(s);
        Array.Copy(a, b, Math.Min(a.Length, n));
        return b;
    }

    /// <summary>
    /// The meter's CRC, written here as CRC-32/MPEG-2 (poly 0x04C11DB7, init all ones, MSB first, no
    /// reflection, no final XOR) over each 32-bit little-endian word's bytes taken high byte first,
    /// which is what the STM32 unit computes when fed the words.
    /// </summary>
    public static uint Crc(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = 0; i + 3 < data.Length; i += 4)
            for (int b = 3; b >= 0; b--)
            {
                crc ^= (uint)data[i + b] << 24;
                for (int k = 0; k < 8; k++) crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
        return crc;
    }
}
