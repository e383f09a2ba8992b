/*
 * Defines the enums for power-quality log events and for choosing what a trend chart plots: the
 * measured quantity, the channel and the statistic. Every member has a fixed number, so a stored
 * or transmitted integer maps to the same member even if the lines are reordered. The chart enums
 * carry a Description attribute whose text is the label for that member, such as "U RMS" for URms,
 * which code can read through System.ComponentModel.
 */
using System.ComponentModel;

namespace PQA_PC
{
    /// <summary>
    /// 이벤트 종류
    /// </summary>
    public enum LogEventType
    {
        /// <summary>
        /// The values are fixed at 0 to 4, so casting the integer 2 to this type always gives
        /// Interrupt.
        /// </summary>
        Swell = 0,
        Dip = 1,
        Interrupt = 2,
        Inrush = 3,
        Transient = 4
    }

    /// <summary>
    /// 이벤트 In/Out
    /// </summary>
    public enum LogEventInOut
    {
        /// <summary>
        /// Marks whether a log record is the start (In, 0) or the end (Out, 1) of an event.
        /// </summary>
        In = 0,
        Out = 1
    }

    /// <summary>
    /// 트렌드 챠트의 Series 종류 정의
    /// </summary>
    public enum ChartSeriesType
    {
        /// <summary>
        /// Each Description string is the label for its member. The enum name alone, such as Freq,
        /// is not the text kept in the attribute.
        /// </summary>
        [Description("Frequency")]
        Freq = 0,
        [Description("U RMS")]
        URms = 1,
        [Description("I RMS")]
        IRms = 2,
        /// <summary>
        /// The label contains the "½" character, so any text comparison or file encoding that uses
        /// these labels must keep it as written.
        /// </summary>
        [Description("U ½ RMS")]
        UHalfRms = 3,
        [Description("I ½ RMS")]
        IHalfRms = 4,
        [Description("U Peek")]
        UPk = 5,
        [Description("I Peek")]
        IPk = 6,
        [Description("U Unbalance")]
        UUnb = 7,
        [Description("I Unbalance")]
        IUnb = 8,
        [Description("U THD-f")]
        UThdf = 9,
        [Description("I THD-f")]
        IThdf = 10,
        [Description("U THD-r")]
        UThdr = 11,
        [Description("I THD-r")]
        IThdr = 12,
        /// <summary>
        /// The label has two spaces after the letter, and any code that matches on the label text
        /// must include them.
        /// </summary>
        [Description("P  (Active Power)")]
        P = 13,
        [Description("S  (Apparent Power)")]
        S = 14,
        [Description("Q  (Reactive Power)")]
        Q = 15,
        [Description("PF (Power Factor)")]
        PF = 16,
        [Description("DPF")]
        DPF = 17,
        [Description("KF (k-factor)")]
        KF = 18,
        [Description("WP (Active Energy)")]
        WP = 19,
        [Description("WQ (Rective Energy)")]
        WQ = 20,
        /// <summary>
        /// Harmonics and phase members come in blocks of three, one per phase, with consecutive
        /// values. Adding a zero-based phase index to the first member of a block gives that
        /// phase's member, for example U1Harm + 2 = U3Harm (21 + 2 = 23).
        /// </summary>
        [Description("U1 Harmonics")]
        U1Harm = 21,
        [Description("U2 Harmonics")]
        U2Harm = 22,
        [Description("U3 Harmonics")]
        U3Harm = 23,
        [Description("U1 Phase")]
        U1Phase = 24,
        [Description("U2 Phase")]
        U2Phase = 25,
        [Description("U3 Phase")]
        U3Phase = 26,
        [Description("I1 Harmonics")]
        I1Harm = 27,
        [Description("I2 Harmonics")]
        I2Harm = 28,
        [Description("I3 Harmonics")]
        I3Harm = 29,
        [Description("I1 Phase")]
        I1Phase = 30,
        [Description("I2 Phase")]
        I2Phase = 31,
        [Description("I3 Phase")]
        I3Phase = 32,
        [Description("P1 Harmonics")]
        P1Harm = 33,
        [Description("P2 Harmonics")]
        P2Harm = 34,
        [Description("P3 Harmonics")]
        P3Harm = 35,
        [Description("P1 Phase")]
        P1Phase = 36,
        [Description("P2 Phase")]
        P2Phase = 37,
        [Description("P3 Phase")]
        P3Phase = 38,
        /// <summary>
        /// The inter-harmonics blocks continue the numbering at 39 to 44, with voltages first and
        /// then currents.
        /// </summary>
        [Description("U1 Inter-Harmonics")]
        U1IntHarm = 39,
        [Description("U2 Inter-Harmonics")]
        U2IntHarm = 40,
        [Description("U3 Inter-Harmonics")]
        U3IntHarm = 41,
        [Description("I1 Inter-Harmonics")]
        I1IntHarm = 42,
        [Description("I2 Inter-Harmonics")]
        I2IntHarm = 43,
        [Description("I3 Inter-Harmonics")]
        I3IntHarm = 44,
    }

    /// <summary>
    /// Selects the channel of a trend series, numbered 0 to 40.
    /// </summary>
    public enum ChartSeriesChanel
    {
        [Description("Freq")]
		Freq = 0,
        [Description("Freq10s")]
        Freq10s = 1,
        [Description("U1")]
        U1 = 2,
        [Description("U2")]
        U2 = 3,
        [Description("U3")]
        U3 = 4,
        [Description("U12")]
        U12 = 5,
        [Description("U23")]
        U23 = 6,
        [Description("U31")]
        U31 = 7,
        [Description("U AVG")]
        UAvg = 8,
        /// <summary>
        /// The neutral current IN sits at 9, ahead of I1 to I3, so the phase currents start at 10
        /// rather than 9.
        /// </summary>
        [Description("IN")]
        IN = 9,
        [Description("I1")]
        I1 = 10,
        [Description("I2")]
        I2 = 11,
        [Description("I3")]
        I3 = 12,
        [Description("I AVG")]
        IAvg = 13,
        [Description("U UNB")]
        UUnb = 14,
        [Description("U UNB0")]
        UUnb0 = 15,
        [Description("I UNB")]
        IUnb = 16,
        [Description("I UNB0")]
        IUnb0 = 17,
        /// <summary>
        /// Power-type channels come in groups of four, phases 1 to 3 followed by the sum: P at 18
        /// to 21, S at 22 to 25, Q at 26 to 29, PF at 30 to 33 and DPF at 34 to 37.
        /// </summary>
        [Description("P1")]
        P1 = 18,
        [Description("P2")]
        P2 = 19,
        [Description("P3")]
        P3 = 20,
        [Description("P SUM")]
        PSum = 21,
        [Description("S1")]
        S1 = 22,
        [Description("S2")]
        S2 = 23,
        [Description("S3")]
        S3 = 24,
        [Description("S SUM")]
        SSum = 25,
        [Description("Q1")]
        Q1 = 26,
        [Description("Q2")]
        Q2= 27,
        [Description("Q3")]
        Q3 = 28,
        [Description("Q SUM")]
        QSum = 29,
        [Description("PF1")]
        PF1 = 30,
        [Description("PF2")]
        PF2 = 31,
        [Description("PF3")]
        PF3 = 32,
        [Description("PF SUM")]
        PFSum = 33,
        [Description("DPF1")]
        DPF1 = 34,
        [Description("DPF2")]
        DPF2 = 35,
        [Description("DPF3")]
        DPF3 = 36,
        [Description("DPF SUM")]
        DPFSum = 37,
        /// <summary>
        /// The KF group has only the three phase channels (38 to 40) and no sum member.
        /// </summary>
        [Description("KF1")]
        KF1 = 38,
        [Description("KF2")]
        KF2 = 39,
        [Description("KF3")]
        KF3 = 40,
    }
    /// <summary>
    /// Selects which statistics of a series are shown. MaxMin (1) is its own choice, separate from
    /// Max (2) and Min (3).
    /// </summary>
    public enum ChartSeriesMinMaxAvg
    {
        [Description("All")]
        All = 0,
        [Description("Max/Min")]
        MaxMin = 1,
        [Description("Max")]
        Max = 2,
        [Description("Min")]
        Min = 3,
        [Description("Avg")]
        Avg = 4,
    }
}
