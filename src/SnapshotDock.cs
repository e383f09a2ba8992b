/*
 * Hosts one snapshot in a docking window. A constructor loads SnapshotData either from a record's
 * database or from bif and bin files. The Load handler then opens meter, harmonics and waveform
 * tabs, plus a screen tab when a bitmap exists, all sharing the same Bc. Closing tears the tabs
 * down and clears the main form's reference.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    public class SnapshotDock : DockContent
    {
        private readonly string _bifPath;
        private readonly string _binPath;
        private string _bmpPath;
        public SnapshotData Bc { get; private set; }
        private IContainer components;
        private DockPanel dockPanel1;

        private float _capacity = 100;

        /// <summary>
        /// Uses the record's snapshot and reads waveform and harmonic data from the LiteDB file
        /// storage entry bin, with the database opened read-only. InitializeComponent runs only
        /// when that read returns 0, so on failure the form has no controls and no Load or
        /// FormClosing handlers.
        /// </summary>
        public SnapshotDock(RecordData recordData)
        {
            _bmpPath = "";
            Bc = recordData.RecSnapshot;

            if (Bc == null) return;

            using (LiteDB.LiteDatabase ldb = new LiteDB.LiteDatabase("Filename=" + recordData.DbPath + ";ReadOnly=true"))
            {
                using (LiteDB.LiteFileStream<string> stream = ldb.FileStorage.OpenRead("bin"))
                    if (Snapshot.ReadSnapshotBin(stream, Bc) != 0)
                        return;
            }

            InitializeComponent();
        }

        public SnapshotDock(string binPath, string bmpPath, string bifPath)
        {
            _binPath = binPath;
            _bmpPath = bmpPath;
            _bifPath = bifPath;

            // The bif is read first so that ReadSnapshotBin can scale samples by its calc ratios;
            // either failure returns before InitializeComponent.
            Bc = Snapshot.ReadSnapshotBif(_bifPath);

            if (Bc == null)
                return;

            if (Snapshot.ReadSnapshotBin(_binPath, Bc) != 0)
                return;

            InitializeComponent();
        }

        private void SnapshotDock_Load(object sender, EventArgs e)
        {
            Text = Properties.Resources.SnapshotDock_SnapshotDock_Load_Snapshot_ + " " + Bc.Value.Time.ToString("yy-MM-dd HH:mm:ss") + " (" + Bc.SerialNo + ")";
            TabText = Properties.Resources.SnapshotDock_SnapshotDock_Load_Snapshot_ + " " + Bc.Value.Time.ToString("yy-MM-dd HH:mm:ss") + " (" + Bc.SerialNo + ")";

            // The report button shows only under the ko-KR culture.
            toolStripButton1.Visible = Equals(System.Threading.Thread.CurrentThread.CurrentCulture, new System.Globalization.CultureInfo("ko-KR"));

            // Single-phase modes hide the whole toolbar, report button included.
            if (Bc.Setting.ConnMode == ConnMode._1P2W || Bc.Setting.ConnMode == ConnMode._1P3W)
            {
                toolStrip1.Visible = false;
            }

            SnapshotMeter meter = new SnapshotMeter(Bc);
            meter.Show(dockPanel1, DockState.Document);

            SnapshotHarmonics harm = new SnapshotHarmonics(Bc);
            harm.Show(dockPanel1, DockState.Document);

            SnapshotWave wave = new SnapshotWave(Bc);
            wave.Show(dockPanel1, DockState.Document);

            // The screen tab needs a non-empty path to an existing bitmap; the record constructor
            // leaves _bmpPath empty, so it gets none.
            if (!string.IsNullOrEmpty(_bmpPath))
            {
                if (File.Exists(_bmpPath))
                {
                    SnapshotScreen scr = new SnapshotScreen(Bc, _bmpPath);
                    scr.Show(dockPanel1, DockState.Document);
                }
            }
        }

        private void toolStripButton1_Click(object sender, System.EventArgs e)
        {
            // The second argument is true only for the 3P3W and 3P3W2M modes.
            KrReport rep = new KrReport(Bc, (Bc.Setting.ConnMode == ConnMode._3P3W || Bc.Setting.ConnMode == ConnMode._3P3W2M), null);
            rep.ShowDialog();
        }

        private void SnapshotDock_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes docked contents from the last index down, since a close can remove an entry
            // from Contents, with a 100 ms wait between closes.
            for (var i = dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                dockPanel1.Contents[i].DockHandler.Close();
                Thread.Sleep(100);
            }

            Program.MainForm.SnapshotDock = null;
        }

        #region Disposed

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            if (!IsDisposed)
                base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnapshotDock));
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.dockPanel1.Theme = new WeifenLuo.WinFormsUI.Docking.VS2015LightTheme();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dockPanel1
            // 
            resources.ApplyResources(this.dockPanel1, "dockPanel1");
            this.dockPanel1.ActiveAutoHideContent = null;
            this.dockPanel1.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
            this.dockPanel1.Name = "dockPanel1";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripSeparator1});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::PQA_PC.Properties.Resources.pq_report;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // SnapshotDock
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dockPanel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SnapshotDock";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SnapshotDock_FormClosing);
            this.Load += new System.EventHandler(this.SnapshotDock_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator1;

        #endregion
    }
}
