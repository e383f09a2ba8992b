/*
 * Shows one power-quality snapshot as a docked window with two ScottPlot multiplots: a waveform
 * chart that plots voltage and current samples against time, and a phasor chart that draws each
 * phase as a vector on a scaled circular grid. The constructor and LoadData store the snapshot in
 * _snd and rebuild both charts through the static InitChartWave and InitChartPhasor, which other
 * code can also call on any FormsPlot. In the phasor chart, the grid labels and the vector lengths
 * both come from GetOptimalScale on the same maximum RMS, so every vector lands on the grid's
 * scale. Hovering the phasor chart shows a tooltip with each present channel's RMS and phase, read
 * from _snd at that moment. The toolbar buttons export either chart to PNG.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PQA_PC.Properties;
using ScottPlot.WinForms;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC {
  public class SnapshotWave : DockContent {
    /// <summary>
    /// Current snapshot, shared by both chart builders and the tooltip handler; replaced by
    /// LoadData.
    /// </summary>
    private SnapshotData _snd;
    private readonly CustomizedToolTip _myToolTip = new CustomizedToolTip();
    /// <summary>
    /// Last mouse point handled by the tooltip; Point.Empty means none yet, or the pointer has left
    /// the chart.
    /// </summary>
    private Point prevPosition;
    private IContainer components;
    public FormsPlot chart;
    private SplitContainer splitContainer1;
    private FormsPlot chart1;
    private ToolStrip toolStrip2;
    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButton1;
    private ToolStripButton toolStripButton2;
    private ToolStripButton toolStripButton3;

    public SnapshotWave(SnapshotData sd) {
      _snd = sd;
      // The controls must be created here before the Init calls below draw into chart and chart1.
      InitializeComponent();
      CloseButton = false;
      Text = Resources.SnapshotWave_SnapshotWave_Wave____Phasor;
      // Both charts start with titles on.
      InitChartWave(chart, _snd, true);
      InitChartPhasor(chart1, _snd, true);

      GuiUtil.TooltipInitHelper(_myToolTip, 260, 140);
      // The tooltip is attached only to the phasor chart; the wave chart gets no hover text.
      chart1.MouseMove += chart1_MouseMove;
      chart1.MouseLeave += chart_MouseLeave;
      toolStripButton3.Visible = false;
    }

    public void LoadData(SnapshotData sd) {
      _snd = sd;
      InitChartPhasor(chart1, _snd, true);
      InitChartWave(chart, _snd, true);
    }

    public static void InitChartWave(FormsPlot c, SnapshotData snd, bool title) {
      // Removes the plottables from the existing subplots so a redraw does not stack series on top
      // of older ones.
      foreach (var p in ScottPlot.IMultiplotExtensions.GetPlots(c.Multiplot)) p.Clear();
      var setting = snd.Setting;
      var timeS = new List<float>();
      var i = 0;
      // Builds one time value per sample of channel 0, so the x axis length follows Wave[0];
      // sample i maps to i*1000/11718.75, e.g. sample 100 maps to about 8.53.
      foreach (var pt in snd.Wave[0]) {
        timeS.Add(i * 1000.0f / 11718.75f);
        i++;
      }

      // The code below uses only subplot 0 for voltage and subplot 1 for current.
      ScottPlot.IMultiplotExtensions.AddPlots(c.Multiplot, 2);
      // Index order is shared by names, dnames and colors, and matches the channel order of
      // snd.Wave.
      var names = new[] { "UN", "U1", "U2", "U3", "IN", "I1", "I2", "I3" };
      var dnames = new[] {
          MeterCh.UN, MeterCh.U1, MeterCh.U2, MeterCh.U3,
          MeterCh.IN, MeterCh.I1, MeterCh.I2, MeterCh.I3
      };
      // In the two 3P3W modes, the three voltage slots show line-to-line channels instead of phase
      // channels.
      if (setting.ConnMode == ConnMode._3P3W ||
       setting.ConnMode == ConnMode._3P3W2M) {
        dnames[1] = MeterCh.U12;
        dnames[2] = MeterCh.U23;
        dnames[3] = MeterCh.U31;
        names[1] = "U12";
        names[2] = "U23";
        names[3] = "U31";
      }

      var colors = new[] {
          Color.Gray, Color.Black, Color.Red, Color.Blue,
          Color.Gray, Color.Black, Color.Red, Color.Blue
      };

      var voltagePlot = ScottPlot.IMultiplotExtensions.GetPlot(c.Multiplot, 0);
      var currentPlot = ScottPlot.IMultiplotExtensions.GetPlot(c.Multiplot, 1);

      // Starts at 1, so channel 0 (UN) is never plotted; IN (index 4) is also skipped in the 3P3W
      // modes.
      for (var j = 1; j < 8; j++) {
        if ((j == 4) &&
         (snd.Setting.ConnMode == ConnMode._3P3W ||
          snd.Setting.ConnMode == ConnMode._3P3W2M))
          continue;

        var timev = new List<float>();
        // Rounds samples to the GUI resolution's power of ten. Indexes below 4 use the voltage
        // resolution, the rest use the current resolution. A resolution of 0.01 gives vv = -2, so
        // samples round to 2 decimals. A resolution of 10 gives vv = 1, so samples round to the
        // nearest 10. The int cast truncates toward zero, so 0.05 (log10 about -1.3) gives 1
        // decimal.
        var vv = (int)Math.Log10(Value.ValueGuiResolution(
         j < 4 ? ChartSeries.VoltPri : ChartSeries.AmpsPri, setting, true));
        if (vv <= 0) {
          foreach (var pt in snd.Wave[j]) timev.Add((float)Math.Round(pt, vv * -1));
        }
        else {
          foreach (var pt in snd.Wave[j]) {
            timev.Add((float)(Math.Round(pt / Math.Pow(10, vv), 0) *
             Math.Pow(10, vv)));
          }
        }

        var xs = timeS.ToArray().Select(t => (double)t).ToArray();
        var ys = timev.ToArray().Select(v => (double)v).ToArray();
        // Voltage channels other than UN go to the upper plot. IN and I1..I3 go to the current
        // plot.
        var targetPlot = (names[j].StartsWith("U") && !names[j].StartsWith("UN"))
         ? voltagePlot
         : currentPlot;

        // Channels the connection mode does not have get no series and no legend entry.
        if (Value.IsExistCh(setting.ConnMode, dnames[j])) {
          var scatter = targetPlot.Add.Scatter(xs, ys);
          scatter.LegendText = names[j];
          scatter.LineWidth = 2;
          scatter.Color = ScottPlot.Color.FromColor(colors[j]);
          scatter.MarkerSize = 0;
          scatter.Smooth = false;
        }
      }

      if (title) {
        voltagePlot.Title("U");
        currentPlot.Title("I");
      }

      voltagePlot.ShowLegend();
      // Autoscale first sets the y ranges. The x limits set next then override x so the trace
      // spans exactly from the first sample to the last, with no margin.
      voltagePlot.Axes.AutoScale(); currentPlot.ShowLegend();
      currentPlot.Axes.AutoScale();
      if (timeS.Count > 0) {
        var x1 = timeS[0];
        var x2 = timeS[timeS.Count - 1];
        voltagePlot.Axes.SetLimitsX(x1, x2);
        currentPlot.Axes.SetLimitsX(x1, x2);
      }

      // Both subplots get the same fixed padding, so their data areas stay the same size whatever
      // their tick labels' width.
      var padding = new ScottPlot.PixelPadding(60, 20, 40, 5);
      voltagePlot.Layout.Fixed(padding);
      currentPlot.Layout.Fixed(padding);
      c.Refresh();
    }

    public static void InitChartPhasor(FormsPlot c, SnapshotData snd, bool title) {
      // As in InitChartWave, clears existing subplots before redrawing.
      foreach (var p in ScottPlot.IMultiplotExtensions.GetPlots(c.Multiplot)) p.Clear();
      var setting = snd.Setting;

      // Slots 0–2 are voltages and 3–5 are currents; they supply the legend text for
      // AddPhasorVector.
      string[] channelNames = new[] { "U1", "U2", "U3", "I1", "I2", "I3" };
      MeterCh[] meterChannels = new[] {
          MeterCh.U1, MeterCh.U2, MeterCh.U3,
          MeterCh.I1, MeterCh.I2, MeterCh.I3
      };

      if (setting.ConnMode == ConnMode._3P3W ||
       setting.ConnMode == ConnMode._3P3W2M) {
        meterChannels[0] = MeterCh.U12;
        meterChannels[1] = MeterCh.U23;
        meterChannels[2] = MeterCh.U31;
        channelNames[0] = "U12";
        channelNames[1] = "U23";
        channelNames[2] = "U31";
      }

      ScottPlot.IMultiplotExtensions.AddPlots(c.Multiplot, 2);
      var voltagePlot = ScottPlot.IMultiplotExtensions.GetPlot(c.Multiplot, 0);
      var currentPlot = ScottPlot.IMultiplotExtensions.GetPlot(c.Multiplot, 1);

      if (title) {
        // The axes are hidden, so titles are drawn as bold text in data coordinates near the
        // upper-left, inside the ±1.3 view.
        var uTitle = voltagePlot.Add.Text("U", -1.2, 1.0);
        uTitle.LabelAlignment = ScottPlot.Alignment.MiddleLeft;
        uTitle.LabelFontSize = 14;
        uTitle.LabelFontColor = ScottPlot.Color.FromHex("#000000");
        uTitle.LabelBold = true;


        var iTitle = currentPlot.Add.Text("I", -1.2, 1.0);
        iTitle.LabelAlignment = ScottPlot.Alignment.MiddleLeft;
        iTitle.LabelFontSize = 14;
        iTitle.LabelFontColor = ScottPlot.Color.FromHex("#000000");
        iTitle.LabelBold = true;

      }

      float maxVoltage = 0;
      float maxCurrent = 0;

      // Takes the largest RMS among the three voltages that are drawn. This maximum sets both the
      // grid labels and the vector scale, so the longest vector reaches at most the outer ring.
      if (snd.Setting.ConnMode == ConnMode._3P3W ||
       snd.Setting.ConnMode == ConnMode._3P3W2M) {
        maxVoltage = Math.Max(Math.Max(snd.Value.U12.Rms, snd.Value.U23.Rms),
         snd.Value.U31.Rms);
      }
      else {
        maxVoltage = Math.Max(Math.Max(snd.Value.U1.Rms, snd.Value.U2.Rms),
         snd.Value.U3.Rms);
      }
      // Current phasors always use I1..I3, whatever the connection mode.
      maxCurrent = Math.Max(Math.Max(snd.Value.I1.Rms, snd.Value.I2.Rms),
       snd.Value.I3.Rms);

      // Draws each grid before its vectors, so the vectors are added after the rings and spokes.
      SetupPhasorAxes(voltagePlot, maxVoltage);
      SetupPhasorAxes(currentPlot, maxCurrent);

      // Black, red and blue per phase, the same colors the wave chart uses for channels 1–3.
      Color[] voltageColors = new[] {
          Color.Black, Color.Red, Color.Blue};

      if (snd.Setting.ConnMode == ConnMode._3P3W ||
       snd.Setting.ConnMode == ConnMode._3P3W2M) {
        AddPhasorVector(voltagePlot, snd.Value.U12.Rms, snd.Value.U12.Phase,
         channelNames[0], voltageColors[0], maxVoltage);
        AddPhasorVector(voltagePlot, snd.Value.U23.Rms, snd.Value.U23.Phase,
         channelNames[1], voltageColors[1], maxVoltage);
        AddPhasorVector(voltagePlot, snd.Value.U31.Rms, snd.Value.U31.Phase,
         channelNames[2], voltageColors[2], maxVoltage);
      }
      else {
        AddPhasorVector(voltagePlot, snd.Value.U1.Rms, snd.Value.U1.Phase,
         channelNames[0], voltageColors[0], maxVoltage);
        AddPhasorVector(voltagePlot, snd.Value.U2.Rms, snd.Value.U2.Phase,
         channelNames[1], voltageColors[1], maxVoltage);
        AddPhasorVector(voltagePlot, snd.Value.U3.Rms, snd.Value.U3.Phase,
         channelNames[2], voltageColors[2], maxVoltage);
      }

      Color[] currentColors = new[] {
          Color.Black, Color.Red, Color.Blue};

      AddPhasorVector(currentPlot, snd.Value.I1.Rms, snd.Value.I1.Phase,
       channelNames[3], currentColors[0], maxCurrent);
      AddPhasorVector(currentPlot, snd.Value.I2.Rms, snd.Value.I2.Phase,
       channelNames[4], currentColors[1], maxCurrent);
      AddPhasorVector(currentPlot, snd.Value.I3.Rms, snd.Value.I3.Phase,
       channelNames[5], currentColors[2], maxCurrent);


      SetPhasorVisibility(voltagePlot, currentPlot, setting, meterChannels);

      voltagePlot.ShowLegend();
      currentPlot.ShowLegend();

      var padding = new ScottPlot.PixelPadding(60, 20, 40, 5);
      voltagePlot.Layout.Fixed(padding);
      currentPlot.Layout.Fixed(padding);

      c.Refresh();
    }

    private static void SetupPhasorAxes(ScottPlot.Plot plot, float maxMagnitude) {
      // Fixed ±1.3 limits leave room outside the unit circle for the 1.05 angle labels.
      // SquareUnits keeps the rings round when the control is not square.
      plot.Axes.SetLimitsX(-1.3, 1.3);
      plot.Axes.SetLimitsY(-1.3, 1.3);
      plot.Axes.SquareUnits();

      // All four axes and the default grid are hidden, because the polar grid drawn below replaces
      // them.
      plot.Axes.Bottom.IsVisible = false;
      plot.Axes.Top.IsVisible = false;
      plot.Axes.Left.IsVisible = false;
      plot.Axes.Right.IsVisible = false;

      plot.Grid.IsVisible = false;

      AddPhasorBorder(plot);
      AddCircularGrid(plot, maxMagnitude);
    }

    private static void AddPhasorBorder(ScottPlot.Plot plot) {
      // Frame around the phasor area; the fill color is fully transparent, so only its outline
      // shows.
      var border = plot.Add.Rectangle(-1.3, 1.3, -1.11, 1.11);
      border.FillStyle.Color = ScottPlot.Color.FromHex("#00000000");
      border.LineStyle.Color = ScottPlot.Color.FromHex("#000000");
      border.LineStyle.Width = 1;
    }

    private static void AddCircularGrid(ScottPlot.Plot plot, float maxMagnitude) {
      int numCircles = 5;
      // Five evenly spaced rings up to radius 1.0, the radius that the optimal scale value maps
      // to.
      var radii = new double[] { 0.2, 0.4, 0.6, 0.8, 1.0 };

      for (int i = 0; i < numCircles; i++) {
        var r = radii[i];
        var circle = plot.Add.Circle(0, 0, r);
        circle.FillStyle.Color = ScottPlot.Color.FromHex(("#00000000"));
        circle.LineStyle.Color = ScottPlot.Color.FromHex($"#C0C0C0");
        circle.LineStyle.Width = 1;
        circle.LineStyle.Pattern = ScottPlot.LinePattern.Solid;
      }

      // Twelve spokes from the center, one every 30° from 0° to 330°, each ending on the outer
      // ring.
      for (int angle = 0; angle < 360; angle += 30) {
        var theta = angle * Math.PI / 180.0;
        var x1 = Math.Cos(theta) * 1.0;
        var y1 = Math.Sin(theta) * 1.0;

        var line = plot.Add.Line(0, 0, x1, y1);
        line.Color = ScottPlot.Color.FromHex("#C0C0C0");
        line.LineWidth = 1;
      }

      // Angle labels sit just outside the outer ring at radius 1.05, at the same 30° steps as the
      // spokes.
      for (int angle = 0; angle < 360; angle += 30) {
        var theta = angle * Math.PI / 180.0;
        var x = Math.Cos(theta) * 1.05;
        var y = Math.Sin(theta) * 1.05;

        var tickLabel = plot.Add.Text($"{angle}°", x, y);
        tickLabel.LabelFontSize = 10;
        tickLabel.LabelFontColor = ScottPlot.Color.FromHex("#404040");
        tickLabel.LabelAlignment = ScottPlot.Alignment.MiddleCenter;
      }

      // Ring values are labeled only when there is a positive maximum; with all RMS values zero
      // the rings stay unlabeled.
      if (maxMagnitude > 0) {
        var scale = GetOptimalScale(maxMagnitude);
        for (int i = 0; i < numCircles; i++) {
          // Ring i shows scale*(i+1)/5. For a scale of 500 the rings read 100, 200, 300, 400, 500,
          // placed just above the 0° spoke.
          var magnitude = scale * (i + 1) / numCircles;
          var label = FormatScaleLabel(magnitude);

          var text = plot.Add.Text(label, radii[i], 0.05);
          text.LabelFontSize = 9;
          text.LabelFontColor = ScottPlot.Color.FromHex("#606060");
          text.LabelAlignment = ScottPlot.Alignment.LowerCenter;
        }
      }
    }

    /// <summary>
    /// Rounds a value up to the next 1, 2 or 5 times a power of ten, so the result is at least
    /// maxValue. For 230: exponent 2, normalized 2.3, scale 5, result 500. For 0.7: exponent -1,
    /// normalized 7, scale 10, result 1. A non-positive value returns 1.
    /// </summary>
    private static float GetOptimalScale(float maxValue) {
      if (maxValue <= 0) return 1;

      var exponent = (int)Math.Floor(Math.Log10(maxValue));
      var normalized = maxValue / Math.Pow(10, exponent);

      float scale;
      if (normalized <= 1) scale = 1;
      else if (normalized <= 2) scale = 2;
      else if (normalized <= 5) scale = 5;
      else scale = 10;

      return scale * (float)Math.Pow(10, exponent);
    }

    /// <summary>
    /// Picks decimals by size, so small ring values stay readable. Values of 1000 and up are shown
    /// in thousands with a "k" and no decimals (e.g. 2000 gives "2k"), 10 to 999 with none, and
    /// each step below 1 adds a decimal. The decimal separator follows the current culture.
    /// </summary>
    private static string FormatScaleLabel(float value) {
      if (value >= 1000) return (value / 1000).ToString("F0") + "k";
      if (value >= 100) return value.ToString("F0");
      if (value >= 10) return value.ToString("F0");
      if (value >= 1) return value.ToString("F1");
      if (value >= 0.1) return value.ToString("F2");
      if (value >= 0.01) return value.ToString("F3");
      if (value >= 0.001) return value.ToString("F4");
      return value.ToString("F5");
    }

    private static void AddPhasorVector(ScottPlot.Plot plot, float magnitude,
     float phase, string label, Color color, float maxMagnitude) {
      // A zero magnitude or zero scale draws nothing, so that channel also gets no legend entry.
      if (magnitude == 0 || maxMagnitude == 0) return;

      // Phase is taken in degrees and measured counter-clockwise from the positive x axis (0°
      // points right).
      var phaseRad = phase * Math.PI / 180.0;

      var scale = GetOptimalScale(maxMagnitude);
      // Dividing by the same optimal scale as the ring labels keeps lengths consistent with the
      // grid. For example, 230 against a 500 scale gives length 0.46, just under the 0.6 ring
      // labeled 300.
      var normalizedMag = magnitude / scale;

      var x = normalizedMag * Math.Cos(phaseRad);
      var y = normalizedMag * Math.Sin(phaseRad);

      var line = plot.Add.Line(0, 0, x, y);
      line.Color = ScottPlot.Color.FromColor(color);
      line.LineWidth = 3;
      line.LegendText = label;

      // A filled dot marks the tip; its line width of 0 keeps it a single marker.
      var marker = plot.Add.Scatter(new double[] { x }, new double[] { y });
      marker.Color = ScottPlot.Color.FromColor(color);
      marker.MarkerSize = 8;
      marker.LineWidth = 0;
      marker.MarkerShape = ScottPlot.MarkerShape.FilledCircle;

      // Each drawn vector also adds a small black center dot, all at the origin.
      var origin = plot.Add.Scatter(new double[] { 0 }, new double[] { 0 });
      origin.Color = ScottPlot.Color.FromHex("#000000");
      origin.MarkerSize = 3;
      origin.LineWidth = 0;
      origin.MarkerShape = ScottPlot.MarkerShape.FilledCircle;
    }

    private static void SetPhasorVisibility(ScottPlot.Plot voltagePlot,
     ScottPlot.Plot currentPlot, MeterSetting s, MeterCh[] chs) {
    }

    private void chart_Resize(object sender, EventArgs e) {
      chart.Refresh();
    }

    private void splitContainer1_Resize(object sender, EventArgs e) {
      // Works out to Height/2 + 65; for a height of 800 the splitter goes to 465.
      var sh = Height / 2 + 150 - 65 - 20;
      // Only applies the distance when it respects both panels' minimum sizes; out-of-range values
      // are skipped, leaving the splitter where it was.
      if (sh >= splitContainer1.Panel1MinSize &&
       sh <= splitContainer1.Width - splitContainer1.Panel2MinSize)
        splitContainer1.SplitterDistance = sh;
    }

    private void chart1_Resize(object sender, EventArgs e) {
      chart1.Refresh();
    }

    private void chart1_MouseMove(object sender, MouseEventArgs e) {
      var position = e.Location;
      // Ignores repeated events at the same point, so the tooltip is not rebuilt without movement.
      if (!prevPosition.IsEmpty && position == prevPosition) return;

      // A point outside the control hides the tooltip and resets prevPosition. The next move back
      // inside then rebuilds the tooltip even at the same coordinates.
      if (position.X < 0 || position.Y < 0 ||
          position.X >= chart1.Width || position.Y >= chart1.Height) {
        _myToolTip?.RemoveAll();
        _myToolTip?.Hide(chart1);
        prevPosition = Point.Empty;
        return;
      }

      _myToolTip?.RemoveAll();
      prevPosition = position;

      try {
        // The text does not depend on where the pointer is. It lists every present channel's RMS
        // and phase, and is rebuilt from _snd on each move.
        string tooltipText = "";

        // Voltage lines follow the same mode split as the phasor chart: line-to-line in 3P3W
        // modes, phase channels otherwise.
        if (_snd.Setting.ConnMode == ConnMode._3P3W ||
            _snd.Setting.ConnMode == ConnMode._3P3W2M) {
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U12)) {
            tooltipText +=
             $"U12 : {Value.PrintVoltVal(_snd.Value.U12.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U12.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U23)) {
            tooltipText +=
             $"U23 : {Value.PrintVoltVal(_snd.Value.U23.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U23.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U31)) {
            tooltipText +=
             $"U31 : {Value.PrintVoltVal(_snd.Value.U31.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U31.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
        }
        else {
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U1)) {
            tooltipText +=
             $"U1  : {Value.PrintVoltVal(_snd.Value.U1.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U1.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U2)) {
            tooltipText +=
             $"U2  : {Value.PrintVoltVal(_snd.Value.U2.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U2.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
          if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.U3)) {
            tooltipText +=
             $"U3  : {Value.PrintVoltVal(_snd.Value.U3.Rms, _snd.Setting, true)}V   " +
             $"{_snd.Value.U3.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
          }
        }

        if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.I1)) {
          tooltipText +=
           $"I1  : {Value.PrintAmpsVal(_snd.Value.I1.Rms, _snd.Setting, true)}A   " +
           $"{_snd.Value.I1.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
        }
        if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.I2)) {
          tooltipText +=
           $"I2  : {Value.PrintAmpsVal(_snd.Value.I2.Rms, _snd.Setting, true)}A   " +
           $"{_snd.Value.I2.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
        }
        if (Value.IsExistCh(_snd.Setting.ConnMode, MeterCh.I3)) {
          tooltipText +=
           $"I3  : {Value.PrintAmpsVal(_snd.Value.I3.Rms, _snd.Setting, true)}A   " +
           $"{_snd.Value.I3.Phase.ToString("+000.00;-000.00; 000.00")}°\r\n";
        }

        // Nothing is shown if no channel exists for the mode.
        if (!string.IsNullOrEmpty(tooltipText)) {
          // Placed 15 pixels below the pointer so the tooltip does not sit under the cursor.
          _myToolTip.Show(tooltipText, chart1, position.X, position.Y + 15);
        }
      }
      catch {
        // Any failure while formatting values hides the tooltip instead of letting the exception
        // leave the event handler.
        _myToolTip?.Hide(chart1);
      }
    }

    private void chart_MouseLeave(object sender, EventArgs e) {
      // Wired to the mouse-leave of both charts.
      _myToolTip.RemoveAll();
    }

    private void SaveScottPlotChart(FormsPlot chart,
     string defaultFileName, string dialogTitle, int w, int h) {
      try {
        // Makes sure the report folder exists before using it as the dialog's start folder; a
        // failure here is ignored.
        try { Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString()); }
        catch (Exception) { }

        var saveFileDialog = new SaveFileDialog
        {
          InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
          FileName = defaultFileName,
          Filter = Resources.GuiUtil_SaveControlImage2_PNG_files____png____png,
          FilterIndex = 1,
          Title = dialogTitle
        };

        // Cancelling the dialog saves nothing.
        if (saveFileDialog.ShowDialog() != DialogResult.OK) return;

        var selectedFilePath = saveFileDialog.FileName;
        // Renders the whole multiplot, both subplots, at the given pixel size, not at the
        // on-screen size.
        ScottPlot.IMultiplotExtensions.SavePng(chart.Multiplot, selectedFilePath, w, h);

        // Opens the saved file with the shell's default program; if that fails, the file stays
        // saved and nothing is reported.
        try { Process.Start(new ProcessStartInfo(selectedFilePath) { UseShellExecute = true }); }
        catch { }
      }
      catch (Exception ex) {
        // Any other error, such as from the dialog or the PNG write, is only written to the
        // console.
        Console.WriteLine($"이미지 저장 오류: {ex.Message}");
      }
    }

    private void toolStripButton1_Click(object sender, EventArgs e) {
      // The phasor image is saved at the control's current size. The file name carries the
      // snapshot time as yyMMdd_HHmmss.
      SaveScottPlotChart(chart1, "Phasor_Chart_" +
       _snd.Value.Time.ToString("yyMMdd_HHmmss") + ".png", "Save Phasor Chart",
       chart1.Width, chart1.Height);
    }

    private void toolStripButton2_Click(object sender, EventArgs e) {
      // The wave image is always saved at 1920×1080, whatever the window size.
      SaveScottPlotChart(chart, "Wave_Chart_" +
       _snd.Value.Time.ToString("yyMMdd_HHmmss") + ".png", "Save Wave Chart",
       1920, 1080);
    }

    private void toolStripButton3_Click(object sender, EventArgs e) {
      Program.MainForm.IconMenu.Show(Program.MainForm.dockPanel1, DockState.Document);
      Program.MainForm.SnapshotDock.DockHandler.DockPanel = null;
      Program.MainForm.SnapshotDock.Close();
      Program.MainForm.SnapshotDock = null;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Builds the layout: splitContainer1's first panel holds the phasor chart with its save
    /// button, and the second holds the wave chart with its save and home buttons. Sizes and
    /// positions come from the form's resources. The layout is suspended while controls are added
    /// and resumed at the end.
    /// </summary>
    private void InitializeComponent() {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(SnapshotWave));
      this.chart = new ScottPlot.WinForms.FormsPlot();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.chart1 = new ScottPlot.WinForms.FormsPlot();
      this.toolStrip2 = new System.Windows.Forms.ToolStrip();
      this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.toolStrip2.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      resources.ApplyResources(this.chart, "chart");
      this.chart.Name = "chart";
      this.chart.DisplayScale = 1F;
      this.chart.MouseLeave += new System.EventHandler(this.chart_MouseLeave);
      this.chart.Resize += new System.EventHandler(this.chart_Resize);
      resources.ApplyResources(this.splitContainer1, "splitContainer1");
      this.splitContainer1.Name = "splitContainer1";
      resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
      this.splitContainer1.Panel1.Controls.Add(this.chart1);
      this.splitContainer1.Panel1.Controls.Add(this.toolStrip2);
      resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
      this.splitContainer1.Panel2.Controls.Add(this.chart);
      this.splitContainer1.Panel2.Controls.Add(this.toolStrip1);
      this.splitContainer1.Resize += new System.EventHandler(this.splitContainer1_Resize);
      resources.ApplyResources(this.chart1, "chart1");
      this.chart1.Name = "chart1";
      this.chart1.DisplayScale = 1F;
      this.chart1.Resize += new System.EventHandler(this.chart1_Resize);
      resources.ApplyResources(this.toolStrip2, "toolStrip2");
      this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1});
      this.toolStrip2.Name = "toolStrip2";
      resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
      this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton1.Image = global::PQA_PC.Properties.Resources.PNG28;
      this.toolStripButton1.Name = "toolStripButton1";
      this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
      resources.ApplyResources(this.toolStrip1, "toolStrip1");
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton3});
      this.toolStrip1.Name = "toolStrip1";
      resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
      this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton2.Image = global::PQA_PC.Properties.Resources.PNG28;
      this.toolStripButton2.Name = "toolStripButton2";
      this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
      resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
      this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton3.Image = global::PQA_PC.Properties.Resources.HOME28;
      this.toolStripButton3.Name = "toolStripButton3";
      this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.splitContainer1);
      this.Name = "SnapshotWave";
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.toolStrip2.ResumeLayout(false);
      this.toolStrip2.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion
  }
}
