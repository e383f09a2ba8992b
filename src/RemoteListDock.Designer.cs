using System.Drawing;
using System.Windows.Forms;

namespace PQA_PC
{
    partial class RemoteListDock
    {
        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer1;
        private CheckedListBox checkedListBoxLog;
        private CheckedListBox checkedListBoxSnap;
        private ToolStrip toolStrip1;
        private ToolStrip toolStrip2;
        private FlowLayoutPanel flowLayoutPanelToolStrips;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splitContainer1 = new SplitContainer();
            this.checkedListBoxLog = new CheckedListBox();
            this.checkedListBoxSnap = new CheckedListBox();
            this.toolStrip1 = new ToolStrip();
            this.toolStrip2 = new ToolStrip();
            this.flowLayoutPanelToolStrips = new FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.flowLayoutPanelToolStrips.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 45);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.checkedListBoxLog);
            this.splitContainer1.Panel2.Controls.Add(this.checkedListBoxSnap);
            this.splitContainer1.Size = new Size(351, 405);
            this.splitContainer1.SplitterDistance = 192;
            this.splitContainer1.TabIndex = 0;
            // 
            // checkedListBoxLog
            // 
            this.checkedListBoxLog.CheckOnClick = true;
            this.checkedListBoxLog.Dock = DockStyle.Fill;
            this.checkedListBoxLog.FormattingEnabled = true;
            this.checkedListBoxLog.Location = new Point(0, 0);
            this.checkedListBoxLog.Name = "checkedListBoxLog";
            this.checkedListBoxLog.Size = new Size(351, 202);
            this.checkedListBoxLog.TabIndex = 0;
            // 
            // checkedListBoxSnap
            // 
            this.checkedListBoxSnap.CheckOnClick = true;
            this.checkedListBoxSnap.Dock = DockStyle.Fill;
            this.checkedListBoxSnap.FormattingEnabled = true;
            this.checkedListBoxSnap.Location = new Point(0, 0);
            this.checkedListBoxSnap.Name = "checkedListBoxSnap";
            this.checkedListBoxSnap.Size = new Size(351, 219);
            this.checkedListBoxSnap.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.Dock = DockStyle.None;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(351, 20);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = DockStyle.None;
            this.toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip2.Location = new Point(0, 20);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new Size(351, 25);
            this.toolStrip2.TabIndex = 1;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // flowLayoutPanelToolStrips
            // 
            this.flowLayoutPanelToolStrips.AutoSize = true;
            this.flowLayoutPanelToolStrips.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelToolStrips.Controls.Add(this.toolStrip1);
            this.flowLayoutPanelToolStrips.Controls.Add(this.toolStrip2);
            this.flowLayoutPanelToolStrips.Dock = DockStyle.Top;
            this.flowLayoutPanelToolStrips.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanelToolStrips.Location = new Point(0, 0);
            this.flowLayoutPanelToolStrips.Margin = new Padding(0);
            this.flowLayoutPanelToolStrips.Name = "flowLayoutPanelToolStrips";
            this.flowLayoutPanelToolStrips.Size = new Size(351, 45);
            this.flowLayoutPanelToolStrips.TabIndex = 2;
            this.flowLayoutPanelToolStrips.WrapContents = false;
            // 
            // RemoteListDock
            // 
            this.AutoScaleDimensions = new SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(351, 450);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.flowLayoutPanelToolStrips);
            this.Name = "RemoteListDock";
            this.TabText = "RemoteListDock";
            this.Text = "RemoteList";
            this.Load += new System.EventHandler(this.RemoteListDock_Load);
            this.Shown += new System.EventHandler(this.RemoteListDock_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.flowLayoutPanelToolStrips.ResumeLayout(false);
            this.flowLayoutPanelToolStrips.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
