/*
 * Builds a trend plot control docked to the top at a fixed height, hands it back as a plain
 * UserControl, and lets callers recover the chart interface by casting.
 */
using System.Windows.Forms;

namespace PQA_PC
{
    /// <summary>
    /// 趋势图工厂类
    /// </summary>
    public static class TrendChartFactory
    {
        /// <summary>
        /// 创建趋势图控件
        /// </summary>
        public static UserControl CreateTrendChart(RecordDock recordDock, LogTrend logTrend = null, bool logChart = false)
        {
            var trendPlot = new TrendPlotControl(recordDock, logTrend, logChart);
            trendPlot.Dock = DockStyle.Top;
            // Docking to the top fixes the width, so only the height is set here.
            trendPlot.Height = 150;
            return trendPlot;
        }

        /// <summary>
        /// 获取趋势图接口
        /// </summary>
        public static ITrendChart GetTrendChart(UserControl control)
        {
            // Returns null rather than throwing when the control is null or does not implement
            // ITrendChart.
            return control as ITrendChart;
        }

        /// <summary>
        /// 获取当前使用的趋势图实现名称
        /// </summary>
        public static string GetCurrentImplementationName()
        {
            return "ScottPlot v5";
        }
    }
}
