using Deedle;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LiteDB;
using System.Reflection;
using SkiaSharp;

namespace PQA_PC
{
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        /// <summary>
        /// Sets up the Y-axis label formatter for proper units display
        /// </summary>
        private void SetupYAxisLabelFormatter()
        {
            try
            {
                // Create the custom formatter ONCE during control initialization
                try
                {
                    // Log charts get log-spaced minor ticks and integer major ticks, so each major
                    // tick lands on a whole power of ten.
                    var numericAutomatic = new ScottPlot.TickGenerators.NumericAutomatic();
                    if (_isLogChart)
                    {
                        numericAutomatic.MinorTickGenerator = new ScottPlot.TickGenerators.LogMinorTickGenerator();
                        numericAutomatic.IntegerTicksOnly = true;
                    }
                    
                    // Try to set the custom label formatter if the property exists
                    try
                    {
                        // The property is looked up by reflection so the control still builds and
                        // runs when the tick generator has no LabelFormatter; in that case the
                        // default labels are used.
                        var labelFormatterProperty = numericAutomatic.GetType().GetProperty("LabelFormatter");
                        if (labelFormatterProperty != null)
                        {
                            Func<double, string> customFormatter = (double value) => {
                                return FormatYAxisLabel(value);
                            };
                            
                            labelFormatterProperty.SetValue(numericAutomatic, customFormatter);
                            
                            // Set the complete tick generator
                            _formsPlot.Plot.Axes.Left.TickGenerator = numericAutomatic;
                        }
                        else
                        {
                            // Use the formatter anyway, just without auto-refresh
                            _formsPlot.Plot.Axes.Left.TickGenerator = numericAutomatic;
                        }
                    }
                    catch (Exception)
                    {
                        // Use the formatter anyway, just without auto-refresh
                        _formsPlot.Plot.Axes.Left.TickGenerator = numericAutomatic;
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Formats Y-axis labels with appropriate units based on series type
        /// </summary>
        private string FormatYAxisLabel(double value)
        {
            try
            {
                // Use the original series type if grouping is active, otherwise infer from data
                ChartSeries seriesType;

                // While grouping, the plottables are bars rather than series keys, so the units
                // come from the series type saved before grouping began.
                if (_currentGroupingMode != LogTrend.GroupingMode.None)
                {
                    // When grouping is active, use the original series type
                    seriesType = _originalSeriesType;
                }
                else
                {
                    // When not grouping, infer from actual content displayed
                    var firstSeries = _seriesPlottables.Keys.FirstOrDefault();
                    // An empty dictionary yields ChartSeries.None here, which falls back to the
                    // saved series type.
                    seriesType = firstSeries != ChartSeries.None ? firstSeries : _originalSeriesType;
                }

                // On a log chart the axis holds log10 of the data, so the tick value is raised
                // back to a power of ten before formatting; a tick at 2 prints as 100.
                return Value.PrintVal((float)(_isLogChart ? Math.Pow(10, value) : value), _recordDock.RecordData.RecSnapshot.Setting, seriesType);
            }
            catch (Exception)
            {
                // If anything goes wrong, just use the original value
                return value.ToString("0.##");
            }
        }

        /// <summary>
        /// Gets the Y-axis position for an event marker based on its type. Highest events appear at top.
        /// </summary>
        private float GetEventYPosition(LogEvent logEvent)
        {
            // Define base heights from highest to lowest
            float baseHeight = 0;
            // Each type gets its own band on the event chart; the steps of two keep the plus or
            // minus half-unit phase offsets from overlapping between types.
            switch (logEvent.Type)
            {
                case LogEventType.Transient:
                    baseHeight = 10f; // Highest events
                    break;
                case LogEventType.Swell:
                    baseHeight = 8f;  // 2nd highest
                    break;
                case LogEventType.Dip:
                    baseHeight = 6f;  // 3rd highest
                    break;
                case LogEventType.Interrupt:
                    baseHeight = 4f;  // 4th highest
                    break;
                case LogEventType.Inrush:
                    baseHeight = 2f;  // 5th highest
                    break;
                default:
                    baseHeight = 1f;  // 6th highest (Unknown, PLL Loss, etc.)
                    break;
            }

            // Phase 1 markers sit half a unit above the type's base height and phase 3 half a unit
            // below, so the three phases of one event type stay apart without reaching the next
            // type's band two units away.
            switch (logEvent.Line)
            {
                case "U1" or "I1" or "U12":
                    baseHeight += 0.5f;
                    break;
                case "U3" or "I3" or "U31":
                    baseHeight -= 0.5f;
                    break;
            }

            return baseHeight;
        }

        /// <summary>
        /// Gets the marker shape, color, and size for an event based on direction, line, and type.
        /// Returns triangle up for IN direction, triangle down for OUT direction.
        /// Priority colors: U1/I1/U12 = Black, U2/I2/U23 = Red, U3/I3/U31 = Blue
        /// Size based on event type: Interrupt = Large (12f), Swell/Dip = Medium (10f), 
        /// Inrush/Transient = Small (8f), Unknown = Default (8f)
        /// </summary>
        private (MarkerShape shape, ScottPlot.Color color, float size) GetEventMarkerInfo(LogEvent logEvent)
        {
            // Determine marker shape from direction
            MarkerShape shape = MarkerShape.FilledCircle;
            // Lines outside the three phase groups, and events that are neither In nor Out, keep
            // black and the filled circle.
            ScottPlot.Color color = ScottPlot.Color.FromHex("#000000"); // Default black
            float size = 8f; // Default size
            
            // Priority-based color assignment: U1/I1/U12 = Black, U2/I2/U23 = Red, U3/I3/U31 = Blue
            // Match the series colors: Black = Phase 1, Red = Phase 2, Blue = Phase 3
            if (logEvent.InOut == LogEventInOut.In)
            {
                switch (logEvent.Line)
                {
                    case "U1" or "I1" or "U12":
                        color = ScottPlot.Color.FromHex("#000000"); // Black
                        break;
                    case "U2" or "I2" or "U23":
                        color = ScottPlot.Color.FromHex("#FF0000"); // Red
                        break;
                    case "U3" or "I3" or "U31":
                        color = ScottPlot.Color.FromHex("#0000FF"); // Blue
                        break;
                }
                shape = MarkerShape.FilledTriangleUp; // IN = triangle up
            }
            else if (logEvent.InOut == LogEventInOut.Out)
            {
                switch (logEvent.Line)
                {
                    case "U1" or "I1" or "U12":
                        color = ScottPlot.Color.FromHex("#000000"); // Black
                        break;
                    case "U2" or "I2" or "U23":
                        color = ScottPlot.Color.FromHex("#FF0000"); // Red
                        break;
                    case "U3" or "I3" or "U31":
                        color = ScottPlot.Color.FromHex("#0000FF"); // Blue
                        break;
                }
                shape = MarkerShape.FilledTriangleDown; // OUT = triangle down
            }

            // Determine size based on event type
            switch (logEvent.Type)
            {
                case LogEventType.Interrupt:
                    size = 12f; // Large
                    break;
                case LogEventType.Swell:
                case LogEventType.Dip:
                    size = 10f; // Medium
                    break;
                case LogEventType.Inrush:
                case LogEventType.Transient:
                    size = 8f; // Small
                    break;
                default:
                    size = 8f; // Default for Unknown and PLL Loss
                    break;
            }

            return (shape, color, size);
        }

        /// <summary>
        /// Removes all cursor lines from the plot
        /// </summary>
        private void RemoveCursorLines()
        {
            try
            {
                foreach (var cursor in _cursorLines)
                {
                    var plottable = cursor as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        // Removal happens first and the list is cleared afterwards; if a removal
                        // throws, the list keeps its items and the next call tries again.
                        _formsPlot.Plot.Remove(plottable);
                    }
                }
                _cursorLines.Clear();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing cursor lines: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes Crosshair object
        /// </summary>
        private void RemoveCrosshair()
        {
            try
            {
                if (_crosshair != null)
                {
                    var plottable = _crosshair as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                    _crosshair = null;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing Crosshair: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes all range highlights from the plot
        /// </summary>
        private void RemoveRangeHighlights()
        {
            try
            {
                foreach (var highlight in _rangeHighlights)
                {
                    var plottable = highlight as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                }
                _rangeHighlights.Clear();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing range highlights: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes all event markers from the plot
        /// </summary>
        private void RemoveEventMarkers()
        {
            try
            {
                foreach (var marker in _eventMarkers)
                {
                    var plottable = marker as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                }
                _eventMarkers.Clear();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing event markers: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes all grouped plots from the plot
        /// </summary>
        private void RemoveGroupedPlots()
        {
            try
            {
                foreach (var plot in _groupedPlots)
                {
                    var plottable = plot as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                }
                _groupedPlots.Clear();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing grouped plots: {ex.Message}");
            }
        }

        /// <summary>
        /// Calculates the Y-axis range from the data of all series that lies within the current X range
        /// </summary>
        private (double min, double max)? CalculateVisibleDataYRange()
        {
            try
            {
                var allValues = new List<double>();
                var xRange = _formsPlot.Plot.Axes.GetLimits();

                // Collect values from all series except LogEvent
                foreach (var kvp in _seriesPlottables)
                {
                    var seriesType = kvp.Key;
                    // Event markers are skipped because their Y values are band heights, not
                    // measurements, and would stretch the range.
                    if (seriesType == ChartSeries.LogEvent) continue; // Skip LogEvent series

                    try
                    {
                        var (xData, yData, isValid) = PrepareSeriesDataOptimized(seriesType);
                        if (isValid && yData.Length > 0)
                        {
                            allValues.AddRange(yData.Where((y, i) => xData[i] >= xRange.Left && xData[i] <= xRange.Right));
                        }
                    }
                    catch (Exception)
                    {
                        // Skip series that can't be processed
                    }
                }

                if (allValues.Count == 0)
                {
                    return null;
                }

                // Filter out invalid values
                var validValues = allValues.Where(y => !double.IsNaN(y) && !double.IsInfinity(y)).ToList();
                
                if (validValues.Count == 0)
                {
                    return null;
                }

                // Calculate absolute min and max from all data
                var dataMin = validValues.Min();
                var dataMax = validValues.Max();

                return (dataMin, dataMax);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Processes grouped analysis data from a series using the same logic as TrendDocument.
        /// </summary>
        private void ProcessGroupingData(ChartSeries seriesType, bool isMinSeries, bool isMaxSeries, bool isAvgSeries, 
            Dictionary<DayOfWeek, (float min, float avg, float max, float total, int count)> weekGroupedData, 
            Dictionary<int, (float min, float avg, float max, float total, int count)> dailyGroupedData)
        {
            try
            {
                // Get raw data values
                var values = LogFileReader.RecordGetSeriseData(_recordDock.CachedSeriesDatas, 
                    _recordDock.RecordData.DbPath, seriesType, 
                    _recordDock.RecordData.RecSnapshot.Setting, 
                    _recordDock.RecordData.RecInfo);
                    
                // Nothing is added for a series with no data, so its buckets keep their starting
                // values and later show as zero bars.
                if (values == null || values.Count == 0) return;
                
                // For power factor and DPF values, take absolute value
                if (seriesType >= ChartSeries.PF1_Min && seriesType <= ChartSeries.DPFSum_Avg)
                {
                    values = values.Select(x => Math.Abs(x)).ToList();
                }
                
                // Get timestamps from appropriate time series
                Series<int, DateTime> timeSeries = null;
                // The enum value picks which time base the samples belong to: below 512 uses the
                // input timestamps, up to 3265 the harmonic ones, and above that the interharmonic
                // ones, which exist only when the recording includes them.
                if (seriesType == ChartSeries.MsV1_U1 || seriesType == ChartSeries.MsV2_U1)
                {
                    timeSeries = _recordDock.InpTimeSeries;
                }
                else if (seriesType < ChartSeries.Harm_U1_00_Min) // Simple measurements
                {
                    timeSeries = _recordDock.InpTimeSeries;
                }
                else if (seriesType <= ChartSeries.Phase_P3_50_Avg) // Harmonics and their phases
                {
                    timeSeries = _recordDock.InhTimeSeries;
                }
                else // Interharmonics
                {
                    if (!_recordDock.RecordData.IsIncludeIntHarm) return;
                    timeSeries = _recordDock.IihTimeSeries;
                }
                
                if (timeSeries == null || timeSeries.ValueCount == 0) return;
                
                var timestamps = timeSeries.Values.ToList();
                
                // Process each data point
                for (int i = 0; i < Math.Min(timestamps.Count, values.Count); i++)
                {
                    var timestamp = timestamps[i];
                    var value = values[i];
                    
                    // Filter by current selection range (if zoomed)
                    if (timestamp < this._recordDock.StartDateTime || timestamp > this._recordDock.EndDateTime)
                        continue;
                        
                    if (_currentGroupingMode == LogTrend.GroupingMode.Week)
                    {
                        var dayOfWeek = timestamp.DayOfWeek;
                        // The dictionaries must already hold a key for every weekday and for hours
                        // 0 to 23, because the indexer throws on a missing key and the catch below
                        // then drops the rest of this series.
                        var current = weekGroupedData[dayOfWeek];
                        
                        // Each call fills only one of min, max or average, so the caller runs this
                        // once per series type against the same dictionaries.
                        if (isMinSeries)
                        {
                            current.min = Math.Min(current.min, value);
                        }
                        else if (isMaxSeries)
                        {
                            current.max = Math.Max(current.max, value);
                        }
                        else if (isAvgSeries)
                        {
                            current.total += value;
                            current.count++;
                            // The average is recomputed after each sample, so it is correct
                            // whenever the loop stops; an empty bucket keeps whatever avg it
                            // started with.
                            current.avg = current.total / current.count; // Will finalize overall avg later
                        }
                        weekGroupedData[dayOfWeek] = current;
                    }
                    else // Daily grouping
                    {
                        var hour = timestamp.Hour;
                        var current = dailyGroupedData[hour];
                        
                        if (isMinSeries)
                        {
                            current.min = Math.Min(current.min, value);
                        }
                        else if (isMaxSeries)
                        {
                            current.max = Math.Max(current.max, value);
                        }
                        else if (isAvgSeries)
                        {
                            current.total += value;
                            current.count++;
                            current.avg = current.total / current.count; // Will finalize overall avg later
                        }
                        dailyGroupedData[hour] = current;
                    }
                }
            }
            catch (Exception)
            {
                // Skip series that can't be processed
            }
        }

        /// <summary>
        /// Creates the grouped chart using processed min/avg/max data.
        /// </summary>
        private void CreateGroupedChart(
            Dictionary<DayOfWeek, (float min, float avg, float max, float total, int count)> weekGroupedData,
            Dictionary<int, (float min, float avg, float max, float total, int count)> dailyGroupedData,
            ScottPlot.Color minColor, ScottPlot.Color avgColor, ScottPlot.Color maxColor)
        {
            try
            {
                if (_currentGroupingMode == LogTrend.GroupingMode.Week && weekGroupedData != null)
                {
                    // Create grouped bar chart for weekly analysis
                    bool mondayStart = WeekStartsOnMonday();
                    // Labels and DayOfWeek order must use the same start day, or the bar at each
                    // position would carry the wrong day's data.
                    var dayNames = mondayStart
                        ? new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" }
                        : new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
                    var dayPositions = new[] { 0.0, 1.0, 2.0, 3.0, 4.0, 5.0, 6.0 };
                    var dayOfWeekOrder = mondayStart
                        ? new[] { 
                            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
                            DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
                        }
                        : new[] { 
                            DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
                            DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday
                        };
                    
                    var minValues = new double[7];
                    var avgValues = new double[7];
                    var maxValues = new double[7];
                    
                    for (int i = 0; i < 7; i++)
                    {
                        var dayOfWeek = dayOfWeekOrder[i];
                        if (weekGroupedData.ContainsKey(dayOfWeek))
                        {
                            var data = weekGroupedData[dayOfWeek];
                            // float.MaxValue and float.MinValue are read as "no sample in this
                            // bucket" and drawn as zero, so the buckets must start at those
                            // values.
                            minValues[i] = (data.min == float.MaxValue) ? 0 : data.min;
                            avgValues[i] = data.avg;
                            maxValues[i] = (data.max == float.MinValue) ? 0 : data.max;
                        }
                    }
                    
                    RenderGroupedBars(dayPositions, minValues, avgValues, maxValues, minColor, avgColor, maxColor);
                    
                    // Force legend to recreate after grouped bar data is rendered
                    try { 
                        // Clearing the manual items and showing the legend again makes it rebuild
                        // from the new bars; any failure here is ignored because the legend is
                        // hidden or replaced next.
                        _formsPlot.Plot.Legend.ManualItems.Clear();
                        _formsPlot.Plot.ShowLegend(Alignment.UpperRight);
                    } 
                    catch { 
                    }

                    // Hide chart legend (using ChartDockControl instead)
                    SetLegendVisible(false);

                    // Set day names as X-axis ticks
                    _formsPlot.Plot.Axes.Bottom.SetTicks(dayPositions, dayNames);
                    
                    // Apply multilingual font support after invisible series addition
                    ApplyMultilingualFonts();
                }
                else if (_currentGroupingMode == LogTrend.GroupingMode.Daily && dailyGroupedData != null)
                {
                    // Create grouped bar chart for hourly analysis (0-23)
                    var hourPositions = new double[24];
                    var hourNames = new string[24];
                    var minValues = new double[24];
                    var avgValues = new double[24];
                    var maxValues = new double[24];
                    
                    for (int hour = 0; hour < 24; hour++)
                    {
                        hourPositions[hour] = hour;
                        hourNames[hour] = $"{hour:00}h";
                        
                        if (dailyGroupedData.ContainsKey(hour))
                        {
                            var data = dailyGroupedData[hour];
                            minValues[hour] = (data.min == float.MaxValue) ? 0 : data.min;
                            avgValues[hour] = data.avg;
                            maxValues[hour] = (data.max == float.MinValue) ? 0 : data.max;
                        }
                    }
                    
                    RenderGroupedBars(hourPositions, minValues, avgValues, maxValues, minColor, avgColor, maxColor);
                    
                    // Force legend to recreate after grouped bar data is rendered
                    try { 
                        _formsPlot.Plot.Legend.ManualItems.Clear();
                        _formsPlot.Plot.ShowLegend(Alignment.UpperRight);
                    } 
                    catch { 
                    }

                    // Set hour names as X-axis ticks
                    _formsPlot.Plot.Axes.Bottom.SetTicks(hourPositions, hourNames);
                    
                    // Apply multilingual font support after invisible series addition
                    ApplyMultilingualFonts();
                }

                // Auto scale and refresh
                _formsPlot.Plot.Axes.AutoScale();
                _formsPlot.Refresh();

            }
            catch (Exception)
            {
                // Continue anyway
            }
        }

        /// <summary>
        /// Adds grouped bar sets to normal charts and log charts.
        /// Normal charts stack min/avg/max segments; log charts draw the three bars side by side.
        /// </summary>
        private void RenderGroupedBars(double[] positions, double[] minValues, double[] avgValues, double[] maxValues, 
            ScottPlot.Color minColor, ScottPlot.Color avgColor, ScottPlot.Color maxColor)
        {
            if (_isLogChart)
            {
                // Bars start at log10 of LogYMin, the bottom of the log axis, and not at zero,
                // which has no logarithm.
                var logYMin = Math.Log10(LogYMin);

                for (int i = 0; i < positions.Length; i++)
                {
                    var position = positions[i];
                    // Log mode puts the three bars side by side, 0.28 wide and 0.28 apart, so
                    // position 3 gets bars centred at 2.72, 3 and 3.28 that just touch.
                    AddLogModeBar(position - 0.28, minValues[i], logYMin, 0.28, minColor);
                    AddLogModeBar(position, avgValues[i], logYMin, 0.28, avgColor);
                    AddLogModeBar(position + 0.28, maxValues[i], logYMin, 0.28, maxColor);
                }

                return;
            }

            // Segment heights: min from zero, then avg above min, then max above avg (never negative).
            var safeMin = minValues.Select(v => Math.Max(0d, v)).ToArray();
            var safeAvg = avgValues.Select((v, i) => Math.Max(0d, v - minValues[i])).ToArray();
            var safeMax = maxValues.Select((v, i) => Math.Max(0d, v - avgValues[i])).ToArray();

            for (int i = 0; i < positions.Length; i++)
            {
                var position = positions[i];

                // Stack the three series from zero upwards.
                double currentBase = 0d;

                // Draw min component
                AddLinearModeBar(position, currentBase, currentBase + safeMin[i], minColor);
                currentBase += safeMin[i];

                // Draw avg component
                AddLinearModeBar(position, currentBase, currentBase + safeAvg[i], avgColor);
                currentBase += safeAvg[i];

                // Draw max component
                AddLinearModeBar(position, currentBase, currentBase + safeMax[i], maxColor);
            }
        }

        private void AddLinearModeBar(double position, double baseVal, double topVal, ScottPlot.Color color)
        {
            var bar = new Bar
            {
                Position = position,
                ValueBase = baseVal,
                Value = topVal,
                FillColor = color
            };
            var plot = _formsPlot.Plot.Add.Bar(bar);
            try
            {
                // An empty legend text keeps the bars out of the legend; the try ignores a failure
                // to set it.
                plot.LegendText = string.Empty;
            }
            catch
            {
            }
            _groupedPlots.Add(plot);
        }

        private void AddLogModeBar(double position, double rawValue, double valueBase, double size, ScottPlot.Color color)
        {
            // Zero, negative, NaN and infinite values have no logarithm and get no bar.
            if (rawValue <= 0 || double.IsNaN(rawValue) || double.IsInfinity(rawValue))
            {
                return;
            }

            // Values below LogYMin are raised to it, and the check below then skips them because
            // the bar would have no height.
            var logValue = Math.Log10(Math.Max(LogYMin, rawValue));
            if (logValue <= valueBase)
            {
                return;
            }

            var bar = new Bar
            {
                Position = position,
                ValueBase = valueBase,
                Value = logValue,
                FillColor = color,
                Size = size
            };
            var plot = _formsPlot.Plot.Add.Bar(bar);
            try
            {
                plot.LegendText = string.Empty;
            }
            catch
            {
            }
            _groupedPlots.Add(plot);
        }

        #region Drag Selection (ChartDockControl-style)

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
        }
        
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Don't show drag highlight during grouped analysis modes
                if (!IsGlobalGroupingActive)
                {
                    // Handle drag selection highlight during mouse move (left button)
                    if (e.Button == MouseButtons.Left && _dragStartPoint.HasValue && _dragStartTime.HasValue)
                    {
                        var currentPoint = new Point(e.X, e.Y);
                        
                        // Check if we've moved enough to be considered a drag
                        if (Math.Abs(currentPoint.X - _dragStartPoint.Value.X) > 5)
                        {
                            _isDragging = true;
                            
                            // Convert current mouse position to time
                            var mouseCoords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                            var currentTime = DateTime.FromOADate(mouseCoords.X);
                            
                            // Normalize time order for display
                            var displayStartTime = _dragStartTime.Value < currentTime ? _dragStartTime.Value : currentTime;
                            var displayEndTime = _dragStartTime.Value < currentTime ? currentTime : _dragStartTime.Value;
                            
                            // Update drag range highlight
                            UpdateDragRangeHighlight(displayStartTime, displayEndTime);
                        }
                    }
                    // Handle pan while right mouse drags on chart
                    else if (e.Button == MouseButtons.Right && !IsGlobalGroupingActive && 
                             _panStartPoint.HasValue && _panStartTime.HasValue && _panOriginalTimeRange.HasValue)
                    {
                        var currentPoint = new Point(e.X, e.Y);
                        
                        // Check if we've moved enough to be considered a pan (lower threshold for pan)
                        if (Math.Abs(currentPoint.X - _panStartPoint.Value.X) > 3) // Lower tolerance for faster pan response
                        {
                            _isPanning = true;
                            
                            // Convert current mouse position to time for incremental pan
                            var mouseCoords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                            var currentTime = DateTime.FromOADate(mouseCoords.X);
                            
                            // Calculate incremental time delta (cumulative from start)
                            var panStartCoords = _formsPlot.Plot.GetCoordinates(_panStartPoint.Value.X, _panStartPoint.Value.Y);
                            var timeDelta = currentTime - DateTime.FromOADate(panStartCoords.X);
                            
                            // Apply incremental time delta to original range
                            var (startTime, endTime) = _panOriginalTimeRange.Value;
                            // The range moves opposite to the mouse, so dragging right shows
                            // earlier data.
                            var newStartTime = startTime - timeDelta;
                            var newEndTime = endTime - timeDelta;
                            
                            // Smart boundary handling
                            var fullDataStart = _recordDock.FullStartDateTime;
                            var fullDataEnd = _recordDock.FullEndDateTime;
                            
                            // Calculate the original range duration
                            var rangeDuration = newEndTime - newStartTime;
                            
                            // If trying to pan beyond left boundary, adjust to stop at boundary while preserving range
                            if (newStartTime < fullDataStart)
                            {
                                newStartTime = fullDataStart;
                                newEndTime = newStartTime + rangeDuration;
                            }
                            // If trying to pan beyond right boundary, adjust to stop at boundary while preserving range
                            else if (newEndTime > fullDataEnd)
                            {
                                newEndTime = fullDataEnd;
                                newStartTime = newEndTime - rangeDuration;
                            }
                            
                            // Store current pan range for real-time X-axis refresh
                            _panCurrentTimeRange = (newStartTime, newEndTime);
                            
                            // Update X-axis range in real-time for immediate chart redraw
                            var newStartOADate = newStartTime.ToOADate();
                            var newEndOADate = newEndTime.ToOADate();
                            // Only the axis changes while panning; the record dock's range is set
                            // once on mouse up.
                            _formsPlot.Plot.Axes.SetLimitsX(newStartOADate, newEndOADate);
                            
                            // Refresh the chart to show the new range immediately
                            _formsPlot.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"OnMouseMove error: {ex.Message}");
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (IsGlobalGroupingActive) return; // Do nothing on mouse down in grouping mode

                    // Record drag start point for zoom selection (relative to current chart)
                    _dragStartPoint = new Point(e.X, e.Y);
                    _isDragging = false;
                    
                    // Convert mouse position to time for drag start
                    var coords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                    // The start time is saved at press time because the axis can change before
                    // release.
                    _dragStartTime = DateTime.FromOADate(coords.X);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    if (IsGlobalGroupingActive) return; // Do nothing on mouse down in grouping mode

                    // Record pan start point for pan operation (lightweight, no CutTime needed)
                    _panStartPoint = new Point(e.X, e.Y);
                    _isPanning = false;
                    
                    // Convert mouse position to time for pan start
                    var coords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                    _panStartTime = DateTime.FromOADate(coords.X);
                    
                    // Store the original full time range (do NOT modify CutTime)
                    _panOriginalTimeRange = (_recordDock.StartDateTime, _recordDock.EndDateTime);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"OnMouseDown error: {ex.Message}");
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Handle left mouse button (zoom selection or cursor movement)
                if (e.Button == MouseButtons.Left && _dragStartPoint.HasValue && _dragStartTime.HasValue)
                {
                    if (IsGlobalGroupingActive)
                    {
                        _dragStartPoint = null;
                        _dragStartTime = null;
                        RemoveDragRangeHighlight();
                        _isDragging = false;
                        return;
                    }

                    var currentPoint = new Point(e.X, e.Y);
                    
                    // Check if we've moved significantly enough to be considered a drag
                    if (Math.Abs(currentPoint.X - _dragStartPoint.Value.X) > 10) // 10 pixel tolerance
                    {
                        _isDragging = true;
                        
                        // Convert mouse position to time
                        var mouseCoords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                        var currentTime = DateTime.FromOADate(mouseCoords.X);
                        
                        // Normalize time order
                        var startTime = _dragStartTime.Value < currentTime ? _dragStartTime.Value : currentTime;
                        var endTime = _dragStartTime.Value < currentTime ? currentTime : _dragStartTime.Value;
                        
                        // Ranges shorter than 0.1 second are ignored, which keeps the axis from
                        // reaching a span too small to use.
                        if ((endTime - startTime).TotalSeconds >= 0.1) // Minimum 0.1 second range for zoom
                        {
                            // Optimized zoom: Update time range and refresh chart directly
                            _recordDock.StartDateTime = startTime;
                            _recordDock.EndDateTime = endTime;
                            
                            // Efficient zoom using axis limits (immediate visual feedback)
                            var startOADate = startTime.ToOADate();
                            var endOADate = endTime.ToOADate();
                            
                            try
                            {
                                _formsPlot.Plot.Axes.SetLimitsX(startOADate, endOADate);
                                
                                // Enhanced Y-axis scaling: scale based on visible data only
                                try
                                {
                                    // Get Y range from data points within the current X range
                                    var visibleDataRange = CalculateVisibleDataYRange();
                                    
                                    if (visibleDataRange.HasValue)
                                    {
                                        var (minY, maxY) = visibleDataRange.Value;
                                        var range = maxY - minY;
                                        // Padding is the larger of 10 percent of the span and 5
                                        // percent of |max|, so a flat line still gets room; for
                                        // min 228 and max 232 the padding is 11.6, giving 216.4 to
                                        // 243.6.
                                        var padding = Math.Max(range * 0.1, Math.Abs(maxY) * 0.05); // 10% padding or 5% of max value, whichever is larger
                                        
                                        var adjustedMinY = minY - padding;
                                        var adjustedMaxY = maxY + padding;
                                        
                                        // Set Y-axis limits to fit the visible data with padding
                                        _formsPlot.Plot.Axes.SetLimitsY(adjustedMinY, adjustedMaxY);
                                    }
                                    else
                                    {
                                        // Fallback: if no visible data or CalculateVisibleDataYRange fails, use automatic scaling
                                        _formsPlot.Plot.Axes.AutoScaleY();
                                    }
                                }
                                catch (Exception)
                                {
                                    // Fallback Y scaling
                                    _formsPlot.Plot.Axes.AutoScaleY();
                                }
                                
                                _formsPlot.Refresh();
                            }
                            catch (Exception)
                            {
                                // Full fallback only if axis limits fail completely
                                RefreshChart();
                            }
                            
                            // Persist current cursor before SetCursorPosition's range check could reset it
                            if (_recordDock?.CursorDateTime != null)
                                SetCursorPosition(_recordDock.CursorDateTime);
                            
                            // Notify ChartDockControl about time axis change to sync crosshairs
                            OnTimeAxisChanged(startTime, endTime);
                        }
                    }
                    else
                    {
                        // Simple click - move cursor
                        _isDragging = false;
                        
                        var mouseCoords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                        var cursorTime = DateTime.FromOADate(mouseCoords.X);
                        
                        // Check if this is an event chart and if we clicked on an event marker
                        if ((this.Tag as string) == "EVENT")
                        {
                            // On the event chart a click that hits one marker selects that event,
                            // and a click on overlapping markers opens a menu to choose one.
                            var clickedEvents = DetectClickedEventMarkers(e.X, e.Y, mouseCoords);
                            if (clickedEvents.Count == 1)
                            {
                                // Single event found - select it
                                var selectedEvent = clickedEvents[0];
                                _recordDock.CursorDateTime = selectedEvent.Time;
                                _recordDock.LogEventSeletedIdx = selectedEvent.Index;
                            }
                            else if (clickedEvents.Count > 1)
                            {
                                // Multiple overlapping events found - show selection menu
                                ShowEventSelectionMenu(clickedEvents, new Point(e.X, e.Y));
                            }
                            else
                            {
                                // No event markers clicked - normal cursor movement
                                _recordDock.CursorDateTime = cursorTime;
                                SetCursorPosition(cursorTime);
                            }
                        }
                        else
                        {
                            // Normal chart - set cursor to clicked position
                            _recordDock.CursorDateTime = cursorTime;
                            SetCursorPosition(cursorTime);
                        }
                    }
                    
                    // Clear drag state
                    _dragStartPoint = null;
                    _dragStartTime = null;
                    RemoveDragRangeHighlight();
                }
                // Handle right mouse button (pan operation or zoom out)
                else if (e.Button == MouseButtons.Right)
                {
                    if (IsGlobalGroupingActive)
                    {
                        _panStartPoint = null;
                        _panStartTime = null;
                        _panOriginalTimeRange = null;
                        _panCurrentTimeRange = null;
                        _isPanning = false;
                        _dragStartPoint = null;
                        _dragStartTime = null;
                        RemoveDragRangeHighlight();
                        return;
                    }

                    if (_panStartPoint.HasValue && _panStartTime.HasValue && _panOriginalTimeRange.HasValue)
                    {
                        // The flag is read before the state is cleared, because the clear below
                        // resets it and it decides whether the release counts as a pan.
                        var wasPanning = _isPanning;
                        
                        // Real-time pan already updated the X-axis during mouse move
                        // No final refresh needed
                        
                        // Update the actual time range but don't modify CutTime
                        if (_isPanning && _panCurrentTimeRange.HasValue)
                        {
                            var (currentStart, currentEnd) = _panCurrentTimeRange.Value;
                            _recordDock.StartDateTime = currentStart;
                            _recordDock.EndDateTime = currentEnd;
                            OnTimeAxisChanged(currentStart, currentEnd);
                        }
                        
                        // Clear pan state
                        _panStartPoint = null;
                        _panStartTime = null;
                        _panOriginalTimeRange = null;
                        _panCurrentTimeRange = null;
                        _isPanning = false;
                        
                        // Skip further processing for pan operations
                        if (wasPanning)
                        {
                            return;
                        }
                    }
                    
                    // If we get here, this was a simple right-click without pan
                    if (IsGlobalGroupingActive) 
                    {
                        _dragStartPoint = null;
                        _dragStartTime = null;
                        RemoveDragRangeHighlight();
                        return;
                    }
                    var mouseCoords = _formsPlot.Plot.GetCoordinates(e.X, e.Y);
                    var zoomTime = DateTime.FromOADate(mouseCoords.X);
                    
                    if ((this.Tag as string) == "EVENT")
                    {
                        // Event charts: resolve clicks on overlapping event markers
                        var clickedEvents = DetectClickedEventMarkers(e.X, e.Y, mouseCoords);
                        
                        if (clickedEvents.Count == 1)
                        {
                            // Single event found - select it
                            var selectedEvent = clickedEvents[0];
                            _recordDock.CursorDateTime = selectedEvent.Time;
                            _recordDock.LogEventSeletedIdx = selectedEvent.Index;
                        }
                        else if (clickedEvents.Count > 1)
                        {
                            // Multiple overlapping events found - show selection menu
                            ShowEventSelectionMenu(clickedEvents, new Point(e.X, e.Y));
                        }
                    }
                    else
                    {
                        // Normal charts: right-click zooms out
                        PerformZoomOut();
                    }
                    
                    // Clear drag state
                    _dragStartPoint = null;
                    _dragStartTime = null;
                    RemoveDragRangeHighlight();
                }
                else
                {
                    // Clear drag state for other buttons
                    _dragStartPoint = null;
                    _dragStartTime = null;
                    RemoveDragRangeHighlight();
                }
                
                // Reset drag state
                _isDragging = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"OnMouseUp error: {ex.Message}");
            }
        }

        #endregion

        #region Mouse Wheel Zoom (ChartDockControl-style)

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // The MouseWheel event is being handled by the ScottPlot control internally
            // We need to redirect it to our parent ChartDockControl's ChartPanel_MouseWheel
            // so wheel zoom only happens when over the time plot area
            
            if (e is HandledMouseEventArgs handledArgs)
            {
                // The wheel event is marked unhandled so the parent panel can still use it.
                handledArgs.Handled = false; // Let the ChartDockControl's ChartPanel handle it
            }
            
            // Instead of calling OnMouseWheel directly, forward the event to our parent
            // so the ChartDockControl.ChartPanel_MouseWheel() can handle it
            if (this.Parent != null)
            {
                // Create a proper MouseEventArgs equivalent that the ChartPanel can understand
                int safeDelta = e.Delta; // Mouse delta values are already within reasonable bounds
                // The wheel delta goes in the high word of wParam and the coordinates are packed
                // as the WM_MOUSEWHEEL message (0x020A) expects: Y in the high word and X in the
                // low 16 bits.
                IntPtr wParam = (IntPtr)(safeDelta << 16); // Avoid checked operator to prevent OverflowException
                IntPtr lParam = (IntPtr)((e.Y << 16) | (e.X & 0xFFFF));
                
                try
                {
                    // Send the wheel message to the parent ChartDockControl  
                    var wheelMessage = Message.Create(this.Parent.Handle, 0x020A, wParam, lParam);
                    // The parent's non-public WndProc is called by reflection so the parent
                    // handles the wheel zoom itself; if it cannot be called the wheel is ignored.
                    this.Parent.GetType().GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(this.Parent, new object[] { wheelMessage });
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Helper Methods for Drag Range Highlighting

        /// <summary>
        /// Updates drag range highlight in real-time during drag operations
        /// </summary>
        private void UpdateDragRangeHighlight(DateTime startTime, DateTime endTime)
        {
            try
            {
                // Remove existing drag range highlight
                RemoveDragRangeHighlight();
                
                // Convert DateTime to OADate (X-axis values)
                var startOADate = startTime.ToOADate();
                var endOADate = endTime.ToOADate();
                
                // Add rectangle highlight for the range
                var span = _formsPlot.Plot.Add.HorizontalSpan(startOADate, endOADate);
                // Eight-digit hex adds an alpha byte, which makes the fill see-through while the
                // border stays solid.
                span.FillColor = ScottPlot.Color.FromHex("#4080FF40"); // Semi-transparent blue
                span.LineColor = ScottPlot.Color.FromHex("#4080FF");
                span.LineWidth = 2;
                _dragRangeHighlight = span;
                
                // Refresh chart to show updated highlight
                _formsPlot.Refresh();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error updating drag range highlight: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the drag range highlight
        /// </summary>
        private void RemoveDragRangeHighlight()
        {
            try
            {
                if (_dragRangeHighlight != null)
                {
                    // The field is set to null after removal, so a second call does nothing and
                    // causes no extra refresh.
                    var plottable = _dragRangeHighlight as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                    _dragRangeHighlight = null;
                    // Refresh chart to show highlight removal
                    _formsPlot.Refresh();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing drag range highlight: {ex.Message}");
            }
        }

        #endregion
    }
}
