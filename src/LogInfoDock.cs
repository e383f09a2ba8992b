/*
 * Fills a read-only two-column grid with facts about the record open in the given RecordDock, and
 * can save the same facts as a JSON file. The constructor collects every item once into _items;
 * the grid rows and the JSON export both read that list, so what is shown and what is saved always
 * match. Each item keeps a raw value for JSON and a formatted text for the grid. The tool strip's
 * only button asks for a file name, starting in the report folder, and writes the JSON there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PQA_PC.Properties;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    /// <summary>
    /// The record's information: session, serial, time span, interval, connection, nominal values and
    /// the meter and event settings of the record's snapshot. The same items can be saved as JSON.
    /// </summary>
    public class LogInfoDock : DockContent
    {
        /// <summary>
        /// Its RecordData must already be loaded when the constructor runs, because AddItems reads
        /// it at once.
        /// </summary>
        private readonly RecordDock _recordDock;
        private readonly DataGridView dataGridView1;
        private readonly ToolStrip toolStrip1;
        // Each item: JSON key, label shown, value saved to JSON, text shown.
        private readonly List<(string Key, string Label, object Value, string Text)> _items = new List<(string, string, object, string)>();

        public LogInfoDock(RecordDock recordDock)
        {
            _recordDock = recordDock;
            CloseButton = false;
            Text = Resources.LogInfoDock_Info;

            toolStrip1 = new ToolStrip { AutoSize = false, Height = 36, ImageScalingSize = new Size(20, 20) };
            var saveButton = helper.AddToolStripButton(toolStrip1, Resources.LogInfoDock_toolStripButton1_Click_Save_Record_Info_to_JSON, toolStripButton1_Click);
            saveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            saveButton.Image = Resources.JSON28;
            saveButton.ImageScaling = ToolStripItemImageScaling.None;
            saveButton.ImageTransparentColor = Color.Magenta;

            dataGridView1 = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                ColumnHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };
            dataGridView1.Columns.Add("Item", "Item");
            dataGridView1.Columns.Add("Value", "Value");

            // Items are read only here, so later changes to the record are neither shown nor saved
            // until a new dock is built.
            AddItems();
            foreach (var item in _items)
                dataGridView1.Rows.Add(item.Label, item.Text);

            // The grid is added first and the tool strip last, so the tool strip docks to its edge
            // first and the filling grid takes the space that is left.
            Controls.Add(dataGridView1);
            Controls.Add(toolStrip1);
        }

        /// <summary>
        /// A repeated key would give two grid rows, but only the last value would remain in the
        /// JSON, since ToJson assigns by key.
        /// </summary>
        private void Add(string key, string label, object value, string text) => _items.Add((key, label, value, text));

        private void AddItems()
        {
            var data = _recordDock.RecordData;
            var info = data.RecInfo;
            var snap = data.RecSnapshot;
            var setting = snap.Setting;
            var ev = snap.Event;

            Add("SessionName", Resources.LogInfoDock_LogInfoDock_text1, info.SessionName, info.SessionName);
            Add("Serial", Resources.LogInfoDock_LogInfoDock_text2, info.DevSerial, info.DevSerial);
            // The JSON gets an object with Start and End, while the grid adds the length in d\d
            // hh:mm:ss form; for example, 1 day 2 h 3 min 4 s shows as "1d 02:03:04".
            Add("TimeSpan", Resources.LogInfoDock_LogInfoDock_text3, new { Start = info.StarTime, End = info.EndTime },
                info.StarTime.ToString("yyyy-MM-dd HH:mm:ss") + " ~ " + info.EndTime.ToString("yyyy-MM-dd HH:mm:ss")
                + " (" + (info.EndTime - info.StarTime).ToString(@"d\d\ hh\:mm\:ss") + ")");
            // JSON keeps the plain number, and only the shown text gets the unit.
            Add("IntervalSec", Resources.LogInfoDock_LogInfoDock_text4, info.IntervalSec, info.IntervalSec + " s");
            Add("Connection", Resources.LogInfoDock_LogInfoDock_text5, info.Conn.GetDescription(), info.Conn.GetDescription());

            Add("NominalVoltage", Resources.Report_ReportWorkerMethod_Nominal_voltage_, setting.VoltNorminal, setting.VoltNorminal + " V");
            Add("NominalFrequency", Resources.Report_ReportWorkerMethod_Nominal_frequency_, setting.FreqMode, setting.FreqMode + " Hz");
            Add("PT", "PT", setting.Pt, setting.Pt.ToString());
            Add("CT", "CT", setting.Ct, setting.Ct.ToString());
            Add("VoltRange", "Volt Range", setting.VoltRange, setting.VoltRange);
            Add("AmpsRange", "Amps Range", setting.AmpsRange, setting.AmpsRange);
            Add("Clamp", Resources.Report_ReportWorkerMethod_Current_clamps_, new { Name = setting.ClampName, Range = setting.ClampRange },
                setting.ClampName + " (" + setting.ClampRange + " A)");

            // Swell, dip and interruption thresholds are percentages of the nominal voltage.
            Add("Swell", "Swell", new { Enabled = ev.SwellEn, Threshold = ev.SwellThreshold }, OnOff(ev.SwellEn) + ", " + ev.SwellThreshold + " %");
            // Dip and interruption thresholds use the same percentage of nominal voltage as swell.
            Add("Dip", "Dip", new { Enabled = ev.DipEn, Threshold = ev.DipThreshold }, OnOff(ev.DipEn) + ", " + ev.DipThreshold + " %");
            Add("Interrupt", "Interrupt", new { Enabled = ev.InterruptEn, Threshold = ev.InterruptThreshold }, OnOff(ev.InterruptEn) + ", " + ev.InterruptThreshold + " %");
            // Inrush and transient thresholds are shown with no unit, as the raw setting values.
            Add("Inrush", "Inrush", new { Enabled = ev.InrushEn, Threshold = ev.InrushThreshold }, OnOff(ev.InrushEn) + ", " + ev.InrushThreshold);
            Add("Transient", "Transient", new { Enabled = ev.TransientEn, Threshold = ev.TransiThresholdt }, OnOff(ev.TransientEn) + ", " + ev.TransiThresholdt);

            Add("FirmwareVersion", Resources.Report_ReportWorkerMethod_Firmware_version_, snap.FwVersion, snap.FwVersion);
            Add("HardwareVersion", "Hardware Version", snap.HwVersion, snap.HwVersion.ToString());
            // Saved as a "major.minor" string, not a number, so a minor part such as 10 is not
            // read as a fraction.
            Add("RecordVersion", "Record Version", info.VerMajor + "." + info.VerMinor, info.VerMajor + "." + info.VerMinor);
            Add("Events", "Events", data.RecEvents.Count, data.RecEvents.Count.ToString());
            Add("Harmonics", "Harmonics", data.IsIncludeHarm, OnOff(data.IsIncludeHarm));
            Add("Interharmonics", "Interharmonics", data.IsIncludeIntHarm, OnOff(data.IsIncludeIntHarm));
        }

        private static string OnOff(bool on) => on ? "On" : "Off";

        /// <summary>
        /// The shown items as one JSON object, keyed by each item's fixed English key.
        /// </summary>
        private string ToJson()
        {
            // Anonymous objects from AddItems become nested JSON objects with their property names
            // as keys.
            var json = new JObject();
            foreach (var item in _items)
                json[item.Key] = item.Value == null ? JValue.CreateNull() : JToken.FromObject(item.Value);
            return json.ToString(Formatting.Indented);
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            // A failure to create the report folder is ignored here; the dialog still opens, and a
            // bad folder shows up only when the file is written.
            try { Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString()); } catch (Exception) { }
            var sfd = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "RecordInfo_" + _recordDock.RecordData.RecInfo.StarTime.ToString("yyMMdd_HHmmss") + ".json",
                Filter = Resources.LogInfoDock_toolStripButton1_Click_json_files____json____json,
                Title = Resources.LogInfoDock_toolStripButton1_Click_Save_Record_Info_to_JSON
            };
            // Cancelling the dialog writes nothing.
            if (sfd.ShowDialog() != DialogResult.OK) return;
            try
            {
                // The JSON is built fresh from _items at save time, in the same order as the grid
                // rows.
                File.WriteAllText(sfd.FileName, ToJson());
            }
            catch (Exception ex)
            {
                // Any write error, such as a denied path or a file held open elsewhere, is shown
                // to the user instead of being thrown.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
