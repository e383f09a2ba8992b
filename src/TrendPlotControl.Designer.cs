namespace PQA_PC
{
    partial class TrendPlotControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TrendPlotControl";
            this.Size = new System.Drawing.Size(600, 200);
            this.ResumeLayout(false);
        }
    }
}
