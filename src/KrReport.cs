/*
 * Collects label/value rows from a snapshot's device settings and measured values and, when record
 * data is given, the record span, interval and per-series meter values, then shows them in a
 * read-only two-column grid. Both public constructors go through the private one, which fills
 * _rows before the grid is built, so the grid, Rows and SaveXlsx all share one order. The Excel
 * button saves the same rows to an xlsx file through SaveXlsx and opens it with the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using PQA_PC.Properties;

namespace PQA_PC
{
    /// <summary>
    /// Modal Korean-style report: one grid of label/value rows (snapshot settings and values, and
    /// for a record its span and the meter values of the chosen interval) with an xlsx export.
    /// </summary>
    public class KrReport : Form
    {
        /// <summary>
        /// Values stay typed (float, DateTime, string and others) so the grid can format them as
        /// text through FormatValue while the sheet stores numbers and times as typed cells.
        /// </summary>
        private readonly List<(string Label, object Value)> _rows = new List<(string, object)>();
        private readonly SnapshotData _snapshot;
        private readonly DataGridView _grid;

        /// <summary>
        /// Snapshot only: passing null for the record tuple adds no record rows.
        /// </summary>
        public KrReport(SnapshotData snapshot, bool is3P3W, RecordDock rd)
            : this(snapshot, is3P3W, null, rd)
        {
        }

        /// <summary>
        /// The is3ph flag is passed on as is3P3W, which chooses the voltage rows.
        /// </summary>
        public KrReport(SnapshotData snapshot, bool is3ph, DateTime start, DateTime end, DateTime inpTimeStamp, float[] meterValues, RecordDock rd)
            : this(snapshot, is3ph, (start, end, inpTimeStamp, meterValues), rd)
        {
        }

        /// <summary>
        /// A null rec gives the snapshot rows only; with rec set, rd may still be null, which
        /// leaves out only the interval row.
        /// </summary>
        private KrReport(SnapshotData snapshot, bool is3P3W, (DateTime Start, DateTime End, DateTime Stamp, float[] Values)? rec, RecordDock rd)
        {
            _snapshot = snapshot;
            AddSnapshotRows(snapshot, is3P3W);
            if (rec.HasValue)
            {
                var r = rec.Value;
                _rows.Add(("Record start", r.Start));
                _rows.Add(("Record end", r.End));
                if (rd != null) _rows.Add(("Interval [s]", rd.RecordData.RecInfo.IntervalSec));
                _rows.Add(("Interval of max. total P", r.Stamp));
                // Meter values are indexed by ChartSeries; NaN marks a series the record lacks.
                foreach (var s in Enum.GetValues(typeof(ChartSeries)).Cast<ChartSeries>().Distinct())
                {
                    // Distinct drops enum names sharing one number, so each index adds at most one
                    // row; null Values or an index past its end adds none, e.g. with 10 values a
                    // series numbered 12 is skipped.
                    var i = (int)s;
                    if (r.Values != null && i >= 0 && i < r.Values.Length && !float.IsNaN(r.Values[i]))
                        _rows.Add((ChartUtil.GetEnumDescription(s), r.Values[i]));
                }
            }

            Text = "Report - " + snapshot.SerialNo;
            Width = 520;
            Height = 640;
            StartPosition = FormStartPosition.CenterParent;

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _grid.Columns.Add("Item", "Item");
            _grid.Columns.Add("Value", "Value");
            foreach (var row in _rows)
                _grid.Rows.Add(row.Label, FormatValue(row.Value));

            var buttonSave = new Button { Text = "Excel", Dock = DockStyle.Right, Width = 100 };
            buttonSave.Click += button2_Click;
            var buttonClose = new Button { Text = "Close", Dock = DockStyle.Right, Width = 100, DialogResult = DialogResult.Cancel };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(3) };
            bottom.Controls.Add(buttonSave);
            bottom.Controls.Add(buttonClose);
            CancelButton = buttonClose;

            Controls.Add(_grid);
            Controls.Add(bottom);
        }

        public IReadOnlyList<(string Label, object Value)> Rows => _rows;

        private void AddSnapshotRows(SnapshotData bc, bool is3P3W)
        {
            var st = bc.Setting;
            var v = bc.Value;
            _rows.Add(("Serial No", bc.SerialNo));
            _rows.Add(("FW Version", bc.FwVersion));
            _rows.Add(("HW Version", bc.HwVersion));
            _rows.Add(("Connection", st.ConnModeStr));
            _rows.Add(("Frequency [Hz]", st.FreqMode));
            _rows.Add(("Nominal voltage [V]", st.VoltNorminal));
            _rows.Add(("Volt range", st.VoltRange));
            _rows.Add(("Amps range", st.AmpsRange));
            _rows.Add(("Clamp", st.ClampName));
            _rows.Add(("Clamp range [A]", st.ClampRange));
            _rows.Add(("PT", st.Pt));
            _rows.Add(("CT", st.Ct));

            // Snapshot values follow the settings in a fixed order: time, frequency, voltages,
            // currents, power, unbalance and flicker.
            _rows.Add(("Time", v.Time));
            _rows.Add(("Freq [Hz]", v.Freq));
            // Three-wire modes have no neutral, so only line-to-line voltages are listed.
            var volts = is3P3W
                ? new[] { ("U12", v.U12), ("U23", v.U23), ("U31", v.U31) }
                : new[] { ("U1", v.U1), ("U2", v.U2), ("U3", v.U3), ("U12", v.U12), ("U23", v.U23), ("U31", v.U31) };
            // Each voltage channel adds an RMS and a THDf row: 6 rows in three-wire mode, 12
            // otherwise.
            foreach (var (n, ch) in volts)
            {
                _rows.Add((n + " RMS [V]", ch.Rms));
                _rows.Add((n + " THDf [%]", ch.ThdF));
            }
            // All four current channels, IN included, are listed in every mode.
            foreach (var (n, ch) in new[] { ("I1", v.I1), ("I2", v.I2), ("I3", v.I3), ("IN", v.In) })
            {
                _rows.Add((n + " RMS [A]", ch.Rms));
                _rows.Add((n + " THDf [%]", ch.ThdF));
            }
            // Each of the four power sets adds five rows, 20 in all.
            foreach (var (n, p) in new[] { ("P1", v.P1), ("P2", v.P2), ("P3", v.P3), ("Total", v.PSum) })
            {
                _rows.Add((n + " P [W]", p.P));
                _rows.Add((n + " Q [var]", p.Q));
                _rows.Add((n + " S [VA]", p.S));
                _rows.Add((n + " PF", p.Pf));
                _rows.Add((n + " DPF", p.Dpf));
            }
            _rows.Add(("U unbalance [%]", v.Uunb));
            _rows.Add(("I unbalance [%]", v.Iunb));
            _rows.Add(("Pst U1", v.FlickerPstU1));
            _rows.Add(("Pst U2", v.FlickerPstU2));
            _rows.Add(("Pst U3", v.FlickerPstU3));
            _rows.Add(("Plt U1", v.FlickerPltU1));
            _rows.Add(("Plt U2", v.FlickerPltU2));
            _rows.Add(("Plt U3", v.FlickerPltU3));
        }

        /// <summary>
        /// Floats keep at most three decimals (230.1f gives "230.1", 0.12345f gives "0.123"), times
        /// are cut to seconds, and null becomes an empty string.
        /// </summary>
        private static string FormatValue(object o)
        {
            switch (o)
            {
                case float f: return f.ToString("0.###");
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss");
                default: return o?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Writes the rows to one sheet: numbers and times as typed cells, the rest as text.
        /// </summary>
        public void SaveXlsx(string path)
        {
            // The using block disposes the workbook once SaveAs has written it.
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Report");
                // Row 1 holds the headers, so _rows[i] lands on sheet row i + 2.
                ws.Cell(1, 1).Value = "Item";
                ws.Cell(1, 2).Value = "Value";
                for (var i = 0; i < _rows.Count; i++)
                {
                    ws.Cell(i + 2, 1).Value = _rows[i].Label;
                    var o = _rows[i].Value;
                    var cell = ws.Cell(i + 2, 2);
                    switch (o)
                    {
                        // NaN and infinities have no numeric cell form, so they are kept as their
                        // invariant text, such as "NaN".
                        case float f when float.IsNaN(f) || float.IsInfinity(f): cell.Value = f.ToString(CultureInfo.InvariantCulture); break;
                        // Through the float's shortest text, so 230.1f is stored as 230.1 and not 230.100006.
                        case float f: cell.Value = double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); break;
                        // The display format matches the grid's text down to seconds while the
                        // cell keeps the full DateTime.
                        case DateTime d: cell.Value = d; cell.Style.DateFormat.Format = "yyyy-mm-dd hh:mm:ss"; break;
                        case null: break;
                        default:
                            // Other non-string IConvertible values, such as an integer 60, become
                            // the number 60; strings and anything else are written as text.
                            if (o is IConvertible && !(o is string)) cell.Value = Convert.ToDouble(o);
                            else cell.Value = o.ToString();
                            break;
                    }
                }
                // Widens both columns to their longest content once all rows are in.
                ws.Columns(1, 2).AdjustToContents();
                wb.SaveAs(path);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // A failure to create the report folder is ignored, and the dialog still opens.
                Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
            }
            catch (Exception)
            {
            }

            // The default name is Report_ plus the snapshot time as yyMMdd_HHmmss with an .xlsx
            // extension.
            var sfd = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "Report_" + _snapshot.Value.Time.ToString("yyMMdd_HHmmss") + ".xlsx",
                Filter = Resources.KrReport_button2_Click_Excel_files____xlsx____xlsx,
                FilterIndex = 1
            };
            if (sfd.ShowDialog(this) != DialogResult.OK) return;
            // A false result from helper.SafeDeleteFile returns before anything is written.
            if (!helper.SafeDeleteFile(sfd.FileName)) return;
            SaveXlsx(sfd.FileName);
            // The saved file is opened in its associated program; a failure to open it is ignored,
            // since the file is already written.
            try
            {
                Process.Start(new ProcessStartInfo(sfd.FileName) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
