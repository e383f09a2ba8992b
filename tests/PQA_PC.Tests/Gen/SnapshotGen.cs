using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PQA_PC;

/// <summary>
/// The known content of one generated snapshot. Change fields before SnapshotGen.Write; tests assert
/// against the same object. Values holds every float of the .bif's "Value" object by "Object.Key"
/// ("U1.RMS", "P2.Q", "HalfRMS Max" as "I3.HalfRMS Max") or plain key ("Freq", "KF1").
/// </summary>
public class SnapshotSpec
{
    public static readonly string[] Channels = { "U1", "U2", "U3", "U12", "U23", "U31", "IN", "I1", "I2", "I3" };
    public static readonly string[] ChannelKeys = { "RMS", "DC", "Max", "Min", "CF", "THDf", "THDr", "HalfRMS Max", "HalfRMS Min", "Phase" };
    public static readonly string[] Powers = { "P1", "P2", "P3", "PSum" };
    public static readonly string[] PowerKeys = { "P", "S", "Q", "PF", "DPF" };
    public static readonly string[] Scalars = { "KF1", "KF2", "KF3", "UPhaseAvg", "ULineAvg", "IAvg", "Freq", "Freq10s",
        "Uunb0", "Uunb", "Iunb0", "Iunb", "Uzero", "Upos", "Uneg", "Izero", "Ipos", "Ineg", "Pst1minRemain", "PstRemain", "PltRemain",
        "FlickerPst1minU1", "FlickerPst1minU2", "FlickerPst1minU3", "FlickerPltU1", "FlickerPltU2", "FlickerPltU3",
        "FlickerPstU1", "FlickerPstU2", "FlickerPstU3" };

    // "Setting"
    public string Connection = "3P4W", VoltRange = "VOLT_RANGE_600", AmpsRange = "AMPS_RANGE_100", ClampName = "CLAMP 100A";
    public int Freq = 50, VoltPga = 2, AmpsPga = 4;
    public float VoltNominal = 230, Pt = 1, Ct = 1, VoltRatio = 0.25f, AmpsRatio = 0.5f, ClampRange = 100;
    // "Event Setting"
    public bool SwellEn = true, DipEn = true, InterruptEn = true, InrushEn = false, TransientEn = true;
    public byte SwellThreshold = 110, DipThreshold = 90, InterruptThreshold = 5;
    public uint InrushThreshold = 150, TransientThreshold = 700;
    // top level
    public string FwVersion = "2.0.1.100", SerialNo = "SN0000012345";
    public byte HwVersion = 3;
    public int Time = 1700000000, Ms = 250;
    public Dictionary<string, float> Values = new Dictionary<string, float>();

    // .bin: samples per channel (512 or 586) and the harmonic block, [channel U1,U2,U3,I1,I2,I3][order 0..50]
    public int Samples = 512;
    public float[][] Harm, InterHarm, Angle;
    public float[] Thdf, Thdr, Kf;

    public SnapshotSpec()
    {
        // Channels 0-5 (U1..U31) start at 200 + 10·c and the others (IN, I1..I3) at c - 1, plus
        // 0.5 per key. For example, U2.DC is 210.5 and I1.RMS is 6.
        for (int c = 0; c < Channels.Length; c++)
            for (int k = 0; k < ChannelKeys.Length; k++)
                Values[Channels[c] + "." + ChannelKeys[k]] = (c < 6 ? 200 + 10 * c : c - 1) + 0.5f * k;
        // P, S and Q get 1000·(p+1) + 100·k, so P2.Q is 2200. PF and DPF stay near 1, so PSum.DPF
        // is 0.5 + 0.375 + 0.25 = 1.125.
        for (int p = 0; p < Powers.Length; p++)
            for (int k = 0; k < PowerKeys.Length; k++)
                Values[Powers[p] + "." + PowerKeys[k]] = k < 3 ? 1000 * (p + 1) + 100 * k : 0.5f + 0.125f * p + 0.0625f * k;
        // Scalar s gets 1.5 + 0.25·s, so Freq (index 6) would get 3.0.
        for (int s = 0; s < Scalars.Length; s++)
            Values[Scalars[s]] = 1.5f + 0.25f * s;
        // Overrides the loop's 3.0 with a value close to 50.
        Values["Freq"] = 49.875f;
        // Order 1 is 100 on every channel. Other orders get 0.5·(h + 10·c), so I1 (c = 3) at order
        // 5 is 17.5.
        Harm = Table((c, h) => h == 1 ? 100f : 0.5f * (h + 10 * c));
        InterHarm = Table((c, h) => 0.25f * (h + c));
        Angle = Table((c, h) => 1.5f * h - 10 * c);
        // Indexed like the harmonic block: U1, U2, U3, I1, I2, I3.
        Thdf = Enumerable.Range(0, 6).Select(c => 3f + c).ToArray();
        Thdr = Enumerable.Range(0, 6).Select(c => 2.5f + c).ToArray();
        Kf = Enumerable.Range(0, 6).Select(c => 1.25f + c).ToArray();
    }

    /// <summary>Raw count of wave channel ch (0-7: UN,U1,U2,U3,IN,I1,I2,I3) at sample i; the file scales 0-3 by VoltRatio, 4-7 by AmpsRatio.</summary>
    public short Raw(int ch, int i) => (short)Math.Round((ch + 1) * 1000 * Math.Sin(2 * Math.PI * Freq * i / 11718.75 + ch));

    /// <summary>
    /// Raw peaks at (ch+1)·1000, at most 8000 for ch 7, so it fits a short. For example, a U1 peak
    /// of 2000 scales to 2000 · 0.25 = 500.
    /// </summary>
    public float Scaled(int ch, int i) => Raw(ch, i) * (ch < 4 ? VoltRatio : AmpsRatio);

    /// <summary>
    /// 6 channels × 51 orders (0..50), the shape the .bin harmonic block expects.
    /// </summary>
    static float[][] Table(Func<int, int, float> f) =>
        Enumerable.Range(0, 6).Select(c => Enumerable.Range(0, 51).Select(h => f(c, h)).ToArray()).ToArray();
}

/// <summary>A written snapshot: the three paths and what they hold.</summary>
public class SnapshotTrio
{
    public string Bif, Bin, Bmp;
    public SnapshotSpec Spec;
}

/// <summary>Writes the meter's snapshot files (&lt;stem&gt;.bif, .bin, .bmp) from a SnapshotSpec.</summary>
public static class SnapshotGen
{
    public static SnapshotTrio Write(string folder, string stem, SnapshotSpec spec = null)
    {
        // With no spec the default content is written.
        spec = spec ?? new SnapshotSpec();
        Directory.CreateDirectory(folder);
        var t = new SnapshotTrio { Spec = spec, Bif = Path.Combine(folder, stem + ".bif"), Bin = Path.Combine(folder, stem + ".bin"), Bmp = Path.Combine(folder, stem + ".bmp") };
        File.WriteAllBytes(t.Bif, BifBytes(spec));
        File.WriteAllBytes(t.Bin, BinBytes(spec));
        using (var bmp = new Bitmap(8, 6))
        {
            bmp.SetPixel(1, 1, Color.Red);
            bmp.Save(t.Bmp, ImageFormat.Bmp);
        }
        return t;
    }

    /// <summary>.bif: uint32 size, the binn object padded with zeros to a multiple of 4, uint32 CRC of the padded bytes.</summary>
    public static byte[] BifBytes(SnapshotSpec s)
    {
        var setting = new BinnWriter().Add("Connection", s.Connection).Add("Freq", s.Freq).Add("Volt Range", s.VoltRange)
            .Add("Amps Range", s.AmpsRange).Add("Volt Nominal", s.VoltNominal).Add("Volt PGA", s.VoltPga).Add("Amps PGA", s.AmpsPga)
            .Add("PT", s.Pt).Add("CT", s.Ct).Add("Volt Calc Ratio", s.VoltRatio).Add("Amps Calc Ratio", s.AmpsRatio)
            .Add("Clamp Name", s.ClampName).Add("Clamp Range", s.ClampRange);
        var value = new BinnWriter();
        foreach (string ch in SnapshotSpec.Channels)
            value.Add(ch, Obj(s, ch, SnapshotSpec.ChannelKeys));
        foreach (string p in SnapshotSpec.Powers)
            value.Add(p, Obj(s, p, SnapshotSpec.PowerKeys));
        foreach (string k in SnapshotSpec.Scalars)
            value.Add(k, s.Values[k]);
        value.Add("time", s.Time).Add("ms", s.Ms);
        var events = new BinnWriter().Add("Swell enable", s.SwellEn).Add("Dip enable", s.DipEn).Add("Interrupt enable", s.InterruptEn)
            .Add("Inrush enable", s.InrushEn).Add("Transient enable", s.TransientEn).Add("Swell threshold", s.SwellThreshold)
            .Add("Dip threshold", s.DipThreshold).Add("Interrupt threshold", s.InterruptThreshold)
            .Add("Inrush threshold", s.InrushThreshold).Add("Transient threshold", s.TransientThreshold);
        byte[] binn = new BinnWriter().Add("Setting", setting).Add("Value", value).Add("Event Setting", events)
            .Add("FW Version", s.FwVersion).Add("HW Version", s.HwVersion).Add("SerialNo", s.SerialNo).ToArray();
        // Rounds up to a multiple of 4, so 101 bytes become 104. The size field keeps the unpadded
        // length, but the CRC covers the padding.
        byte[] padded = new byte[(binn.Length + 3) / 4 * 4];
        binn.CopyTo(padded, 0);
        // BitConverter writes in the machine's byte order.
        return BitConverter.GetBytes(binn.Length).Concat(padded).Concat(BitConverter.GetBytes(RecordGen.Crc(padded))).ToArray();
    }

    /// <summary>.bin: tag (124), buffer (892), harmonics (4092), wave (Samples*16+4), each followed by its uint32 CRC.</summary>
    public static byte[] BinBytes(SnapshotSpec s)
    {
        // Filler patterns. Only their lengths are fixed. (i·7) wraps modulo 256.
        var tag = Enumerable.Range(0, 124).Select(i => (byte)i).ToArray();
        var buf = Enumerable.Range(0, 892).Select(i => (byte)(i * 7)).ToArray();
        // Over a fixed array the stream cannot grow, so writing past 4092 bytes throws. It holds 4
        // + 6·(2 + 3·51 + 1)·4 = 3748 bytes, and the rest stays zero.
        var harm = new MemoryStream(new byte[4092]);
        var w = new BinaryWriter(harm);
        w.Write(0);
        for (int c = 0; c < 6; c++)
        {
            w.Write(s.Thdf[c]);
            w.Write(s.Thdr[c]);
            foreach (float[][] t in new[] { s.Harm, s.InterHarm, s.Angle })
                foreach (float f in t[c]) w.Write(f);
            w.Write(s.Kf[c]);
        }
        // A leading int 0, then 8 channels of Samples shorts. For 512 samples that is 4 + 8192 =
        // 4196 bytes.
        var wave = new MemoryStream();
        w = new BinaryWriter(wave);
        w.Write(0);
        for (int ch = 0; ch < 8; ch++)
            for (int i = 0; i < s.Samples; i++) w.Write(s.Raw(ch, i));
        // Each part is followed by the CRC of its own bytes only.
        return new[] { tag, buf, harm.ToArray(), wave.ToArray() }
            .SelectMany(b => b.Concat(BitConverter.GetBytes(RecordGen.Crc(b)))).ToArray();
    }

    /// <summary>
    /// Throws KeyNotFoundException if Values lacks any name.key pair.
    /// </summary>
    static BinnWriter Obj(SnapshotSpec s, string name, string[] keys)
    {
        var o = new BinnWriter();
        foreach (string k in keys) o.Add(k, s.Values[name + "." + k]);
        return o;
    }
}
