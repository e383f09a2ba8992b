/*
 * Loads a meter snapshot into one SnapshotData from two sources. A binn-encoded block, read by
 * ReadSnapshotBif or ReadSnapshotBif2, supplies the settings, measured values, event limits and
 * device identity. A fixed-layout binary file, read by ReadSnapshotBin, supplies the sampled
 * waveforms and per-channel harmonics. Read the bif data first: ReadSnapshotBin scales samples by
 * the VoltCalcRatio and AmpsCalcRatio already in the target's Setting, and otherwise the
 * constructor's default ratio of 1 applies. Every block is checked against a stored Stm32Crc value
 * before use, and the FromBinn factories each turn one binn object into a plain field-holding
 * class by key lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace PQA_PC
{
    /// <summary>
    /// One row of per-phase values (L1, L2, L3, neutral and a total or average) with a name and
    /// tag; the DisplayName attributes give the column headers that binding controls such as
    /// DataGridView show, and only Name can change after construction.
    /// </summary>
    public class PowerParameter
    {
        public PowerParameter(string name, string tag, float l1, float l2, float l3, float ln, float total)
        {
            Name = name;
            Tag = tag;
            L1 = l1;
            L2 = l2;
            L3 = l3;
            Ln = ln;
            TotalAvg = total;
        }

        [DisplayName("Name")]
        public string Name { get; set; }

        [DisplayName("Tag")]
        public string Tag { get; }

        [DisplayName("L1")]
        public float L1 { get; }

        [DisplayName("L2")]
        public float L2 { get; }

        [DisplayName("L3")]
        public float L3 { get; }

        [DisplayName("LN")]
        public float Ln { get; }

        [DisplayName("Total/Average")]
        public float TotalAvg { get; }
    }

    public class Snapshot
    {
        /// <summary>
        /// Opens the file read-only and delegates to the stream overload, closing the file on
        /// return; the open sits outside any try, so a missing file throws here rather than
        /// returning a status code.
        /// </summary>
        public static int ReadSnapshotBin(string binPath, SnapshotData bc)
        {
            using (FileStream st = new FileStream(binPath, FileMode.Open, FileAccess.Read))
                return ReadSnapshotBin(st, bc);
        }

        /// <summary>
        /// Fills bc.Wave and bc.MetChHarm in place and returns a status: 0 on success, 1 for an
        /// unrecognized length, 2 when reading fails, 3 on a CRC mismatch, 4 when waveform parsing
        /// fails and 5 when harmonic parsing fails. On 4 or 5 bc may be left partly filled.
        /// Disposing the BinaryReader also closes binStream, so callers cannot reuse it afterwards.
        /// </summary>
        public static int ReadSnapshotBin(Stream binStream, SnapshotData bc)
        {
            byte[] tagBuf, buf1023, bufBuf, waveFormBuf;
            uint tagCrc, buf1023Crc, waveFormCrc, bufCrc;
            // Samples per channel, chosen from the stream length below.
            int ch = 512;
            byte[] buf;

            try
            {
                // The fixed sections take 124+4 + 892+4 + 4092+4 = 5128 bytes, and the waveform
                // section takes ch*16+4 plus its 4-byte CRC. That gives 5128+8192 = 13320 for
                // ch=512 and 5128+9376 = 14504 for ch=586. Any other length returns 1, and a
                // stream with no known Length throws inside the try and returns 2.
                if (binStream.Length == 13320)
                    ch = 512;
                else if (binStream.Length == 14504)
                    ch = 586;
                else
                    return 1;

                using (BinaryReader reader = new BinaryReader(binStream))
                {
                    // Each section is followed by its 32-bit CRC, which BinaryReader reads
                    // little-endian.
                    tagBuf = reader.ReadBytes(124);
                    tagCrc = reader.ReadUInt32();

                    buf1023 = reader.ReadBytes(892);
                    buf1023Crc = reader.ReadUInt32();

                    bufBuf = reader.ReadBytes(4092);
                    bufCrc = reader.ReadUInt32();

                    // Eight channels of ch 16-bit samples, plus a 4-byte lead-in that the waveform
                    // parse skips.
                    waveFormBuf = reader.ReadBytes(ch * sizeof(short) * 8 + 4);
                    waveFormCrc = reader.ReadUInt32();
                }
            }
            catch
            {
                return 2;
            }

            // Each CRC is computed over a fresh copy of its section, in file order.
            buf = new byte[tagBuf.Length];
            Buffer.BlockCopy(tagBuf, 0, buf, 0, tagBuf.Length);
            // The first mismatch returns 3 before bc has been modified at all.
            if (tagCrc != Stm32Crc.Compute(buf)) return 3;

            buf = new byte[buf1023.Length];
            Buffer.BlockCopy(buf1023, 0, buf, 0, buf1023.Length);
            if (buf1023Crc != Stm32Crc.Compute(buf)) return 3;

            buf = new byte[bufBuf.Length];
            Buffer.BlockCopy(bufBuf, 0, buf, 0, bufBuf.Length);
            if (bufCrc != Stm32Crc.Compute(buf)) return 3;

            buf = new byte[waveFormBuf.Length];
            Buffer.BlockCopy(waveFormBuf, 0, buf, 0, waveFormBuf.Length);
            if (waveFormCrc != Stm32Crc.Compute(buf)) return 3;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(waveFormBuf))
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    using (BinaryReader reader = new BinaryReader(memoryStream))
                    {
                        // Skips the 4-byte lead-in of the waveform section.
                        reader.ReadInt32();
                        // Replaces the constructor's zero-filled lists, so each channel ends with
                        // exactly ch samples rather than 512 plus ch.
                        for (int i = 0; i < 8; i++)
                            bc.Wave[i] = new List<float>();
                        int j = 0;
                        foreach (List<float> meterDatas in bc.Wave)
                        {
                            // Channels 0–3 use VoltCalcRatio and channels 4–7 use AmpsCalcRatio.
                            // For example, a raw sample of 1000 in channel 2 with VoltCalcRatio
                            // 0.05 is stored as 50.
                            float ratio = j < 4 ? bc.Setting.VoltCalcRatio : bc.Setting.AmpsCalcRatio;
                            for (int i = 0; i < ch; i++)
                                meterDatas.Add(reader.ReadInt16() * ratio);
                            j++;
                        }
                    }
                }
            }
            catch
            {
                return 4;
            }

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(bufBuf))
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    using (BinaryReader reader = new BinaryReader(memoryStream))
                    {
                        // Skips the 4-byte lead-in of the harmonic section.
                        reader.ReadInt32();
                        // Six channels of 156 floats each (Thdf, Thdr, 51 harmonics, 51
                        // interharmonics, 51 angles, Kf) use 4 + 6*624 = 3748 of the 4092 bytes;
                        // the remaining bytes are not read.
                        for (int i = 0; i < 6; i++)
                        {
                            bc.MetChHarm[i] = new ChHarmonics();
                            bc.MetChHarm[i].Thdf = reader.ReadSingle();
                            bc.MetChHarm[i].Thdr = reader.ReadSingle();
                            for (int j = 0; j < 51; j++)
                                bc.MetChHarm[i].Harmonis[j] = reader.ReadSingle();
                            for (int j = 0; j < 51; j++)
                                bc.MetChHarm[i].InterHarmonics[j] = reader.ReadSingle();
                            for (int j = 0; j < 51; j++)
                                bc.MetChHarm[i].Angle[j] = reader.ReadSingle();
                            bc.MetChHarm[i].Kf = reader.ReadSingle();
                        }
                    }
                }
            }
            catch
            {
                return 5;
            }

            return 0;
        }

        /// <summary>
        /// Reads a bif file laid out as a UInt32 payload size, then the payload padded to a
        /// multiple of 4, then a CRC over the padded bytes; size 10, for instance, reads 12 bytes
        /// and then the CRC. The payload is parsed as a binn object into a new SnapshotData.
        /// Returns null on a bad size, a short read, a CRC mismatch or any exception, including a
        /// missing file.
        /// </summary>
        public static SnapshotData ReadSnapshotBif(string bifPath)
        {
            SnapshotData bc = new SnapshotData();
            // Writes the path to standard output before reading.
            Console.WriteLine("ReadSnapshotBif " + bifPath);
            try
            {
                using (FileStream fs = new FileStream(bifPath, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    byte[] bin;
                    int size;
                    using (BinaryReader reader = new BinaryReader(fs))
                    {
                        // A stored size above int.MaxValue casts to a negative int, which the next
                        // check rejects along with any size larger than the bytes left.
                        size = (int)reader.ReadUInt32();
                        if (size < 0 || size > fs.Length - fs.Position)
                            return null;
                        bin = reader.ReadBytes((size + 3) / 4 * 4);
                        if (bin.Length < size)
                            return null;
                        // The CRC covers the padding bytes as well, not only the first size bytes.
                        if (reader.ReadUInt32() != Stm32Crc.Compute(bin))
                            return null;
                    }

                    // Only the unpadded size bytes are copied to unmanaged memory, where the binn
                    // accessors read them.
                    IntPtr p = Marshal.AllocHGlobal(size);
                    try
                    {
                    Marshal.Copy(bin, 0, p, size);
                    IntPtr obj = p;

                    // Every binn lookup must stay inside this try, because the finally frees the
                    // block that obj points at; PtrToStringAnsi copies text into managed strings
                    // before that happens.
                    IntPtr objSetting = Binn.binn_object_object(obj, "Setting");
                    IntPtr objValue = Binn.binn_object_object(obj, "Value");

                    bc.Setting = MeterSetting.MeterSettingFromBinn(objSetting);
                    bc.Value = MeterValue.MeterValueFromBinn(objValue);

                    IntPtr objEventSetting = Binn.binn_object_object(obj, "Event Setting");
                    bc.Event = EventSetting.EventSettingFromBinn(objEventSetting);

                    bc.FwVersion = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "FW Version"));
                    bc.HwVersion = Binn.binn_object_uint8(obj, "HW Version");
                    bc.SerialNo = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "SerialNo"));
                    // A null or empty serial, including the null that PtrToStringAnsi returns for
                    // a zero pointer, is replaced with a fixed default string.
                    if (string.IsNullOrEmpty(bc.SerialNo)) bc.SerialNo = "KR0000000000";
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(p);
                    }
                }
            }
            catch
            {
                return null;
            }

            return bc;
        }

        /// <summary>
        /// Same layout, checks and parsing as ReadSnapshotBif, but it reads from the stream's
        /// current position. The size-versus-remaining check runs only when the stream can seek;
        /// otherwise a short payload is caught by the bin.Length check. Disposing the reader closes
        /// bifStream.
        /// </summary>
        public static SnapshotData ReadSnapshotBif2(Stream bifStream)
        {
            SnapshotData bc = new SnapshotData();
            try
            {
                byte[] bin;
                int size;
                using (BinaryReader reader = new BinaryReader(bifStream))
                {
                    size = (int)reader.ReadUInt32();
                    if (size < 0 || (bifStream.CanSeek && size > bifStream.Length - bifStream.Position))
                        return null;
                    bin = reader.ReadBytes((size + 3) / 4 * 4);
                    if (bin.Length < size)
                        return null;
                    if (reader.ReadUInt32() != Stm32Crc.Compute(bin))
                        return null;
                }

                IntPtr p = Marshal.AllocHGlobal(size);
                try
                {
                Marshal.Copy(bin, 0, p, size);
                IntPtr obj = p;

                IntPtr objSetting = Binn.binn_object_object(obj, "Setting");
                IntPtr objValue = Binn.binn_object_object(obj, "Value");

                bc.Setting = MeterSetting.MeterSettingFromBinn(objSetting);
                bc.Value = MeterValue.MeterValueFromBinn(objValue);

                IntPtr objEventSetting = Binn.binn_object_object(obj, "Event Setting");
                bc.Event = EventSetting.EventSettingFromBinn(objEventSetting);

                bc.FwVersion = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "FW Version"));
                bc.HwVersion = Binn.binn_object_uint8(obj, "HW Version");
                bc.SerialNo = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "SerialNo"));
                if (string.IsNullOrEmpty(bc.SerialNo)) bc.SerialNo = "KR0000000000";
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
            catch
            {
                return null;
            }

            return bc;
        }
    }

    /// <summary>
    /// Holds three 51-entry arrays, sized like those in ChHarmonics.
    /// </summary>
    public class PowHarmonics
    {
        public float[] Pharmonis;
        public float[] Phase;
        public float[] Qharmonis;

        public PowHarmonics()
        {
            Pharmonis = new float[51];
            Qharmonis = new float[51];
            Phase = new float[51];
        }
    }

    /// <summary>
    /// One channel's harmonic results. The three arrays hold 51 entries each, and ReadSnapshotBin
    /// fills them in the order Harmonis, InterHarmonics, Angle, between Thdr and Kf.
    /// </summary>
    public class ChHarmonics
    {
        public float[] Angle;
        public float[] Harmonis;
        public float[] InterHarmonics;
        public float Kf;
        public float Thdf;
        public float Thdr;

        public ChHarmonics()
        {
            Thdf = 0f;
            Thdr = 0f;
            Harmonis = new float[51];
            InterHarmonics = new float[51];
            Angle = new float[51];
            Kf = 0f;
        }
    }

    /// <summary>
    /// Aggregates everything one snapshot holds. The constructor gives every member a default: 6
    /// ChHarmonics and 8 waveforms of 512 zero samples. ReadSnapshotBif replaces Setting, Value,
    /// Event and the identity fields, while ReadSnapshotBin replaces Wave and MetChHarm.
    /// </summary>
    public class SnapshotData
    {
        public EventSetting Event;
        public string FwVersion;
        public byte HwVersion;
        public string SerialNo;
        public MeterSetting Setting;
        public MeterValue Value;

        /// <summary>
        /// Six entries, in the channel order of the harmonic section.
        /// </summary>
        public ChHarmonics[] MetChHarm;
        /// <summary>
        /// After ReadSnapshotBin, entries 0–3 hold samples scaled by VoltCalcRatio and entries 4–7
        /// samples scaled by AmpsCalcRatio.
        /// </summary>
        public List<float>[] Wave;

        public SnapshotData()
        {
            Event = new EventSetting();
            Setting = new MeterSetting();
            Value = new MeterValue();

            MetChHarm = new ChHarmonics[6];
            for (int i = 0; i < 6; i++)
                MetChHarm[i] = new ChHarmonics();

            Wave = new List<float>[8];
            for (int i = 0; i < 8; i++)
            {
                Wave[i] = new List<float>();
                for (int j = 0; j < 512; j++)
                    Wave[i].Add(0);
            }
        }
    }

    /// <summary>
    /// Measured values of one snapshot. The constructor creates every MeterChValue and
    /// MeterPowValue member so none is null, and holds Time at DateTime.MinValue until a binn read
    /// sets it.
    /// </summary>
    public class MeterValue
    {
        public float FlickerPltU1;
        public float FlickerPltU2;
        public float FlickerPltU3;
        public float FlickerPst1minU1;
        public float FlickerPst1minU2;
        public float FlickerPst1minU3;
        public float FlickerPstU1;
        public float FlickerPstU2;
        public float FlickerPstU3;

        public float Freq;
        public float Freq10s;

        public MeterChValue I1;
        public MeterChValue I2;
        public MeterChValue I3;
        public float IAvg;
        public MeterChValue In;
        public float Ineg;
        public float Ipos;
        public float Iunb;
        public float Iunb0;
        public float Izero;

        public float Kf1;
        public float Kf2;
        public float Kf3;

        public int Ms;

        public MeterPowValue P1;
        public MeterPowValue P2;
        public MeterPowValue P3;
        public float PltRemain;
        public float Pst1minRemain;
        public float PstRemain;
        public MeterPowValue PSum;

        public DateTime Time;

        public MeterChValue U1;
        public MeterChValue U12;
        public MeterChValue U2;
        public MeterChValue U23;
        public MeterChValue U3;
        public MeterChValue U31;
        public float ULineAvg;
        public float Uneg;
        public float UPhaseAvg;
        public float Upos;
        public float Uunb;
        public float Uunb0;
        public float Uzero;

        public MeterValue()
        {
            In = new MeterChValue();
            I1 = new MeterChValue();
            I2 = new MeterChValue();
            I3 = new MeterChValue();

            U1 = new MeterChValue();
            U2 = new MeterChValue();
            U3 = new MeterChValue();

            U12 = new MeterChValue();
            U23 = new MeterChValue();
            U31 = new MeterChValue();

            P1 = new MeterPowValue();
            P2 = new MeterPowValue();
            P3 = new MeterPowValue();

            PSum = new MeterPowValue();

            Time = DateTime.MinValue;
        }

        /// <summary>
        /// Copies each value out of the binn object by key, sending nested channel and power
        /// objects through their own factories. Keys mostly match field names, except IN for In and
        /// KF1–KF3 for Kf1–Kf3.
        /// </summary>
        public static MeterValue MeterValueFromBinn(IntPtr obj)
        {
            MeterValue m = new MeterValue();
            m.U1 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U1"));
            m.U2 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U2"));
            m.U3 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U3"));
            m.U12 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U12"));
            m.U23 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U23"));
            m.U31 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "U31"));
            m.In = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "IN"));
            m.I1 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "I1"));
            m.I2 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "I2"));
            m.I3 = MeterChValue.MeterChValueFromBinn(Binn.binn_object_object(obj, "I3"));
            m.Kf1 = Binn.binn_object_float(obj, "KF1");
            m.Kf2 = Binn.binn_object_float(obj, "KF2");
            m.Kf3 = Binn.binn_object_float(obj, "KF3");

            m.UPhaseAvg = Binn.binn_object_float(obj, "UPhaseAvg");
            m.ULineAvg = Binn.binn_object_float(obj, "ULineAvg");
            m.IAvg = Binn.binn_object_float(obj, "IAvg");

            m.P1 = MeterPowValue.MeterPowValueFromBinn(Binn.binn_object_object(obj, "P1"));
            m.P2 = MeterPowValue.MeterPowValueFromBinn(Binn.binn_object_object(obj, "P2"));
            m.P3 = MeterPowValue.MeterPowValueFromBinn(Binn.binn_object_object(obj, "P3"));
            m.PSum = MeterPowValue.MeterPowValueFromBinn(Binn.binn_object_object(obj, "PSum"));

            m.Freq = Binn.binn_object_float(obj, "Freq");
            m.Freq10s = Binn.binn_object_float(obj, "Freq10s");

            m.Uunb0 = Binn.binn_object_float(obj, "Uunb0");
            m.Uunb = Binn.binn_object_float(obj, "Uunb");
            m.Iunb0 = Binn.binn_object_float(obj, "Iunb0");
            m.Iunb = Binn.binn_object_float(obj, "Iunb");
            m.Uzero = Binn.binn_object_float(obj, "Uzero");
            m.Upos = Binn.binn_object_float(obj, "Upos");
            m.Uneg = Binn.binn_object_float(obj, "Uneg");
            m.Izero = Binn.binn_object_float(obj, "Izero");
            m.Ipos = Binn.binn_object_float(obj, "Ipos");
            m.Ineg = Binn.binn_object_float(obj, "Ineg");

            m.Pst1minRemain = Binn.binn_object_float(obj, "Pst1minRemain");
            m.PstRemain = Binn.binn_object_float(obj, "PstRemain");
            m.PltRemain = Binn.binn_object_float(obj, "PltRemain");
            m.FlickerPst1minU1 = Binn.binn_object_float(obj, "FlickerPst1minU1");
            m.FlickerPst1minU2 = Binn.binn_object_float(obj, "FlickerPst1minU2");
            m.FlickerPst1minU3 = Binn.binn_object_float(obj, "FlickerPst1minU3");
            m.FlickerPltU1 = Binn.binn_object_float(obj, "FlickerPltU1");
            m.FlickerPltU2 = Binn.binn_object_float(obj, "FlickerPltU2");
            m.FlickerPltU3 = Binn.binn_object_float(obj, "FlickerPltU3");
            m.FlickerPstU1 = Binn.binn_object_float(obj, "FlickerPstU1");
            m.FlickerPstU2 = Binn.binn_object_float(obj, "FlickerPstU2");
            m.FlickerPstU3 = Binn.binn_object_float(obj, "FlickerPstU3");

            // time holds whole Unix seconds and ms the millisecond part, combined in UTC; for
            // example, t=60 and ms=250 give a DateTime 60.25 s after the Unix epoch.
            int t = Binn.binn_object_int32(obj, "time");
            int ms = Binn.binn_object_int32(obj, "ms");
            m.Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(t)).UtcDateTime.AddMilliseconds(Convert.ToDouble(ms));
            return m;
        }
    }

    /// <summary>
    /// Power results read by MeterPowValueFromBinn; note the upper-case keys PF and DPF for Pf and
    /// Dpf.
    /// </summary>
    public class MeterPowValue
    {
        public float Dpf;
        public float P;
        public float Pf;
        public float Q;

        public float S;

        public static MeterPowValue MeterPowValueFromBinn(IntPtr obj)
        {
            MeterPowValue m = new MeterPowValue();
            m.P = Binn.binn_object_float(obj, "P");
            m.S = Binn.binn_object_float(obj, "S");
            m.Q = Binn.binn_object_float(obj, "Q");
            m.Pf = Binn.binn_object_float(obj, "PF");
            m.Dpf = Binn.binn_object_float(obj, "DPF");
            return m;
        }
    }

    /// <summary>
    /// Per-channel values. MeterChValueFromBinn maps each field to one key, including the spaced
    /// keys HalfRMS Max and HalfRMS Min.
    /// </summary>
    public class MeterChValue
    {
        public float Cf;
        public float Dc;
        public float HalfRmsMax;
        public float HalfRmsMin;
        public float Max;
        public float Min;
        public float Phase;
        public float Rms;
        public float ThdF;

        public float ThdR;

        public static MeterChValue MeterChValueFromBinn(IntPtr obj)
        {
            MeterChValue m = new MeterChValue();
            m.Rms = Binn.binn_object_float(obj, "RMS");
            m.Dc = Binn.binn_object_float(obj, "DC");
            m.Max = Binn.binn_object_float(obj, "Max");
            m.Min = Binn.binn_object_float(obj, "Min");
            m.Cf = Binn.binn_object_float(obj, "CF");
            m.ThdF = Binn.binn_object_float(obj, "THDf");
            m.ThdR = Binn.binn_object_float(obj, "THDr");
            m.HalfRmsMax = Binn.binn_object_float(obj, "HalfRMS Max");
            m.HalfRmsMin = Binn.binn_object_float(obj, "HalfRMS Min");
            m.Phase = Binn.binn_object_float(obj, "Phase");
            return m;
        }
    }

    /// <summary>
    /// Enable flags and thresholds for events. The constructor turns every flag off and sets fixed
    /// thresholds, and EventSettingFromBinn overwrites all ten fields from the binn object.
    /// </summary>
    public class EventSetting
    {
        public bool SwellEn;
        public bool DipEn;
        public bool InterruptEn;
        public bool InrushEn;
        public bool TransientEn;

        /// <summary>
        /// The first three thresholds are bytes, limited to 0–255; the last two are uint.
        /// </summary>
        public byte SwellThreshold;
        public byte DipThreshold;
        public byte InterruptThreshold;
        public uint InrushThreshold;
        public uint TransiThresholdt;

        public EventSetting()
        {
            SwellEn = false;
            DipEn = false;
            InterruptEn = false;
            InrushEn = false;
            TransientEn = false;

            SwellThreshold = 110;
            DipThreshold = 90;
            InterruptThreshold = 10;
            InrushThreshold = 10;
            TransiThresholdt = 600;
        }

        public static EventSetting EventSettingFromBinn(IntPtr obj)
        {
            EventSetting sv = new EventSetting();
            sv.SwellEn = Binn.binn_object_bool(obj, "Swell enable");
            sv.DipEn = Binn.binn_object_bool(obj, "Dip enable");
            sv.InterruptEn = Binn.binn_object_bool(obj, "Interrupt enable");
            sv.InrushEn = Binn.binn_object_bool(obj, "Inrush enable");
            sv.TransientEn = Binn.binn_object_bool(obj, "Transient enable");

            sv.SwellThreshold = Binn.binn_object_uint8(obj, "Swell threshold");
            sv.DipThreshold = Binn.binn_object_uint8(obj, "Dip threshold");
            sv.InterruptThreshold = Binn.binn_object_uint8(obj, "Interrupt threshold");
            sv.InrushThreshold = Binn.binn_object_uint32(obj, "Inrush threshold");
            sv.TransiThresholdt = Binn.binn_object_uint32(obj, "Transient threshold");
            return sv;
        }
    }

    /// <summary>
    /// Measurement setup. The field initializers apply only to a MeterSetting built directly, as in
    /// SnapshotData's constructor. MeterSettingFromBinn overwrites every field, apart from ConnMode
    /// for unrecognized modes.
    /// </summary>
    public class MeterSetting
    {
        public string AmpsRange = "UNKOWN";
        public float AmpsCalcRatio = 1;
        public int AmpsPga = 1;
        public float ClampRange = 100;
        public string ClampName = "UNKOWN";
        public ConnMode ConnMode;
        public string ConnModeStr = "3P4W";
        public float Ct = 1;
        public int FreqMode = 60;
        public float Pt = 1;
        /// <summary>
        /// VoltCalcRatio and AmpsCalcRatio scale raw waveform samples in ReadSnapshotBin; the
        /// default of 1 leaves the samples unscaled.
        /// </summary>
        public float VoltCalcRatio = 1;
        public int VoltPga = 1;
        public string VoltRange = "VOLT_RANGE_600";
        public float VoltNorminal = 220;

        public static MeterSetting MeterSettingFromBinn(IntPtr obj)
        {
            MeterSetting ms = new MeterSetting();
            ms.ConnModeStr = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "Connection"));
            ms.FreqMode = Binn.binn_object_int32(obj, "Freq");
            ms.VoltRange = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "Volt Range"));
            ms.AmpsRange = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "Amps Range"));
            ms.VoltNorminal = Binn.binn_object_float(obj, "Volt Nominal");
            // A stored nominal voltage of 0 is treated as unset and replaced by 220.
            if (ms.VoltNorminal == 0) ms.VoltNorminal = 220;
            ms.VoltPga = Binn.binn_object_int32(obj, "Volt PGA");
            ms.AmpsPga = Binn.binn_object_int32(obj, "Amps PGA");
            ms.Pt = Binn.binn_object_float(obj, "PT");
            ms.Ct = Binn.binn_object_float(obj, "CT");
            ms.VoltCalcRatio = Binn.binn_object_float(obj, "Volt Calc Ratio");
            ms.AmpsCalcRatio = Binn.binn_object_float(obj, "Amps Calc Ratio");
            ms.ClampName = Marshal.PtrToStringAnsi(Binn.binn_object_str(obj, "Clamp Name"));
            ms.ClampRange = Binn.binn_object_float(obj, "Clamp Range");

            // A null or unrecognized ConnModeStr falls to default, leaving ConnMode at its zero
            // value while ConnModeStr keeps the stored text.
            switch (ms.ConnModeStr)
            {
                case "3P4W":
                    ms.ConnMode = ConnMode._3P4W;
                    break;
                case "3P3W":
                    ms.ConnMode = ConnMode._3P3W;
                    break;
                case "3P3W2M":
                    ms.ConnMode = ConnMode._3P3W2M;
                    break;
                case "1P2W":
                    ms.ConnMode = ConnMode._1P2W;
                    break;
                case "1P3W":
                    ms.ConnMode = ConnMode._1P3W;
                    break;
                case "3P4WHL":
                    ms.ConnMode = ConnMode._3P4WHL;
                    break;
                default:
                    break;
            }

            return ms;
        }
    }
}
