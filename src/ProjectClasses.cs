/*
 * Holds measurement rows for display in tables. HarmonicParameterSnapshot is a mutable row for one
 * harmonic order, giving value, percent and phase for voltage and current on three phases.
 * PowerParameterRec is a read-only row of min, average and max per line, plus a total. The
 * DisplayName attributes supply column headers to views that read System.ComponentModel property
 * descriptors.
 */
using System.ComponentModel;

namespace PQA_PC
{
    public class HarmonicParameterSnapshot
    {
        /// <summary>
        /// Has no DisplayName, so a descriptor-based view labels it by its property name, which is
        /// the same text as the OrderStr header.
        /// </summary>
        public int Order { get; set; }
        [DisplayName("Order")] public string OrderStr { get; set; }

        /// <summary>
        /// Each channel repeats the same triple of magnitude, percent and phase in degrees; keep
        /// new channels in this pattern so their columns line up.
        /// </summary>
        [DisplayName("U1 V")] public float U1Val { get; set; }
        [DisplayName("U1 %")] public float U1Percent { get; set; }
        [DisplayName("U1 Phase °")] public float U1Phase { get; set; }

        [DisplayName("I1 A")] public float I1Val { get; set; }
        [DisplayName("I1 %")] public float I1Percent { get; set; }
        [DisplayName("I1 Phase °")] public float I1Phase { get; set; }

        [DisplayName("U2 V")] public float U2Val { get; set; }
        [DisplayName("U2 %")] public float U2Percent { get; set; }
        [DisplayName("U2 Phase °")] public float U2Phase { get; set; }

        [DisplayName("I2 A")] public float I2Val { get; set; }
        [DisplayName("I2 %")] public float I2Percent { get; set; }
        [DisplayName("I2 Phase °")] public float I2Phase { get; set; }

        [DisplayName("U3 V")] public float U3Val { get; set; }
        [DisplayName("U3 %")] public float U3Percent { get; set; }
        [DisplayName("U3 Phase °")] public float U3Phase { get; set; }

        [DisplayName("I3 A")] public float I3Val { get; set; }
        [DisplayName("I3 %")] public float I3Percent { get; set; }
        [DisplayName("I3 Phase °")] public float I3Phase { get; set; }
    }

    /// <summary>
    /// The properties are get-only, so a record cannot change after it is built; to change a value,
    /// construct a new record.
    /// </summary>
    public class PowerParameterRec
    {
        [DisplayName("Name")] public string Name { get; }
        [DisplayName("Tag")] public string Tag { get; }

        [DisplayName("L1 Min")] public float L1Min { get; }
        [DisplayName("L1 Avg")] public float L1Avg { get; }
        [DisplayName("L1 Max")] public float L1Max { get; }

        [DisplayName("L2 Min")] public float L2Min { get; }
        [DisplayName("L2 Avg")] public float L2Avg { get; }
        [DisplayName("L2 Max")] public float L2Max { get; }

        [DisplayName("L3 Min")] public float L3Min { get; }
        [DisplayName("L3 Avg")] public float L3Avg { get; }
        [DisplayName("L3 Max")] public float L3Max { get; }

        [DisplayName("LN Min")] public float LnMin { get; }
        [DisplayName("LN Avg")] public float LnAvg { get; }
        [DisplayName("LN Max")] public float LnMax { get; }

        [DisplayName("Total / Average Min")] public float TotalMin { get; }
        [DisplayName("Total / Average Avg")] public float TotalAvg { get; }
        [DisplayName("Total / Average Max")] public float TotalMax { get; }

        /// <summary>
        /// The fifteen floats are passed by position, so swapping two of them still compiles; keep
        /// the order L1, L2, L3, LN, total, each as min, avg, max.
        /// </summary>
        public PowerParameterRec(string name, string tag,
            float l1Min, float l1Avg, float l1Max,
            float l2Min, float l2Avg, float l2Max,
            float l3Min, float l3Avg, float l3Max,
            float lnMin, float lnAvg, float lnMax,
            float totalMin, float totalAvg, float totalMax)
        {
            // Each assignment matches one parameter, in the same order as the parameter list.
            Name = name; Tag = tag;
            L1Min = l1Min; L1Avg = l1Avg; L1Max = l1Max;
            L2Min = l2Min; L2Avg = l2Avg; L2Max = l2Max;
            L3Min = l3Min; L3Avg = l3Avg; L3Max = l3Max;
            LnMin = lnMin; LnAvg = lnAvg; LnMax = lnMax;
            TotalMin = totalMin; TotalAvg = totalAvg; TotalMax = totalMax;
        }
    }
}
