using ScottPlot;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PQA_PC
{
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        public class TimeAxisChangedEventArgs : EventArgs
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public TrendPlotControl Source { get; set; }
        }

        /// <summary>
        /// Raised when the user zooms or pans this chart, so the other charts can follow.
        /// </summary>
        public event EventHandler<TimeAxisChangedEventArgs> TimeAxisChanged;

        private void OnTimeAxisChanged(DateTime startTime, DateTime endTime)
        {
            if (_isSyncingTimeAxis) return;
            TimeAxisChanged?.Invoke(this, new TimeAxisChangedEventArgs { StartTime = startTime, EndTime = endTime, Source = this });
        }

        /// <summary>
        /// Shows the given time range on this chart and fits the Y axis to the data inside it.
        /// Charts in grouping mode keep their grouped X axis.
        /// </summary>
        public void SynchronizeTimeAxis(DateTime startTime, DateTime endTime, bool useAnimation, bool updateRecordDock)
        {
            if (_isSyncingTimeAxis) return;
            try
            {
                _isSyncingTimeAxis = true;
                if (updateRecordDock)
                {
                    _recordDock.StartDateTime = startTime;
                    _recordDock.EndDateTime = endTime;
                }
                if (IsGlobalGroupingActive) return;

                _formsPlot.Plot.Axes.SetLimitsX(startTime.ToOADate(), endTime.ToOADate());
                if ((Tag as string) != "EVENT")
                {
                    var range = CalculateVisibleDataYRange();
                    if (range.HasValue)
                    {
                        var (minY, maxY) = range.Value;
                        var padding = Math.Max((maxY - minY) * 0.1, Math.Abs(maxY) * 0.05);
                        _formsPlot.Plot.Axes.SetLimitsY(minY - padding, maxY + padding);
                    }
                    else
                    {
                        _formsPlot.Plot.Axes.AutoScaleY();
                    }
                }
                _formsPlot.Refresh();
            }
            finally
            {
                _isSyncingTimeAxis = false;
            }
        }

        /// <summary>
        /// Zooms out like LogTrend's zoom-out button: a quarter of the span more on each side, within the record.
        /// </summary>
        private void PerformZoomOut()
        {
            var span = (_recordDock.EndDateTime - _recordDock.StartDateTime).TotalSeconds;
            var start = _recordDock.StartDateTime.AddSeconds(span / -4);
            var end = _recordDock.EndDateTime.AddSeconds(span / 4);
            if (start < _recordDock.FullStartDateTime) start = _recordDock.FullStartDateTime;
            if (end > _recordDock.FullEndDateTime) end = _recordDock.FullEndDateTime;
            SynchronizeTimeAxis(start, end, useAnimation: false, updateRecordDock: true);
            OnTimeAxisChanged(start, end);
        }

        /// <summary>
        /// The events whose marker is drawn within a few pixels of the clicked point.
        /// </summary>
        private List<LogEvent> DetectClickedEventMarkers(int x, int y, Coordinates coordinates)
        {
            const float hitRadius = 8f;
            var hits = new List<LogEvent>();
            foreach (var evt in _recordDock.RecordData.RecEvents)
            {
                var pixel = _formsPlot.Plot.GetPixel(new Coordinates(evt.Time.ToOADate(), GetEventYPosition(evt)));
                if (Math.Abs(pixel.X - x) <= hitRadius && Math.Abs(pixel.Y - y) <= hitRadius)
                    hits.Add(evt);
            }
            return hits;
        }

        /// <summary>
        /// Lets the user pick one of several overlapping event markers; the choice selects that event.
        /// </summary>
        private void ShowEventSelectionMenu(List<LogEvent> events, System.Drawing.Point location)
        {
            var menu = new ContextMenuStrip();
            foreach (var evt in events)
            {
                var item = menu.Items.Add($"{evt.Time:yyyy-MM-dd HH:mm:ss.fff}  {evt.Line}  {evt.Type}  {evt.InOut}");
                item.Click += (s, e) =>
                {
                    _recordDock.CursorDateTime = evt.Time;
                    _recordDock.LogEventSeletedIdx = evt.Index;
                };
            }
            menu.Show(_formsPlot, location);
        }
    }
}
