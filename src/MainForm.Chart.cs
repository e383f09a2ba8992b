/*
 * Chart helpers: SeriesData pairs a list of float samples with its ChartSeries, and
 * GetEnumDescription turns an enum value into its Description attribute text.
 */
using ScottPlot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static PQA_PC.ChartUtil;
using Color = System.Drawing.Color;

namespace PQA_PC
{
    public class SeriesData
    {
        public List<float> Data;
        public ChartSeries Item;
    }

    internal class ChartUtil
    {
        /// <summary>
        /// Returns the first Description text, or null when the member has none. A value that is
        /// not a single named member, such as combined flags, makes GetField return null, and the
        /// following call then throws.
        /// </summary>
        public static string GetEnumDescription(Enum s)
        {
            System.Reflection.FieldInfo fi = s.GetType().GetField(s.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return null;
        }

    }
}
