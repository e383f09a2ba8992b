/*
 * Builds the series menus, the legend rows in tableLayoutPanel1 and the ScottPlot SignalXY
 * plottables for one trend chart, then loads, caches and redraws their data. Menu clicks call
 * AddSeries, which creates an empty plottable keyed in _seriesPlottables and a row tagged with its
 * series. RefreshChart then fills every plottable missing from _fullDataCache through
 * PrepareSeriesData, sets the X range from the record dock's times, sizes the Y axis and moves the
 * cursor. Removing a row drops the plottable, its cache entry and its SelectedSeries entry, so
 * re-adding that series reloads it. Charts whose Tag is "EVENT" get a fixed Y range, event markers
 * and their own Y labels.
 */
using Deedle;
using ScottPlot;
using ScottPlot.Plottables;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PQA_PC;

namespace PQA_PC
{
    /// <summary>
    /// 趋势图表控件
    /// </summary>
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        #region Add Series Methods
        /// <summary>
        /// Builds the harmonic submenu: one preset item, then 51 entries for orders 00 to 50, each
        /// with All, Max, Avg and Min. Each order owns three ChartSeries values counted from start:
        /// Min at order*3, Max at order*3+1 and Avg at order*3+2. For order 4 that is start+12,
        /// start+13 and start+14. The menu therefore depends on the enum holding these triples in
        /// this order with no gaps.
        /// </summary>
        private void AddSubItemHarm(System.Windows.Forms.MenuItem parentMenu, ChartSeries start)
        {
            var selectAll = new System.Windows.Forms.MenuItem("1,3...11 th", (a, b) =>
            {
                // Offsets 5, 11, 17, 23, 29 and 35 are the Avg slot (order*3+2) of orders 1, 3, 5,
                // 7, 9 and 11.
                AddSeries(start + 5);
                AddSeries(start + 11);
                AddSeries(start + 17);
                AddSeries(start + 23);
                AddSeries(start + 29);
                AddSeries(start + 35);
                // RefreshChart runs once after all six adds, so the data loads and the axes
                // rescale a single time.
                RefreshChart();
            });
            parentMenu.MenuItems.Add(selectAll);
            
            // The label uses two digits, so order 7 shows as "07 th".
            for (int i = 0; i < 51; i++)
            {
                var menuItem = new System.Windows.Forms.MenuItem(i.ToString("00") + " th");
                // C# for-loop variables are shared across iterations, so the lambdas capture this
                // per-iteration copy; capturing i directly would make every item see 51 when
                // clicked.
                var order = i;
                System.Windows.Forms.MenuItem[] miArray = {new System.Windows.Forms.MenuItem("All", (a, b) => {
                    // AddSeries skips a series that is already plotted or not listed in
                    // DispSeries, so "All" on a partly shown order adds only the missing ones.
                    AddSeries(start + order * 3);
                    AddSeries(start + order * 3 + 1);
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Max", (a, b) => {
                    AddSeries(start + order * 3 + 1);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Avg", (a, b) => {
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }), new System.Windows.Forms.MenuItem("Min", (a, b) => {
                    AddSeries(start + order * 3);
                    RefreshChart();
                })
             };
                menuItem.MenuItems.AddRange(miArray);
                parentMenu.MenuItems.Add(menuItem);
            }
        }
        
        /// <summary>
        /// Builds the same per-order All/Max/Avg/Min menu as the harmonic one over 51 triples
        /// counted from start, without a preset odd-order item.
        /// </summary>
        private void AddSubItemPhase(System.Windows.Forms.MenuItem parentMenu, ChartSeries start)
        {
            for (int i = 0; i < 51; i++)
            {
                var menuItem = new System.Windows.Forms.MenuItem(i.ToString("00") + " th");
                var order = i;
                System.Windows.Forms.MenuItem[] miArray = {new System.Windows.Forms.MenuItem("All", (a, b) => {
                    AddSeries(start + order * 3);
                    AddSeries(start + order * 3 + 1);
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Max", (a, b) => {
                    AddSeries(start + order * 3 + 1);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Avg", (a, b) => {
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }), new System.Windows.Forms.MenuItem("Min", (a, b) => {
                    AddSeries(start + order * 3);
                    RefreshChart();
                })
             };
                menuItem.MenuItems.AddRange(miArray);
                parentMenu.MenuItems.Add(menuItem);
            }
        }
        
        /// <summary>
        /// Builds the interharmonic menu. Labels read "NN.5 th", so order 3 shows as "03.5 th",
        /// while the offsets from start are computed exactly as in the harmonic menu.
        /// </summary>
        private void AddSubItemIntHarm(System.Windows.Forms.MenuItem parentMenu, ChartSeries start)
        {
            var selectAll = new System.Windows.Forms.MenuItem("1.5,3.5...11.5 th", (a, b) =>
            {
                // Offsets 5 to 35 in steps of 6 are the Avg slot of entries 01.5, 03.5 up to 11.5,
                // which matches the preset's label.
                AddSeries(start + 5);
                AddSeries(start + 11);
                AddSeries(start + 17);
                AddSeries(start + 23);
                AddSeries(start + 29);
                AddSeries(start + 35);
                RefreshChart();
            });
            parentMenu.MenuItems.Add(selectAll);
            
            for (int i = 0; i < 51; i++)
            {
                var menuItem = new System.Windows.Forms.MenuItem(i.ToString("00") + ".5 th");
                var order = i;
                System.Windows.Forms.MenuItem[] miArray = {new System.Windows.Forms.MenuItem("All", (a, b) => {
                    AddSeries(start + order * 3);
                    AddSeries(start + order * 3 + 1);
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Max", (a, b) => {
                    AddSeries(start + order * 3 + 1);
                    RefreshChart();
                }),new System.Windows.Forms.MenuItem("Avg", (a, b) => {
                    AddSeries(start + order * 3 + 2);
                    RefreshChart();
                }), new System.Windows.Forms.MenuItem("Min", (a, b) => {
                    AddSeries(start + order * 3);
                    RefreshChart();
                })
             };
                menuItem.MenuItems.AddRange(miArray);
                parentMenu.MenuItems.Add(menuItem);
            }
        }
        #endregion

        #region Control Panel Management
        /// <summary>
        /// Resets tableLayoutPanel1 and puts a toolbar row at the first free row. Its buttons are
        /// close, save image, shrink, grow, move up and move down, and each handler works on the
        /// row and table it finds through its button's parent chain.
        /// </summary>
        private void AddControl()
        {
            tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            tableLayoutPanel1.Width = 270;
            // 添加内边距，让内容区域与图表区域边框间隔10像素（左右各10像素）
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            // Clearing the row count, styles and controls discards any series rows already in the
            // table, although their plottables stay on the chart.
            tableLayoutPanel1.RowCount = 0;
            tableLayoutPanel1.RowStyles.Clear();
            tableLayoutPanel1.Controls.Clear();

            // WinForms docks controls in reverse of their order in Controls, so among these
            // left-docked buttons the last one added (▼) ends up leftmost.
            System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
            panel.Dock = System.Windows.Forms.DockStyle.Top;
            panel.Size = new Size(270, 20);
            panel.Margin = new System.Windows.Forms.Padding(0);

            System.Windows.Forms.Button button2 = new System.Windows.Forms.Button();
            button2.Dock = System.Windows.Forms.DockStyle.Left;
            button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button2.Text = "✖";
            button2.Size = new System.Drawing.Size(25, 20);
            button2.FlatAppearance.BorderSize = 0;
            button2.Click += (sender, args) =>
            {
                // The ancestor four levels above the button is cast to the table and the one three
                // levels up is taken as the row; any other nesting makes the cast throw or picks a
                // different control.
                var table = (System.Windows.Forms.TableLayoutPanel)((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Parent;
                int row = table.GetRow(((System.Windows.Forms.Button)sender).Parent.Parent.Parent);

                var control = table.GetControlFromPosition(0, row);
                int length = 0;
                // Each control from this row downward moves up one row, including the row's own
                // control, until the first empty cell; after that the control that was at row is
                // removed.
                while (table.GetControlFromPosition(0, row + length) != null)
                {
                    table.SetCellPosition(table.GetControlFromPosition(0, row + length),
                        new System.Windows.Forms.TableLayoutPanelCellPosition(0, row + length - 1));
                    length++;
                }
                table.Controls.Remove(control);
            };
            panel.Controls.Add(button2);

            System.Windows.Forms.Button button4 = new System.Windows.Forms.Button();
            button4.Dock = System.Windows.Forms.DockStyle.Left;
            button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button4.Text = "S";
            button4.Size = new System.Drawing.Size(25, 20);
            button4.FlatAppearance.BorderSize = 0;
            button4.Click += (sender, args) =>
            {
                SaveChartImage();
            };
            panel.Controls.Add(button4);

            System.Windows.Forms.Button button5 = new System.Windows.Forms.Button();
            button5.Dock = System.Windows.Forms.DockStyle.Left;
            button5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button5.Text = "-";
            button5.Size = new System.Drawing.Size(25, 20);
            button5.FlatAppearance.BorderSize = 0;
            button5.Click += (sender, args) =>
            {
                // Shrinking happens only above 100 pixels. A 150-pixel host drops to 100 and then
                // stops, so repeated clicks cannot collapse it.
                if (((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Height > 100)
                    ((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Height -= 50;
            };
            panel.Controls.Add(button5);

            System.Windows.Forms.Button button6 = new System.Windows.Forms.Button();
            button6.Dock = System.Windows.Forms.DockStyle.Left;
            button6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button6.Text = "+";
            button6.Size = new System.Drawing.Size(25, 20);
            button6.FlatAppearance.BorderSize = 0;
            button6.Click += (sender, args) =>
            {
                ((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Height += 50;
            };
            panel.Controls.Add(button6);

            System.Windows.Forms.Button btnUp = new System.Windows.Forms.Button();
            btnUp.Dock = System.Windows.Forms.DockStyle.Left;
            btnUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnUp.Text = "▲";
            btnUp.Size = new System.Drawing.Size(25, 20);
            btnUp.FlatAppearance.BorderSize = 0;
            btnUp.Click += (sender, args) =>
            {
                var table = (System.Windows.Forms.TableLayoutPanel)((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Parent;
                int row = table.GetRow(((System.Windows.Forms.Button)sender).Parent.Parent.Parent);
                // Row 0 has nothing above it to swap with.
                if (row == 0)
                    return;

                var control = table.GetControlFromPosition(0, row);
                var controlAbove = table.GetControlFromPosition(0, row - 1);

                // Re-adding a child with a new cell position moves it, so these two calls make the
                // rows trade places.
                table.Controls.Add(control, 0, row - 1);
                table.Controls.Add(controlAbove, 0, row);
            };
            panel.Controls.Add(btnUp);

            System.Windows.Forms.Button btnDown = new System.Windows.Forms.Button();
            btnDown.Dock = System.Windows.Forms.DockStyle.Left;
            btnDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnDown.Text = "▼";
            btnDown.Size = new System.Drawing.Size(25, 20);
            btnDown.FlatAppearance.BorderSize = 0;
            btnDown.Click += (sender, args) =>
            {
                var table = (System.Windows.Forms.TableLayoutPanel)((System.Windows.Forms.Button)sender).Parent.Parent.Parent.Parent;
                int row = table.GetRow(((System.Windows.Forms.Button)sender).Parent.Parent.Parent);

                var control = table.GetControlFromPosition(0, row);
                var controlBelow = table.GetControlFromPosition(0, row + 1);

                // The move is skipped when this row is empty or there is no row below it.
                if (control == null)
                    return;
                if (controlBelow == null)
                    return;

                table.Controls.Add(control, 0, row + 1);
                table.Controls.Add(controlBelow, 0, row);
            };
            panel.Controls.Add(btnDown);
            // Scans column 0 for the first empty cell; right after the clear above, this is row 0.
            int i = 0;
            while (true)
            {
                if (tableLayoutPanel1.GetControlFromPosition(0, i) == null)
                {
                    tableLayoutPanel1.Controls.Add(panel, 0, i);
                    break;
                }
                i++;
            }
        }
        
        /// <summary>
        /// 添加数据系列
        /// </summary>
        public void AddSeries(ChartSeries series, System.Drawing.Color? color = null)
        {
            // Returns early for a series that DispSeries doesn't list or that is already plotted,
            // so repeated calls do nothing. LogEvent takes a separate path. Otherwise it records
            // the chosen or next free color in _seriesColors and creates an empty SignalXY that
            // RefreshChart fills through the cache. It then adds the legend row, and any exception
            // is swallowed.
            if (!_recordDock.RecordData.DispSeries.Contains(series))
                return;
            
            if (_seriesPlottables.ContainsKey(series))
                return;
            
            // 处理事件系列
            if (series == ChartSeries.LogEvent)
            {
                AddEventSeries(series, color);
                return;
            }
            
            try
            {
                var seriesColor = color ?? GetNextAvailableColor();
                _seriesColors[series] = seriesColor;
                
                // The System.Drawing color is copied component by component, with alpha kept.
                var scottPlotColor = new ScottPlot.Color(seriesColor.R, seriesColor.G, seriesColor.B, seriesColor.A);
                
                // 创建初始空数据系列
                var plottable = _formsPlot.Plot.Add.SignalXY(new double[0], new double[0]);
                (plottable as ScottPlot.Plottables.SignalXY).Color = scottPlotColor;
                (plottable as ScottPlot.Plottables.SignalXY).LineWidth = 2;
                (plottable as ScottPlot.Plottables.SignalXY).MarkerSize = 0;
                (plottable as ScottPlot.Plottables.SignalXY).LegendText = ChartUtil.GetEnumDescription(series);
                
                // 保存数据系列用于更新
                _seriesPlottables[series] = plottable;
                
                // A count of 1 right after the insert above means this is the only plottable in
                // the map.
                if (_seriesPlottables.Count == 1 && series != ChartSeries.LogEvent)
                {
                    // 第一个非事件系列作为原始系列类型
                    _originalSeriesType = series;
                }
                
                if (_logTrend != null)
                {
                    // SelectedSeries gets the series only when _logTrend is set, while the row's
                    // close handler removes it in every case.
                    _recordDock.SelectedSeries.Add(series);
                }
                
                // The row stores the series in its Tag, and its handlers use that Tag to find the
                // plottable again.
                AddSeriesUIPanel(series, seriesColor);
                
                // 重新设置Y轴标签格式化器
                // 事件图表有特殊的Y轴配置，不调用SetupYAxisLabelFormatter
                if (Tag is not string tagValue1 || tagValue1 != "EVENT")
                {
                    SetupYAxisLabelFormatter();
                }
            }
            catch (Exception ex)
            {
                                // 忽略添加失败的系列
            }
        }
        
        /// <summary>
        /// 添加事件系列
        /// </summary>
        private void AddEventSeries(ChartSeries series, System.Drawing.Color? color)
        {
            // Adds the LogEvent plottable in black with zero line width. It sets no _seriesColors
            // entry, _originalSeriesType or Y formatter, and its row holds only a name label.
            // Exceptions are swallowed, as in AddSeries.
            try
            {
                // 创建初始空数据系列
                var plottable = _formsPlot.Plot.Add.SignalXY(new double[0], new double[0]);
                (plottable as ScottPlot.Plottables.SignalXY).Color = ScottPlot.Color.FromHex("#000000");
                (plottable as ScottPlot.Plottables.SignalXY).LineWidth = 0; // 不绘制线条，只绘制垂直线
                (plottable as ScottPlot.Plottables.SignalXY).MarkerSize = 0;
                (plottable as ScottPlot.Plottables.SignalXY).LegendText = ChartUtil.GetEnumDescription(series);
                
                // 保存数据系列用于更新
                _seriesPlottables[series] = plottable;
                
                if (_logTrend != null)
                {
                    _recordDock.SelectedSeries.Add(series);
                }
                
                AddEventSeriesUIPanel(series);
            }
            catch (Exception ex)
            {
                                // 忽略添加失败的系列
            }
        }
        
        /// <summary>
        /// Builds a series legend row. On the right are a "CursorValue" label and a close button;
        /// on the left are the name, a color swatch and a visibility checkbox. Every handler reads
        /// the series from the row's Tag rather than capturing it, so it still acts on the right
        /// series after rows are moved.
        /// </summary>
        private void AddSeriesUIPanel(ChartSeries series, System.Drawing.Color seriesColor)
        {
            var panel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Size = new Size(270, 20),
                Margin = new System.Windows.Forms.Padding(0),
                Tag = series
            };
            
            // The dashes stay as a placeholder until a cursor value is written into this label.
            var label = new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Right,
                Name = "CursorValue",
                Text = "----   ",
                Font = new System.Drawing.Font("Noto Sans Mono ExtCond Med", 10),
                TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                MinimumSize = new Size(0, 20),
                AutoSize = true
            };
            panel.Controls.Add(label);
            
            var button1 = new System.Windows.Forms.Button
            {
                Dock = System.Windows.Forms.DockStyle.Right,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                Text = "✖",
                Size = new Size(25, 20)
            };
            button1.FlatAppearance.BorderSize = 0;
            button1.Click += (sender, args) =>
            {
                // Here the button's direct parent is the row panel, which is why a single Parent
                // step reaches it.
                int row = tableLayoutPanel1.GetRow(((System.Windows.Forms.Button)sender).Parent);
                var targetSeries = (ChartSeries)((System.Windows.Forms.Button)sender).Parent.Tag;
                
                if (_seriesPlottables.ContainsKey(targetSeries))
                {
                    var plottable = _seriesPlottables[targetSeries] as ScottPlot.IPlottable;
                    if (plottable != null)
                    {
                        _formsPlot.Plot.Remove(plottable);
                    }
                    // Removing the key lets AddSeries create the series again later, since
                    // AddSeries returns early while the key exists.
                    _seriesPlottables.Remove(targetSeries);
                }
                
                int length = 0;
                // The rows below are shifted up the same way as in the toolbar's close handler,
                // stopping at the first empty cell.
                while (tableLayoutPanel1.GetControlFromPosition(0, row + length) != null)
                {
                    tableLayoutPanel1.SetCellPosition(tableLayoutPanel1.GetControlFromPosition(0, row + length),
                        new System.Windows.Forms.TableLayoutPanelCellPosition(0, row + length - 1));
                    length++;
                }
                // Removing the plottable and the row also clears the series from _fullDataCache,
                // so re-adding the same series loads its data into the new plottable.
                _fullDataCache.Remove(targetSeries);
                _recordDock.SelectedSeries.Remove(targetSeries);
                tableLayoutPanel1.Controls.Remove(((System.Windows.Forms.Button)sender).Parent);
                _formsPlot.Refresh();
            };
            panel.Controls.Add(button1);
            
            var label2 = new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Left,
                Text = ChartUtil.GetEnumDescription(series),
                Font = new System.Drawing.Font("Noto Sans Mono ExtCond Med", 9),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                MinimumSize = new Size(0, 20),
                AutoSize = true
            };
            panel.Controls.Add(label2);
            
            var colorPanel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Left,
                Size = new Size(40, 20)
            };
            panel.Controls.Add(colorPanel);
            
            var colorButton = new System.Windows.Forms.Button
            {
                Text = "",
                Left = 0,
                Top = 5,
                BackColor = seriesColor,
                Size = new Size(35, 10),
                FlatStyle = System.Windows.Forms.FlatStyle.Flat
            };
            colorButton.Click += (sender, args) =>
            {
                var colorDialog = new System.Windows.Forms.ColorDialog();
                if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ((System.Windows.Forms.Button)sender).BackColor = colorDialog.Color;
                    // The swatch sits inside colorPanel, so two Parent steps are needed to reach
                    // the series row and its Tag.
                    var btnTargetSeries = (ChartSeries)((System.Windows.Forms.Button)sender).Parent.Parent.Tag;
                    
                    // 更新系列颜色
                    if (_seriesPlottables.ContainsKey(btnTargetSeries))
                    {
                        var plottable = _seriesPlottables[btnTargetSeries] as ScottPlot.Plottables.SignalXY;
                        if (plottable != null)
                        {
                            // The dialog's color is passed to ScottPlot as an HTML color string.
                            plottable.Color = ScottPlot.Color.FromHex(System.Drawing.ColorTranslator.ToHtml(colorDialog.Color));
                            _formsPlot.Refresh();
                        }
                    }
                }
            };
            colorButton.FlatAppearance.BorderSize = 0;
            colorPanel.Controls.Add(colorButton);
            
            var checkBox1 = new System.Windows.Forms.CheckBox
            {
                Dock = System.Windows.Forms.DockStyle.Left,
                Checked = true,
                Text = "",
                CheckAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Size = new Size(25, 20)
            };
            // Click fires after the checkbox has toggled, so Checked already holds the new state.
            // Hiding the series keeps its data and cache entry.
            checkBox1.Click += (sender, args) =>
            {
                var targetSeries = (ChartSeries)((System.Windows.Forms.CheckBox)sender).Parent.Tag;
                if (_seriesPlottables.ContainsKey(targetSeries))
                {
                    var plottable = _seriesPlottables[targetSeries] as ScottPlot.Plottables.SignalXY;
                    if (plottable != null)
                    {
                        plottable.IsVisible = ((System.Windows.Forms.CheckBox)sender).Checked;
                        _formsPlot.Refresh();
                    }
                }
            };
            panel.Controls.Add(checkBox1);
            
            // The row goes into the first empty cell of column 0, below any rows already present.
            int i = 0;
            while (true)
            {
                if (tableLayoutPanel1.GetControlFromPosition(0, i) == null)
                {
                    tableLayoutPanel1.Controls.Add(panel, 0, i);
                    break;
                }
                i++;
            }
            // Scrolling is turned on so that rows beyond the panel's height stay reachable.
            tableLayoutPanel1.AutoScroll = true;
            tableLayoutPanel1.VerticalScroll.Visible = true;
        }
        
        /// <summary>
        /// 添加事件系列的UI面板
        /// </summary>
        private void AddEventSeriesUIPanel(ChartSeries series)
        {
            // Adds a row that holds only the event series name, with no close, color or visibility
            // controls.
            var panel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Size = new Size(270, 20),
                Margin = new System.Windows.Forms.Padding(0),
                Tag = series
            };
            
            var label2 = new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Left,
                Text = ChartUtil.GetEnumDescription(series),
                Font = new System.Drawing.Font("Noto Sans Mono ExtCond Med", 9),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                MinimumSize = new Size(0, 20),
                AutoSize = true
            };
            panel.Controls.Add(label2);
            
            int i = 0;
            while (true)
            {
                if (tableLayoutPanel1.GetControlFromPosition(0, i) == null)
                {
                    tableLayoutPanel1.Controls.Add(panel, 0, i);
                    break;
                }
                i++;
            }
            
            // 隐藏第一行的控件
            var firstControl = tableLayoutPanel1.GetControlFromPosition(0, 0);
            // This runs after the new row is placed, so if the table was empty the event row
            // itself is in row 0 and is the one hidden.
            if (firstControl != null)
            {
                firstControl.Visible = false;
            }
        }
        #endregion

        #region High-Performance Data Update
        /// <summary>
        /// 刷新图表 - 优化版本，支持时间范围和分组显示
        /// </summary>
        public void RefreshChart()
        {
            // 检查是否需要分组显示
            if (_currentGroupingMode != LogTrend.GroupingMode.None && SupportsGrouping())
            {
                // Uses the grouped refresh when a grouping mode is active and supported. Otherwise
                // it calls RefreshChart2 with NaN bounds, so the Y range is computed.
                RefreshChartWithGrouping();
            }
            else
            {
                RefreshChart2();
            }
        }
        
        /// <summary>
        /// 刷新图表 - 优化版本，带参数
        /// </summary>
        public void RefreshChart2(double min = double.NaN, double max = double.NaN, double grid = double.NaN, uint resampleSec = 0)
        {
            // Refreshing stays true for the whole call and is cleared in finally, even when an
            // exception is swallowed. The order of steps is: load missing data, set the date X
            // axis and limits, set the Y limits, add event markers or the Y formatter, apply
            // fonts, redraw, then place the cursor.
            Refreshing = true;
            
            try
            {
                // 首先获取完整数据范围并缓存（如果还没有缓存）
                bool needsCaching = _seriesPlottables.Keys.Any(series => !_fullDataCache.ContainsKey(series));
                // If any plotted series lacks a cache entry, every plotted series goes through
                // PrepareSeriesData again. Cached ones come straight back from the cache; failed
                // ones stay uncached, so the next refresh retries them.
                if (needsCaching)
                {
                    // The map is copied to a list before it is iterated.
                    var seriesList = _seriesPlottables.ToList();
                    foreach (var kvp in seriesList)
                    {
                        var series = kvp.Key;
                        var plottable = kvp.Value;
                        
                        var (xData, yData, isValid) = PrepareSeriesDataOptimized(series, 0); // 获取完整数据
                        // An invalid or empty result leaves the plottable with its current data,
                        // which is empty for a newly added series.
                        if (isValid && yData.Length > 0)
                        {
                            if (series == ChartSeries.LogEvent)
                            {
                                if (plottable is SignalXY eventSignal)
                                    UpdateSignalXYData(eventSignal, xData, yData);
                            }
                            else
                            {
                                if (plottable is SignalXY signal)
                                    UpdateSignalXYData(signal, xData, yData);
                            }
                        }
                    }
                }
                
                // 先设置图表的X轴范围为RecordDock的时间范围，确保最终显示范围是正确的
                _formsPlot.Plot.Axes.DateTimeTicksBottom();
                
                // 设置X轴为时间范围
                if (_recordDock?.StartDateTime != null && _recordDock?.EndDateTime != null)
                {
                    // ToOADate is called directly, so StartDateTime and EndDateTime are DateTime.
                    // The lifted null checks above therefore fail only when _recordDock is null.
                    var xMin = _recordDock.StartDateTime.ToOADate();
                    var xMax = _recordDock.EndDateTime.ToOADate();
                    _formsPlot.Plot.Axes.SetLimitsX(xMin, xMax);
                }
                
                // 自动调整Y轴范围
                if (!double.IsNaN(min) && !double.IsNaN(max))
                {
                    // Explicit bounds take priority over every computed range, including the fixed
                    // range of the event chart.
                    _formsPlot.Plot.Axes.SetLimitsY(min, max);
                }
                else if (_seriesPlottables.Any())
                {
                    // 事件图表使用固定的Y轴范围（对应11行事件行）
                    if (Tag is string tagValue && tagValue == "EVENT")
                    {
                        // Rows centered on the integers 1 to 11 each get half a unit of space
                        // above and below.
                        _formsPlot.Plot.Axes.SetLimitsY(0.5, 11.5);
                    }
                    else
                    {
                        // 使用RecordDock的智能范围计算（解决负载切换问题）
                        try
                        {
                            // If the computed range is null, the Y axis falls back to AutoScaleY;
                            // if the computation throws, the catch below does the same.
                            var intelligentRange = CalculateVisibleDataYRange();
                            
                            if (intelligentRange.HasValue)
                            {
                                var (smartMin, smartMax) = intelligentRange.Value;
                                
                                // RecordDock实现：添加10%边距和最小绝对边距
                                var yRange = smartMax - smartMin;
                                var marginPercent = yRange * 0.1;
                                // The margin is the larger of 10% of the span and 5% of |max|. For
                                // 200..240 that is max(4, 12) = 12, giving 188..252. A flat
                                // 230..230 gets 11.5, giving 218.5..241.5. When min and max are
                                // both 0, the margin is 0.
                                var minMargin = Math.Abs(smartMax) * 0.05;
                                var margin = Math.Max(marginPercent, minMargin);
                                
                                var finalMinValue = smartMin - margin;
                                var finalMaxValue = smartMax + margin;
                                
                                _formsPlot.Plot.Axes.SetLimitsY(finalMinValue, finalMaxValue);
                            }
                            else
                            {
                                // 智能计算失败时使用AutoScaleY
                                _formsPlot.Plot.Axes.AutoScaleY();
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // This is the fallback after the range computation throws, and a
                                // failure here is ignored too.
                                _formsPlot.Plot.Axes.AutoScaleY();
                            }
                            catch (Exception fallbackEx)
                            {
                                // AutoScaleY也失败时忽略
                            }
                        }
                    }
                }
                
                // 刷新事件标记线（仅事件图表）
                if (Tag is string tagValue2 && tagValue2 == "EVENT")
                {
                    RemoveEventMarkers();  // 先删除再添加，避免重复
                    AddEventMarkersForTimeRange();  // 在当前显示时间范围内添加事件标记
                }
                
                // 事件图表使用特殊的Y轴配置
                if (Tag is string tagValue3 && tagValue3 == "EVENT")
                {
                    SetupEventChartYAxisLabels();
                }
                else
                {
                    // 设置Y轴标签格式化器
                    SetupYAxisLabelFormatter();
                }
                
                // 应用字体
                ApplyMultilingualFonts();
                
                // The chart is redrawn before the cursor is moved, so the cursor is placed against
                // the new limits.
                _formsPlot.Refresh();
                
                // 确保cursor位置反映当前的时间范围
                if (_recordDock != null)
                {
                    if (_recordDock.CursorDateTime != null)
                    {
                        SetCursorPosition(_recordDock.CursorDateTime);
                    }
                    else if (_recordDock.StartDateTime != null)
                    {
                        // With no cursor time set, the start time is written back to the dock so
                        // that later refreshes take the branch above.
                        var cursor = _recordDock.StartDateTime;
                        _recordDock.CursorDateTime = cursor;
                        SetCursorPosition(cursor);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Refreshing = false;
            }
        }
        
        /// <summary>
        /// 高性能优化的数据准备方法
        /// </summary>
        private (double[] xData, double[] yData, bool isValid) PrepareSeriesDataOptimized(ChartSeries series, uint resampleSec = 0)
        {
            // Wraps PrepareSeriesData and turns any exception into an empty, invalid result.
            try
            {
                return PrepareSeriesData(series, resampleSec);
            }
            catch (Exception ex)
            {
                return (new double[0], new double[0], false);
            }
        }
        
        /// <summary>
        /// 准备单个指定系列的数据
        /// 优化版：支持完整数据缓存，避免因Plot.X轴限制导致的resample问题
        /// </summary>
        private (double[] xData, double[] yData, bool isValid) PrepareSeriesData(ChartSeries series, uint resampleSec)
        {
            // Returns cached arrays first, whatever resampleSec is. Otherwise it chooses a time
            // axis from the ChartSeries range, reads the values through LogFileReader and caches
            // the pair. Only successful results are cached; a null time source, empty data or an
            // exception returns invalid without storing anything.
            try
            {
                // 如果已经缓存了完整数据，直接返回
                if (_fullDataCache.ContainsKey(series))
                {
                    var cached = _fullDataCache[series];
                    return (cached.Item1, cached.Item2, true);
                }
                Deedle.Series<int, DateTime>? timeSource = null;
                
                // MsV1_U1 and MsV2_U1 are tested first, so they use the Inp time axis wherever
                // they fall in the enum order. The branches after them depend on the numeric order
                // of ChartSeries.
                if (series == ChartSeries.MsV1_U1 || series == ChartSeries.MsV2_U1)
                {
                    timeSource = _recordDock.InpTimeSeries;
                }
                else if (series < ChartSeries.U1 || series == ChartSeries.LogEvent)
                {
                    timeSource = _recordDock.InpTimeSeries;
                }
                else if (series < ChartSeries.U1InpOrder0th)
                {
                    timeSource = _recordDock.InhTimeSeries;
                }
                else
                {
                    // Interharmonic series get a time axis only when the record includes
                    // interharmonics; otherwise timeSource stays null and the result is invalid.
                    if (_recordDock.RecordData.IsIncludeIntHarm)
                        timeSource = _recordDock.IihTimeSeries;
                }
                
                if (timeSource == null)
                    return (new double[0], new double[0], false);
                
                // 处理事件系列（LogEvent）
                if (series == ChartSeries.LogEvent)
                {
                    var timeValues = timeSource.Values.ToList();
                    var xData = timeValues.Select(x => x.ToOADate()).ToArray();
                    // Event points all get Y = 0; the visible event lines come from the marker
                    // methods, not from this series.
                    var yData = Enumerable.Repeat(0.0, timeValues.Count).ToArray();
                    
                    // 缓存事件完整数据
                    _fullDataCache[series] = (xData, yData);
                    
                    return (xData, yData, true);
                }
                
                // 使用新的GetSeriseData方法读取数据（不做resample，获取完整数据）
                var dataValues = LogFileReader.RecordGetSeriseData(
                    _recordDock.CachedSeriesDatas, 
                    _recordDock.RecordData.DbPath, 
                    series, 
                    _recordDock.RecordData.RecSnapshot.Setting, 
                    _recordDock.RecordData.RecInfo);
                
                if (dataValues == null || dataValues.Count == 0)
                    return (new double[0], new double[0], false);
                
                // 对频率等特殊系列取绝对值处理
                var processedDataValues = dataValues;
                // The range is inclusive and depends on the enum order; each value in Frequency
                // through Flicker4LowFrequency is made non-negative.
                if (series >= ChartSeries.Frequency && series <= ChartSeries.Flicker4LowFrequency)
                {
                    processedDataValues = dataValues.Select(Math.Abs).ToList();
                }
                
                // The X values come from the time axis and the Y values from the reader, so their
                // lengths are set by two separate sources.
                var xDataNew = timeSource.Values.Select(x => x.ToOADate()).ToArray();
                var yDataNew = processedDataValues.Select(x => (double)x).ToArray();
                
                // 缓存完整数据
                _fullDataCache[series] = (xDataNew, yDataNew);
                
                return (xDataNew, yDataNew, true);
            }
            catch (Exception ex)
            {
                return (new double[0], new double[0], false);
            }
        }
        #endregion

        #region Transform Functions for Logarithmic Scale
        /// <summary>
        /// 根据是否为对数图表转换Y值
        /// </summary>
        private double TransformY(double y)
        {
            // Returns y unchanged on a linear chart. On a log chart 1000 becomes 3 and 0.5 becomes
            // about -0.301, while zero, negative, NaN or infinite values become NaN.
            if (!_isLogChart)
                return y;
            
            if (double.IsNaN(y) || double.IsInfinity(y) || y <= 0)
                return double.NaN;
            
            return Math.Log10(y);
        }
        
        /// <summary>
        /// 批量转换Y值数组（用于优化性能）
        /// </summary>
        private double[] TransformYArray(double[] yData)
        {
            // Returns the same array object, or null, when the chart is linear or the input is
            // empty. Otherwise it fills a new array through TransformY.
            if (!_isLogChart || yData == null || yData.Length == 0)
                return yData;
            
            var transformedData = new double[yData.Length];
            for (int i = 0; i < yData.Length; i++)
            {
                transformedData[i] = TransformY(yData[i]);
            }
            return transformedData;
        }
        #endregion
    }
}
