/*
 * Loads one recorded measurement session from a LiteDB file into memory. RecordData opens the
 * database read-only, parses the header into a LogInfo, picks the series layouts for the header's
 * format version, reads the event list into LogEvent objects and marks which events have RMS or
 * waveform files. It then reads an optional snapshot, remaps the connection mode for three listed
 * firmware versions, and detects harmonic, interharmonic and signal data by whether their files
 * exist. Finally it reopens the database and drops series that do not apply to the connection
 * mode, removing each from DispSeries and deleting its stored file.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using LiteDB;

namespace PQA_PC
{
    #region LogInfo

    /// <summary>
    /// Header values for one recording, filled by LogFileReader.ExtractRecordInfo; RecordData may
    /// overwrite Conn afterwards, so Conn can hold the remapped mode rather than the value read
    /// from the header.
    /// </summary>
    public class LogInfo
    {
        public uint VerMajor;
        public uint VerMinor;
        public string DevSerial;
        public ConnMode Conn;
        public DateTime StarTime;
        public DateTime EndTime;
        public UInt16 IntervalSize;
        public uint IntervalSec;
        public string? SessionName;
    }

    #endregion

    #region LogEvent

    /// <summary>
    /// One logged event; RecordData sets Rms and Wave after loading, based on whether files named
    /// after the zero-padded Index exist in the database.
    /// </summary>
    public class LogEvent
    {
        public int Index { get; set; }
        public DateTime Time { get; set; }
        public LogEventType Type { get; set; }
        public LogEventInOut InOut { get; set; }
        public string? Line { get; set; }
        public TimeSpan Period { get; set; }
        public float Value;
        public float Worst { get; set; }
        public bool Wave { get; set; }
        public bool Rms { get; set; }
        public bool IsPolyphase { get; set; }
        public int Lines { get; set; }
        public DateTime InTime;
        public DateTime OutTime;
    }

    #endregion

    #region RecordData

    public class RecordData
    {
        // Series value ranges (inclusive) not applicable to each connection mode
        private static readonly int[,] Ranges1P2W =
        {
            { 9, 23 }, { 24, 29 }, { 33, 47 }, { 51, 65 }, { 69, 89 }, { 93, 98 }, { 102, 107 }, { 114, 119 },
            { 126, 131 }, { 138, 143 }, { 150, 161 }, { 165, 170 }, { 174, 179 }, { 183, 191 }, { 195, 203 },
            { 207, 215 }, { 219, 227 }, { 231, 239 }, { 243, 248 }, { 252, 257 }, { 261, 266 }, { 270, 275 },
            { 818, 1123 }, { 1124, 1429 }, { 1736, 2041 }, { 2042, 2347 }, { 2654, 2959 }, { 2960, 3265 },
            { 3419, 3724 }, { 3878, 4183 }
        };

        /// <summary>
        /// Each row is an inclusive {low, high} pair compared against the integer value of a
        /// ChartSeries; rows need not be in order, since IsInRanges scans every row.
        /// </summary>
        private static readonly int[,] Ranges1P3W =
        {
            { 12, 14 }, { 18, 23 }, { 36, 38 }, { 27, 29 }, { 39, 47 }, { 54, 56 }, { 60, 65 }, { 72, 74 },
            { 78, 89 }, { 96, 98 }, { 105, 107 }, { 117, 119 }, { 129, 131 }, { 141, 143 }, { 153, 161 },
            { 168, 170 }, { 177, 179 }, { 186, 188 }, { 198, 200 }, { 210, 212 }, { 222, 224 }, { 234, 236 },
            { 246, 248 }, { 255, 257 }, { 264, 266 }, { 273, 275 }, { 1124, 1429 }, { 2042, 2347 },
            { 2960, 3265 }, { 3572, 3724 }, { 4031, 4183 }
        };

        private static readonly int[,] Ranges3P3W =
        {
            { 108, 110 }, { 132, 134 }, { 144, 146 }, { 30, 38 }
        };

        private static readonly int[,] Ranges3P4W =
        {
            { 39, 47 }
        };

        /// <summary>
        /// Linear scan over the rows, returning true at the first inclusive match; e.g. value 40
        /// against Ranges3P4W {39,47} gives true, 48 gives false, and a table with zero rows always
        /// gives false.
        /// </summary>
        private static bool IsInRanges(ChartSeries series, int[,] ranges)
        {
            int value = (int)series;
            for (int i = 0; i < ranges.GetLength(0); i++)
            {
                if (value >= ranges[i, 0] && value <= ranges[i, 1])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Loads everything eagerly and assigns every get-only property here; only the event-file
        /// read is wrapped in a catch, so any other failure propagates out of the constructor.
        /// </summary>
        public RecordData(string dbPath)
        {
            DbPath = dbPath;

            // DataDir is the directory that holds the database file; a path with no parent
            // directory throws.
            var locFile = new FileInfo(dbPath);
            if (locFile == null)
                throw new Exception("File Error");

            var locDir = locFile.Directory;
            if (locDir == null)
                throw new Exception("File Error");

            DataDir = locDir.FullName;

            // The first pass opens the database read-only for all reading and is disposed before
            // the second pass reopens it to delete files.
            using (var db = new LiteDatabase("Filename=" + DbPath + ";ReadOnly=true"))
            {
                using (var itemFile = db.FileStorage.OpenRead("inp_header"))
                {
                    // Reads up to 4096 bytes of the header file into a fixed buffer, which
                    // ExtractRecordInfo parses.
                    Byte[] locHeaderbyte = new Byte[4096];
                    itemFile.Read(locHeaderbyte, 0, 4096);
                    RecInfo = LogFileReader.ExtractRecordInfo(locHeaderbyte);

                    // The header version selects the input layout: for 1.0 and 1.1, modes 3P3W and
                    // 3P3W2M get the 3P3W list and every other mode the 3P4W list, while 1.2, 1.3
                    // and any other version share the V1_2 list. This choice uses Conn as read
                    // from the header, before the firmware remap below.
                    if (RecInfo.VerMajor == 1 && RecInfo.VerMinor == 0)
                    {
                        if (RecInfo.Conn == ConnMode._3P3W || RecInfo.Conn == ConnMode._3P3W2M)
                        {
                            InpFormat = LogFileReader.InpFormatV1_0_3P3W();
                        }
                        else
                        {
                            InpFormat = LogFileReader.InpFormatV1_0_3P4W();
                        }
                    }
                    else if (RecInfo.VerMajor == 1 && RecInfo.VerMinor == 1)
                    {
                        if (RecInfo.Conn == ConnMode._3P3W || RecInfo.Conn == ConnMode._3P3W2M)
                        {
                            InpFormat = LogFileReader.InpFormatV1_1_3P3W();
                        }
                        else
                        {
                            InpFormat = LogFileReader.InpFormatV1_1_3P4W();
                        }
                    }
                    else if (RecInfo.VerMajor == 1 && RecInfo.VerMinor == 2)
                    {
                        InpFormat = LogFileReader.InpFormatV1_2();
                    }
                    else if (RecInfo.VerMajor == 1 && RecInfo.VerMinor == 3)
                    {
                        InpFormat = LogFileReader.InpFormatV1_2();
                    }
                    else
                    {
                        InpFormat = LogFileReader.InpFormatV1_2();
                    }

                    // The harmonic and interharmonic layouts do not depend on version or
                    // connection mode.
                    InhFormat = LogFileReader.InhFormat();
                    IihFormat = LogFileReader.IihFormat();
                }

                try
                {
                    // A missing or unreadable event file leaves RecEvents empty instead of failing
                    // the load.
                    using (var itemFile = db.FileStorage.OpenRead("evn"))
                    {
                        RecEvents = LogFileReader.ExtractFileEvent2(itemFile);
                    }
                }
                catch
                {
                    // ignore
                    RecEvents = new List<LogEvent>();
                }

                foreach (var locEvent in RecEvents)
                {
                    // Event file names are the index padded to eight digits, e.g. Index 42 gives
                    // 00000042, and both upper- and lower-case extensions are checked.
                    string locID = string.Format("{0:00000000}", locEvent.Index);

                    if (db.FileStorage.Exists(locID + ".EVF") || db.FileStorage.Exists(locID + ".evf"))
                        locEvent.Rms = true;

                    if (db.FileStorage.Exists(locID + ".EWA") || db.FileStorage.Exists(locID + ".ewa"))
                        locEvent.Wave = true;
                }

                // The snapshot is optional; without a bif file RecSnapshot is set to null despite
                // its non-nullable type, so callers have to check it.
                if (db.FileStorage.Exists("bif"))
                {
                    using (var bifFile = db.FileStorage.OpenRead("bif"))
                    {
                        RecSnapshot = Snapshot.ReadSnapshotBif2(bifFile);
                    }

                    // For these three firmware strings the stored mode is rotated: 1P3W becomes
                    // 1P2W, 3P4WHL becomes 1P3W and 1P2W becomes 3P4WHL, and other modes are left
                    // unchanged. The snapshot settings are rewritten to match in every case, and
                    // because this runs before the filtering pass, that pass uses the remapped
                    // mode.
                    if (RecSnapshot.FwVersion == "1.6.36.14000" || RecSnapshot.FwVersion == "1.6.37.14008" || RecSnapshot.FwVersion == "1.6.39.14015")
                    {
                        ConnMode oldConMode = RecInfo.Conn;

                        switch (RecInfo.Conn)
                        {
                            case ConnMode._1P3W:
                                RecInfo.Conn = ConnMode._1P2W;
                                break;
                            case ConnMode._3P4WHL:
                                RecInfo.Conn = ConnMode._1P3W;
                                break;
                            case ConnMode._1P2W:
                                RecInfo.Conn = ConnMode._3P4WHL;
                                break;
                        }

                        RecSnapshot.Setting.ConnMode = RecInfo.Conn;
                        RecSnapshot.Setting.ConnModeStr = RecInfo.Conn.GetDescription();

                        Trace.WriteLine($"Firmware bug connection mode fix: {RecSnapshot.FwVersion} {oldConMode} -> {RecInfo.Conn}");
                    }

                }
                else
                {
                    RecSnapshot = null!;
                }
                    

                // Harmonic and interharmonic data are detected only by whether Harm_U1_00_Min and
                // IntHarm_U1_00_Min exist, and signal data by whether inp_sig1_u1 exists.
                var locItem = db.FileStorage.FindById("Harm_U1_00_Min");

                if (locItem != null)
                {
                    IsIncludeHarm = true;
                }

                locItem = db.FileStorage.FindById("IntHarm_U1_00_Min");

                if (locItem != null)
                {
                    IsIncludeIntHarm = true;
                }

                if (db.FileStorage.Exists("inp_sig1_u1"))
                    IsIncludeSig = true;
            }

            // The second pass uses the handle from LiteDbFile.Open to delete, from the database on
            // disk, the stored file named after each series that does not apply to the connection
            // mode.
            using (var db = LiteDbFile.Open(DbPath))
            {
                List<ChartSeries> inputSeries = new List<ChartSeries>();
                inputSeries.AddRange(InpFormat);
                inputSeries.AddRange(InhFormat);
                inputSeries.AddRange(IihFormat);

                // DispSeries holds all input series plus LogEvent and, when signal data exist, the
                // two MsV series; only the input series are tested against the ranges, so these
                // extra entries always stay.
                DispSeries = new List<ChartSeries>();
                DispSeries.AddRange(inputSeries);
                DispSeries.Add(ChartSeries.LogEvent);

                if (IsIncludeSig)
                {
                    DispSeries.Add(ChartSeries.MsV1_U1);
                    DispSeries.Add(ChartSeries.MsV2_U1);
                }

                // Each supported mode tests every input series against its table; e.g. in 3P4W a
                // series whose value is 45 falls in {39,47} and is dropped. Any mode not listed
                // here throws ArgumentOutOfRangeException, after the header and events have
                // already been read.
                switch (RecInfo.Conn)
                {
                    case ConnMode._3P4W:
                    case ConnMode._3P4WHL:
                        foreach (var iter1 in inputSeries)
                        {
                            if (IsInRanges(iter1, Ranges3P4W))
                            {
                                DispSeries.Remove(iter1);
                                db.FileStorage.Delete(iter1.ToString());
                            }
                        }

                        break;

                    case ConnMode._3P3W:
                    case ConnMode._3P3W2M:
                        foreach (var iter1 in inputSeries)
                        {
                            if (IsInRanges(iter1, Ranges3P3W))
                            {
                                DispSeries.Remove(iter1);
                                db.FileStorage.Delete(iter1.ToString());
                            }
                        }

                        break;

                    case ConnMode._1P2W:
                        foreach (var iter1 in inputSeries)
                        {
                            if (IsInRanges(iter1, Ranges1P2W))
                            {
                                DispSeries.Remove(iter1);
                                db.FileStorage.Delete(iter1.ToString());
                            }
                        }

                        break;

                    case ConnMode._1P3W:
                        foreach (var iter1 in inputSeries)
                        {
                            if (IsInRanges(iter1, Ranges1P3W))
                            {
                                DispSeries.Remove(iter1);
                                db.FileStorage.Delete(iter1.ToString());
                            }
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// All properties are get-only and are set once by the constructor.
        /// </summary>
        public string DbPath { get; }
        public string DataDir { get; }
        public LogInfo RecInfo { get; }
        public List<LogEvent> RecEvents { get; }
        public List<ChartSeries> InpFormat { get; }
        public List<ChartSeries> InhFormat { get; }
        public List<ChartSeries> IihFormat { get; }
        public List<ChartSeries> DispSeries { get; }
        public SnapshotData RecSnapshot { get; }
        /// <summary>
        /// These flags stay false unless the matching file was found during the first pass.
        /// </summary>
        public bool IsIncludeHarm { get; }
        public bool IsIncludeIntHarm { get; }
        public bool IsIncludeSig { get; }
    }

    #endregion
}
