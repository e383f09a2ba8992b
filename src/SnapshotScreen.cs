/*
 * Shows a snapshot's screen capture from a BMP file in a docking panel, with saving to BMP, PNG or
 * JPEG and copying to the clipboard. The constructor or LoadData stores the file path in _bmpPath.
 * LoadBmpImage, run by LoadData and again by the Load event, puts the file's image in the picture
 * box. It shows a generated placeholder instead when the path is empty, the file is missing or
 * loading throws. The save and copy handlers read the same path or the displayed image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using WeifenLuo.WinFormsUI.Docking;

namespace PQA_PC
{
    public class SnapshotScreen : DockContent
    {
        private SnapshotData _data;
        /// <summary>
        /// Path of the image file; an empty string means there is no image.
        /// </summary>
        private string _bmpPath;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyToClipboardToolStripMenuItem;

        public SnapshotScreen(SnapshotData sd, string bmpPath = "")
        {
            _data = sd;
            _bmpPath = bmpPath;
            InitializeComponent();

            // Hides the dock tab's close button, and the home button starts hidden.
            CloseButton = false;
            toolStripButton2.Visible = false;
        }

        /// <summary>
        /// Replaces the snapshot and the path, then reloads the picture at once.
        /// </summary>
        public void LoadData(SnapshotData sd, string bmpPath = "")
        {
            _data = sd;
            _bmpPath = bmpPath;
            this.Text = "Screen";
            
            // BMP 파일 로드
            LoadBmpImage();
        }

        private void LoadBmpImage()
        {
            // Any load failure falls back to the placeholder. The old image is disposed before a
            // new one is assigned, which releases its GDI resources and, for an image from
            // Image.FromFile, the lock on its source file.
            try
            {
                // 기존 이미지 해제
                pictureBox1.Image?.Dispose();
                pictureBox1.Image = null;


                if (!string.IsNullOrEmpty(_bmpPath) && System.IO.File.Exists(_bmpPath))
                {
                    // BMP 파일에서 이미지 로드
                    pictureBox1.Image = Image.FromFile(_bmpPath);
                    // Zoom scales the capture to fit the box while keeping its aspect ratio.
                    pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                }
                else
                {
                    // 이미지가 없는 경우 메시지 표시
                    CreateNoImageMessage();
                }
            }
            catch (Exception)
            {
                CreateNoImageMessage();
            }
        }

        private void CreateNoImageMessage()
        {
            // The bitmap matches the picture box size but falls back to 400 by 300 for a zero
            // dimension, as before layout; for example, a 0 by 565 box gives a 400 by 565 bitmap.
            try
            {
                // "이미지 없음" 메시지를 표시할 Bitmap 생성
                Bitmap bmp = new Bitmap(pictureBox1.Width > 0 ? pictureBox1.Width : 400, pictureBox1.Height > 0 ? pictureBox1.Height : 300);
                Graphics g = Graphics.FromImage(bmp);
                g.Clear(Color.White);

                // 메시지 스타일 설정
                Font font = new Font("Arial", 12, FontStyle.Regular);
                Brush brush = new SolidBrush(Color.Gray);
                string message = "이미지 파일을 찾을 수 없습니다.";

                // 중앙에 메시지 표시
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                g.DrawString(message, font, brush, new RectangleF(0, 0, bmp.Width, bmp.Height), format);

                // The bitmap itself is not disposed here because the picture box now shows it; the
                // next LoadBmpImage or Dispose releases it.
                pictureBox1.Image = bmp;
                // CenterImage draws the bitmap at its own size, so the text is not scaled.
                pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;

                // 리소스 정리
                font.Dispose();
                brush.Dispose();
                g.Dispose();
            }
            catch
            {
                // If drawing fails, the box is left empty.
                pictureBox1.Image = null;
            }
        }

        private void SnapshotScreen_Load(object sender, EventArgs e)
        {
            LoadBmpImage();
        }

        /// <summary>
        /// Saves from the image file rather than from the displayed picture, so the placeholder is
        /// never saved.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_bmpPath) || !System.IO.File.Exists(_bmpPath))
            {
                MessageBox.Show("저장할 이미지가 없습니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            { /* SnapshotScreen 버튼 - BMP 저장 */
                try
                {
                    Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString());
                }
                catch (Exception)
                {
                }

                SaveFileDialog dlg = new SaveFileDialog()
                {
                    InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                    FileName = "Snapshot_Screen_" + _data.Value.Time.ToString("yyMMdd_HHmmss") + ".bmp",
                    Filter = "BMP files (*.bmp)|*.bmp|PNG files (*.png)|*.png|JPEG files (*.jpg)|*.jpg",
                    FilterIndex = 1,
                    Title = "화면 이미지를 다른 이름으로 저장"
                };
                
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string path = dlg.FileName;
                    // If helper.SafeDeleteFile returns false, the save stops before anything is
                    // written.
                    if (helper.SafeDeleteFile(path) == false)
                        return;

                    try
                    {
                        // 파일 확장자에 따라 저장 형식 결정
                        string ext = Path.GetExtension(path).ToLower();
                        
                        // A .bmp target copies the file's bytes unchanged. Other extensions are
                        // re-encoded: .png and .jpg or .jpeg choose their own format, and anything
                        // else is encoded as BMP. The extension is lower-cased first, so ".PNG"
                        // also matches.
                        if (ext == ".bmp")
                        {
                            // BMP 형식으로 복사
                            File.Copy(_bmpPath, path, true);
                        }
                        else
                        {
                            // 다른 형식으로 변환 저장
                            using (Image originalImage = Image.FromFile(_bmpPath))
                            {
                                ImageFormat format = ext == ".png" ? ImageFormat.Png :
                                                    ext == ".jpg" || ext == ".jpeg" ? ImageFormat.Jpeg :
                                                    ImageFormat.Bmp;
                                // The using block disposes the source image right after it is
                                // saved.
                                originalImage.Save(path, format);
                            }
                        }

                        // 파일을 기본 프로그램으로 열기
                        ProcessStartInfo psi = new ProcessStartInfo(path) { UseShellExecute = true };
                        System.Diagnostics.Process.Start(psi);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from copying, encoding or opening the file ends up in this
                        // one error message.
                        MessageBox.Show($"이미지 저장 실패: {ex.Message}", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the icon menu as a document, then detaches, closes and clears MainForm's snapshot
        /// dock.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            Program.MainForm.IconMenu.Show(Program.MainForm.dockPanel1,
                    DockState.Document);

            Program.MainForm.SnapshotDock.DockHandler.DockPanel = null;
            Program.MainForm.SnapshotDock.Close();
            Program.MainForm.SnapshotDock = null;
        }

        /// <summary>
        /// Copies the displayed image when there is one, which may be the placeholder, and reads
        /// the file only when the box is empty.
        /// </summary>
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (pictureBox1.Image != null)
                {
                    Clipboard.SetImage(pictureBox1.Image);
                }
                else if (!string.IsNullOrEmpty(_bmpPath) && System.IO.File.Exists(_bmpPath))
                {
                    using (Image img = Image.FromFile(_bmpPath))
                    {
                        Clipboard.SetImage(img);
                    }
                }
                else
                {
                    MessageBox.Show("복사할 이미지가 없습니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"클립보드 복사 실패: {ex.Message}", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Also disposes the displayed image, which the designer container does not own.
            if (disposing)
            {
                pictureBox1?.Image?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The context menu with the copy item is attached to the picture box and
        /// owned by components, so it is disposed along with them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 35);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(800, 565);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToClipboardToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(174, 26);
            // 
            // copyToClipboardToolStripMenuItem
            // 
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.copyToClipboardToolStripMenuItem.Text = "Copy to Clipboard";
            this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(800, 35);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::PQA_PC.Properties.Resources.PNG28;
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton1.Text = "Save Image";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = global::PQA_PC.Properties.Resources.HOME28;
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton2.Text = "Home";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // SnapshotScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SnapshotScreen";
            this.TabText = "Screen";
            this.Text = "Screen";
            this.Load += new System.EventHandler(this.SnapshotScreen_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
