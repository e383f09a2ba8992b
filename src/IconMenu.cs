using System;
using System.Drawing;
using System.Windows.Forms;
using PQA_PC.Properties;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    /// <summary>
    /// Home page: one button per job (chart, snapshot, transfer by USB/Bluetooth/card, report).
    /// Closing only hides it, because MainForm.IconMenu is shown again from the other docks.
    /// </summary>
    public class IconMenu : DockContent
    {
        private FlowLayoutPanel flowLayoutPanel1;

        public IconMenu()
        {
            InitializeComponent();
            HideOnClose = true;

            AddButton(Resources.IconMenu_Chart, Resources.ico_chart, (s, e) => ShowList(Program.MainForm.LogListDock));
            AddButton(Resources.IconMenu_ViewSnapshot, Resources.ico_snapshot, (s, e) => ShowList(Program.MainForm.SnapshotListDock));
            // The transfer row starts on a new line, headed by a label.
            flowLayoutPanel1.SetFlowBreak(AddButton(Resources.IconMenu_Report, Resources.ico_report, (s, e) => CreateReport.Open(Program.MainForm.dockPanel1, Program.MainForm.RecordDock)), true);
            flowLayoutPanel1.Controls.Add(new Label
            {
                Text = Resources.IconMenu_TransferData,
                Image = Resources.ico_transfer_data,
                ImageAlign = ContentAlignment.TopCenter,
                TextAlign = ContentAlignment.BottomCenter,
                Size = new Size(140, 140),
                Margin = new Padding(10)
            });
            AddButton("USB", Resources.ico_conn_usb, (s, e) => ShowRemote("usb"));
            AddButton("Bluetooth", Resources.ico_conn_bt, (s, e) => ShowRemote("bt"));
            AddButton("SD", Resources.ico_conn_sd, (s, e) => ShowRemote("sd"));
            AddButton(Resources.RemoteDock_RemoteDock_실시간, Resources.ico_transfer_data, (s, e) => ShowRealtime());
        }

        private Button AddButton(string text, Image image, EventHandler onClick)
        {
            var button = new Button
            {
                Text = text,
                Image = image,
                TextImageRelation = TextImageRelation.ImageAboveText,
                Size = new Size(140, 140),
                Margin = new Padding(10)
            };
            button.Click += onClick;
            flowLayoutPanel1.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Brings a list dock back to the left edge (it may have been moved to auto-hide).
        /// </summary>
        private static void ShowList(DockContent list)
        {
            list.Show(Program.MainForm.dockPanel1, DockState.DockLeft);
        }

        private static void ShowRemote(string mode)
        {
            new RemoteListDock(mode).Show(Program.MainForm.dockPanel1, DockState.Document);
        }

        /// <summary>
        /// The realtime window (connect, transfer, live meter/harmonics/wave): made once and kept in
        /// MainForm.RemoteDock, where Comm reports the link status; closing only hides it, and its
        /// refresh loop idles while hidden.
        /// </summary>
        private static void ShowRealtime()
        {
            var main = Program.MainForm;
            if (main.RemoteDock == null || main.RemoteDock.IsDisposed)
                main.RemoteDock = new RemoteDock { HideOnClose = true };
            main.RemoteDock.Show(main.dockPanel1, DockState.Document);
        }

        private void InitializeComponent()
        {
            flowLayoutPanel1 = new FlowLayoutPanel();
            SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.Dock = DockStyle.Fill;
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Padding = new Padding(20);
            // 
            // IconMenu
            // 
            ClientSize = new Size(800, 600);
            Controls.Add(flowLayoutPanel1);
            Name = "IconMenu";
            Text = Resources.CreateReport_Home;
            ResumeLayout(false);
        }
    }
}
