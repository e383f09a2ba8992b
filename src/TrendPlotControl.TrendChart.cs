/*
 * Drives the chart side of a trend plot user control built on a ScottPlot WinForms plot. It swaps
 * new data into restyled SignalXY plottables, places event markers, draws a red dashed time cursor
 * and a highlighted time range, and fills per-series cursor readouts from the record's cached
 * data. Grouped weekday or hourly statistics are drawn instead of the time view when a Min/Avg/Max
 * series is plotted. The cursor and range calls do nothing while IsGlobalGroupingActive is set.
 * Shared state sits in fields such as _seriesPlottables, _eventMarkers, _cursorLines,
 * _rangeHighlights and the data caches, and overlays are tracked so they can be removed before
 * being redrawn. InitializeChart sets up layout, ticks and autoscaling, resize, print and export
 * reapply them, and Removing tears everything down and disposes the plot last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Deedle;
using LiteDB;
using ScottPlot;
using ScottPlot.Plottables;
using ScottPlot.WinForms;
using static PQA_PC.helper;
using Color = ScottPlot.Color;
using Marker = ScottPlot.Plottables.Marker;
using Process = System.Diagnostics.Process;

namespace PQA_PC
{
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        #region Signal and Event Marker Updates
        /// <summary>
        /// Update XY data of SignalXY while preserving style
        /// </summary>
        private void UpdateSignalXYData(SignalXY signalXY, double[] xData, double[] yData)
        {
            // Replacement works by removing the plottable and adding a new one from the new
            // arrays, so the style fields are captured first while the old object is still
            // readable. Any exception is swallowed.
            try
            {
                // Save original style
                var originalColor = signalXY.Color;
                var originalLineWidth = signalXY.LineWidth;
                var originalMarkerSize = signalXY.MarkerSize;
                var originalLegendText = signalXY.LegendText;
                var originalVisible = signalXY.IsVisible;

                // Delete old SignalXY
                _formsPlot.Plot.Remove(signalXY);

                // CRITICAL: Transform Y values for LOG scale if needed (0 -> LogYMin)
                var transformedYData = TransformYArray(yData);

                // Create new SignalXY
                var newSignalXY = _formsPlot.Plot.Add.SignalXY(xData, transformedYData);
                // Only colour, line width, marker size, legend text and visibility carry over; any
                // other setting on the old plottable takes the library default on the new one.
                // Only Y goes through TransformYArray; X values pass through unchanged.
                newSignalXY.Color = originalColor;
                newSignalXY.LineWidth = originalLineWidth;
                newSignalXY.MarkerSize = originalMarkerSize;
                newSignalXY.LegendText = originalLegendText;
                newSignalXY.IsVisible = originalVisible;

                // Update dictionary
                var key = _seriesPlottables.FirstOrDefault(kvp => kvp.Value == signalXY).Key;
                // The map is searched by reference for the removed plottable. When nothing
                // matches, FirstOrDefault returns a default pair whose key is the enum's default
                // value, and this check treats that as not found and leaves the map untouched.
                if (key != default(ChartSeries))
                {
                    // Rebinding the key makes later lookups, colour queries and grouping work on
                    // the plottable that is actually on the plot.
                    _seriesPlottables[key] = newSignalXY;
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Add event markers for current time range without clearing existing plot data
        /// </summary>
        private void AddEventMarkersForTimeRange()
        {
            // Markers are rebuilt from scratch for the dock's current StartDateTime to EndDateTime
            // window. The plot is not refreshed here, so the caller must refresh to show them.
            try
            {
                // Remove only event markers, keep all other plots
                RemoveEventMarkers();

                var startTime = _recordDock.StartDateTime;
                var endTime = _recordDock.EndDateTime;

                int markerCount = 0;
                foreach (var evt in _recordDock.RecordData.RecEvents)
                {
                    // Skip if event is outside time range
                    if (evt.Time < startTime || evt.Time > endTime)
                        continue;

                    // GetEventYPosition picks the row for the event and GetEventMarkerInfo its
                    // shape, colour and size. The bounds test above is inclusive, so an event
                    // stamped exactly at StartDateTime or EndDateTime is still drawn.
                    var yPosition = GetEventYPosition(evt);
                    var markerInfo = GetEventMarkerInfo(evt);

                    var markerPlot = _formsPlot.Plot.Add.Marker(
                        evt.Time.ToOADate(),
                        yPosition,
                        MarkerShape.FilledCircle,
                        size: 10f
                    );
                    // The filled circle and size 10 passed to Add.Marker are only initial values;
                    // these three assignments overwrite them with the per-event style.
                    markerPlot.MarkerShape = markerInfo.shape;
                    markerPlot.Color = markerInfo.color;
                    markerPlot.Size = markerInfo.size;

                    // Keeping the marker in _eventMarkers is what lets RemoveEventMarkers delete
                    // it on the next rebuild.
                    _eventMarkers.Add(markerPlot);
                    markerCount++;
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region ITrendChart
        /// <summary>
        /// Draws a single red dashed vertical cursor at dt and refreshes the per-series value
        /// labels. While IsGlobalGroupingActive is set, the call returns at once and leaves the
        /// plot and labels untouched.
        /// </summary>
        public void SetCursorPosition(DateTime dt)
        {
            if (IsGlobalGroupingActive)
            {
                return;
            }

            try
            {
                // Both cursor forms are cleared first, so repeated calls never stack cursors,
                // whichever form the previous call ended up using.
                RemoveCursorLines();
                RemoveCrosshair();
                
                // ToOADate gives the same X coordinate system that the series and event markers
                // use.
                var targetTimeOA = dt.ToOADate();
                
                // Use a crosshair showing only its vertical line as cursor (red dashed line)
                try
                {
                    // Try using Crosshair first
                    var cursorVLine = _formsPlot.Plot.Add.Crosshair(targetTimeOA, 0);
                    // The crosshair is placed at Y 0. With its horizontal line hidden, only the
                    // vertical line at the cursor time shows, so the Y value has no visible
                    // effect.
                    cursorVLine.IsVisible = true;
                    cursorVLine.HorizontalLine.IsVisible = false;
                    cursorVLine.VerticalLine.Color = Color.FromHex("#FF0000");
                    cursorVLine.VerticalLine.LineWidth = 2;
                    cursorVLine.VerticalLine.LinePattern = LinePattern.Dashed;
                    _crosshair = cursorVLine;
                }
                catch (Exception ex1)
                {
                    // Fallback: Use VerticalLine class
                    var cursorLine = _formsPlot.Plot.Add.VerticalLine(
                        targetTimeOA,
                        width: 2
                    );
                    // Fallback used when adding a crosshair throws: a plain VerticalLine with the
                    // same red dashed styling, tracked in _cursorLines instead of _crosshair.
                    cursorLine.Color = Color.FromHex("#FF0000");
                    cursorLine.LineWidth = 2;
                    cursorLine.LinePattern = LinePattern.Dashed;
                    _cursorLines.Clear(); // Clear any previously added lines
                    _cursorLines.Add(cursorLine);
                }
                
                // Readouts are updated for the same dt before the plot is redrawn.
                UpdateCursorValues(dt);
                _formsPlot.Refresh();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Walks the direct children of tableLayoutPanel1. For each Panel whose Tag holds a
        /// ChartSeries, it writes the value nearest dt into that panel's CursorValue label.
        /// </summary>
        private void UpdateCursorValues(DateTime dt)
        {
            try
            {
                if (IsGlobalGroupingActive)
                {
                    return;
                }

                foreach (var control in tableLayoutPanel1.Controls)
                {
                    if (control is Panel panel && panel.Tag != null)
                    {
                        // The cast expects every tagged panel to carry a ChartSeries. Any other
                        // tag type throws, and the outer catch then ends the loop, so the
                        // remaining panels are not updated.
                        var tag = (ChartSeries)panel.Tag;
                        // LogEvent has no numeric reading, so its panel is skipped.
                        if (tag == ChartSeries.LogEvent) continue;

                        var value = GetSeriesValueAtTime(tag, dt);

                        // Update cursor value label
                        var labels = panel.Controls.Find("CursorValue", true);
                        // Find also searches nested controls; only the first match is updated.
                        if (labels.Length > 0 && labels[0] is System.Windows.Forms.Label label)
                        {
                            if (value.HasValue)
                            {
                                // Value.PrintVal formats the number using the record's snapshot
                                // settings and the series.
                                label.Text = Value.PrintVal(value.Value, _recordDock.RecordData.RecSnapshot.Setting, tag);
                            }
                            else
                            {
                                // Placeholder shown when the series has no time base, no data or
                                // no value at the nearest index.
                                label.Text = "----   ";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Get value of specific ChartSeries at time (reuse Value.GetValAtThisTime logic)
        /// </summary>
        private float? GetSeriesValueAtTime(ChartSeries series, DateTime targetTime)
        {
            // Picks the time base for the series and loads its values through
            // LogFileReader.RecordGetSeriseData, using the dock's CachedSeriesDatas. It returns
            // the value at the index of the timestamp nearest targetTime. Null means there is no
            // time base, no data, the index lies beyond the values, or an exception occurred.
            try
            {
                // Determine which time series to use
                Series<int, DateTime> ts = null;
                
                // These two series are tested first, so they use the Inp time base no matter where
                // they fall in the enum order checked below.
                if (series == ChartSeries.MsV1_U1 || series == ChartSeries.MsV2_U1)
                {
                    ts = _recordDock.InpTimeSeries;
                }
                else if (series < ChartSeries.U1Thd)
                {
                    ts = _recordDock.InpTimeSeries;
                }
                else if (series < ChartSeries.V1_H01)
                {
                    // Series from U1Thd up to but not including V1_H01 in enum order use the Inh
                    // time base. Values below U1Thd take the branch above and use Inp.
                    ts = _recordDock.InhTimeSeries;
                }
                else
                {
                    // From V1_H01 onward, the Iih time base is used only when IsIncludeIntHarm is
                    // set. Otherwise ts stays null and the method returns null.
                    if (_recordDock.RecordData.IsIncludeIntHarm)
                        ts = _recordDock.IihTimeSeries;
                }
                
                // A missing or empty time base leaves nothing to align the values to.
                if (ts == null || ts.ValueCount == 0)
                    return null;
                
                // Get series data
                var values = LogFileReader.RecordGetSeriseData(
                    _recordDock.CachedSeriesDatas,
                    _recordDock.RecordData.DbPath,
                    series,
                    _recordDock.RecordData.RecSnapshot.Setting,
                    _recordDock.RecordData.RecInfo);
                
                if (values == null || values.Count == 0)
                    return null;
                
                // Find closest time index
                var times = ts.Values.ToList();
                // Linear nearest-time search over the whole time base. Because the test is strict,
                // a tie keeps the earlier sample. Example: samples at 10:00:00 and 10:00:10 with
                // target 10:00:05 both differ by 5 s, so index 0 wins.
                int closestIndex = 0;
                double minDiff = double.MaxValue;
                
                for (int i = 0; i < times.Count; i++)
                {
                    double diff = Math.Abs((times[i] - targetTime).TotalSeconds);
                    if (diff < minDiff)
                    {
                        minDiff = diff;
                        closestIndex = i;
                    }
                }
                
                // The index comes from the time base but is applied to the values list, so the two
                // are taken as aligned sample for sample. closestIndex starts at 0, so only the
                // upper bound can fail, when values is shorter than the time base.
                if (closestIndex >= 0 && closestIndex < values.Count)
                {
                    float value = values[closestIndex];
                    
                    // Handle negative values for certain ranges
                    if (series >= ChartSeries.P1Ac && series <= ChartSeries.Vdc2)
                    {
                        // Series from P1Ac through Vdc2 in enum order are shown as magnitudes; for
                        // example, -12.5 becomes 12.5.
                        value = Math.Abs(value);
                    }
                    
                    return value;
                }
                
                return null;
            }
            catch (Exception ex)
            {
                // Any failure while reading or indexing data is reported as no value, which the
                // caller shows as the placeholder.
                return null;
            }
        }

        /// <summary>
        /// Replaces the single range highlight with a rectangle from startDateTime to endDateTime
        /// in OLE date X units. The call is ignored while IsGlobalGroupingActive is set.
        /// </summary>
        public void SetCursorRange(DateTime startDateTime, DateTime endDateTime)
        {
            if (IsGlobalGroupingActive)
            {
                return;
            }

            try
            {
                RemoveRangeHighlights();

                var startX = startDateTime.ToOADate();
                var endX = endDateTime.ToOADate();

                // The rectangle's bottom and height come from the Y limits at the moment of the
                // call, so later Y changes do not resize it. The width is endX - startX, which is
                // negative when the end is earlier than the start.
                var rangeRect = _formsPlot.Plot.Add.Rectangle(startX, _formsPlot.Plot.Axes.GetLimits().YRange.Min, endX - startX, _formsPlot.Plot.Axes.GetLimits().YRange.Span);
                rangeRect.FillColor = Color.FromHex("#80FFFF00");
                rangeRect.LineColor = Color.FromHex("#FFFF00");
                rangeRect.LineWidth = 1;
                
                // Clearing after RemoveRangeHighlights leaves exactly one tracked highlight.
                _rangeHighlights.Clear();
                _rangeHighlights.Add(rangeRect);

                _formsPlot.Refresh();
            }
            catch (Exception ex)
            {
            }
        }


        #region Grouping

        /// <summary>
        /// Stores the mode before refreshing, because RefreshChartWithGrouping reads
        /// _currentGroupingMode to choose between weekday and hourly buckets.
        /// </summary>
        public void SetGroupingMode(LogTrend.GroupingMode mode)
        {
            _currentGroupingMode = mode;
            if (mode == LogTrend.GroupingMode.None)
            {
                RefreshChart();
            }
            else
            {
                // Grouping needs at least one plotted series whose description contains Min, Avg
                // or Max, and the event chart never qualifies. Otherwise the plain chart is drawn,
                // although the requested mode stays stored.
                if (SupportsGrouping())
                {
                    RefreshChartWithGrouping();
                }
                else
                {
                    // Fallback to normal chart
                    RefreshChart();
                }
            }
        }
        #endregion

        public void SetLegendVisible(bool visible)
        {
            try
            {
                // The choice is kept in _legendVisible as well as applied to the plot; a shown
                // legend is anchored at the upper right.
                _legendVisible = visible;
                if (_legendVisible)
                {
                    _formsPlot.Plot.ShowLegend(ScottPlot.Alignment.UpperRight);
                }
                else
                {
                    _formsPlot.Plot.HideLegend();
                }
                _formsPlot.Refresh();
            }
            catch (Exception ex)
            {
                
            }

        }

        /// <summary>
        /// Recomputes fixed pixel margins and Y-axis labelling. Print mode widens the right and
        /// bottom margins, and hiding X labels shrinks the bottom margin to 5 px.
        /// </summary>
        public void ChartSizeRefresh(bool showXLabel = true, bool isForPrint = false)
        {
            try
            {
                var left = 60f;
                var right = isForPrint ? 30f : 10f;
                var top = 10f;
                float bottom;

                // Example: showXLabel true with isForPrint true gives left 60, right 30, bottom
                // 40, top 10. On screen with labels it gives 60, 10, 30, 10, the same values
                // ApplyFixedLayout uses.
                if (showXLabel)
                {
                    bottom = isForPrint ? 40f : 30f;
                }
                else
                {
                    bottom = 5f;
                }

                // Setup Y-axis labels for Event chart
                if (Tag is string && (string)Tag == "EVENT")
                {
                    // The event chart always gets a 5 px bottom margin and a fixed Y range of 1 to
                    // 11. That range frames the five category rows at 2, 4, 6, 8 and 10 with one
                    // unit to spare at each end.
                    bottom = 5f;
                    _formsPlot.Plot.Axes.SetLimitsY(1, 11);  // Y range for events
                    SetupEventChartYAxisLabels();
                }
                else
                {
                    SetupYAxisLabelFormatter();
                }
                
                // Use Fixed layout for consistent plot area
                var padding = new PixelPadding(left, right, bottom, top);
                // A fixed layout keeps the data area at the same pixel offsets whatever the tick
                // label widths, so every chart's data area starts at the same place.
                _formsPlot.Plot.Layout.Fixed(padding);
                _formsPlot.Refresh();
                
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Renders the plot to a PNG in the temp folder at the requested DPI, loads it and copies
        /// it onto a white 32-bit ARGB bitmap that the caller owns and must dispose. If that fails,
        /// the whole control is drawn with DrawToBitmap, and as a last resort a blank bitmap is
        /// returned.
        /// </summary>
        public Bitmap ExportBitmap(PrintOption option)
        {
            try
            {
                var tempFileName = $"ExportBitmap_{DateTime.Now:yyyyMMdd_HHmmss}_{Path.GetRandomFileName().Substring(0, 8)}";
                
                // Calculate export size
                var exportWidth = option.Width;
                // Height falls back to the plot's aspect ratio using integer arithmetic. Example:
                // Width 1200 on an 800x400 plot gives 1200*400/800 = 600. A zero plot width throws
                // here and sends the call to the fallback path.
                var exportHeight = option.Height > 0 ? option.Height : option.Width * _formsPlot.Height / _formsPlot.Width;
                
                // Calculate scale factor for DPI
                var scaleFactor = option.Dpi / 96.0f;
                
                using (var memoryStream = new MemoryStream())
                {
                    var currentLimits = _formsPlot.Plot.Axes.GetLimits();
                    // The scale factor is saved because the live plot's value is changed below and
                    // must be restored in finally, even when saving throws.
                    var originalScaleFactor = _formsPlot.Plot.ScaleFactor;

                    // Save as temporary PNG
                    var tempPngPath = Path.GetTempFileName() + ".png";
                    try
                    {
                        // Apply DPI scaling
                        _formsPlot.Plot.ScaleFactor = scaleFactor;
                        // ScaleFactor enlarges fonts and lines by the same factor as the pixel
                        // size, so the image keeps the on-screen proportions at a higher
                        // resolution. Example: 300 dpi gives 300/96 = 3.125, so a 1200x600 request
                        // becomes a 3750x1875 image.
                        _formsPlot.Plot.SavePng(tempPngPath, (int)(exportWidth * scaleFactor), (int)(exportHeight * scaleFactor));
                        
                        // A file-backed Bitmap keeps its file open until disposed. Returning
                        // inside this using disposes it before the finally block deletes the file.
                        using (var tempBitmap = new Bitmap(tempPngPath))
                        {
                            // Create high-quality composite
                            var resultBitmap = new Bitmap((int)(exportWidth * scaleFactor), (int)(exportHeight * scaleFactor), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (var graphics = Graphics.FromImage(resultBitmap))
                            {
                                // Set high quality rendering
                                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                
                                // Draw background
                                graphics.Clear(System.Drawing.Color.White);
                                
                                // Draw the plot bitmap with high quality
                                graphics.DrawImage(tempBitmap, 0, 0, (int)(exportWidth * scaleFactor), (int)(exportHeight * scaleFactor));
                            }
                            // resultBitmap is not disposed here; ownership passes to the caller.
                            return resultBitmap;
                        }
                    }
                    finally
                    {
                        // Restored before anything else renders, so the on-screen chart is not
                        // drawn at export scale.
                        _formsPlot.Plot.ScaleFactor = originalScaleFactor;
                        // Clean up temporary file
                        try
                        {
                            // Deletion failures are ignored, so cleanup cannot replace the
                            // returned image with an exception.
                            if (File.Exists(tempPngPath))
                                File.Delete(tempPngPath);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Fallback to original method with DPI scaling
                try
                {
                    var exportWidth = option.Width;
                    // This path takes the aspect ratio from the whole control's size and draws at
                    // the requested size without DPI scaling. The image is of the control as a
                    // whole rather than the plot alone.
                    var exportHeight = option.Height > 0 ? option.Height : option.Width * Height / Width;
                    
                    // Create high-quality bitmap
                    var bitmap = new Bitmap(exportWidth, exportHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // Set high quality rendering
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        
                        // Draw background
                        graphics.Clear(System.Drawing.Color.White);
                        
                        // Draw the plot with high quality
                        var sourceRect = new System.Drawing.Rectangle(0, 0, Width, Height);
                        var destRect = new System.Drawing.Rectangle(0, 0, exportWidth, exportHeight);
                        // DrawToBitmap renders the control into destRect of the new bitmap.
                        DrawToBitmap(bitmap, destRect);
                    }
                    return bitmap;
                }
                catch (Exception ex2)
                {
                    // Last resort: a blank bitmap of the requested width, square when no height
                    // was given.
                    return new Bitmap(option.Width, option.Height > 0 ? option.Height : option.Width);
                }
            }
        }

        /// <summary>
        /// Empties _seriesDataCache and _fullDataCache, so whatever fills them must build their
        /// contents again.
        /// </summary>
        public void InvalidateDataCache()
        {
            _seriesDataCache.Clear();
            _fullDataCache.Clear();
        }

        /// <summary>
        /// Tears the chart down in this order: its series are removed from the dock's
        /// SelectedSeries, each tracked overlay kind is removed from the plot, the maps and caches
        /// are cleared, and the FormsPlot is disposed.
        /// </summary>
        public void Removing()
        {
            try
            {
                // Remove selected series from sidebar
                foreach (var seriesTag in _seriesPlottables.Keys)
                {
                    // Keys are read from _seriesPlottables before the map is cleared below.
                    // Clearing first would leave the dock still listing these series as selected.
                    _recordDock.SelectedSeries.Remove(seriesTag);
                }
                
                // Remove all cursor lines and crosshairs
                RemoveCursorLines();
                // Overlay removals run before Dispose because each of them goes through
                // _formsPlot.Plot.
                RemoveCrosshair();
                
                // Remove range highlights
                RemoveRangeHighlights();
                
                // Remove event markers
                RemoveEventMarkers();
                
                // Remove grouped statistics plots
                RemoveGroupedPlots();
                
                // Remove drag range highlight
                RemoveDragRangeHighlight();
                
                // Clear all collections
                _seriesPlottables.Clear();
                _seriesColors.Clear();
                _seriesDataCache.Clear();
                _fullDataCache.Clear();
                
                // Remove the FormsPlot control
                _formsPlot?.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        #region ITrendChart Implementation

        public bool Refreshing
        {
            get => _refreshing;
            private set => _refreshing = value;
        }

        /// <summary>
        /// Returns a shallow copy, so callers can't add or remove entries in the live map, though
        /// the plottable objects themselves are shared.
        /// </summary>
        public Dictionary<ChartSeries, object> GetSeriesPlottables() => new Dictionary<ChartSeries, object>(_seriesPlottables);

        /// <summary>
        /// Also a copy; changing it does not change the colours this control tracks.
        /// </summary>
        public Dictionary<ChartSeries, System.Drawing.Color> GetSeriesColors() => new Dictionary<ChartSeries, System.Drawing.Color>(_seriesColors);

        public bool IsLogChart => _isLogChart;

        /// <summary>
        /// This declaration hides the Tag inherited from Control, so it is separate storage. The
        /// EVENT checks in this class read this property.
        /// </summary>
        public object Tag { get; set; }

        #endregion

        #region Extended Functionality

        /// <summary>
        /// Applies the on-screen layout and asks for a file name under the configured ReportPath.
        /// It saves the chart in the format chosen by the extension and opens the result with the
        /// shell's default handler, showing errors in a message box.
        /// </summary>
        private void SaveChartImage()
        {
            try
            {
                ChartSizeRefresh(true, false);

                
                // Ensure directory exists before opening dialog
                try
                {
                    // Creating the folder first lets the dialog start in ReportPath; a failure
                    // here is ignored and the dialog still opens.
                    Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
                }
                catch (Exception ex)
                {
                }

                var saveDialog = new SaveFileDialog
                {
                    InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                    FileName = $"Trend_Chart_{DateTime.Now:yyMMdd_HHmmss}.png",
                    Filter = "PNG files (*.png)|*.png|JPEG files (*.jpg)|*.jpg|BMP files (*.bmp)|*.bmp|All files (*.*)|*.*",
                    FilterIndex = 1,
                    Title = "Save Trend Chart Image"
                };

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    var filePath = saveDialog.FileName;
                    // If SafeDeleteFile returns false, the save is abandoned without a message.
                    if (!SafeDeleteFile(filePath)) return;
                    
                    try
                    {
                        // The extension is lower-cased so .PNG and .png match. An unlisted
                        // extension still gets PNG data under the chosen name.
                        var extension = Path.GetExtension(filePath).ToLower();
                        // The saved image uses the plot control's current pixel size.
                        var w = _formsPlot.Width;
                        var h = _formsPlot.Height;
                        switch (extension)
                        {
                            case ".png":
                                _formsPlot.Plot.SavePng(filePath, w, h);
                                break;
                            case ".jpg":
                            case ".jpeg":
                                // JPEG is written at quality 90 on the 0 to 100 scale.
                                _formsPlot.Plot.SaveJpeg(filePath, w, h, quality: 90);
                                break;
                            case ".bmp":
                                _formsPlot.Plot.SaveBmp(filePath, w, h);
                                break;
                            default:
                                _formsPlot.Plot.SavePng(filePath, w, h);
                                break;
                        }
                        
                        
                        // Try to open the saved file
                        try
                        {
                            // UseShellExecute makes the path open in the program associated with
                            // its type instead of being run directly. Failures to open are
                            // ignored.
                            Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = filePath,
                                UseShellExecute = true
                            });
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // Fallback when the plot's own save throws: the whole control is
                            // captured and written as PNG data, whatever extension the path has.
                            var bitmap = new Bitmap(Width, Height);
                            DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, Width, Height));
                            bitmap.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
                            bitmap.Dispose();
                            
                            
                            // Try to open the saved file
                            try
                            {
                                Process.Start(new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = filePath,
                                    UseShellExecute = true
                                });
                            }
                            catch (Exception ex2)
                            {
                            }
                        }
                        catch (Exception ex2)
                        {
                            // Shown only when the fallback capture also fails.
                            MessageBox.Show($"Failed to save chart image: {ex2.Message}", "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to save chart image: {ex.Message}", "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets fonts, optional log-scale ticks, grid and background colours, Y autoscaling for
        /// non-event charts, the Y label formatter and the fixed layout. Tag is checked here, so it
        /// must already hold "EVENT" for the event chart to be set up without autoscaling.
        /// </summary>
        private void InitializeChart(bool logChart)
        {
            try
            {
                // Configure chart properties with multilingual font support
                ApplyMultilingualFonts();

                if (logChart)
                {
                    // On the log chart the Y axis carries log10 values. Major ticks fall only on
                    // whole exponents, and LogMinorTickGenerator adds the minor ticks between
                    // them.
                    var minorTickGen = new ScottPlot.TickGenerators.LogMinorTickGenerator();
                    var numTickGen = new ScottPlot.TickGenerators.NumericAutomatic
                    {
                        MinorTickGenerator = minorTickGen,
                        IntegerTicksOnly = true
                    };
                    _formsPlot.Plot.Axes.Left.TickGenerator = numTickGen;

                    // Limits are the exponents of LogYMin and LogYMax; for example, bounds of 0.1
                    // and 1000 would give -1 and 3.
                    _formsPlot.Plot.Axes.SetLimitsY(Math.Log10(LogYMin), Math.Log10(LogYMax));
                }

                // Set grid styling
                _formsPlot.Plot.Grid.MajorLineColor = Color.FromHex("#E0E0E0");
                _formsPlot.Plot.Grid.MinorLineColor = Color.FromHex("#F0F0F0");
                _formsPlot.Plot.FigureBackground.Color = Color.FromHex("#FFFFFF");
                _formsPlot.Plot.DataBackground.Color = Color.FromHex("#FFFFFF");

                // Event chart: don't use autoscale for Y axis. Or use ContinuousAutoscaleAction
                if (!(Tag is string && (string)Tag == "EVENT"))
                {
                    // On every render the action below recomputes only the Y limits from the
                    // visible data; X is not changed by it.
                    _formsPlot.Plot.Axes.ContinuouslyAutoscale = true;
                    _formsPlot.Plot.Axes.ContinuousAutoscaleAction = (rp) =>
                    {
                        try
                        {
                            // Calculate the appropriate Y-axis limits based on visible data
                            var visibleRange = CalculateVisibleDataYRange();
                            // When no visible range is found, the limits are left as they are.
                            if (visibleRange.HasValue)
                            {
                                var (minY, maxY) = visibleRange.Value;
                                
                                // Add some padding around the data (10% margin)
                                var padding = Math.Max((maxY - minY) * 0.1, Math.Abs(maxY) * 0.05);
                                // Padding is the larger of 10% of the span and 5% of |maxY|.
                                // Example: data from 220 to 240 gives max(2, 12) = 12, so the
                                // limits become 208 and 252. Flat data at 0 gets no padding.
                                var adjustedMin = minY - padding;
                                var adjustedMax = maxY + padding;
                                
                                // Set the Y-axis limits
                                rp.Plot.Axes.SetLimitsY(adjustedMin, adjustedMax);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                }

                // Setup Y-axis labels for Event chart (skip for other charts)
                if (!(Tag is string && (string)Tag == "EVENT"))
                {
                    // Event charts skip this; their labels come from SetupEventChartYAxisLabels,
                    // called through ChartSizeRefresh.
                    SetupYAxisLabelFormatter();
                }
                
                // Use Fixed layout for consistent plot area
                ApplyFixedLayout();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Same margins ChartSizeRefresh uses on screen with X labels shown: 60 left, 10 right, 30
        /// bottom, 10 top.
        /// </summary>
        private void ApplyFixedLayout()
        {
            try
            {
                // Apply fixed layout for consistent plot area across all charts
                var padding = new PixelPadding(left: 60, right: 10, bottom: 30, top: 10);
                _formsPlot.Plot.Layout.Fixed(padding);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Reapplying on resize resets the margins to the screen defaults, replacing any print or
        /// no-label margins set by ChartSizeRefresh.
        /// </summary>
        private void OnControlResize(object sender, EventArgs e)
        {
            try
            {
                ApplyFixedLayout();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces ScottPlot's built-in mouse interactions with this control's handlers. Each call
        /// subscribes the handlers again, so running it twice on the same FormsPlot would fire
        /// every handler twice.
        /// </summary>
        private void InitializeMouseEvents()
        {
            try
            {
                // Disable ScottPlot's default mouse interactions
                try
                {
                    _formsPlot.UserInputProcessor.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Clearing the response list is the fallback when disabling the processor
                        // throws. If both fail, the built-in behaviour stays active alongside the
                        // custom handlers.
                        _formsPlot.UserInputProcessor.UserActionResponses.Clear();
                    }
                    catch (Exception ex2)
                    {
                    }
                }
            
                // Add custom mouse event handlers
                _formsPlot.MouseClick += OnMouseClick;
                _formsPlot.MouseMove += OnMouseMove;
                _formsPlot.MouseDown += OnMouseDown;
                _formsPlot.MouseUp += OnMouseUp;
                _formsPlot.MouseWheel += OnMouseWheel;
                
                // Ensure the control can receive mouse events
                _formsPlot.TabStop = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the first palette colour that no series currently uses, in palette order, and
        /// reuses the first once all are taken. Example: with palette A, B, C and A and C in use, B
        /// is returned; with all three in use, A.
        /// </summary>
        private System.Drawing.Color GetNextAvailableColor()
        {
            var usedColors = _seriesColors.Values.ToList();
            foreach (var color in _palette)
            {
                if (!usedColors.Contains(color))
                {
                    return color;
                }
            }
            return _palette[0];
        }

        /// <summary>
        /// Converts a SignalXY or Marker colour to System.Drawing through its hex string. Other
        /// plottable types, or a failed conversion, yield null.
        /// </summary>
        private System.Drawing.Color? GetPlottableColor(object plottable)
        {
            try
            {
                if (plottable is SignalXY signalXY)
                {
                    var color = signalXY.Color;
                    return System.Drawing.ColorTranslator.FromHtml(color.ToHex());
                }
                else if (plottable is Marker marker)
                {
                    return System.Drawing.ColorTranslator.FromHtml(marker.Color.ToHex());
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the current culture's first day of the week; false when it is any other day or the
        /// lookup throws.
        /// </summary>
        private bool WeekStartsOnMonday()
        {
            try
            {
                return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the best ScotPlot.Color for the given series, using its actual plottable color if available
        /// </summary>
        private Color GetScottPlotColorForSeries(ChartSeries seriesTag, Color fallback)
        {
            // Round-trips through System.Drawing hex so grouped plots reuse the plotted series'
            // colour. The fallback is returned when the series isn't plotted, its plottable type
            // has no colour here, or the conversion fails.
            try
            {
                if (_seriesPlottables.TryGetValue(seriesTag, out var plottable))
                {
                    var plottableColor = GetPlottableColor(plottable);
                    if (plottableColor.HasValue)
                    {
                        return Color.FromHex(System.Drawing.ColorTranslator.ToHtml(plottableColor.Value));
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return fallback;
        }

        #endregion

        #region Grouping

        /// <summary>
        /// True when any plotted series' enum description contains Min, Avg or Max as a
        /// case-sensitive substring; the event chart never qualifies.
        /// </summary>
        private bool SupportsGrouping()
        {
            // Event chart does not support grouping
            if (Tag is string && (string)Tag == "EVENT")
                return false;

            foreach (var seriesTag in _seriesPlottables.Keys)
            {
                string description = ChartUtil.GetEnumDescription(seriesTag);
                // Check if the series name contains Min/Avg/Max
                if (description.Contains("Min") || description.Contains("Avg") || description.Contains("Max"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds empty statistic buckets for the current mode and feeds each Min, Max or Avg
        /// series into them through ProcessGroupingData. It then picks colours from the matching
        /// plotted series and passes everything to CreateGroupedChart. Refreshing is true for the
        /// duration and reset in finally, even after an error.
        /// </summary>
        private void RefreshChartWithGrouping()
        {
            try
            {
                Refreshing = true;
                
                // Clear existing grouped plots
                RemoveGroupedPlots();

                // Calculate grouped data
                Dictionary<DayOfWeek, (float minValue, float avgSum, float maxValue, float ninetyFifthPercentile, int count)> weeklyData = null;
                Dictionary<int, (float minValue, float avgSum, float maxValue, float ninetyFifthPercentile, int count)> dailyData = null;

                // Week mode uses seven buckets keyed by DayOfWeek, with Sunday as 0. Any other
                // mode uses 24 buckets keyed by hour 0 to 23, so exactly one of the two
                // dictionaries is non-null.
                if (_currentGroupingMode == LogTrend.GroupingMode.Week)
                {
                    weeklyData = new Dictionary<DayOfWeek, (float, float, float, float, int)>();
                    for (int i = 0; i < 7; i++)
                    {
                        // Min starts at float.MaxValue and max at float.MinValue, the most
                        // negative float, so the first sample replaces both. The sum, percentile
                        // and count start at zero.
                        weeklyData[(DayOfWeek)i] = (float.MaxValue, 0f, float.MinValue, 0f, 0);
                    }
                }
                else
                {
                    dailyData = new Dictionary<int, (float, float, float, float, int)>();
                    for (int i = 0; i < 24; i++)
                    {
                        dailyData[i] = (float.MaxValue, 0f, float.MinValue, 0f, 0);
                    }
                }

                // Process data for each series
                // Use selected series' color if available
                Color minColor = ScottPlot.Color.FromHex("#191970");
                Color avgColor = ScottPlot.Color.FromHex("#FFA500");
                Color maxColor = ScottPlot.Color.FromHex("#006400");
                // Keep track of what series types we're using for grouping
                ChartSeries lastSeries = ChartSeries.U1Rms_Min;
                ChartSeries lastAvg = ChartSeries.U1Rms_Avg;
                ChartSeries lastMax = ChartSeries.U1Rms_Max;

                bool first = true;
                foreach (var kvp in _seriesPlottables)
                {
                    var seriesTag = kvp.Key;
                    string description = ChartUtil.GetEnumDescription(seriesTag);
                    
                    // Store the original series type from the first selected series
                    if (first)
                    {
                        // _originalSeriesType records the first key in the map's enumeration
                        // order, whether or not it is a Min, Avg or Max series.
                        _originalSeriesType = seriesTag;
                        first = false;
                    }
                    
                    // Check series types from the series description
                    bool isMin = description.Contains("Min");
                    bool isMax = description.Contains("Max");
                    bool isAvg = description.Contains("Avg");
                    
                    // The last series of each kind in enumeration order decides that kind's
                    // colour.
                    if (isMin || isMax || isAvg)
                    {
                        // A description containing more than one keyword is tracked as Min first,
                        // then Max, for colour, but all three flags are still passed to
                        // ProcessGroupingData.
                        if (isMin)
                        {
                            lastSeries = seriesTag;
                        }
                        else if (isMax)
                        {
                            lastMax = seriesTag;
                        }
                        else if (isAvg)
                        {
                            lastAvg = seriesTag;
                        }
                        ProcessGroupingData(seriesTag, isMin, isMax, isAvg, weeklyData, dailyData);
                    }
                }
                try
                {
                    // Colours come from the plotted series when possible; otherwise the defaults
                    // set above remain.
                    minColor = GetScottPlotColorForSeries(lastSeries, minColor);
                    avgColor = GetScottPlotColorForSeries(lastAvg, avgColor);
                    maxColor = GetScottPlotColorForSeries(lastMax, maxColor);
                }
                catch
                {
                }
                CreateGroupedChart(weeklyData, dailyData, minColor, avgColor, maxColor);


            }
            catch (Exception ex)
            {
            }
            finally
            {
                Refreshing = false;
            }
        }

        #endregion

        #region LogEvent

        /// <summary>
        /// Rebuilds the LogEvent series as an undrawn SignalXY over the time base, keeping its
        /// colour and legend text, then draws event markers across the full span of ts. resampleSec
        /// is compared with the record's IntervalSec to choose the X timestamps.
        /// </summary>
        private void LoadEventChart(object plottable, Series<int, DateTime> ts, uint resampleSec)
        {
            try
            {
                if (ts ==null ||ts.ValueCount == 0)
                {
                    return;
                }

                // Get time range from the ts series
                var allTimes = ts.Values.ToList();
                // The first and last values of ts are taken as the span, so ts is expected in time
                // order.
                var startTime = allTimes.First();
                var endTime = allTimes.Last();
                
                // Create event flags data for the series time base
                var eventFlags = new List<float>();
                for (int i = 0; i < ts.ValueCount; i++)
                {
                    eventFlags.Add(0); // No event = 0
                }
                
                // Create series with event flags (similar to Cs.PerUnth calculation)
                var series = new Series<DateTime, float>(ts.Values, eventFlags.AsEnumerable());
                var eventData = series.Where(pair => pair.Value > 0); // Only keep event timestamps
                
                // Resample if needed (similar to Cs.PerUnth if time resampling is requested)
                List<DateTime> resampledTimes;
                List<float> resampledValues;

                if (_recordDock.RecordData.RecInfo.IntervalSec == resampleSec)
                {
                    // No resampling needed
                    resampledTimes = eventData.Keys.ToList();
                    resampledValues = eventData.Values.ToList();
                }
                else
                {
                    // Resample using time intervals (similar to Cs.PerUnth with resampleMs)
                    resampledTimes = new List<DateTime>();
                    resampledValues = new List<float>();
                    
                    var timeRange = (startTime, endTime);
                    var intervalSec = resampleSec;
                    // The span is cut into whole intervals with both ends included. Example: 00:00
                    // to 01:00 with resampleSec 600 gives 3600/600 = 6, so seven points at 00:00,
                    // 00:10 and so on through 01:00. A partial interval after the last point is
                    // dropped.
                    var totalIntervals = (int)((timeRange.Item2 - timeRange.Item1).TotalSeconds / intervalSec);
                    
                    for (int i = 0; i <= totalIntervals; i++)
                    {
                        var intervalStart = timeRange.Item1.AddSeconds(i * intervalSec);
                        if (intervalStart <= timeRange.Item2)
                        {
                            resampledTimes.Add(intervalStart);
                            resampledValues.Add(0); // No event in this interval
                        }
                    }
                }

                // Update the SignalXY with new time and event data
                if (plottable is SignalXY signalXY)
                {
                    // The old plottable is removed and replaced. Unlike UpdateSignalXYData, this
                    // path keeps only colour and legend text and does not pass Y through
                    // TransformYArray.
                    _formsPlot.Plot.Remove(signalXY);
                    var x = resampledTimes.Select(t => t.ToOADate()).ToArray();
                    var y = resampledValues.Select(v => (double)v).ToArray();
                    var newSignalXY = _formsPlot.Plot.Add.SignalXY(x, y);

                    newSignalXY.Color = signalXY.Color;
                    // Zero line width and marker size leave the series undrawn while it stays on
                    // the plot and in the series map.
                    newSignalXY.LineWidth = 0;
                    newSignalXY.MarkerSize = 0;
                    newSignalXY.LegendText = signalXY.LegendText;

                    // Stored directly under LogEvent rather than by a reference lookup.
                    _seriesPlottables[ChartSeries.LogEvent] = newSignalXY;
                }

                // Add event markers
                AddEventMarkers(startTime, endTime);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same marker rebuild as AddEventMarkersForTimeRange, but bounded by the caller's start
        /// and end, inclusive at both ends. The plot is not refreshed here.
        /// </summary>
        private void AddEventMarkers(DateTime startTime, DateTime endTime)
        {
            try
            {
                // Clear existing event markers
                RemoveEventMarkers();

                int markerCount = 0;
                foreach (var evt in _recordDock.RecordData.RecEvents)
                {
                    // Only show events within the current view range
                    if (evt.Time < startTime || evt.Time > endTime)
                        continue;

                    var yPosition = GetEventYPosition(evt);
                    var markerInfo = GetEventMarkerInfo(evt);

                    var marker = _formsPlot.Plot.Add.Marker(
                        evt.Time.ToOADate(),
                        yPosition,
                        MarkerShape.FilledCircle,
                        size: 10f
                    );

                    marker.MarkerShape = markerInfo.shape;
                    marker.Color = markerInfo.color;
                    marker.Size = markerInfo.size;

                    _eventMarkers.Add(marker);
                    markerCount++;
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Setup Y-axis labels for Event chart
        /// </summary>
        private void SetupEventChartYAxisLabels()
        {
            // First sets manual ticks at 2, 4, 6, 8 and 10 with category names. It then tries to
            // swap in a 1.0-interval numeric generator whose LabelFormatter is set by reflection
            // to FormatEventYAxisLabel. If the property isn't found or setting it throws, the
            // manual ticks stay.
            try
            {
                // Define Y-axis positions for each event category
                var yPositions = new double[] { 2, 4, 6, 8, 10 };
                var labels = new[] { 
                    "Inrush", "Interrupt", "Dip", "Swell", "Transient"
                };
                
                // Set custom tick positions and labels
                _formsPlot.Plot.Axes.Left.SetTicks(yPositions, labels);
                
                // Disable decimal formatting for Y-axis to prevent "2.0" display issues
                try
                {
                    // Create fixed interval tick generator with no formatter (removes decimals)
                    var tickGen = new ScottPlot.TickGenerators.NumericFixedInterval(1.0);
                    
                    // Use reflection to access LabelFormatter property
                    var formatterProperty = tickGen.GetType().GetProperty("LabelFormatter");
                    if (formatterProperty != null)
                    {
                        // Set custom label formatter to show category names
                        Func<double, string> formatter = (value) => FormatEventYAxisLabel(value);
                        // SetValue needs the property's type to accept a Func<double, string>. A
                        // mismatch throws and is caught below, leaving the manual ticks in place.
                        formatterProperty.SetValue(tickGen, formatter);
                        
                        // With Y limited to 1 to 11 and a step of 1, each integer gets a tick, but
                        // the formatter labels only the even rows, so ticks such as 3 or 7 show
                        // blank.
                        _formsPlot.Plot.Axes.Left.TickGenerator = tickGen;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
        
        /// <summary>
        /// Custom Y-axis label formatter for event chart
        /// </summary>
        /// <param name="value">The Y-axis value (2, 4, 6, 8, or 10)</param>
        /// <returns>The category name or empty string</returns>
        private string FormatEventYAxisLabel(double value)
        {
            // Maps a tick value to a category when it is strictly within 0.5 of that category's
            // row. Example: 6.0 or 6.3 gives Dip, while 5.5 and 7 give an empty label.
            try
            {
                // Check for exact match (within floating point tolerance)
                if (Math.Abs(value - 2.0) < 0.5) return "Inrush";
                if (Math.Abs(value - 4.0) < 0.5) return "Interrupt";
                if (Math.Abs(value - 6.0) < 0.5) return "Dip";
                if (Math.Abs(value - 8.0) < 0.5) return "Swell";
                if (Math.Abs(value - 10.0) < 0.5) return "Transient";
                
                // Return empty string for other positions (no label)
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        #endregion
    }
}
