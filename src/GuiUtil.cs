/*
 * Windows Forms helpers that export a DataGridView to CSV text, turn a typed list into a DataTable
 * through property descriptors, and apply display settings to grids and tooltips. PrintGridToCsv
 * builds all the text in memory with GetCommaDelimitedRow, starting with the header (row index -1)
 * and then each real row, and writes it in one call. A failed write shows a MessageBox instead of
 * throwing.
 */
using PQA_PC.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace PQA_PC
{

    public class GuiUtil
    {
        /// <summary>
        /// Joins the visible cells of one row with commas. When rowIndex is negative it joins the
        /// column header texts instead.
        /// </summary>
        static string GetCommaDelimitedRow(DataGridView grid, int rowIndex)
        {
            StringBuilder rowData = new StringBuilder();
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (grid.Columns[i].Visible)
                {
                    if (rowIndex < 0)
                    {
                        rowData.Append(grid.Columns[i].HeaderText);
                    }
                    else if (grid.Rows[rowIndex].Cells[i].Value != null)
                    {
                        rowData.Append(grid.Rows[rowIndex].Cells[i].FormattedValue);
                    }
                    else
                    {
                        // Appending an empty string adds nothing, so a null cell leaves an empty
                        // field between its neighbours' commas.
                        rowData.Append("");
                    }

                    // The flag works inversely: it ends false when any later column is visible,
                    // and false is what adds the comma. This means there is no trailing comma. For
                    // example, with A visible, B hidden and C visible, the output is "a,c".
                    bool printComma = true;
                    for (int c = i + 1; c < grid.Columns.Count; c++)
                    {
                        if (grid.Columns[c].Visible)
                            printComma = false;
                    }
                    if (!printComma)
                    {
                        rowData.Append(",");
                    }
                }
            }
            return rowData.ToString();
        }

        public static void PrintGridToCsv(DataGridView grid, String fileName, bool append=false)
        {
            // Rows.Count includes the new-row placeholder when adding rows is allowed, so a grid
            // holding only that placeholder passes this check and exports just the header.
            if (!(grid != null && grid.Columns.Count > 0 && grid.Rows.Count > 0))
            {
                System.Windows.Forms.MessageBox.Show("Grid is null... has no columns or has no rows or both!");
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetCommaDelimitedRow(grid, -1));
            // The placeholder row is skipped, since it holds no data.
            for (int r = 0; r < grid.Rows.Count; r++)
                if(!grid.Rows[r].IsNewRow)
                    sb.AppendLine(GetCommaDelimitedRow(grid, r));

            try
            {
                // Append mode still writes the header line, so each appended export starts with
                // its own header.
                if (append)
                {
                    File.AppendAllText(fileName, sb.ToString(), Encoding.UTF8);
                }
                else
                {
                    File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(PQA_PC.Properties.Resources.GuiUtil_PrintGridToCsv_File_write_error__ + e.Message);
            }
        }

        /// <summary>
        /// Columns come from typeof(T), not from each item's runtime type, so properties that exist
        /// only on derived types are dropped. Nullable property types are unwrapped and null values
        /// are stored as DBNull. For example, an int? Age of null becomes an int column holding
        /// DBNull.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties =
               TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in properties)
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        public static void DoubleBuffered(DataGridView dgv, bool setting)
        {
            Type dgvType = dgv.GetType();
            // DoubleBuffered is a non-public property, so it is set through reflection; the
            // null-conditional call skips this step when the property is not found.
            PropertyInfo pi = dgvType.GetProperty("DoubleBuffered",
                 BindingFlags.Instance | BindingFlags.NonPublic);
            pi?.SetValue(dgv, setting, null);
            // This runs regardless of the setting argument and replaces the grid's
            // DefaultCellStyle with right-aligned text in a fixed font.
            DataGridViewCellStyle alignRightStyle = new DataGridViewCellStyle
            {
                Alignment = DataGridViewContentAlignment.MiddleRight,
                Font = new System.Drawing.Font("Noto Sans Mono ExtCond Med", 8.25F),
                ForeColor = SystemColors.ControlText, BackColor = SystemColors.Window,
                SelectionForeColor = SystemColors.HighlightText, SelectionBackColor = SystemColors.Highlight};
            dgv.DefaultCellStyle = alignRightStyle;
        }

        /// <summary>
        /// Fixed-size variant: AutoSize is turned off so that the given width and height are
        /// applied.
        /// </summary>
        public static void TooltipInitHelper(CustomizedToolTip tt, int sizeX, int sizeY)
        {
            tt.ToolTipIcon = ToolTipIcon.Info;
            tt.Font = new Font("Courier New", 12, FontStyle.Bold);
            tt.AutoSize = false;
            tt.Size = new Size(sizeX, sizeY);
        }

        /// <summary>
        /// Same setup as the overload above, but the tooltip sizes itself to its text.
        /// </summary>
        public static void TooltipInitHelper(CustomizedToolTip tt)
        {
            tt.ToolTipIcon = ToolTipIcon.Info;
            tt.Font = new Font("Courier New", 12, FontStyle.Bold);
            tt.AutoSize = true;
        }

    }
}
