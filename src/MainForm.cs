using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    /// <summary>
    /// Main window: one dock panel holding the record and snapshot lists on the left and the home
    /// page, records and snapshots as documents.
    /// </summary>
    public class MainForm : Form
    {
        public DockPanel dockPanel1;
        public Comm comm;
        public FileWatcher fileWatcher;

        public LogListDock LogListDock { get; set; }
        public SnapshotListDock SnapshotListDock { get; set; }
        public RemoteDock RemoteDock { get; set; }
        public RecordDock RecordDock { get; set; }
        public SnapshotDock SnapshotDock { get; set; }
        public IconMenu IconMenu { get; set; }

        /// <param name="recordPath">record to open once the record list has loaded, or ""</param>
        public MainForm(string recordPath)
        {
            // The docks and the comm/file watcher callbacks reach this form through Program.MainForm.
            Program.MainForm = this;
            InitializeComponent();

            comm = new Comm();
            fileWatcher = new FileWatcher();

            LogListDock = new LogListDock(recordPath, true, true);
            SnapshotListDock = new SnapshotListDock(true, true);
            IconMenu = new IconMenu();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The home page goes first so that a record opened by the record list stays in front.
            IconMenu.Show(dockPanel1, DockState.Document);
            SnapshotListDock.Show(dockPanel1, DockState.DockLeft);
            LogListDock.Show(SnapshotListDock.Pane, DockAlignment.Top, 0.5);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            fileWatcher.Dispose();
            comm.Disconnect();
        }

        /// <summary>
        /// Moves the record and snapshot lists to the left auto-hide edge (after a record opens).
        /// Queued, because a record given at start opens while the record list is still being shown,
        /// and that Show would undo the move.
        /// </summary>
        public void ListDockToLeftHide()
        {
            BeginInvoke(new Action(() =>
            {
                LogListDock.DockState = DockState.DockLeftAutoHide;
                SnapshotListDock.DockState = DockState.DockLeftAutoHide;
            }));
        }

        private void InitializeComponent()
        {
            dockPanel1 = new DockPanel();
            SuspendLayout();
            // 
            // dockPanel1
            // 
            dockPanel1.Dock = DockStyle.Fill;
            dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
            dockPanel1.DockLeftPortion = 440;
            dockPanel1.Name = "dockPanel1";
            dockPanel1.Theme = new WeifenLuo.WinFormsUI.Docking.VS2015LightTheme();
            // 
            // MainForm
            // 
            ClientSize = new Size(1280, 800);
            Controls.Add(dockPanel1);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Application.ProductName;
            Load += MainForm_Load;
            FormClosed += MainForm_FormClosed;
            ResumeLayout(false);
        }
    }
}
