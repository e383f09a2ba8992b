/*
 * Turns raw meter readings into display text and display steps for chart series.
 * ValueGuiResolution picks the smallest step shown for a series. For voltage, current and power it
 * derives the step from the MeterSetting ranges and transformer ratios, and it uses fixed steps
 * for the rest. The Print* methods pair that step with four digits and pass it to
 * FloatToSiUnitString, which picks an SI prefix and a fixed-decimal format; PrintVal chooses the
 * printer and unit suffix for each series. IsExistCh separately reports whether a meter channel
 * exists for a wiring mode.
 */
using System;

namespace PQA_PC
{
    public static class Value
    {
        // 특정Channel에 대한 Gui값이 몇 자리까지 드로잉 필요한지
        public static double ValueGuiResolution(ChartSeries s, MeterSetting ms, bool harmValue = true)
        {
            // The first matching block decides the step, so the order of these checks matters.
            // With harmValue false the harmonic ranges are shown as absolute values and take the
            // volt or amp step. With it true these two blocks are skipped and those ranges are
            // left to the checks below.
            if (harmValue==false && (
                (s >= ChartSeries.U1 && s <= ChartSeries.Uavg1)
                || (s >= ChartSeries.UL132_31 && s <= ChartSeries.UL1U2_31) || (s >= ChartSeries.UL132_51 && s <= ChartSeries.UL1U2_51) || (s >= ChartSeries.UL132_71 && s <= ChartSeries.UL1U2_71) || (s >= ChartSeries.FL132_31 && s <= ChartSeries.FL1U2_31)
                    || (s >= ChartSeries.FL132_51 && s <= ChartSeries.FL1U2_51) || (s >= ChartSeries.FL132_71 && s <= ChartSeries.FL1U2_71) 
            ))
            {
                return ValueGuiResolutionVolt(ms);
            }

            if (harmValue==false && (
                (s >= ChartSeries.I1 && s <= ChartSeries.I45)
                || (s >= ChartSeries.IL132_31 && s <= ChartSeries.IL1I2_31) || (s >= ChartSeries.IL132_51 && s <= ChartSeries.IL1I2_51) || (s >= ChartSeries.IL132_71 && s <= ChartSeries.IL1I2_71)
                || (s >= ChartSeries.FI132_31 && s <= ChartSeries.FI1I2_31) || (s >= ChartSeries.FI132_51 && s <= ChartSeries.FI1I2_51) || (s >= ChartSeries.FI132_71 && s <= ChartSeries.FI1I2_71)
            ))
            {
                return ValueGuiResolutionAmps(ms);
            }

            // These two checks apply whatever harmValue is.
            if (
               (s >= ChartSeries.U1 && s <= ChartSeries.U63)
            )
            { return ValueGuiResolutionVolt(ms); }

            if (
                (s >= ChartSeries.I1 && s <= ChartSeries.I45)
            )
            { return ValueGuiResolutionAmps(ms); }

            //********************* PPT

            // 전고조파 %
            if (s >= ChartSeries.UL132_31 && s <= ChartSeries.UL1U2_31 || s >= ChartSeries.UL132_51 && s <= ChartSeries.UL1U2_51 || s >= ChartSeries.UL132_71 && s <= ChartSeries.UL1U2_71
                    || s >= ChartSeries.FL132_31 && s <= ChartSeries.FL1U2_31 || s >= ChartSeries.FL132_51 && s <= ChartSeries.FL1U2_51 || s >= ChartSeries.FL132_71 && s <= ChartSeries.FL1U2_71
            )
            {
                // Harmonic content shown as a percentage is drawn with one decimal.
                return 0.1;
            }

            // 전류 고조파 %
            if (s >= ChartSeries.IL132_31 && s <= ChartSeries.IL1I2_31 || s >= ChartSeries.IL132_51 && s <= ChartSeries.IL1I2_51 || s >= ChartSeries.IL132_71 && s <= ChartSeries.IL1I2_71
                    || s >= ChartSeries.FI132_31 && s <= ChartSeries.FI1I2_31 || s >= ChartSeries.FI132_51 && s <= ChartSeries.FI1I2_51 || s >= ChartSeries.FI132_71 && s <= ChartSeries.FI1I2_71)
            {
                return 0.1;
            }

            //********************* VVT

            if (s >= ChartSeries.Pavg1 && s <= ChartSeries.Qc || s >= ChartSeries.P1 && s <= ChartSeries.S3)
            { return ValueGuiResolutionPow(ms); }

            //***********************

            if (s >= ChartSeries.Hz1 && s <= ChartSeries.Hz5)
            { return 0.001; }

            //84~89 -> powerratio1
            if (s >= ChartSeries.PF_Uavg1 && s <= ChartSeries.PF_S1 || s >= ChartSeries.Pr_P3 && s <= ChartSeries.Pr_S3)
            { return 0.1; }

            if (s >= ChartSeries.Pr_PA && s <= ChartSeries.Pr_PH || s >= ChartSeries.Pr_PA3 && s <= ChartSeries.Pr_PH3)
            { return 0.1; }

            if (s >= ChartSeries.p_1 && s <= ChartSeries.p_24)
            { return 0.01; }

            if (s >= ChartSeries.p_25 && s <= ChartSeries.p_33)
            { return 0.1; }

            if (s >= ChartSeries.pAH3 && s <= ChartSeries.pAH2)
            { return 0.01; }

            // Any series not matched above falls back to a 0.1 step.
            return 0.1;
        }

        // range경우 6자리까지 표시가능한데... 그리는건 4자리로 함(compress, ratio)
        public static double ValueGuiResolutionAmps(MeterSetting ms)
        {
            // The step is a power of ten four decades below full-scale current. ClampRange 100
            // with Ct 1 gives Log10 2, so the step is 0.01; ClampRange 1000 with Ct 5 gives 5000,
            // truncated Log10 3, step 0.1. The (int) cast truncates toward zero, so a full scale
            // of 0.5 gives exponent 0 and a step of 10^-4 rather than a lower one.
            var ampRange = ms.ClampRange * ms.Ct;

            return Math.Pow(10, ((int)Math.Log10(ampRange)) - 4);
        }

        public static double ValueGuiResolutionVolt(MeterSetting ms)
        {
            // The step follows nominal voltage times Pt, with the exponent set by the range
            // string. 220 V with Pt 1 gives Log10 2, so 0.01 on the 300 V and 600 V ranges and 0.1
            // on the 1000 V range. An unrecognised range string yields a step of 1.
            switch (ms.VoltRange)
            {
                case "VOLT_RANGE_300":
                    return Math.Pow(10, ((int)Math.Log10((ms.VoltNorminal * ms.Pt))) - 4);

                case "VOLT_RANGE_600":
                    return Math.Pow(10, ((int)Math.Log10((ms.VoltNorminal * ms.Pt))) - 4);

                case "VOLT_RANGE_1000":
                    return Math.Pow(10, ((int)Math.Log10((ms.VoltNorminal * ms.Pt))) - 3);

                default:
                    return 1;
            }
        }

        public static double ValueGuiResolutionPow(MeterSetting ms)
        {
            // Full-scale power is the product of the current and voltage scales, and the step sits
            // three decades below it: 100 × 1 × 220 × 1 = 22000, Log10 truncates to 4, step 10.
            var powRange = ms.ClampRange * ms.Ct * ms.VoltNorminal * ms.Pt;

            return Math.Pow(10, ((int)Math.Log10(powRange)) - 3);
        }

        public static string PrintAmpsVal(float f, MeterSetting ms, bool zeropadding = true)
        {
            var guiResolution = ValueGuiResolutionAmps(ms);
            // 4 zero -> 0000000.000
            const byte guiDigits = 4;

            // With double.MaxValue as max, over-range text can only come from the unit table
            // running out inside FloatToSiUnitString, since infinity is handled before the max
            // check.
            return FloatToSiUnitString(f, guiDigits, guiResolution, double.MaxValue, zeropadding);
        }

        public static string PrintVoltVal(float f, MeterSetting ms, bool zeropadding = true)
        {
            if (f == 0)
            {
                // A zero reading returns this fixed text directly, bypassing the resolution and SI
                // formatting.
                return "000.0 ";
            }
            // 4 zero -> 000.0000
            const byte guiDigits = 4;

            var guiResolution = ValueGuiResolutionVolt(ms);
            return FloatToSiUnitString(f, guiDigits, guiResolution, double.MaxValue, zeropadding);
        }

        public static string PrintPowVal(float f, MeterSetting ms, bool zeropadding = true)
        {
            // 4 zero - >0000.000.000
            var guiResolution = ValueGuiResolutionPow(ms);

            const byte guiDigits = 4;
            return FloatToSiUnitString(f, guiDigits, guiResolution, double.MaxValue, zeropadding);
        }

        public static string PrintEnergyVal(float f, MeterSetting ms, bool zeropadding = true)
        {
            // 4 zero - >0000.000.000
            // guiResolution은 한 단계 밑으로 해서 표시한다.
            var guiResolution = ValueGuiResolutionPow(ms) / 1000;
            // Dividing by 1000 moves the step one SI prefix lower, so readings below the power
            // step are still formatted at a finer scale.
            const byte guiDigits = 4;

            return FloatToSiUnitString(f, guiDigits, guiResolution, double.MaxValue, zeropadding);
        }

        public static string PrintVal(float f, MeterSetting ms, ChartSeries s)
        {
            //General
            if (s >= ChartSeries.U1 && s <= ChartSeries.Uavg1)
            {
                // Each branch returns the formatted number plus a unit suffix; the first matching
                // range wins.
                return PrintVoltVal(f, ms, true) + "V";
            }
            if (s >= ChartSeries.I1 && s <= ChartSeries.I45)
            {
                return PrintAmpsVal(f, ms, true) + "A";
            }

            //Ppt
            if ( Program.UseHarmValue == true)
            { 
                // Program.UseHarmValue decides how harmonic series are shown: as absolute voltage
                // and current here, or as one-decimal percentages in the else branch.
                // ValueGuiResolution receives this choice as its harmValue argument rather than
                // reading the flag.
                if (s >= ChartSeries.UL132_31 && s <= ChartSeries.UL1U2_31 || s >= ChartSeries.UL132_51 && s <= ChartSeries.UL1U2_51 || s >= ChartSeries.UL132_71 && s <= ChartSeries.UL1U2_71
                    || s >= ChartSeries.FL132_31 && s <= ChartSeries.FL1U2_31 || s >= ChartSeries.FL132_51 && s <= ChartSeries.FL1U2_51 || s >= ChartSeries.FL132_71 && s <= ChartSeries.FL1U2_71
                )
                {
                    return PrintVoltVal(f, ms, true) + "V";
                }

                if (s >= ChartSeries.IL132_31 && s <= ChartSeries.IL1I2_31 || s >= ChartSeries.IL132_51 && s <= ChartSeries.IL1I2_51 || s >= ChartSeries.IL132_71 && s <= ChartSeries.IL1I2_71
                    || s >= ChartSeries.FI132_31 && s <= ChartSeries.FI1I2_31 || s >= ChartSeries.FI132_51 && s <= ChartSeries.FI1I2_51 || s >= ChartSeries.FI132_71 && s <= ChartSeries.FI1I2_71)
                {
                    return PrintAmpsVal(f, ms, true) + "A";
                }
            }
            else
            {
                if (s >= ChartSeries.UL132_31 && s <= ChartSeries.UL1U2_31 || s >= ChartSeries.UL132_51 && s <= ChartSeries.UL1U2_51 || s >= ChartSeries.UL132_71 && s <= ChartSeries.UL1U2_71
                    || s >= ChartSeries.FL132_31 && s <= ChartSeries.FL1U2_31 || s >= ChartSeries.FL132_51 && s <= ChartSeries.FL1U2_51 || s >= ChartSeries.FL132_71 && s <= ChartSeries.FL1U2_71
                )
                {
                    return f.ToString("0.0") + "%";
                }

                if (s >= ChartSeries.IL132_31 && s <= ChartSeries.IL1I2_31 || s >= ChartSeries.IL132_51 && s <= ChartSeries.IL1I2_51 || s >= ChartSeries.IL132_71 && s <= ChartSeries.IL1I2_71
                    || s >= ChartSeries.FI132_31 && s <= ChartSeries.FI1I2_31 || s >= ChartSeries.FI132_51 && s <= ChartSeries.FI1I2_51 || s >= ChartSeries.FI132_71 && s <= ChartSeries.FI1I2_71)
                {
                    return f.ToString("0.0") + "%";
                }
            }
            //Vvt
            if (s >= ChartSeries.Pavg1 && s <= ChartSeries.Pa)
            {
                // Active, apparent and reactive power share the power formatter and differ only in
                // suffix.
                return PrintPowVal(f, ms, true) + "W";
            }

            if (s >= ChartSeries.Savg1 && s <= ChartSeries.Sa)
            {
                return PrintPowVal(f, ms, true) + "va";
            }

            if (s >= ChartSeries.Qavg1 && s <= ChartSeries.Qc)
            {
                return PrintPowVal(f, ms, true) + "var";
            }
            
            if (s >= ChartSeries.P1 && s <= ChartSeries.P3)
            {
                return PrintPowVal(f, ms, true) + "W";
            }
            if (s >= ChartSeries.S1 && s <= ChartSeries.S3)
            {
                return PrintPowVal(f, ms, true) + "var";
            }

            if (s >= ChartSeries.Hz1 && s <= ChartSeries.Hz5)
            {
                // Three fixed decimals match the 0.001 step ValueGuiResolution gives these series.
                return f.ToString("0.000") + "Hz";
            }

            //84~89 -> powerratio1
            if (s >= ChartSeries.PF_Uavg1 && s <= ChartSeries.PF_S1
                || s >= ChartSeries.Pr_P3 && s <= ChartSeries.Pr_S3)
            {
                return f.ToString("0.0") + " ";
            }

            //90~107 -> powerratio2
            if (s >= ChartSeries.Pr_PA && s <= ChartSeries.Pr_PH
                || s >= ChartSeries.Pr_PA3 && s <= ChartSeries.Pr_PH3)
            {
                return f.ToString("0.0") + "%";
            }

            // Two decimals match the 0.01 step ValueGuiResolution gives both of these ranges.
            if (s >= ChartSeries.p_1 && s <= ChartSeries.p_24 || s >= ChartSeries.pAH3 && s <= ChartSeries.pAH2)
            {
                return f.ToString("0.00") + " ";
            }

            if (s >= ChartSeries.p_25 && s <= ChartSeries.p_33)
            {
                return f.ToString("0.0") + " ";
            }

            // Unmatched series fall back to one decimal, matching the 0.1 default step.
            return f.ToString("0.0") + " ";
        }

        /// <summary>
        /// printZero의 경우  true는 000로, false는 ###
        /// </summary>
        public static string FloatToSiUnitString(double f, byte digit, double min, double max, bool zeropadding = true)
        {
           
            // NaN and infinity print as a single space.
            if (double.IsNaN(f) || double.IsInfinity(f))
            {
                return " ";
            }

            // min becomes the smallest value that fills every digit place at the resolution: a
            // step of 0.01 with 4 digits gives 10.
            min = min * Math.Pow(10, digit - 1);

            // 제일 앞자리 ' ' 또는 '-'
            if (Math.Abs(f) > max)
            {
                return "O.L. ";
            }

            double min2;

            // Values smaller than that are scaled using min instead, so they keep the prefix and
            // decimal count the resolution implies; with min 10, f 0.5 prints as " 00.50 ".
            if (Math.Abs(f) < min)
            { min2 = Math.Abs(min); }
            else
            {
                min2 = Math.Abs(f); ;
            }

            // Shifting by 10^24 keeps Log10 non-negative down to the 'y' prefix, so integer
            // division by 3 indexes units directly. An unshifted value of 1 lands on index 8, the
            // blank prefix.
            min2 = min2 * Math.Pow(10, 24);
            var absF = Math.Abs(f) * Math.Pow(10, 24);

            char[] units = { 'y', 'z', 'a', 'f', 'p', 'n', 'u', 'm', ' ', 'k', 'M', 'G', 'T', 'P', 'E', 'Z', 'Y' };
            // Example: f 230.5 with min 10 gives log10 26 and unitIndex 8, and 26 % 3 is 2. That
            // leaves one decimal and three integer places, so the format is " 000.0" and the text
            // " 230.5 ". With f 5000 the log10 is 27 and unitIndex 9 'k', with three decimals,
            // giving " 5.000k".
            int log10 = (int)Math.Log10(min2);
            int unitIndex = log10 / 3; // unitIndex

            int zeroPaddingDigits = digit - 1 - Math.Abs(log10 % 3);

            // An index past 'Y' means the value or min is 10^27 or more, which is reported as
            // over-range.
            if (unitIndex >= units.Length)
            {
                return "O.L. ";
            }

            // unitValue is the size of the chosen prefix: 1 for the blank prefix, 10^3 for 'k'.
            double unitValue = Math.Pow(10, (unitIndex - 8) * 3);

            var szFormat = "";
            // The sign is written as a literal character and the number formatted is its absolute
            // value, so a negative value gets exactly one '-'.
            szFormat += ((f >= 0) ? ' ' : '-');

            for (int i = 0; i < digit - zeroPaddingDigits; ++i)
            {
                //zeroPadding를 해주면 550 -> 0000550
                //printZero가 없다면 550 -> 550
                if(zeropadding == true)
                {
                    szFormat += "0";
                }
                else              
                {
                    // Without zero padding only the last integer place is '0', so at least one
                    // integer digit prints while leading zeros drop; " ##0.0" prints 5.2 as "
                    // 5.2".
                    if(i ==  digit - zeroPaddingDigits-1)
                    szFormat += "0";
                    else
                    szFormat += "#";
                }
            }

            szFormat += ".";

            // The decimal count is digit - 1 minus the leading digit's place within its group of
            // three, so integer and decimal places always add up to digit.
            for (int i = 0; i < zeroPaddingDigits; ++i)
            {
                szFormat += "0";
            }

            // This undoes the 10^24 shift, scales to the prefix and appends the prefix character.
            return (absF / Math.Pow(10, 24) / unitValue).ToString(szFormat) + units[unitIndex];
        }

        //제품마다 채널 다른거 체크
        public static bool IsExistCh(ConnMode conn, MeterCh ch)
        {
            // AVG and SUM exist in every mode except single-phase two-wire.
            if (ch == MeterCh.AVG || ch == MeterCh.SUM)
            {
                if (conn == ConnMode._1P2W)
                { return false; }
                else return true;
            }

            // Unbalance channels exist only for the three-wire modes and the enum value 0. Because
            // this check returns before the mode switch, four-wire modes get false for them even
            // where the ranges below would cover them.
            if (ch == MeterCh.UUNB || ch == MeterCh.UUNB0 || ch == MeterCh.IUNB || ch == MeterCh.UUNB0)
            {
                if (conn == ConnMode._3P3W || conn == 0 || conn == ConnMode._3P3W2M)
                { return true; }
                else return false;
            }

            // Remaining channels are decided per wiring mode, and a mode with no case returns
            // false.
            switch (conn)
            {
                case ConnMode._3P4W:
                case ConnMode._3P4WHL:
                    // Four-wire modes accept two MeterCh ranges. This depends on the enum order
                    // placing the wanted channels inside U1..Q3 and IN..IUNB0.
                    if ((ch >= MeterCh.U1 && ch <= MeterCh.Q3) || (ch >= MeterCh.IN && ch <= MeterCh.IUNB0))
                    { return true; }
                    return false;

                case ConnMode._3P3W:
                    // Both three-wire modes accept the same IN..UUNB0 range, so which channels
                    // pass depends on the declaration order of MeterCh.
                    if ((ch >= MeterCh.IN && ch <= MeterCh.UUNB0))
                    { return true; }
                    return false;

                case ConnMode._3P3W2M:
                    if ((ch >= MeterCh.IN && ch <= MeterCh.UUNB0))
                    { return true; }
                    return false;

                case ConnMode._1P2W:
                    switch (ch)
                    {
                        // Single-phase two-wire has only the first phase's voltage, current and
                        // powers, plus IN.
                        case MeterCh.U1:
                        case MeterCh.IN:
                        case MeterCh.I1:
                        case MeterCh.P1:
                        case MeterCh.S1:
                        case MeterCh.Q1:
                            return true;
                        default:
                            return false;
                    }

                case ConnMode._1P3W:
                    switch (ch)
                    {
                        // Single-phase three-wire adds the second phase and the U12 voltage.
                        case MeterCh.U1:
                        case MeterCh.U2:
                        case MeterCh.IN:
                        case MeterCh.I1:
                        case MeterCh.I2:
                        case MeterCh.U12:
                        case MeterCh.P1:
                        case MeterCh.P2:
                        case MeterCh.S1:
                        case MeterCh.S2:
                        case MeterCh.Q1:
                        case MeterCh.Q2:
                            return true;
                        default:
                            return false;
                    }
            }

            return false;
        }
    }
}
