/*
 * A WinForms user control hosts a ScottPlot chart for trend data, with a narrow table panel docked
 * on its left whose context menu comes from _cmsAddSeries. The constructor stores its
 * collaborators, builds the panel and plot, then runs chart setup, mouse wiring, the resize hook,
 * legend hiding and menu building. Chart fonts come from a static, lazily filled cache shared by
 * every instance: the culture's AM/PM text is scanned for a non-ASCII character, and installed
 * fonts are searched for one that can draw it. The remaining fields hold drag, pan, per-series
 * colour and data-cache state.
 */
using Deedle;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Windows.Forms;

namespace PQA_PC
{
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        private readonly ScottPlot.WinForms.FormsPlot _formsPlot;

        // CRITICAL: 優先偵測系統支援的多語言字型，確保與 FlyingPanel 顯示一致
        // 偵測時間格式（AM/PM）中的非 ASCII 字元，然後搜尋支援該字符的字型
        private void ApplyMultilingualFonts()
        {
            // Any failure is swallowed, so the chart keeps whatever fonts it already had.
            try
            {
                // The same family goes to the plot and to the labels and tick labels of both the
                // bottom and left axes, so all text matches.
                string preferredFont = GetPreferredMultilingualFont();
                _formsPlot.Plot.Font.Set(preferredFont);
                _formsPlot.Plot.Axes.Bottom.Label.FontName = preferredFont;
                _formsPlot.Plot.Axes.Bottom.TickLabelStyle.FontName = preferredFont;
                _formsPlot.Plot.Axes.Left.Label.FontName = preferredFont;
                _formsPlot.Plot.Axes.Left.TickLabelStyle.FontName = preferredFont;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The first call runs detection and sets the flag, and later calls return the stored name.
        /// Because the flag is separate from the string, the check does not depend on the cached
        /// value itself.
        /// </summary>
        public static string GetPreferredMultilingualFont()
        {
            if (_multilingualFontCacheReady)
                return _multilingualFontCache;

            _multilingualFontCache = DetectMultilingualFont();
            _multilingualFontCacheReady = true;
            return _multilingualFontCache;
        }

        public TableLayoutPanel tableLayoutPanel1;

        private static string _multilingualFontCache;
        private static bool _multilingualFontCacheReady;

        /// <summary>
        /// For an English culture, "AM"+"PM" gives "AMPM", which is all ASCII, so "Segoe UI" is
        /// returned without touching the font list.
        /// </summary>
        private static string DetectMultilingualFont()
        {
            try
            {
                var dtfi = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;

                // 找 AM/PM 符號中的非 ASCII 字元（中文圈存在，歐美不存在）
                char? targetChar = null;
                // Both designators are joined so either one can supply the target. The loop stops
                // at the first character above 127, so later ones are ignored.
                string ampm = dtfi.AMDesignator + dtfi.PMDesignator;
                for (int i = 0; i < ampm.Length; i++)
                {
                    char c = ampm[i];
                    if (c > 127) { targetChar = c; break; }
                }

                if (targetChar == null)
                    return "Segoe UI"; // 歐美系統（AM/PM 為 ASCII）

                // The code is a single UTF-16 unit. GetGlyph returns 0 when the typeface has no
                // glyph for it.
                int charCode = (int)targetChar.Value;

                // 搜尋支援該 Unicode 字元的系統已安裝字型
                using (var fonts = new System.Drawing.Text.InstalledFontCollection())
                    foreach (var family in fonts.Families)
                    {
                        // tf is declared outside the try so the finally block can dispose each
                        // typeface, including the one whose name is returned. The first matching
                        // family in enumeration order wins.
                        SkiaSharp.SKTypeface tf = null;
                        try
                        {
                            tf = SkiaSharp.SKTypeface.FromFamilyName(family.Name);
                            if (tf != null && tf.GetGlyph(charCode) != 0)
                                return family.Name;
                        }
                        finally
                        {
                            tf?.Dispose();
                        }
                    }
            }
            catch (Exception) { }

            // This is reached when no installed family has the glyph or when detection throws.
            return "Segoe UI";
        }

        // Single-source log chart fixed range (0.01~200). Keep as TrendPlotControl constant.
        private const double LogYMin = 0.01;
        /// <summary>
        /// Log charts keep the fixed 0.01 to 200 range instead of scaling to their data.
        /// </summary>
        private const double LogYMax = 200.0;

        /// <summary>
        /// Set once from the constructor argument and read-only afterwards.
        /// </summary>
        private readonly bool _isLogChart;

        private object _crosshair;

        /// <summary>
        /// These fields track a left-drag selection: the start pixel, the start time and the
        /// highlight object drawn while dragging.
        /// </summary>
        private Point? _dragStartPoint;
        private bool _isDragging;
        private DateTime? _dragStartTime;
        private object _dragRangeHighlight;

        /// <summary>
        /// These fields track panning: where it started, plus the time range before the pan and the
        /// range it has moved to.
        /// </summary>
        private Point? _panStartPoint;
        private bool _isPanning = false;
        private DateTime? _panStartTime;
        private (DateTime, DateTime)? _panOriginalTimeRange;
        private (DateTime, DateTime)? _panCurrentTimeRange;

        private object _testCenterSpan;

        /// <summary>
        /// The palette has 19 colours.
        /// </summary>
        private readonly Color[] _palette = new[]
        {
            ColorTranslator.FromHtml("#f44336"), // 紅色
            ColorTranslator.FromHtml("#2196f3"), // 藍色
            ColorTranslator.FromHtml("#4caf50"), // 綠色
            ColorTranslator.FromHtml("#9c27b0"), // 紫色
            ColorTranslator.FromHtml("#00bcd4"), // 青色
            ColorTranslator.FromHtml("#ffeb3b"), // 黃色
            ColorTranslator.FromHtml("#795548"), // 棕色
            ColorTranslator.FromHtml("#9e9e9e"), // 灰色
            ColorTranslator.FromHtml("#e91e63"), // 粉紅色
            ColorTranslator.FromHtml("#3f51b5"), // 靛藍色
            ColorTranslator.FromHtml("#009688"), // 深青色
            ColorTranslator.FromHtml("#ff9800"), // 橙色
            ColorTranslator.FromHtml("#03a9f4"), // 淺藍色
            ColorTranslator.FromHtml("#8bc34a"), // 淺綠色
            ColorTranslator.FromHtml("#673ab7"), // 深紫色
            ColorTranslator.FromHtml("#607d8b"), // 藍灰色
            ColorTranslator.FromHtml("#cddc39"), // 淺黃綠色
            ColorTranslator.FromHtml("#ffc107"), // 琥珀色
            ColorTranslator.FromHtml("#ff5722")  // 深橙色
        };

        private readonly ContextMenu _cmsAddSeries = new ContextMenu();
        /// <summary>
        /// Keyed by series, so each series has at most one plottable and one assigned colour.
        /// </summary>
        private readonly Dictionary<ChartSeries, object> _seriesPlottables = new Dictionary<ChartSeries, object>();
        private readonly Dictionary<ChartSeries, Color> _seriesColors = new Dictionary<ChartSeries, Color>();

        private bool _isSyncingTimeAxis;
        private bool _refreshing;

        /// <summary>
        /// Holds the X/Y arrays per series with the time they were stored. _fullDataCache below
        /// keeps the arrays without that timestamp.
        /// </summary>
        private readonly Dictionary<ChartSeries, (double[] XData, double[] YData, DateTime LastUpdate)> _seriesDataCache
            = new Dictionary<ChartSeries, (double[], double[], DateTime)>();

        // Cache for full data (no filtering)
        private readonly Dictionary<ChartSeries, (double[] XData, double[] YData)> _fullDataCache
            = new Dictionary<ChartSeries, (double[], double[])>();

        // Group mode state
        private ChartSeries _originalSeriesType = ChartSeries.U1Rms_Avg;

        private readonly List<object> _cursorLines = new List<object>();

        private readonly List<object> _rangeHighlights = new List<object>();

        private readonly List<object> _eventMarkers = new List<object>();

        private readonly List<object> _groupedPlots = new List<object>();

        private LogTrend.GroupingMode _currentGroupingMode;
        private readonly LogTrend _logTrend;

        private readonly RecordDock _recordDock;

        public TrendPlotControl(RecordDock recordDock, LogTrend logTrend, bool logChart = false)
        {
            // recordDock is required and throws when null. logTrend may be null, which
            // IsGlobalGroupingActive allows for.
            _recordDock = recordDock ?? throw new ArgumentNullException(nameof(recordDock));
            _logTrend = logTrend;
            _isLogChart = logChart;
            this.InitializeComponent();

            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            tableLayoutPanel1.Size = new System.Drawing.Size(300, 200);
            tableLayoutPanel1.TabIndex = 1;

            // The plot must exist before InitializeChart and ApplyMultilingualFonts use
            // _formsPlot.
            _formsPlot = new ScottPlot.WinForms.FormsPlot
            {
                Dock = DockStyle.Fill
            };
            this.Controls.Add(_formsPlot);
            // WinForms docks the last-added control first, so the panel claims the left edge and
            // the plot fills what remains.
            this.Controls.Add(tableLayoutPanel1);

            // This runs after the controls are added, so mouse and resize handlers attach to a
            // plot that is already in the layout.
            InitializeChart(logChart);
            InitializeMouseEvents();
            this.Resize += OnControlResize;

            // v1.2.9+: Force legend completely hidden on startup
            SetLegendVisible(false);

            // Zero margin for alignment
            this.Margin = new System.Windows.Forms.Padding(0);

            MakeMenu();
            AddControl();
            // The menu is assigned after MakeMenu and AddControl have filled it.
            tableLayoutPanel1.ContextMenu = _cmsAddSeries;
        }

        /// <summary>
        /// Grouping counts as active only when a LogTrend was supplied and its mode is not None.
        /// </summary>
        private bool IsGlobalGroupingActive => _logTrend != null && _logTrend.CurrentGroupingMode != LogTrend.GroupingMode.None;

        private bool _legendVisible;
    }
}
