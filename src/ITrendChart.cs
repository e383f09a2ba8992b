/*
 * Declares the operations a trend chart must provide: adding series, refreshing, moving the
 * cursor, grouping, sizing, legend control, bitmap export and removal. It also exposes read access
 * to each series' plottable object and color.
 */
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;

namespace PQA_PC
{
    public interface ITrendChart
    {
        void AddSeries(ChartSeries series, Color? color = null);
        void RefreshChart();
        /// <summary>
        /// The NaN and 0 defaults let a caller leave out the axis limits, the grid step and the
        /// resample interval, and an implementation can detect them with double.IsNaN or a zero
        /// test.
        /// </summary>
        void RefreshChart2(double min = double.NaN, double max = double.NaN, double grid = double.NaN, uint resampleSec = 0);
        void SetCursorPosition(DateTime dt);
        void SetCursorRange(DateTime startDateTime, DateTime endDateTime);
        void SetGroupingMode(LogTrend.GroupingMode mode);
        void ChartSizeRefresh(bool showXLabel = true, bool isForPrint = false);
        void SetLegendVisible(bool visible);
        Bitmap ExportBitmap(PrintOption option);
        void Removing();

        bool Refreshing { get; }
        object Tag { get; set; }
        /// <summary>
        /// The returned maps are keyed by the ChartSeries objects passed to AddSeries.
        /// </summary>
        Dictionary<ChartSeries, object> GetSeriesPlottables();
        Dictionary<ChartSeries, System.Drawing.Color> GetSeriesColors();
        bool IsLogChart { get; }
    }
}
