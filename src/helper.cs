using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PQA_PC
{
    /// <summary>
    /// Small shared helpers for the docks' tool strips, check lists and output files.
    /// </summary>
    public static class helper
    {
        /// <summary>
        /// Deletes the file if it exists. Returns false, after telling the user, when it cannot be deleted
        /// (for example while another program holds it open).
        /// </summary>
        public static bool SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        public static ToolStripButton AddToolStripButton(ToolStrip strip, string text, EventHandler onClick, int width = -1, Font font = null)
        {
            var button = new ToolStripButton(text) { DisplayStyle = ToolStripItemDisplayStyle.Text };
            if (width > 0)
            {
                button.AutoSize = false;
                button.Width = width;
            }
            if (font != null) button.Font = font;
            button.Click += onClick;
            strip.Items.Add(button);
            return button;
        }

        public static void AddToolStripLabel(ToolStrip strip, string text, int width)
        {
            strip.Items.Add(new ToolStripLabel(text) { AutoSize = false, Width = width, TextAlign = ContentAlignment.MiddleLeft });
        }

        public static void AddToolStripSeparator(ToolStrip strip)
        {
            strip.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Unchecks the item whose Tag holds the given path (the list items are ListViewItems tagged with their file path).
        /// </summary>
        public static void UncheckListItemByPath(CheckedListBox list, string path)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                if ((list.Items[i] as ListViewItem)?.Tag?.ToString() == path)
                    list.SetItemChecked(i, false);
            }
        }
    }
}
