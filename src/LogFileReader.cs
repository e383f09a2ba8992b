/*
 * Imports measurement log files into a LiteDB database and reads the stored series back for
 * display. ExtractFileData4 walks a file of fixed-size interval records and checks each record's
 * CRC. It stores every accepted record LZ4-compressed in a collection keyed by record index, and
 * splits the timestamp, each float column named by the format list and, for v1.3+ headers, the
 * trailer fields into separate file-storage entries. The Inp/Inh/Iih format methods build those
 * column lists from ChartSeries value ranges, so their order must match the record layout. The
 * Get...Data readers open the database read-only, return one list per entry, and return an empty
 * list when reading fails; GetSeriseData rounds values or converts them to IEC percentages, and
 * RecordGetSeriseData caches the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;
using K4os.Compression.LZ4;
using LiteDB;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace PQA_PC
{
    using LiteFileStream = LiteDB.LiteFileStream<string>;
    /// <summary>
    /// Holds no fields. Each method that touches storage opens its own LiteDatabase or stream, so
    /// calls share state only through the database file on disk.
    /// </summary>
    internal static class LogFileReader
    {
        #region InP format below v1.3
        /// <summary>
        /// Builds the column list for pre-v1.3 interval records in 3P4W mode. It keeps the
        /// ChartSeries values in ranges 0–5, 6–14, 24–26, 30–38, 48–56, 66–74, 84–248 and 276–279,
        /// and leaves out the 3P3W-only ranges and 249–275.
        /// </summary>
        public static List<ChartSeries> InpFormatV1_0_3P4W()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            // Enum.GetValues returns values sorted by numeric value, so the list is in ascending
            // order. ExtractFileData4 and RecordGetIntervalData read one float per entry in this
            // order, so adding or moving a range shifts which column every later float lands in.
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 0 && (int)v <= 5)
                {
                    ret.Add(v);
                }
                if ((int)v >= 6 && (int)v <= 14)
                {
                    ret.Add(v);
                }
                if ((int)v >= 24 && (int)v <= 26)
                {
                    ret.Add(v);
                }
                if ((int)v >= 30 && (int)v <= 38)
                {
                    ret.Add(v);
                }
                if ((int)v >= 48 && (int)v <= 56)
                {
                    ret.Add(v);
                }
                if ((int)v >= 66 && (int)v <= 74)
                {
                    ret.Add(v);
                }
                // This range and 276–279 are shared with the 3P3W list; the values 249–275 in
                // between join the list only from v1.3 on.
                if ((int)v >= 84 && (int)v <= 248)
                {
                    ret.Add(v);
                }
                if ((int)v >= 276 && (int)v <= 279)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        /// <summary>
        /// 3P3W counterpart for pre-v1.3 records. It shares 0–5, 84–248 and 276–279 with the 3P4W
        /// list, but takes 15–23, 27–29, 39–47, 57–65 and 75–83 in place of 6–14, 24–26, 30–38,
        /// 48–56 and 66–74.
        /// </summary>
        public static List<ChartSeries> InpFormatV1_0_3P3W()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 0 && (int)v <= 5)
                {
                    ret.Add(v);
                }
                if ((int)v >= 15 && (int)v <= 23)
                {
                    ret.Add(v);
                }
                if ((int)v >= 27 && (int)v <= 29)
                {
                    ret.Add(v);
                }
                if ((int)v >= 39 && (int)v <= 47)
                {
                    ret.Add(v);
                }
                if ((int)v >= 57 && (int)v <= 65)
                {
                    ret.Add(v);
                }
                if ((int)v >= 75 && (int)v <= 83)
                {
                    ret.Add(v);
                }
                if ((int)v >= 84 && (int)v <= 248)
                {
                    ret.Add(v);
                }
                if ((int)v >= 276 && (int)v <= 279)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        #endregion InP format below v1.3

        #region InP format v1.3
        /// <summary>
        /// v1.3 layout for 3P4W. The ranges are the same as in InpFormatV1_0_3P4W, except that the
        /// tail runs continuously from 84 to 279, so the values 249–275 are now columns too.
        /// </summary>
        public static List<ChartSeries> InpFormatV1_1_3P4W()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 0 && (int)v <= 5)
                {
                    ret.Add(v);
                }
                if ((int)v >= 6 && (int)v <= 14)
                {
                    ret.Add(v);
                }
                if ((int)v >= 24 && (int)v <= 26)
                {
                    ret.Add(v);
                }
                if ((int)v >= 30 && (int)v <= 38)
                {
                    ret.Add(v);
                }
                if ((int)v >= 48 && (int)v <= 56)
                {
                    ret.Add(v);
                }
                if ((int)v >= 66 && (int)v <= 74)
                {
                    ret.Add(v);
                }
                // A single range covers what the older format split into 84–248 and 276–279, which
                // adds 249–275 between them.
                if ((int)v >= 84 && (int)v <= 279)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        /// <summary>
        /// v1.3 layout for 3P3W: the 3P3W-specific ranges of the older format, plus the continuous
        /// 84–279 tail.
        /// </summary>
        public static List<ChartSeries> InpFormatV1_1_3P3W()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 0 && (int)v <= 5)
                {
                    ret.Add(v);
                }
                if ((int)v >= 15 && (int)v <= 23)
                {
                    ret.Add(v);
                }
                if ((int)v >= 27 && (int)v <= 29)
                {
                    ret.Add(v);
                }
                if ((int)v >= 39 && (int)v <= 47)
                {
                    ret.Add(v);
                }
                if ((int)v >= 57 && (int)v <= 65)
                {
                    ret.Add(v);
                }
                if ((int)v >= 75 && (int)v <= 83)
                {
                    ret.Add(v);
                }
                if ((int)v >= 84 && (int)v <= 279)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        #endregion InP format v1.3

        #region InP format v1.3P1
        /// <summary>
        /// From this format on, the interval record carries every ChartSeries value from 0 to 279
        /// in ascending order, whatever the wiring mode, so 3P4W and 3P3W columns are both present.
        /// </summary>
        public static List<ChartSeries> InpFormatV1_2()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 0 && (int)v <= 279)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        #endregion InP format v1.3P1

        #region InH format
        /// <summary>
        /// Columns of a harmonic record: ChartSeries values 512–3265. They sit above the interval
        /// range and below the inter-harmonic range, so all three formats can upload their columns
        /// under plain series names without overlap.
        /// </summary>
        public static List<ChartSeries> InhFormat()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 512 && (int)v <= 3265)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        #endregion InH format

        #region inthInH format
        /// <summary>
        /// Columns of an inter-harmonic record: ChartSeries values 3266–4183. RecordGetIntervalData
        /// writes these into a 5000-slot array indexed by value, so every value here must stay
        /// below 5000.
        /// </summary>
        public static List<ChartSeries> IihFormat()
        {
            List<ChartSeries> ret = new List<ChartSeries>();
            foreach (ChartSeries v in Enum.GetValues(typeof(ChartSeries)))
            {
                if ((int)v >= 3266 && (int)v <= 4183)
                {
                    ret.Add(v);
                }
            }
            return ret;
        }
        #endregion inthInH format

        #region Get Inp data function
        /// <summary>
        /// Reads the "&lt;s&gt;_time" storage entry, where s is the lower-case three-letter prefix
        /// ExtractFileData4 takes from the log file's extension. The entry holds one Int64
        /// DateTime.ToBinary value per accepted record, so entry k matches record k of every column
        /// series.
        /// </summary>
        public static List<DateTime> GetTimeData(string dbpath, string s)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<DateTime> ret = new List<DateTime>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead(s + "_time"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            // Reads 8 bytes per timestamp until the stream ends. A missing entry
                            // or a trailing fragment shorter than 8 bytes throws, and the catch
                            // below turns that into an empty list.
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(DateTime.FromBinary(recbin.ReadInt64()));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing discards any timestamps already read, so callers get either the whole
                // series or nothing, never a truncated one.
                ret.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Same read as GetTimeData, with the database path taken from recordData.DbPath.
        /// </summary>
        public static List<DateTime> GetTimeData2(RecordData recordData, string s)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<DateTime> ret = new List<DateTime>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", recordData.DbPath)))
                {
                    using (var stream = db.FileStorage.OpenRead(s + "_time"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(DateTime.FromBinary(recbin.ReadInt64()));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Returns the timestamps stored in "inp_start_time". ExtractFileData4 builds them from the
        /// first two trailer fields of each v1.3+ record (seconds plus milliseconds). For older
        /// files the entry does not exist, and the result is empty.
        /// </summary>
        public static List<DateTime> GetStartTimeData(string dbpath)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<DateTime> ret = new List<DateTime>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_start_time"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(DateTime.FromBinary(recbin.ReadInt64()));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Reads "inp_interval_seq", one uint per accepted v1.3+ record, taken from the trailer
        /// field that ExtractFileData4 reads into intkt.
        /// </summary>
        public static List<uint> GetIntervalSeqData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_interval_seq"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadUInt32());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_block_seq". Each uint is the trailer value that ExtractFileData4 reads into
        /// inmSecSig12, not a field named after the entry.
        /// </summary>
        public static List<uint> GetBlockSeqData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_block_seq"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadUInt32());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }
        /// <summary>
        /// Reads "inp_block_seq3s_o", filled from the trailer value that ExtractFileData4 reads
        /// into invaNumsTick.
        /// </summary>
        public static List<uint> GetBlockSeq3sOData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_block_seq3s_o"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadUInt32());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }
        /// <summary>
        /// Reads "inp_block_seq3s_n", filled from the trailer value that ExtractFileData4 reads
        /// into inclippingPkt.
        /// </summary>
        public static List<uint> GetBlockSeq3sNData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_block_seq3s_n"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadUInt32());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }
        /// <summary>
        /// Reads "inp_block_seq10m", filled from the trailer value that ExtractFileData4 reads into
        /// inflaggingPkt.
        /// </summary>
        public static List<uint> GetBlockSeq10mData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_block_seq10m"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadUInt32());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Clamps each value in place to one tenth of decimal's range converted to float, so every
        /// result converts to decimal with a factor-ten margin. It returns the same list instance
        /// it was given.
        /// </summary>
        public static List<float> SafeFloats(List<float> data)
        {
            float divider = 10.0f;
            // decimal.MinValue/MaxValue are about ∓7.92e28, so the bounds become about ∓7.92e27.
            float min = Convert.ToSingle(decimal.MinValue) / divider;
            float max = Convert.ToSingle(decimal.MaxValue) / divider;
            for (int i = 0; i < data.Count; ++i)
            {
                // NaN fails both comparisons and passes through unchanged, while ±infinity is
                // clamped to the bounds.
                if (data[i] < min)
                {
                    data[i] = min;
                }
                else if (data[i] > max)
                {
                    data[i] = max;
                }
            }
            return data;
        }

        /// <summary>
        /// Loads the raw series with GetSeriseData2 and shapes it for display. Unless harmValue is
        /// set, harmonic and inter-harmonic voltage series become percentages of the nominal
        /// voltage, and current or power harmonic series become percentages of the matching RMS or
        /// power average. Every other series, and all series when harmValue is true, is rounded to
        /// the GUI resolution. Every path ends in SafeFloats.
        /// </summary>
        public static List<float> GetSeriseData(string datapath, ChartSeries s, MeterSetting ms, LogInfo logInfo, bool harmValue = false)
        {
            List<float> ret;
            var srcdata = GetSeriseData2(datapath, s);

            if (harmValue == false)
            {
                #region Harmonics value convert -- IEC rate
                // Each entry holds the first and last ChartSeries of a contiguous block and a
                // reference series. Membership is tested with enum comparison, so a block must
                // stay contiguous in the enum for the test to hold.
                List<ChartSeries[]> harmSrcDataU = new List<ChartSeries[]>();
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.Harm_U1_00_Min, ChartSeries.Harm_U1_50_Avg, ChartSeries.U1Rms_Avg }); // U1 harm series
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.Harm_U2_00_Min, ChartSeries.Harm_U2_50_Avg, ChartSeries.U2Rms_Avg }); // U2 harm series
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.Harm_U3_00_Min, ChartSeries.Harm_U3_50_Avg, ChartSeries.U3Rms_Avg }); // U3 harm series
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.IntHarm_U1_00_Min, ChartSeries.IntHarm_U1_50_Avg, ChartSeries.U1Rms_Avg }); // U1 inter-harm series
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.IntHarm_U2_00_Min, ChartSeries.IntHarm_U2_50_Avg, ChartSeries.U2Rms_Avg }); // U2 inter-harm series
                harmSrcDataU.Add(new ChartSeries[] { ChartSeries.IntHarm_U3_00_Min, ChartSeries.IntHarm_U3_50_Avg, ChartSeries.U3Rms_Avg }); // U3 inter-harm series
                const float adjthresholdU = float.Epsilon;
                foreach (var item in harmSrcDataU)
                {
                    if (s >= item[0] && s <= item[1])
                    {
                        // The percentage base is VoltNorminal times Pt. For example, a base of 100
                        // with Pt 66 gives 6600, and a reading of 13.2 becomes 13.2 / 6600 × 100 =
                        // 0.2. A zero base gives infinities, which SafeFloats clamps, or NaN for a
                        // zero reading.
                        float nomU = ms.VoltNorminal * ms.Pt;
                        ret = new List<float>();
                        foreach (var iecV in srcdata)
                        {
                            float iecV2 = (float)Math.Round(iecV / nomU * 100.0f, 1); // IEC % value
                            // Zero and negative percentages are raised to float.Epsilon, about
                            // 1.4e-45, so no voltage result is zero or negative.
                            if (iecV2 < adjthresholdU)
                            {
                                iecV2 = adjthresholdU;
                            }
                            ret.Add(iecV2);
                        }
                        return SafeFloats(ret);
                    }
                }

                List<ChartSeries[]> harmSrcDataI = new List<ChartSeries[]>();
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_I1_00_Min, ChartSeries.Harm_I1_50_Avg, ChartSeries.I1Rms_Avg }); // I1 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_I2_00_Min, ChartSeries.Harm_I2_50_Avg, ChartSeries.I2Rms_Avg }); // I2 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_I3_00_Min, ChartSeries.Harm_I3_50_Avg, ChartSeries.I3Rms_Avg }); // I3 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_P1_00_Min, ChartSeries.Harm_P1_50_Avg, ChartSeries.P1_Avg }); // P1 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_P2_00_Min, ChartSeries.Harm_P2_50_Avg, ChartSeries.P2_Avg }); // P2 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.Harm_P3_00_Min, ChartSeries.Harm_P3_50_Avg, ChartSeries.P3_Avg }); // P3 harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.IntHarm_I1_00_Min, ChartSeries.IntHarm_I1_50_Avg, ChartSeries.I1Rms_Avg }); // I1 inter-harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.IntHarm_I2_00_Min, ChartSeries.IntHarm_I2_50_Avg, ChartSeries.I2Rms_Avg }); // I2 inter-harm series
                harmSrcDataI.Add(new ChartSeries[] { ChartSeries.IntHarm_I3_00_Min, ChartSeries.IntHarm_I3_50_Avg, ChartSeries.I3Rms_Avg }); // I3 inter-harm series
                foreach (var item in harmSrcDataI)
                {
                    if (s >= item[0] && s <= item[1])
                    {
                        // The reference series is loaded on each call. It must be at least as long
                        // as srcdata, since srcdataRms[idx] is read for every sample.
                        List<float> srcdataRms = GetSeriseData2(datapath, item[2]);
                        ret = new List<float>();
                        const float adjthresholdP = float.Epsilon;
                        int idx = 0;
                        foreach (var iecV in srcdata)
                        {
                            float iecV2;
                            // A reference below 0.1 in magnitude makes the ratio 100% instead of
                            // dividing. For example, an RMS of 0.05 gives 100.
                            if (Math.Abs(srcdataRms[idx]) < 0.1)
                            {
                                iecV2 = 100.0f;
                            }
                            else
                            {
                                // For example, a harmonic of 2.5 over an RMS of 50 gives 5.0. A
                                // negative ratio, such as one against a negative power average,
                                // ends at float.Epsilon through the check below.
                                iecV2 = (float)Math.Round(iecV / srcdataRms[idx] * 100.0f, 1); // IEC % value
                            }
                            if (iecV2 < adjthresholdP)
                            {
                                iecV2 = adjthresholdP;
                            }
                            // Current and power percentages are capped at 100, so together with
                            // the floor every result lies between float.Epsilon and 100.
                            if (iecV2 > 100.0f)
                            {
                                iecV2 = 100.0f;
                            }
                            ret.Add(iecV2);
                            ++idx;
                        }
                        return SafeFloats(ret);
                    }
                }
                #endregion Harmonics value convert -- IEC rate
            }

            ret = new List<float>();
            // The cast to int truncates the logarithm toward zero. A resolution of 0.01 gives −2,
            // which rounds to two decimals. A resolution of 0.05 gives −1.30, which truncates to
            // −1, so one decimal. A resolution of 100 gives 2, which rounds to hundreds.
            var resolution = Math.Log10(Value.ValueGuiResolution(s, ms, harmValue));
            // Value adjust by value resolution
            int lg = (int)resolution;
            if (lg <= 0)
            {
                // Decimal Point
                foreach (var i in srcdata)
                {
                    // Math.Round with a digit count needs a count from 0 to 15, and it rounds
                    // midpoints to even by default, so 0.25 at one decimal becomes 0.2.
                    ret.Add((float)Math.Round(i, lg * -1));
                }
            }
            else
            {
                // Interger Point
                foreach (var i in srcdata)
                {
                    // Divides, rounds and multiplies back. With lg 2, 1234 → 12.34 → 12 → 1200.
                    // The default to-even midpoint rule sends 1250 → 12.5 → 12 → 1200.
                    ret.Add((float)(Math.Round(i / Math.Pow(10.0d, lg), 0) * Math.Pow(10.0d, lg)));
                }
            }
            return SafeFloats(ret);
        }

        /// <summary>
        /// Loads one column series. MsV1_U1 and MsV2_U1 are redirected to the uncompressed
        /// sig1/sig2 entries. Every other series is read from the storage entry named after the
        /// series, which ExtractFileData4 uploads as one LZ4-pickled block of consecutive floats. A
        /// missing entry returns an empty list, and any read or decompression failure also returns
        /// an empty list.
        /// </summary>
        public static List<float> GetSeriseData2(string dbpath, ChartSeries s)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<float> ret = new List<float>();
            try
            {
                if (s == ChartSeries.MsV1_U1)
                {
                    return GetSig1U1Data(dbpath);
                }
                else if (s == ChartSeries.MsV2_U1)
                {
                    return GetSig2U1Data(dbpath);
                }
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    var file = db.FileStorage.FindById(s.ToString());
                    if (file == null)
                    {
                        return ret;
                    }
                    // The buffer is sized to the stored length, so Download fills it completely,
                    // and Unpickle decodes exactly the downloaded byte count.
                    byte[] bytes = new byte[file.Length];
                    var file2 = db.FileStorage.Download(s.ToString(), new MemoryStream(bytes));
                    using (MemoryStream mStrm = new MemoryStream(LZ4Pickler.Unpickle(bytes, 0, (int)file2.Length)))
                    {
                        using (BinaryReader recbin = new BinaryReader(mStrm))
                        {
                            long initlen = mStrm.Length;
                            // The decoded length is captured once and read 4 bytes per float. A
                            // trailing fragment shorter than 4 bytes throws, and the catch empties
                            // the list.
                            while (mStrm.Position < initlen)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }

            return ret;
        }
        #endregion Get Inp data function

        #region Extract data from ELR
        /// <summary>
        /// Parses the 4096-byte header block. The header holds an Int32 magic value, two UInt16
        /// version parts and a UInt32 body size, followed by the body and a UInt32 Stm32Crc of the
        /// body. The body holds start and end seconds (UInt32), start and end milliseconds
        /// (UInt16), the interval in seconds, the connection mode, the interval record size, a
        /// 64-char session name and a 16-char serial. It returns null for input that is too short,
        /// a wrong magic value, a CRC mismatch, or a body that ends too early.
        /// </summary>
        public static LogInfo ExtractRecordInfo(byte[] headerData)
        {
            if (headerData == null || headerData.Length < 12)
            {
                return null;
            }

            LogInfo logInfo = new LogInfo();
            using (MemoryStream ms = new MemoryStream(headerData))
            using (BinaryReader br = new BinaryReader(ms))
            {
                // ELR header
                int dbMagic = br.ReadInt32();
                if (dbMagic != 1347307988)
                {
                    return null;
                }
                logInfo.VerMajor = br.ReadUInt16();
                logInfo.VerMinor = br.ReadUInt16();
                uint size = br.ReadUInt32();

                // The whole body plus its trailing CRC must fit in the input. For example, a size
                // of 100 needs at least 116 bytes.
                if (headerData.Length < 12 + size + 4)
                {
                    return null;
                }

                long stPos = br.BaseStream.Position;
                byte[] bytesContent = br.ReadBytes((int)size);
                uint crc = br.ReadUInt32();
                uint calccrc = Stm32Crc.Compute(bytesContent);
                if (crc != calccrc)
                {
                    return null;
                }
                // Rewinds to the body start, so the fields below are parsed from the same bytes
                // the CRC covered.
                br.BaseStream.Position = stPos;
                uint remsize = size;

                uint startTime = br.ReadUInt32();
                remsize -= sizeof(UInt32);
                // Each check returns null when the body ends exactly after the field just read, so
                // a valid body runs at least through IntervalSize.
                if (remsize == 0)
                {
                    return null;
                }

                uint endTime = br.ReadUInt32();
                remsize -= sizeof(UInt32);
                if (remsize == 0)
                {
                    return null;
                }

                UInt16 startTimeMsec = br.ReadUInt16();
                remsize -= sizeof(UInt16);
                if (remsize == 0)
                {
                    return null;
                }

                UInt16 endTimeMsec = br.ReadUInt16();
                remsize -= sizeof(UInt16);
                if (remsize == 0)
                {
                    return null;
                }

                logInfo.IntervalSec = br.ReadUInt32();
                remsize -= sizeof(uint);
                if (remsize == 0)
                {
                    return null;
                }

                logInfo.Conn = (ConnMode)br.ReadUInt16();
                remsize -= sizeof(UInt16);
                if (remsize == 0)
                {
                    return null;
                }

                // After IntervalSize, the name and serial are read without a remaining-size check.
                logInfo.IntervalSize = br.ReadUInt16();
                remsize -= sizeof(UInt16);

                // ReadChars counts characters in the reader's default UTF-8 decoding, which equals
                // 64 bytes for single-byte text. Trailing NUL padding is trimmed.
                logInfo.SessionName = new string(br.ReadChars(64)).TrimEnd('\0');
                remsize -= sizeof(byte) * 64;
                // Replaces the nine characters Windows forbids in file names with their full-width
                // forms, so SessionName never contains any of them.
                logInfo.SessionName = logInfo.SessionName.Replace('\\', '＼');
                logInfo.SessionName = logInfo.SessionName.Replace('/', '／');
                logInfo.SessionName = logInfo.SessionName.Replace(':', '：');
                logInfo.SessionName = logInfo.SessionName.Replace('*', '＊');
                logInfo.SessionName = logInfo.SessionName.Replace('?', '？');
                logInfo.SessionName = logInfo.SessionName.Replace('"', '＂');
                logInfo.SessionName = logInfo.SessionName.Replace('<', '＜');
                logInfo.SessionName = logInfo.SessionName.Replace('>', '＞');
                logInfo.SessionName = logInfo.SessionName.Replace('|', '｜');

                logInfo.DevSerial = new string(br.ReadChars(16)).TrimEnd('\0');
                remsize -= sizeof(byte) * 16;

                // Each time is Unix seconds in UTC plus the separate millisecond field. For
                // example, 1,000,000,000 seconds and 250 ms give that instant plus a quarter
                // second.
                logInfo.StarTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(startTime)).UtcDateTime.AddMilliseconds(Convert.ToDouble(startTimeMsec));
                logInfo.EndTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(endTime)).UtcDateTime.AddMilliseconds(Convert.ToDouble(endTimeMsec));
            }
            return logInfo;
        }

        /// <summary>
        /// Imports one record file into the database at dbpath. It writes the raw header, stores
        /// each CRC-valid record compressed by index, and splits the values into per-series storage
        /// entries. intervalSize is the payload length of one record, without its 4-byte CRC.
        /// Progress is reported in percent, and the cancellation token is checked for every record
        /// and every column.
        /// </summary>
        public static void ExtractFileData4(string path, string dbpath, List<ChartSeries> format, CancellationToken cancellationToken, int intervalSize = 0, IProgress<int> progress = null)
        {
            if (intervalSize == 0)
            {
                // For a 280-column format the default is 282 × 4 = 1128 bytes: 4 bytes per column
                // plus 8 for the two time words.
                intervalSize = (format.Count + 2) * 4; // tick-time(8)+tail-crc(4)
            }
            int errcnt = 0;

            // Temp files go in the database directory.
            string path2 = Path.GetDirectoryName(dbpath);
            FileStream[] fss = null;
            BinaryWriter[] bws = null;
            LiteDatabase db = null;
            LiteFileStream timedata = null;
            LiteFileStream harmTimedata = null;
            LiteFileStream harm5thdata = null;
            LiteFileStream intharm5thdata = null;
            LiteFileStream intervalseqdata = null;
            LiteFileStream blockseqdata = null;
            LiteFileStream blockseq3sOdata = null;
            LiteFileStream blockseq3sNdata = null;
            LiteFileStream blockseq10mdata = null;
            LiteFileStream pinstMaxData = null;
            LiteFileStream sig1U1 = null;
            LiteFileStream sig2U1 = null;
            LiteFileStream flagging = null;
            try
            {
                // Check v1.3 / v1.3P2 or not 
                LogInfo chkLogInfo = null;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // Reads the header from the first 4096 bytes only to decide the record
                        // layout; the header is read again below for storage.
                        chkLogInfo = ExtractRecordInfo(br.ReadBytes(4096));
                    }
                }
                // Version 1.3 sets only is13, version 1.4 sets both flags, and an unreadable
                // header sets neither, which selects the oldest layout.
                bool is13 = (chkLogInfo != null && chkLogInfo.VerMajor >= 1 && chkLogInfo.VerMinor >= 3);
                bool is13p2 = (chkLogInfo != null && chkLogInfo.VerMajor >= 1 && chkLogInfo.VerMinor >= 4);
                if (is13 == true)
                {
                    // Only the default size is replaced, so a caller-supplied intervalSize is
                    // kept. For v1.3 with 280 columns the size becomes 290 × 4 = 1160, which is 32
                    // bytes beyond the default for the eight trailer fields read below.
                    if (intervalSize == (format.Count + 2) * 4) // if not manual setup(included miscellaneous)
                    {
                        if (is13p2 == true) // v13p2 data
                        {
                            // v1.3P2 records use a fixed 1532-byte payload, and their trailer
                            // fields are located from the end of the payload instead of after the
                            // columns.
                            intervalSize = 1532;
                        }
                        else    // v13 data
                        {
                            intervalSize = (format.Count + 4 + 5 + 1) * 4; // add miscellaneous(64+4) + time(8)
                        }
                    }
                }

                // One temporary file per column, named 00000.tmp, 00001.tmp and so on, is created
                // in the database directory. Column i always goes to file i, and the paths are
                // joined with a backslash.
                fss = new FileStream[format.Count];
                bws = new BinaryWriter[format.Count];
                for (int i = 0; i < format.Count; ++i)
                {
                    fss[i] = new FileStream(path2 + @"\" + string.Format("{0:00000}.tmp", i), FileMode.Create);
                    bws[i] = new BinaryWriter(fss[i]);
                }

                db = LiteDbFile.Open(dbpath);
                // Time data Store
                timedata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_time", path.Substring(path.Length - 3, 3).ToLower() + "_time");
                // v1.3 addtion data
                if (is13 == true)
                {
                    harmTimedata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_start_time", path.Substring(path.Length - 3, 3).ToLower() + "_start_time");
                    intervalseqdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_interval_seq", path.Substring(path.Length - 3, 3).ToLower() + "_interval_seq");
                    blockseqdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_block_seq", path.Substring(path.Length - 3, 3).ToLower() + "_block_seq");
                    blockseq3sOdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_block_seq3s_o", path.Substring(path.Length - 3, 3).ToLower() + "_block_seq3s_o");
                    blockseq3sNdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_block_seq3s_n", path.Substring(path.Length - 3, 3).ToLower() + "_block_seq3s_n");
                    blockseq10mdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_block_seq10m", path.Substring(path.Length - 3, 3).ToLower() + "_block_seq10m");
                    pinstMaxData = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_pinst_max_u1", path.Substring(path.Length - 3, 3).ToLower() + "_pinst_max_u1");
                }
                // v13p2 本線のみ
                if (is13p2 == true)
                {
                    harm5thdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_harm_5th", path.Substring(path.Length - 3, 3).ToLower() + "_harm_5th");
                    intharm5thdata = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_intharm_5th", path.Substring(path.Length - 3, 3).ToLower() + "_intharm_5th");
                    sig1U1 = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_sig1_u1", path.Substring(path.Length - 3, 3).ToLower() + "_sig1_u1");
                    sig2U1 = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_sig2_u1", path.Substring(path.Length - 3, 3).ToLower() + "_sig2_u1");
                    flagging = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_flagging", path.Substring(path.Length - 3, 3).ToLower() + "_flagging");
                }

                // Insert data 1000 at a time
                List<DbData> dbdatas = new List<DbData>();
                // Rows use the record ordinal as Idx under a unique index. Ordinals of records
                // rejected by the CRC check are skipped, so Idx can have gaps. Importing the same
                // prefix twice into one database would collide on the index.
                var col = db.GetCollection<DbData>(path.Substring(path.Length - 3, 3).ToLower());
                col.EnsureIndex(x => x.Idx, true);

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        long initlen = br.BaseStream.Length;
                        int unitlen = intervalSize;
                        // Counts whole records after the header, at payload plus 4 CRC bytes each.
                        // For example, 4096 + 10 × 1132 bytes with a payload of 1128 gives 10.
                        int fullcnt = Convert.ToInt32(initlen - 4096) / (unitlen + 4);// payload(unitlen) + tail(crc 4)
                        // Reports progress every fullcnt/100 records, but at least every record.
                        // For example, 250 records report every 2nd record, and fewer than 100
                        // report every one.
                        int intervalRate = (fullcnt / 100 == 0) ? 1 : (fullcnt / 100); // notificate every 1 percent
                        byte[] infoSrc = br.ReadBytes(4096);
                        // Keeps the raw 4096-byte header as "<prefix>_header", so the record info
                        // can be parsed again later.
                        using (var recordHeader = db.FileStorage.OpenWrite(path.Substring(path.Length - 3, 3).ToLower() + "_header", path.Substring(path.Length - 3, 3).ToLower() + "_header"))
                        {
                            recordHeader.Write(infoSrc, 0, 4096);
                        }

                        int notifyint = 0;
                        while (br.BaseStream.Position < initlen)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (notifyint % intervalRate == 0)
                            {
                                // For example, record 50 of 250 reports 20%, and an empty file
                                // reports 0.
                                int percent = (fullcnt > 0) ? (notifyint * 100 / fullcnt) : 0;
                                if (progress != null)
                                {
                                    progress.Report(percent);
                                }
                            }
                            long rdpos = br.BaseStream.Position;
                            byte[] rdsrc = br.ReadBytes(unitlen);
                            uint inscrc = br.ReadUInt32();
                            uint clccrc = Stm32Crc.Compute(rdsrc);
                            // A bad CRC skips the record but still advances the ordinal. Up to
                            // five consecutive failures are tolerated; the sixth ends the import
                            // as if the file ended, without an error. Any good record resets the
                            // count.
                            if (inscrc != clccrc)
                            {
                                ++notifyint;
                                ++errcnt;
                                if (errcnt <= 5)
                                {
                                    continue;
                                }
                                break;
                            }
                            else
                            {
                                errcnt = 0;
                            }

                            // Stores the whole payload compressed, so RecordGetIntervalData can
                            // decode a single interval later. Rows are inserted in batches once
                            // more than 1000 have gathered, which means 1001 rows at a time.
                            DbData dbd = new DbData() { Idx = notifyint, Data = LZ4Pickler.Pickle(rdsrc, LZ4Level.L09_HC) };
                            dbdatas.Add(dbd);
                            if (dbdatas.Count > 1000)
                            {
                                col.Insert(dbdatas);
                                dbdatas.Clear();
                            }

                            using (MemoryStream ms = new MemoryStream(rdsrc))
                            {
                                using (BinaryReader br2 = new BinaryReader(ms))
                                {
                                    // Each payload starts with UInt32 seconds and UInt32
                                    // milliseconds. One 8-byte ToBinary timestamp is appended per
                                    // accepted record, which keeps the time entry aligned with
                                    // every column series.
                                    uint time = br2.ReadUInt32();
                                    uint mSec = br2.ReadUInt32();
                                    DateTime curtime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(time)).UtcDateTime.AddMilliseconds(Convert.ToDouble(mSec));
                                    var timedataR = BitConverter.GetBytes(curtime.ToBinary());
                                    timedata.Write(timedataR, 0, timedataR.Length);

                                    int infoId = 0;
                                    // Writes one float per format entry to its temporary file, in
                                    // format order, so the list order must match the record's
                                    // column layout exactly.
                                    while (infoId < format.Count)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        bws[infoId++].Write(br2.ReadSingle());
                                    }

                                    if (is13 == true)
                                    {
                                        uint inpkt, inmSec, intkt, inmSecSig12, invaNumsTick, inclippingPkt, inflaggingPkt;
                                        float inpinstMax;
                                        if (is13p2 == true)
                                        {
                                            // The offsets from the end of the payload are fixed,
                                            // so these fields do not depend on format.Count. The
                                            // read position is restored afterward.
                                            long curpos = br2.BaseStream.Position;
                                            br2.BaseStream.Seek(-4, SeekOrigin.End);
                                            inpkt = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-8, SeekOrigin.End);
                                            inmSec = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-12, SeekOrigin.End);
                                            intkt = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-16, SeekOrigin.End);
                                            inmSecSig12 = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-20, SeekOrigin.End);
                                            invaNumsTick = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-24, SeekOrigin.End);
                                            inclippingPkt = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-28, SeekOrigin.End);
                                            inflaggingPkt = br2.ReadUInt32();
                                            br2.BaseStream.Seek(-40, SeekOrigin.End);
                                            inpinstMax = br2.ReadSingle();
                                            br2.BaseStream.Seek(-32, SeekOrigin.End);
                                            float insig1U1 = br2.ReadSingle();
                                            br2.BaseStream.Seek(-36, SeekOrigin.End);
                                            float insig2U1 = br2.ReadSingle();
                                            br2.BaseStream.Seek(-44, SeekOrigin.End);
                                            float inharm5th = br2.ReadSingle();
                                            br2.BaseStream.Seek(-48, SeekOrigin.End);
                                            float inintharm5th = br2.ReadSingle();
                                            br2.BaseStream.Seek(-52, SeekOrigin.End);
                                            // The flagging word is stored as the float's four
                                            // bytes, and GetFlaggingData turns those bytes back
                                            // into a uint.
                                            float inflagging = br2.ReadSingle();

                                            byte[] _insig1U1 = BitConverter.GetBytes(insig1U1);
                                            byte[] _insig2U1 = BitConverter.GetBytes(insig2U1);
                                            byte[] _inharm5th = BitConverter.GetBytes(inharm5th);
                                            byte[] _inintharm5th = BitConverter.GetBytes(inintharm5th);
                                            byte[] _inflagging = BitConverter.GetBytes(inflagging);
                                            harm5thdata.Write(_inharm5th, 0, _inharm5th.Length);
                                            intharm5thdata.Write(_inintharm5th, 0, _inintharm5th.Length);
                                            sig1U1.Write(_insig1U1, 0, _insig1U1.Length);
                                            sig2U1.Write(_insig2U1, 0, _insig2U1.Length);
                                            flagging.Write(_inflagging, 0, _inflagging.Length);
                                            br2.BaseStream.Seek(curpos, SeekOrigin.Begin);
                                        }
                                        else
                                        {
                                            // In the v1.3 layout the eight trailer fields follow
                                            // the columns directly and are read in sequence.
                                            inpkt = br2.ReadUInt32();
                                            inmSec = br2.ReadUInt32();
                                            intkt = br2.ReadUInt32();
                                            inmSecSig12 = br2.ReadUInt32();
                                            invaNumsTick = br2.ReadUInt32();
                                            inclippingPkt = br2.ReadUInt32();
                                            inflaggingPkt = br2.ReadUInt32();
                                            inpinstMax = br2.ReadSingle();
                                        }
                                        // The seconds and milliseconds from the trailer form the
                                        // "_start_time" stamp, stored in the same 8-byte ToBinary
                                        // form as the main time entry.
                                        DateTimeOffset offset = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(inpkt));
                                        DateTime inpTime = offset.UtcDateTime;
                                        var i = inpTime.AddMilliseconds(Convert.ToDouble(inmSec));
                                        var bytesi = BitConverter.GetBytes(i.ToBinary());
                                        harmTimedata.Write(bytesi, 0, bytesi.Length);
                                        var bytesiSeqI = BitConverter.GetBytes(intkt);
                                        var bytesiSeqB = BitConverter.GetBytes(inmSecSig12);
                                        var bytesiSeqTick = BitConverter.GetBytes(invaNumsTick);
                                        var bytesiSeqClipPkt = BitConverter.GetBytes(inclippingPkt);
                                        var bytesiSeqFagPkt = BitConverter.GetBytes(inflaggingPkt);
                                        var bytesiSeqInpPkt = BitConverter.GetBytes(inpinstMax);
                                        // The entry names do not follow the field names: intkt →
                                        // interval_seq, inmSecSig12 → block_seq, invaNumsTick →
                                        // block_seq3s_o, inclippingPkt → block_seq3s_n,
                                        // inflaggingPkt → block_seq10m, inpinstMax → pinst_max_u1.
                                        intervalseqdata.Write(bytesiSeqI, 0, bytesiSeqI.Length);
                                        blockseqdata.Write(bytesiSeqB, 0, bytesiSeqB.Length);
                                        blockseq3sOdata.Write(bytesiSeqTick, 0, bytesiSeqTick.Length);
                                        blockseq3sNdata.Write(bytesiSeqClipPkt, 0, bytesiSeqClipPkt.Length);
                                        blockseq10mdata.Write(bytesiSeqFagPkt, 0, bytesiSeqFagPkt.Length);
                                        pinstMaxData.Write(bytesiSeqInpPkt, 0, bytesiSeqInpPkt.Length);
                                    }
                                }
                            }
                            ++notifyint;
                        }
                    }
                }

                // Inserts the last partial batch, between 1 and 1000 rows.
                if (dbdatas.Count > 0)
                {
                    col.Insert(dbdatas);
                    dbdatas.Clear();
                }
                // Each stream is flushed, disposed and set to null, so the finally block does not
                // dispose it a second time.
                if (timedata != null)
                {
                    timedata.Flush();
                    timedata.Dispose();
                    timedata = null;
                }
                if (harmTimedata != null)
                {
                    harmTimedata.Flush();
                    harmTimedata.Dispose();
                    harmTimedata = null;
                }
                if (intervalseqdata != null)
                {
                    intervalseqdata.Flush();
                    intervalseqdata.Dispose();
                    intervalseqdata = null;
                }
                if (blockseqdata != null)
                {
                    blockseqdata.Flush();
                    blockseqdata.Dispose();
                    blockseqdata = null;
                }
                if (blockseq3sOdata != null)
                {
                    blockseq3sOdata.Flush();
                    blockseq3sOdata.Dispose();
                    blockseq3sOdata = null;
                }
                if (blockseq3sNdata != null)
                {
                    blockseq3sNdata.Flush();
                    blockseq3sNdata.Dispose();
                    blockseq3sNdata = null;
                }
                if (blockseq10mdata != null)
                {
                    blockseq10mdata.Flush();
                    blockseq10mdata.Dispose();
                    blockseq10mdata = null;
                }
                if (pinstMaxData != null)
                {
                    pinstMaxData.Flush();
                    pinstMaxData.Dispose();
                    pinstMaxData = null;
                }
                if (harm5thdata != null)
                {
                    harm5thdata.Flush();
                    harm5thdata.Dispose();
                    harm5thdata = null;
                }
                if (intharm5thdata != null)
                {
                    intharm5thdata.Flush();
                    intharm5thdata.Dispose();
                    intharm5thdata = null;
                }
                if (sig1U1 != null)
                {
                    sig1U1.Flush();
                    sig1U1.Dispose();
                    sig1U1 = null;
                }
                if (sig2U1 != null)
                {
                    sig2U1.Flush();
                    sig2U1.Dispose();
                    sig2U1 = null;
                }
                if (flagging != null)
                {
                    flagging.Flush();
                    flagging.Dispose();
                    flagging = null;
                }
                // Closes each temporary file, reads it whole and LZ4-pickles it. It is uploaded
                // under the bare series name that GetSeriseData2 looks up, and then deleted. The
                // bare name is why the inp, inh and iih value ranges must not overlap.
                for (int i = 0; i < format.Count; ++i)
                {
                    if (bws[i] != null)
                    {
                        bws[i].Flush();
                        bws[i].Dispose();
                        bws[i] = null;
                    }
                    if (fss[i] != null)
                    {
                        fss[i].Dispose();
                        fss[i] = null;
                    }
                    var dbsrc = File.ReadAllBytes(path2 + @"\" + string.Format("{0:00000}.tmp", i));
                    var dbdata = LZ4Pickler.Pickle(dbsrc, LZ4Level.L09_HC);
                    db.FileStorage.Upload(format[i].ToString(), format[i].ToString(), new MemoryStream(dbdata));
                    File.Delete(path2 + @"\" + string.Format("{0:00000}.tmp", i));
                }
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is rethrown unchanged. The finally block still closes the streams
                // and removes the temporary files.
                throw;
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                // Disposes whatever the success path did not already dispose and set to null.
                if (timedata != null)
                {
                    timedata.Dispose();
                }
                if (harmTimedata != null)
                {
                    harmTimedata.Dispose();
                }
                if (intervalseqdata != null)
                {
                    intervalseqdata.Dispose();
                }
                if (blockseqdata != null)
                {
                    blockseqdata.Dispose();
                }
                if (blockseq3sOdata != null)
                {
                    blockseq3sOdata.Dispose();
                }
                if (blockseq3sNdata != null)
                {
                    blockseq3sNdata.Dispose();
                }
                if (blockseq10mdata != null)
                {
                    blockseq10mdata.Dispose();
                }
                if (pinstMaxData != null)
                {
                    pinstMaxData.Dispose();
                }
                if (bws != null)
                {
                    for (int i = 0; i < bws.Length; ++i)
                    {
                        if (bws[i] != null)
                        {
                            bws[i].Dispose();
                        }
                    }
                }
                if (fss != null)
                {
                    for (int i = 0; i < fss.Length; ++i)
                    {
                        if (fss[i] != null)
                        {
                            fss[i].Dispose();
                        }
                        try
                        {
                            // Runs after success too. File.Delete does nothing for a file that no
                            // longer exists, and any other failure here is ignored so cleanup
                            // continues.
                            File.Delete(path2 + @"\" + string.Format("{0:00000}.tmp", i));
                        }
                        catch
                        { }
                    }
                }

                if (db != null)
                {
                    // The database is disposed last, after the file-storage streams opened on it.
                    db.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the cached list for s if the bag already holds one, otherwise computes it with
        /// GetSeriseData and adds it. The cache key is the series alone, so a change to the
        /// MeterSetting or to Program.UseHarmValue does not replace an existing entry. Callers
        /// receive the cached list instance itself.
        /// </summary>
        public static List<float> RecordGetSeriseData(ConcurrentBag<SeriesData> cacheDatas, string dbpath, ChartSeries s, MeterSetting ms, LogInfo logInfo)
        {
            Trace.WriteLine("RecordGetSeriseData " + s.ToString());
            Stopwatch sw = new Stopwatch();
            sw.Start();

            foreach (var cd in cacheDatas)
            {
                if (cd.Item == s)
                {
                    return cd.Data;
                }
            }

            var row = new SeriesData() { Item = s, Data = GetSeriseData(dbpath, s, ms, logInfo, Program.UseHarmValue) };
            cacheDatas.Add(row);

            return row.Data;
        }

        // v1/4 format
        public static List<LogEvent> ExtractFileEvent2(Stream stream)
        {
            List<LogEvent> logEvents = new List<LogEvent>();
            int errcnt = 0;
            using (BinaryReader br = new BinaryReader(stream))
            {
                long initlen = br.BaseStream.Length;
                int fullcnt = Convert.ToInt32(initlen) / 256;
                int notifyint = 0;
                while (br.BaseStream.Position < initlen)
                {
                    long rdpos = br.BaseStream.Position;
                    byte[] rdsrc = br.ReadBytes(252);
                    uint inscrc = br.ReadUInt32();
                    uint clccrc = Stm32Crc.Compute(rdsrc);
                    if (inscrc != clccrc)
                    {
                        ++notifyint;
                        ++errcnt;
                        if (errcnt <= 2)
                        {
                            continue;
                        }
                        break;
                    }
                    else
                    {
                        errcnt = 0;
                    }

                    // The binn accessors take a native pointer, so each payload is copied to
                    // unmanaged memory and freed in the finally block even if a read throws.
                    IntPtr ptr = Marshal.AllocHGlobal(rdsrc.Length);
                    try
                    {
                        Marshal.Copy(rdsrc, 0, ptr, rdsrc.Length);
                        IntPtr val = ptr;
                        if (val != IntPtr.Zero)
                        {
                            LogEvent logEvent = new LogEvent();
                            logEvent.Index = Binn.binn_object_int32(val, "idx");
                            logEvent.Line = Marshal.PtrToStringAnsi(Binn.binn_object_str(val, "line"));
                            string wfname = Marshal.PtrToStringAnsi(Binn.binn_object_str(val, "type"));
                            // A type or io string outside the listed cases leaves Type or InOut as
                            // LogEvent initialises it.
                            switch (wfname)
                            {
                                case "SWELL":
                                    logEvent.Type = LogEventType.Swell;
                                    break;
                                case "DIP":
                                    logEvent.Type = LogEventType.Dip;
                                    break;
                                case "INTERRUPT":
                                    logEvent.Type = LogEventType.Interrupt;
                                    break;
                                case "INRUSH":
                                    logEvent.Type = LogEventType.Inrush;
                                    break;
                                case "TRANSIENT":
                                    logEvent.Type = LogEventType.Transient;
                                    break;
                            }
                            wfname = Marshal.PtrToStringAnsi(Binn.binn_object_str(val, "io"));
                            switch (wfname)
                            {
                                case "IN":
                                    logEvent.InOut = LogEventInOut.In;
                                    break;
                                case "OUT":
                                    logEvent.InOut = LogEventInOut.Out;
                                    break;
                            }
                            logEvent.Value = Binn.binn_object_float(val, "val");    // ex. Voltage==97.2
                            logEvent.Worst = Binn.binn_object_float(val, "worst");  // ex. Voltage==97.1 Voltage-17.2==-79.8
                            uint utmSinceEpochStart = Binn.binn_object_uint32(val, "Start");
                            ushort milliSecStart = Binn.binn_object_uint16(val, "StartMs");
                            uint utmSinceEpochEnd = Binn.binn_object_uint32(val, "End");
                            ushort milliSecEnd = Binn.binn_object_uint16(val, "EndMs");
                            logEvent.InTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(utmSinceEpochStart)).UtcDateTime.AddMilliseconds(Convert.ToDouble(milliSecStart));
                            logEvent.OutTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(utmSinceEpochEnd)).UtcDateTime.AddMilliseconds(Convert.ToDouble(milliSecEnd));
                            // An end time that is not after the start gives a zero period instead
                            // of a negative one.
                            if (logEvent.OutTime > logEvent.InTime)
                            {
                                logEvent.Period = logEvent.OutTime - logEvent.InTime;
                            }
                            else
                            {
                                logEvent.Period = new TimeSpan(0); // 0000:00.000
                            }
                            // IN events are placed at their start time, and every other event at
                            // its end time.
                            if (logEvent.InOut == LogEventInOut.In)
                            {
                                logEvent.Time = logEvent.InTime;
                            }
                            else
                            {
                                logEvent.Time = logEvent.OutTime;
                            }
                            logEvents.Add(logEvent);
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
            return logEvents;
        }
        #endregion Extract data from ELR


        #region RecordView

        /// <summary>
        /// Rebuilds one interval for display as a 5000-slot array indexed by ChartSeries value,
        /// with NaN for every series not filled. The interval record comes from the "inp"
        /// collection by Idx. When the flags are set, the "inh" and "iih" records with the same Idx
        /// fill the harmonic slots. Each collection read must contain idx, since FindOne's result
        /// is used directly.
        /// </summary>
        public static float[] RecordGetIntervalData(RecordData rd, int idx, out DateTime dt)
        {
            float[] ret = new float[5000];
            for (int i = 0; i < ret.Length; ++i)
            {
                ret[i] = float.NaN;
            }

            using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", rd.DbPath)))
            {
                using (MemoryStream mStrm = new MemoryStream(LZ4Pickler.Unpickle(db.GetCollection<DbData>("inp").FindOne(x => x.Idx == idx).Data)))
                {
                    using (BinaryReader recbin = new BinaryReader(mStrm))
                    {
                        // The time words are decoded first so the column floats start right after
                        // them.
                        uint utmSinceEpochStart = recbin.ReadUInt32();
                        uint milliSec = recbin.ReadUInt32();

                        dt = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(utmSinceEpochStart)).UtcDateTime.AddMilliseconds(Convert.ToDouble(milliSec));
                        for (int i = 0; i < rd.InpFormat.Count; ++i)
                        {
                            // Columns not in DispSeries are still read, to advance the reader, but
                            // their slots stay NaN.
                            if (rd.DispSeries.Contains(rd.InpFormat[i]))
                            {
                                ret[(int)rd.InpFormat[i]] = recbin.ReadSingle();
                            }
                            else
                            {
                                recbin.ReadSingle();
                            }
                        }
                    }
                }

                if (rd.IsIncludeHarm == true) // inp後に記録されている
                {
                    using (MemoryStream mStrm = new MemoryStream(LZ4Pickler.Unpickle(db.GetCollection<DbData>("inh").FindOne(x => x.Idx == idx).Data)))
                    {
                        using (BinaryReader recbin = new BinaryReader(mStrm))
                        {
                            uint utmSinceEpochStart = recbin.ReadUInt32();
                            uint milliSec = recbin.ReadUInt32();
                            int cnt = 0;
                            // Every harmonic column is stored, with no DispSeries filter; the two
                            // leading time words are read only to skip them.
                            while (cnt < rd.InhFormat.Count)
                            {
                                ret[(int)rd.InhFormat[cnt++]] = recbin.ReadSingle();
                            }
                        }
                    }
                }

                if (rd.IsIncludeIntHarm == true) // inp後に記録されている
                {
                    using (MemoryStream mStrm = new MemoryStream(LZ4Pickler.Unpickle(db.GetCollection<DbData>("iih").FindOne(x => x.Idx == idx).Data)))
                    {
                        using (BinaryReader recbin = new BinaryReader(mStrm))
                        {
                            uint utmSinceEpochStart = recbin.ReadUInt32();
                            uint milliSec = recbin.ReadUInt32();
                            int cnt = 0;
                            while (cnt < rd.IihFormat.Count)
                            {
                                ret[(int)rd.IihFormat[cnt++]] = recbin.ReadSingle();
                            }
                        }
                    }
                }
            }

            return ret;
        }


        #endregion

        #region v13p2
        /// <summary>
        /// Reads "inp_pinst_max_u1", one float per accepted record of a v1.3+ file, taken from the
        /// last trailer field.
        /// </summary>
        public static List<float> GetPinstMaxU1Data(string dbpath)
        {
            List<float> ret = new List<float>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_pinst_max_u1"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_harm_5th", written only for v1.3P2 files, one raw float per accepted record,
        /// not rounded or converted to percent.
        /// </summary>
        public static List<float> GetHarm5thData(string dbpath)
        {
            List<float> ret = new List<float>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_harm_5th"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_intharm_5th", the v1.3P2 counterpart of GetHarm5thData, also raw and
        /// uncompressed.
        /// </summary>
        public static List<float> GetIntHarm5thData(string dbpath)
        {
            List<float> ret = new List<float>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_intharm_5th"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_sig1_u1". GetSeriseData2 returns this list for ChartSeries.MsV1_U1, so that
        /// series is never looked up by name.
        /// </summary>
        public static List<float> GetSig1U1Data(string dbpath)
        {
            List<float> ret = new List<float>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_sig1_u1"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_sig2_u1", which GetSeriseData2 serves for ChartSeries.MsV2_U1; the entry is
        /// empty for files older than v1.3P2.
        /// </summary>
        public static List<float> GetSig2U1Data(string dbpath)
        {
            List<float> ret = new List<float>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_sig2_u1"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                ret.Add(recbin.ReadSingle());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Reads "inp_flagging", stored as float bytes, and reinterprets each value's four bytes as
        /// a uint.
        /// </summary>
        public static List<uint> GetFlaggingData(string dbpath)
        {
            List<uint> ret = new List<uint>();
            try
            {
                using (LiteDatabase db = new LiteDatabase(string.Format(@"Filename={0};ReadOnly=true", dbpath)))
                {
                    using (var stream = db.FileStorage.OpenRead("inp_flagging"))
                    {
                        using (BinaryReader recbin = new BinaryReader(stream))
                        {
                            while (recbin.BaseStream.Position < recbin.BaseStream.Length)
                            {
                                // The round trip keeps the bit pattern. For example, stored bytes
                                // whose pattern is 0x00000001 yield 1, even though the same bytes
                                // read as a float would be a tiny denormal.
                                uint v = BitConverter.ToUInt32(BitConverter.GetBytes(recbin.ReadSingle()), 0);
                                ret.Add(v);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Clear();
            }
            return ret;
        }

        #endregion v13p2

    }
}
