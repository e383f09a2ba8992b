/*
 * Shows a record's logged measurements as a time-indexed table docked beside a RecordDock, with a
 * tree of measurement series that can be ticked to add columns. Ticking a series, or a call to
 * RefreshDatagrid or ReserveRefreshDatagrid, rebuilds the table on the thread pool. The rebuild
 * reads timestamps and per-series values through LogFileReader, joins them in a Deedle frame keyed
 * by time, keeps only the record dock's time window and binds the result to the grid on the UI
 * thread. Cell text, number format and units are chosen from each column's name. Row selection and
 * the record dock's cursor time are kept in step in both directions, and the shown grid can be
 * exported to CSV.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Deedle;
using WeifenLuo.WinFormsUI.Docking;
using PQA_PC.Properties;

namespace PQA_PC
{
    /// <inheritdoc />
    public class TableDock : DockContent
    {
        /// <summary>
        /// Owning record dock: supplies the database path, the selected series, the cached series
        /// data, the time window and the cursor position used by every rebuild.
        /// </summary>
        private readonly RecordDock _recordDock;
        /// <summary>
        /// Series ticked in the tree; treeView1_AfterCheck adds and removes entries so each series
        /// appears at most once, and each rebuild merges it with the record dock's selection.
        /// </summary>
        private readonly List<ChartSeries> _itemSeries = new List<ChartSeries>();
        /// <summary>
        /// Table from the last successful rebuild, bound as the grid's DataSource.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// One-shot debounce timer: ReserveRefreshDatagrid restarts it and timer1_Tick stops it
        /// before starting a rebuild.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Whether formatted cells get a unit suffix; loaded from and saved to the "TableShowUnit"
        /// setting.
        /// </summary>
        private bool _showUnit;
        /// <summary>
        /// True while RefreshDatagridAsync runs; a second rebuild returns at once while it is set,
        /// and dataGridView1_RowStateChanged ignores selection changes made during a rebuild.
        /// </summary>
        private bool refreshing;
        private IContainer components;
        private DataGridView dataGridView1;
        private TreeView treeView1;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;

        public TableDock(RecordDock recordDock) {
            _recordDock = recordDock;
            InitializeComponent();
            CloseButton = false;

            Text = Resources.TableDock_TableDock_Table;

            dataGridView1.AllowUserToOrderColumns = true;

            // The unit checkbox starts from the saved setting, defaulting to false, and is hosted
            // in the tool strip because ToolStrip has no checkbox item of its own.
            _showUnit = Program.Settings["main"]["TableShowUnit"].ToBool(false);
            var checkBox1 = new CheckBox { Text = Resources.SnapshotMeter_ShowUnit, Checked = _showUnit };
            checkBox1.CheckedChanged += ShowUnitCheckedChanged;
            toolStrip1.Items.Add(new ToolStripControlHost(checkBox1));

            timer1 = new System.Windows.Forms.Timer();
            timer1.Tick += new EventHandler(timer1_Tick);
            treeView1.CheckBoxes = true;
            var topNode = new TreeNode("Power");
            // Each AddNode call makes one group whose children cover every ChartSeries value from
            // the first argument through the second, so the groups rely on the enum's declaration
            // order.
            AddNode(topNode, "Freq", ChartSeries.Freq_Min, ChartSeries.Freq10s_Avg);
            AddNode(topNode, "U RMS", ChartSeries.U1Rms_Min, ChartSeries.ULineAvgRms_Avg);
            AddNode(topNode, "U 1/2 RMS", ChartSeries.U1HRms_Min, ChartSeries.U3HRms_Avg);
            AddNode(topNode, "U Peek+", ChartSeries.U1Pkp_Min, ChartSeries.U3Pkp_Avg);
            AddNode(topNode, "U Peek-", ChartSeries.U1Pkn_Min, ChartSeries.U3Pkn_Avg);
            AddNode(topNode, "U unb", ChartSeries.UUnb_Min, ChartSeries.UUnb0_Avg);
            AddNode(topNode, "U THD", ChartSeries.U1ThdF_Min, ChartSeries.U3ThdR_Avg);
            AddNode(topNode, "I RMS", ChartSeries.INRms_Min, ChartSeries.IAvgRms_Avg);
            AddNode(topNode, "I 1/2 RMS", ChartSeries.I1HRms_Min, ChartSeries.I3HRms_Avg);
            AddNode(topNode, "I Peek+", ChartSeries.INPkp_Min, ChartSeries.I3Pkp_Avg);
            AddNode(topNode, "I Peek-", ChartSeries.INPkn_Min, ChartSeries.I3Pkn_Avg);
            AddNode(topNode, "I unb", ChartSeries.IUnb_Min, ChartSeries.IUnb0_Avg);
            AddNode(topNode, "I THD", ChartSeries.I1ThdF_Min, ChartSeries.I3ThdR_Avg);
            AddNode(topNode, "P", ChartSeries.P1_Min, ChartSeries.PSum_Avg);
            AddNode(topNode, "S", ChartSeries.S1_Min, ChartSeries.SSum_Avg);
            AddNode(topNode, "Q", ChartSeries.Q1_Min, ChartSeries.QSum_Avg);
            AddNode(topNode, "PF", ChartSeries.PF1_Min, ChartSeries.PFSum_Avg);
            AddNode(topNode, "DPF", ChartSeries.DPF1_Min, ChartSeries.DPFSum_Avg);
            AddNode(topNode, "KF", ChartSeries.KF1_Min, ChartSeries.KF3_Avg);
            AddNode(topNode, "WP", ChartSeries.WPP, ChartSeries.WPN);
            AddNode(topNode, "WQ", ChartSeries.WQLAG, ChartSeries.WQLEAD);

            treeView1.Nodes.Add(topNode);

            var harmNode = new TreeNode("Harmonics");
            // The Harmonics group gets harmonic entries only when the record holds harmonics, and
            // interharmonic entries only when it holds interharmonics; the group itself is added
            // only if at least one of the two is present.
            if (_recordDock.RecordData.IsIncludeHarm)
            {
                AddNode(harmNode, "U1 Harm", ChartSeries.Harm_U1_00_Min, ChartSeries.Harm_U1_50_Avg);
                AddNode(harmNode, "U2 Harm", ChartSeries.Harm_U2_00_Min, ChartSeries.Harm_U2_50_Avg);
                AddNode(harmNode, "U3 Harm", ChartSeries.Harm_U3_00_Min, ChartSeries.Harm_U3_50_Avg);
                AddNode(harmNode, "I1 Harm", ChartSeries.Harm_I1_00_Min, ChartSeries.Harm_I1_50_Avg);
                AddNode(harmNode, "I2 Harm", ChartSeries.Harm_I2_00_Min, ChartSeries.Harm_I2_50_Avg);
                AddNode(harmNode, "I3 Harm", ChartSeries.Harm_I3_00_Min, ChartSeries.Harm_I3_50_Avg);
                AddNode(harmNode, "P1 Harm", ChartSeries.Harm_P1_00_Min, ChartSeries.Harm_P1_50_Avg);
                AddNode(harmNode, "P2 Harm", ChartSeries.Harm_P2_00_Min, ChartSeries.Harm_P2_50_Avg);
                AddNode(harmNode, "P3 Harm", ChartSeries.Harm_P3_00_Min, ChartSeries.Harm_P3_50_Avg);
            }
            if (_recordDock.RecordData.IsIncludeIntHarm)
            {
                AddNode(harmNode, "U1 Int-Harm", ChartSeries.IntHarm_U1_00_Min, ChartSeries.IntHarm_U1_50_Avg);
                AddNode(harmNode, "U2 Int-Harm", ChartSeries.IntHarm_U2_00_Min, ChartSeries.IntHarm_U2_50_Avg);
                AddNode(harmNode, "U3 Int-Harm", ChartSeries.IntHarm_U3_00_Min, ChartSeries.IntHarm_U3_50_Avg);
                AddNode(harmNode, "I1 Int-Harm", ChartSeries.IntHarm_I1_00_Min, ChartSeries.IntHarm_I1_50_Avg);
                AddNode(harmNode, "I2 Int-Harm", ChartSeries.IntHarm_I2_00_Min, ChartSeries.IntHarm_I2_50_Avg);
                AddNode(harmNode, "I3 Int-Harm", ChartSeries.IntHarm_I3_00_Min, ChartSeries.IntHarm_I3_50_Avg);
            }
            if (_recordDock.RecordData.IsIncludeHarm || _recordDock.RecordData.IsIncludeIntHarm)
            {
                treeView1.Nodes.Add(harmNode);
            }

            // Phase entries depend only on harmonic data, so a record with interharmonics alone
            // gets no phase group.
            if (_recordDock.RecordData.IsIncludeHarm)
            {
                var phaseNode = new TreeNode("Harmonics Phase");
                AddNode(phaseNode, "U1 Phase", ChartSeries.Phase_U1_00_Min, ChartSeries.Phase_U1_50_Avg);
                AddNode(phaseNode, "U2 Phase", ChartSeries.Phase_U2_00_Min, ChartSeries.Phase_U2_50_Avg);
                AddNode(phaseNode, "U3 Phase", ChartSeries.Phase_U3_00_Min, ChartSeries.Phase_U3_50_Avg);
                AddNode(phaseNode, "I1 Phase", ChartSeries.Phase_I1_00_Min, ChartSeries.Phase_I1_50_Avg);
                AddNode(phaseNode, "I2 Phase", ChartSeries.Phase_I2_00_Min, ChartSeries.Phase_I2_50_Avg);
                AddNode(phaseNode, "I3 Phase", ChartSeries.Phase_I3_00_Min, ChartSeries.Phase_I3_50_Avg);
                AddNode(phaseNode, "P1 Phase", ChartSeries.Phase_P1_00_Min, ChartSeries.Phase_P1_50_Avg);
                AddNode(phaseNode, "P2 Phase", ChartSeries.Phase_P2_00_Min, ChartSeries.Phase_P2_50_Avg);
                AddNode(phaseNode, "P3 Phase", ChartSeries.Phase_P3_00_Min, ChartSeries.Phase_P3_50_Avg);
                treeView1.Nodes.Add(phaseNode);
            }

            treeView1.ExpandAll();
        }

        /// <summary>
        /// Selects the row whose first cell, the "Time" column filled from the frame's row keys,
        /// equals dt exactly, and scrolls just enough to bring it into view. The idx argument is
        /// not read.
        /// </summary>
        public void SetCursorPosition(DateTime dt, int idx = 0)
        {
            dataGridView1.ClearSelection();

            // Selection is cleared first, so an empty grid or a time with no matching row leaves
            // nothing selected.
            if (dataGridView1.Rows.Count == 0)
            {
                return;
            }

            DataGridViewRow row;
            try
            {
                // First throws when no row matches; that exception, and one from a null cell
                // value, is caught below, logged to the console and ends the call.
                row = dataGridView1.Rows.Cast<DataGridViewRow>().First(r => r.Cells[0].Value.Equals(dt));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }

            if (row == null)
            {
                return;
            }

            row.Selected = true;
            int index = row.Index;
            if (dataGridView1.SelectedRows.Count >= 1)
            {
                // Scrolls only when the row is outside the visible range. Example: 20 visible rows
                // starting at 100 and a selected row 130; 130 >= 120, so the first visible row
                // becomes 130 - 20 + 1 = 111 and row 130 is the last one shown. A row above 100
                // becomes the top row instead.
                int displayRows = dataGridView1.DisplayedRowCount(false);
                int firstDisplayedIndex = dataGridView1.FirstDisplayedScrollingRowIndex;
                int selectedRowIndex = dataGridView1.SelectedRows[0].Index;
                try
                {
                    if (selectedRowIndex < firstDisplayedIndex)
                    {
                        dataGridView1.FirstDisplayedScrollingRowIndex = selectedRowIndex;
                    }
                    else if (selectedRowIndex >= firstDisplayedIndex + displayRows)
                    {
                        dataGridView1.FirstDisplayedScrollingRowIndex = selectedRowIndex - displayRows + 1;
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Adds a group node called name under topNode with one child per enum value from min
        /// through max inclusive. Each child shows the value's description and carries the value in
        /// Tag; only tagged nodes are acted on by treeView1_AfterCheck and CheckNode.
        /// </summary>
        private static void AddNode(TreeNode topNode, string name, ChartSeries min, ChartSeries max)
        {
            var treeNode = new TreeNode(name);
            for (var s = min; s <= max; s++)
            {
                var childNode = new TreeNode(ChartUtil.GetEnumDescription((ChartSeries)s)) { Tag = (ChartSeries)s};
                treeNode.Nodes.Add(childNode);
            }
            topNode.Nodes.Add(treeNode);
        }

        private void TableDock_Load(object sender, EventArgs e)
        {
            dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            // Double buffering cuts flicker when the grid repaints many formatted cells.
            GuiUtil.DoubleBuffered(dataGridView1, true);
        }

        /// <summary>
        /// Walks the whole subtree and sets the check state and highlight of every node tagged with
        /// series s, so a series listed under several groups is marked in all of them.
        /// </summary>
        private static void CheckNode(TreeNode treeNode, ChartSeries s, bool check)
        {
            if (treeNode.Tag is ChartSeries c && c == s)
            {
                treeNode.BackColor = check ? Color.Yellow : Color.Transparent;
                treeNode.Checked = check;
            }

            foreach (TreeNode tn in treeNode.Nodes)
            {
                CheckNode(tn, s, check);
            }
        }

        /// <summary>
        /// Debounces refresh requests: each call restarts a one-second countdown, so a burst of
        /// calls leads to a single rebuild one second after the last one.
        /// </summary>
        public void ReserveRefreshDatagrid()
        {
            timer1.Stop();
            timer1.Interval = 1000;
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per reservation; the rebuild runs on the
            // thread pool with no progress reporting and no cancellation.
            timer1.Stop();
            Task.Run(() => RefreshDatagridAsync(null, CancellationToken.None));
        }

        /// <summary>
        /// Starts a rebuild without waiting for it; the caller gets progress through the reporter,
        /// and errors are shown in a message box rather than returned.
        /// </summary>
        public void RefreshDatagrid(IProgress<(string Message, int Progress, string Status, int ProgressPercentage)> progress, CancellationToken cancellationToken)
        {
            // 使用Task.Run调用异步方法
            Task.Run(() => RefreshDatagridAsync(progress, cancellationToken));
        }

        /// <summary>
        /// Runs the whole table rebuild: loads timestamps, adds one column per series selected in
        /// the record dock or ticked in the tree, keeps rows inside the record dock's start and end
        /// time, then binds the result on the UI thread. A call made while another rebuild is
        /// running returns at once without queuing, so a selection change made during a rebuild is
        /// shown only after a later refresh.
        /// </summary>
        public async Task RefreshDatagridAsync(IProgress<(string Message, int Progress, string Status, int ProgressPercentage)> progress, CancellationToken cancellationToken)
        {
            if (refreshing)
            {
                return;
            }
            refreshing = true;

            try
            {                            
                progress?.Report((Resources.TableDock_LoadingTableData, 75, Resources.TableDock_GettingTimeData, 10));
                // 获取时间数据（放在线程池中运行）
                List<DateTime> inpTime = await Task.Run(() => LogFileReader.GetTimeData(_recordDock.RecordData.DbPath, "inp"), cancellationToken);

                // 获取开始时间数据
                List<DateTime> startTime = await Task.Run(() => LogFileReader.GetStartTimeData(_recordDock.RecordData.DbPath), cancellationToken);
                // Start times are kept only when there is one per timestamp and at least one
                // differs from DateTime.MinValue; otherwise the list is emptied.
                if (startTime.Count != inpTime.Count || !startTime.Any(dt => dt != DateTime.MinValue))
                {
                    startTime.Clear(); // 清空启动时间
                }
                else if (startTime.Count < inpTime.Count)
                {
                    // 补充启动时间为最小值
                    var missingTimes = Enumerable.Repeat(DateTime.MinValue, inpTime.Count - startTime.Count);
                    startTime.AddRange(missingTimes);
                }

                progress?.Report((Resources.TableDock_LoadingTableData, 80, Resources.TableDock_CreatingSeries, 30));

                // 使用Deedle库构建数据框
                var timeSeries = await Task.Run(() => new Series<DateTime, int>(inpTime, Enumerable.Range(0, inpTime.Count)), cancellationToken);
                var dataFrame = await Task.Run(() => Frame.FromRecords(timeSeries), cancellationToken);

                progress?.Report((Resources.TableDock_LoadingTableData, 85, Resources.TableDock_AddingDataColumns, 50));

                // Columns come from the record dock's selection and then the series ticked in the
                // tree. Union stops the same series from being added twice under one column name.
                var dataTypes = _recordDock.SelectedSeries.Union(_itemSeries).ToList();
                int processedItems = 0;
                foreach (var item in dataTypes)
                {
                    // Cancellation stops adding columns but the rest of the rebuild still runs, so
                    // the table is bound with the columns added so far.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // LogEvent is skipped, so it never gets a column even when selected.
                    if (item == ChartSeries.LogEvent)
                    {
                        continue;
                    }

                    string columnName = ChartUtil.GetEnumDescription(item);
                    // Progress moves from 50 towards 80 in proportion to the columns done, using
                    // integer division. With 4 series it reports 50, 57, 65 and 72. The division
                    // is only reached inside the loop, so an empty list never divides by zero.
                    progress?.Report((Resources.TableDock_LoadingTableData, 85, string.Format(Resources.TableDock_AddingDataColumn, columnName), 50 + 30 * processedItems / dataTypes.Count));

                    var data = await Task.Run(() => LogFileReader.RecordGetSeriseData(_recordDock.CachedSeriesDatas, _recordDock.RecordData.DbPath, item, _recordDock.RecordData.RecSnapshot.Setting, _recordDock.RecordData.RecInfo), cancellationToken);
                    // The column is named by the series' description, which is the text
                    // dataGridView1_CellFormatting later matches to pick format and unit.
                    dataFrame.AddColumn(columnName, data);
                    processedItems++;
                }

                progress?.Report((Resources.TableDock_LoadingTableData, 90, Resources.TableDock_FilteringData, 80));

                // 根据时间过滤数据
                dataFrame = await Task.Run(() => dataFrame.Where(x => x.Key >= _recordDock.StartDateTime && x.Key <= _recordDock.EndDateTime), cancellationToken);

                progress?.Report((Resources.TableDock_LoadingTableData, 95, Resources.TableDock_ConvertingToDataTable, 90));

                // 将数据框转换为数据表
                List<string> cls = new List<string> { "Time" };
                // "Time" names the column that receives the frame's row keys, so the table's first
                // column holds each row's DateTime, which SetCursorPosition and
                // dataGridView1_RowStateChanged read as Cells[0].
                _dataTable = await Task.Run(() => dataFrame.ToDataTable(cls), cancellationToken);

                // 在UI线程上更新数据表控件
                progress?.Report((Resources.TableDock_LoadingTableData, 98, Resources.TableDock_UpdatingUI, 95));
                // Grid members may only be touched on the UI thread; awaiting here makes the
                // completion report follow the binding, and an exception thrown inside reaches the
                // catch below.
                await InvokeAsync(() =>
                {
                    dataGridView1.DataSource = _dataTable;
                    // Widths and formats are set by column name; columns not listed get width 70
                    // and four decimals. Names that dataGridView1_CellFormatting turns into
                    // strings, such as float series, show that text instead of this format.
                    foreach (DataGridViewColumn column in dataGridView1.Columns)
                    {
                        switch (column.Name)
                        {
                            case "Time":
                            case "Start Time":
                                column.Width = 150;
                                column.DefaultCellStyle.Format = "yyyy-MM-dd HH:mm:ss:fff";
                                break;
                            case "Interval":
                            case "Block":
                            case "Block3sO":
                            case "Block3sN":
                            case "Block10m":
                                column.Width = 70;
                                column.DefaultCellStyle.Format = "0";
                                break;
                            case "Flagging":
                                column.Width = 90;
                                // Flagging is shown as 8 hexadecimal digits.
                                column.DefaultCellStyle.Format = "X8";
                                break;
                            case "PinstMaxU1":
                                column.Width = 70;
                                column.DefaultCellStyle.Format = "####0.0000";
                                break;
                            default:
                                column.Width = 70;
                                column.DefaultCellStyle.Format = "####0.0000";
                                break;
                        }
                    }
                    // The user may reorder columns, so after each rebind the "Time" column is
                    // moved back to the first display position.
                    var any = dataGridView1.Columns["Time"];
                    if (any != null)
                    {
                        any.DisplayIndex = 0;
                    }
                    // This selection is made while refreshing is still true, so
                    // dataGridView1_RowStateChanged does not write it back to the record dock.
                    SetCursorPosition(_recordDock.CursorDateTime, _recordDock.CursorIdx);
                });

                progress?.Report((Resources.TableDock_TableDataLoadingComplete, 100, "", 100));
            }
            catch (Exception e)
            {
                // Any failure, including a cancellation raised by an awaited Task.Run, ends in a
                // message box on the UI thread instead of an exception to the caller.
                await InvokeAsync(() =>
                {
                    MessageBox.Show("An error occurred while loading data: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
            finally
            {
                // Cleared in finally so a failed rebuild does not block later ones.
                refreshing = false;
            }
        }

        /// <summary>
        /// Queues action on the UI thread with BeginInvoke and returns a task that completes when
        /// it has run, carrying any exception it threw, so worker code can await UI work.
        /// </summary>
        private Task InvokeAsync(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));
            return tcs.Task;
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Only leaf nodes carry a ChartSeries tag; group nodes fail the test, so checking a group
        /// neither checks its children nor starts a rebuild.
        /// </summary>
        private async void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // 只处理子节点的选中变化; 父节点的选中变化不处理
            if (e.Node.Tag is ChartSeries series)
            {
                if (e.Node.Checked)
                {
                    e.Node.BackColor = Color.Yellow;
                    if (!_itemSeries.Contains(series))
                    {
                        _itemSeries.Add(series);
                    }
                }
                else
                {
                    e.Node.BackColor = Color.Transparent;
                    if (_itemSeries.Contains(series))
                    {
                        _itemSeries.Remove(series);
                    }
                }

                // Each tick starts a full rebuild; a tick made while one is running is dropped by
                // the refreshing guard and shows only on a later refresh.
                await Task.Run(() => RefreshDatagridAsync(null, CancellationToken.None));
            }
        }

        private void ShowUnitCheckedChanged(object sender, EventArgs e)
        {
            _showUnit = ((CheckBox)sender).Checked;

            // The new state is saved at once so the next TableDock starts with it.
            Program.Settings["main"]["TableShowUnit"] = _showUnit;

            Program.SettingSave();

            // Repainting re-runs dataGridView1_CellFormatting for the shown cells, so units appear
            // or disappear without reloading data.
            dataGridView1.Refresh();
        }
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            // Creating the report folder is best effort; a failure is ignored and the dialog still
            // opens.
            try { Directory.CreateDirectory(Program.Settings["main"]["ReportPath"].ToString()); } catch (Exception) { }
            var saveDialog = new SaveFileDialog
            {
                InitialDirectory = Program.Settings["main"]["ReportPath"].ToString(),
                FileName = "Log_" + _recordDock.RecordData.RecSnapshot.Value.Time.ToString("yyMMdd_HHmmss") + ".csv",
                Filter = Resources.LogCursor_toolStripButtonSave_Click_CSV_files____csv____csv,
                FilterIndex = 2,
                Title = Resources.TableDock_toolStripButton1_Click_Save_logInfo_Data_to_CSV,
            };
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                var fileName = saveDialog.FileName;
                // An existing file that cannot be deleted aborts the export.
                if (!helper.SafeDeleteFile(fileName))
                {
                    return;
                }
                GuiUtil.PrintGridToCsv(dataGridView1, fileName, false);
                try
                {
                    // Opens the written CSV with the shell's associated program; a failure to
                    // launch is ignored.
                    Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
                catch { /* ignored */ }
            }
        }
        /// <summary>
        /// Turns cell values into display text by column name. Date columns and counter columns are
        /// handled first; then float values are matched by substring in a fixed order, and the
        /// first match wins.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var showUnit = _showUnit;
            var colName = (sender as DataGridView).Columns[e.ColumnIndex].Name;
            if (colName == "Time" || colName == "Start Time")
            {
                // DateTime.MinValue, the value used where no start time exists, is shown as an
                // empty cell; other dates keep the column's format string.
                if (e.Value is DateTime && (DateTime)e.Value == DateTime.MinValue)
                {
                    e.Value = "";
                    e.FormattingApplied = true;
                }
                return;
            }
            else if (colName == "Interval" || colName == "Block" || colName == "Block3sO" || colName == "Block3sN" || colName == "Block10m")
            {
                // Unsigned counters are shown as plain integer text.
                if (e.Value is uint)
                {
                    e.Value = ((uint)e.Value).ToString();
                    e.FormattingApplied = true;
                }
                return;
            }

            var gridView = sender as DataGridView;
            var columnName = gridView.Columns[e.ColumnIndex].Name;

            // Values that are not float, including DBNull for missing data, are left to the grid's
            // default formatting.
            if (!(e.Value is float))
            {
                return;
            }

            var floatVal = (float)e.Value;
            if (float.IsNaN(floatVal))
            {
                // NaN is shown as a dash placeholder.
                e.Value = " ----";
            }
            else if (columnName.IndexOf("RMS", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Peek", StringComparison.Ordinal) >= 0)
            {
                // 波动电压，波动电流参数显示单位
                if (columnName.IndexOf("U", StringComparison.Ordinal) >= 0)
                {
                    e.Value = Value.PrintVoltVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "V" : "");
                    return;
                }
                else if (columnName.IndexOf("I", StringComparison.Ordinal) >= 0)
                {
                    var floatV = Value.PrintAmpsVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true);
                    e.Value = floatV + (showUnit ? "A" : "");
                    return;
                }
            }
            else if (columnName.IndexOf("Freq", StringComparison.Ordinal) >= 0)
            {
                // Tested only after RMS and Peek, so a name containing both RMS and Freq is
                // treated as RMS.
                e.Value = floatVal.ToString(" 0.000") + (showUnit ? " Hz" : "");
            }
            else if (columnName.IndexOf("unb", StringComparison.Ordinal) >= 0)
            {
                e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
            }
            else if (columnName.IndexOf("THD", StringComparison.Ordinal) >= 0)
            {
                e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
            }
            else if (columnName.IndexOf("KF", StringComparison.Ordinal) >= 0)
            {
                e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
            }
            else if (columnName.IndexOf("PF", StringComparison.Ordinal) >= 0)
            {
                // Tested after KF, so any name containing "PF", such as a DPF column, lands here
                // with two decimals.
                e.Value = floatVal.ToString(" 0.00") + (showUnit ? " %" : "");
            }
            else if (columnName.IndexOf("Θ", StringComparison.Ordinal) >= 0)
            {
                // Names containing Θ are treated as angles with a degree suffix.
                e.Value = floatVal.ToString(" 0.0") + (showUnit ? "°" : "");
            }
            else if (columnName.IndexOf("WP", StringComparison.Ordinal) >= 0)
            {
                e.Value = Value.PrintEnergyVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "Wh" : "");
            }
            else if (columnName.IndexOf("WQ", StringComparison.Ordinal) >= 0)
            {
                e.Value = Value.PrintEnergyVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "varh" : "");
            }
            else
            {
                if (Regex.IsMatch(columnName, @"U[0-3]+ (H[\.0-9]+|DC) .+"))
                {
                    if (Program.UseHarmValue)
                    {
                        e.Value = Value.PrintVoltVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "V" : "");
                    }
                    else
                    {
                        e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
                    }
                    return;
                }
                if (Regex.IsMatch(columnName, @"I[0-3]+ (H[\.0-9]+|DC) .+"))
                {
                    if (Program.UseHarmValue)
                    {
                        e.Value = Value.PrintAmpsVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "A" : "");
                    }
                    else
                    {
                        e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
                    }
                    return;
                }
                if (Regex.IsMatch(columnName, @"P[0-3]+ (H[\.0-9]+|DC) .+"))
                {
                    if (Program.UseHarmValue)
                    {
                        e.Value = Value.PrintPowVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "W" : "");
                    }
                    else
                    {
                        e.Value = floatVal.ToString(" 0.0") + (showUnit ? " %" : "");
                    }
                    return;
                }
                // Power columns are found by substrings; a float column matching none of these
                // keeps the default "####0.0000" format.
                if (columnName.IndexOf("P1", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("P2", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("P3", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Psum", StringComparison.Ordinal) >= 0)
                {
                    e.Value = Value.PrintPowVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "W" : "");
                }
                else if (columnName.IndexOf("S1", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("S2", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("S3", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Ssum", StringComparison.Ordinal) >= 0)
                {
                    e.Value = Value.PrintPowVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "VA" : "");
                }
                else if (columnName.IndexOf("Q1", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Q2", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Q3", StringComparison.Ordinal) >= 0
                || columnName.IndexOf("Qsum", StringComparison.Ordinal) >= 0)
                {
                    e.Value = Value.PrintPowVal(floatVal, _recordDock.RecordData.RecSnapshot.Setting, true) + (showUnit ? "var" : "");
                }
            }
        }

        private void dataGridView1_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Only selection changes matter; the Mono SelectionChanged path always passes
            // Selected, with the current row.
            if (e.StateChanged != DataGridViewElementStates.Selected)
            {
                return;
            }
            // Ignored during a rebuild so rebinding and the cursor restore in RefreshDatagridAsync
            // do not move the record dock's cursor.
            if (refreshing == true)
            {
                return;
            }
            if (dataGridView1.SelectedRows.Count < 1)
            {
                return;
            }
            // The grid is single-select with full-row selection, so SelectedRows[0] is the chosen
            // row and its first cell holds the "Time" key.
            _recordDock.CursorDateTime = (DateTime)dataGridView1.SelectedRows[0].Cells[0].Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(TableDock));
            dataGridView1 = new DataGridView();
            treeView1 = new TreeView();
            toolStrip1 = new ToolStrip();
            toolStripButton1 = new ToolStripButton();
            ((ISupportInitialize)dataGridView1).BeginInit();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            //
            // dataGridView1
            //
            resources.ApplyResources(dataGridView1, "dataGridView1");
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.ReadOnly = true;
            dataGridView1.RowTemplate.Height = 23;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView1_CellFormatting);
            dataGridView1.RowStateChanged += new DataGridViewRowStateChangedEventHandler(dataGridView1_RowStateChanged);
            // Mono's DataGridView raises SelectionChanged, not RowStateChanged, for a row selection.
            dataGridView1.SelectionChanged += (s, e) => dataGridView1_RowStateChanged(s, new DataGridViewRowStateChangedEventArgs(dataGridView1.CurrentRow, DataGridViewElementStates.Selected));
            //
            // treeView1
            //
            resources.ApplyResources(treeView1, "treeView1");
            treeView1.Name = "treeView1";
            treeView1.AfterCheck += new TreeViewEventHandler(treeView1_AfterCheck);
            treeView1.AfterSelect += new TreeViewEventHandler(treeView1_AfterSelect);
            //
            // toolStrip1
            //
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButton1 });
            toolStrip1.Name = "toolStrip1";
            //
            // toolStripButton1
            //
            resources.ApplyResources(toolStripButton1, "toolStripButton1");
            toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButton1.Image = Resources.CSV28;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Click += new EventHandler(toolStripButton1_Click);
            //
            // TableDock
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CloseButton = false;
            Controls.Add(dataGridView1);
            Controls.Add(treeView1);
            Controls.Add(toolStrip1);
            Name = "TableDock";
            Load += new EventHandler(TableDock_Load);
            ((ISupportInitialize)dataGridView1).EndInit();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
