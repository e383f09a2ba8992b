/*
 * Builds a dockable trend view that stacks chart rows in tableLayoutPanel1 and drives them from a
 * shared RecordDock holding the full record range, the visible window and the cursor. Built-in
 * presets and user presets saved in Program.Settings both reach the same steps: create a chart
 * through TrendChartFactory, add the series the record offers, apply the current histogram mode,
 * subscribe to its time-axis events and place it in the first free row. Zoom buttons, the scroll
 * bar and axis changes raised by charts write the new window to RecordDock and then push it to
 * every chart, with _isSynchronizingTimeAxis blocking re-entry. InitChart must run first, because
 * it creates the event chart kept above the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;
using System.Threading.Tasks;
using System.Drawing;

namespace PQA_PC
{
    public partial class LogTrend : DockContent
    {
        /// <summary>
        /// Split from the resource string at '|'. Position i names both _prests[i] and
        /// _prestsLogChart[i], so all three must keep the same order. The toolbar combo and
        /// checkedListBox1 look up indexes here rather than in their own item lists, so removing a
        /// combo item does not shift the mapping.
        /// </summary>
        private readonly string[] _prestNames;
        
        // Histogram mode (None/Week/Daily)
        private GroupingMode _currentGroupingMode = GroupingMode.None;
        /// <summary>
        /// Item order None, Week, Daily matches the GroupingMode values, so SelectedIndex is cast
        /// straight to the enum and back.
        /// </summary>
        private ToolStripComboBox _groupingComboBox;
        /// <summary>
        /// Setting a different value pushes the mode to every chart through OnGroupingModeChanged,
        /// and assigning the value already held does nothing. The combo handler and the Apply
        /// button write _currentGroupingMode directly and so skip that push.
        /// </summary>
        public GroupingMode CurrentGroupingMode
        {
            get => _currentGroupingMode;
            set
            {
                if (_currentGroupingMode != value)
                {
                    // The field is written before OnGroupingModeChanged runs, because that method
                    // reads CurrentGroupingMode back for each chart.
                    _currentGroupingMode = value;
                    OnGroupingModeChanged();
                }
            }
        }
        
        /// <summary>
        /// Shared time state. FullStartDateTime and FullEndDateTime bound the record, StartDateTime
        /// and EndDateTime are the visible window and CursorDateTime is the cursor. The zoom,
        /// scroll and axis-change handlers all write here.
        /// </summary>
        private readonly RecordDock _recordDock;
        /// <summary>
        /// The event chart lives in panel3, outside tableLayoutPanel1, so loops over the table
        /// never reach it and each one handles it on its own. It stays null until InitChart runs.
        /// </summary>
        private TrendPlotControl _eventChartControl;
        
        /// <summary>
        /// Pipe-separated preset names taken from resources. The constructor splits them once into
        /// _prestNames.
        /// </summary>
        string _presetName = Properties.Resources.PRESET_NAMES;
        
        // User Preset UI components
        private ToolStripComboBox _userPresetComboBox;
        /// <summary>
        /// Load and Delete start disabled and are enabled only while the user preset combo has a
        /// selection.
        /// </summary>
        private ToolStripButton _loadPresetButton;
        private ToolStripButton _savePresetButton;
        private ToolStripButton _deletePresetButton;
        
        // Synchronization flag to prevent circular calls
        private bool _isSynchronizingTimeAxis = false;

        /// <summary>
        /// Each built-in preset is an array of chart rows, and each inner array lists the series
        /// that one row receives, here Max, Min and Avg for a voltage channel. PresetAppend adds a
        /// row only when at least one of its series is in the record's DispSeries.
        /// </summary>
        static readonly ChartSeries[][] presetUrms = {
            new[] { ChartSeries.U1Rms_Max, ChartSeries.U1Rms_Min, ChartSeries.U1Rms_Avg },
            new[] { ChartSeries.U2Rms_Max, ChartSeries.U2Rms_Min, ChartSeries.U2Rms_Avg },
            new[] { ChartSeries.U3Rms_Max, ChartSeries.U3Rms_Min, ChartSeries.U3Rms_Avg },
            new[] { ChartSeries.UPhaseAvgRms_Max, ChartSeries.UPhaseAvgRms_Min, ChartSeries.UPhaseAvgRms_Avg },
            new[] { ChartSeries.U12Rms_Max, ChartSeries.U12Rms_Min, ChartSeries.U12Rms_Avg },
            new[] { ChartSeries.U23Rms_Max, ChartSeries.U23Rms_Min, ChartSeries.U23Rms_Avg },
            new[] { ChartSeries.U31Rms_Max, ChartSeries.U31Rms_Min, ChartSeries.U31Rms_Avg },
            new[] { ChartSeries.ULineAvgRms_Max, ChartSeries.ULineAvgRms_Min, ChartSeries.ULineAvgRms_Avg },
        };
        static readonly ChartSeries[][] presetIrms = {
            new[] { ChartSeries.I1Rms_Max, ChartSeries.I1Rms_Min, ChartSeries.I1Rms_Avg },
            new[] { ChartSeries.I2Rms_Max, ChartSeries.I2Rms_Min, ChartSeries.I2Rms_Avg },
            new[] { ChartSeries.I3Rms_Max, ChartSeries.I3Rms_Min, ChartSeries.I3Rms_Avg },
            new[] { ChartSeries.INRms_Max, ChartSeries.INRms_Min, ChartSeries.INRms_Avg },
            new[] { ChartSeries.IAvgRms_Max, ChartSeries.IAvgRms_Min, ChartSeries.IAvgRms_Avg },
        };
        /// <summary>
        /// These rows hold only Max and Min; no Avg series is listed.
        /// </summary>
        static readonly ChartSeries[][] presetUhrms = {
            new[] { ChartSeries.U1HRms_Max, ChartSeries.U1HRms_Min },
            new[] { ChartSeries.U2HRms_Max, ChartSeries.U2HRms_Min },
            new[] { ChartSeries.U3HRms_Max, ChartSeries.U3HRms_Min },
            new[] { ChartSeries.U12HRms_Max, ChartSeries.U12HRms_Min },
            new[] { ChartSeries.U23HRms_Max, ChartSeries.U23HRms_Min },
            new[] { ChartSeries.U31HRms_Max, ChartSeries.U31HRms_Min },
        };
        static readonly ChartSeries[][] presetIhrms = {
            new[] { ChartSeries.I1HRms_Max, ChartSeries.I1HRms_Min },
            new[] { ChartSeries.I2HRms_Max, ChartSeries.I2HRms_Min },
            new[] { ChartSeries.I3HRms_Max, ChartSeries.I3HRms_Min },
        };
        static readonly ChartSeries[][] presetUthdf = {
            new[] { ChartSeries.U1ThdF_Max, ChartSeries.U1ThdF_Min, ChartSeries.U1ThdF_Avg },
            new[] { ChartSeries.U2ThdF_Max, ChartSeries.U2ThdF_Min, ChartSeries.U2ThdF_Avg },
            new[] { ChartSeries.U3ThdF_Max, ChartSeries.U3ThdF_Min, ChartSeries.U3ThdF_Avg },
        };

        static readonly ChartSeries[][] presetIthdf = {
            new[] { ChartSeries.I1ThdF_Max, ChartSeries.I1ThdF_Min, ChartSeries.I1ThdF_Avg },
            new[] { ChartSeries.I2ThdF_Max, ChartSeries.I2ThdF_Min, ChartSeries.I2ThdF_Avg },
            new[] { ChartSeries.I3ThdF_Max, ChartSeries.I3ThdF_Min, ChartSeries.I3ThdF_Avg },
        };

        static readonly ChartSeries[][] presetUthdr = {
            new[] { ChartSeries.U1ThdR_Max, ChartSeries.U1ThdR_Min, ChartSeries.U1ThdR_Avg },
            new[] { ChartSeries.U2ThdR_Max, ChartSeries.U2ThdR_Min, ChartSeries.U2ThdR_Avg },
            new[] { ChartSeries.U3ThdR_Max, ChartSeries.U3ThdR_Min, ChartSeries.U3ThdR_Avg }
        };

        static readonly ChartSeries[][] presetIthdr = {
            new[] { ChartSeries.I1ThdR_Max, ChartSeries.I1ThdR_Min, ChartSeries.I1ThdR_Avg },
            new[] { ChartSeries.I2ThdR_Max, ChartSeries.I2ThdR_Min, ChartSeries.I2ThdR_Avg },
            new[] { ChartSeries.I3ThdR_Max, ChartSeries.I3ThdR_Min, ChartSeries.I3ThdR_Avg }
        };

        static readonly ChartSeries[][] presetP = {
            new[] { ChartSeries.P1_Max, ChartSeries.P1_Min, ChartSeries.P1_Avg },
            new[] { ChartSeries.P2_Max, ChartSeries.P2_Min, ChartSeries.P2_Avg },
            new[] { ChartSeries.P3_Max, ChartSeries.P3_Min, ChartSeries.P3_Avg },
            new[] { ChartSeries.PSum_Max, ChartSeries.PSum_Min, ChartSeries.PSum_Avg },
        };
        static readonly ChartSeries[][] presetS = {
            new[] { ChartSeries.S1_Max, ChartSeries.S1_Min, ChartSeries.S1_Avg },
            new[] { ChartSeries.S2_Max, ChartSeries.S2_Min, ChartSeries.S2_Avg },
            new[] { ChartSeries.S3_Max, ChartSeries.S3_Min, ChartSeries.S3_Avg },
            new[] { ChartSeries.SSum_Max, ChartSeries.SSum_Min, ChartSeries.SSum_Avg },
        };
        static readonly ChartSeries[][] presetQ = {
            new[] { ChartSeries.Q1_Max, ChartSeries.Q1_Min, ChartSeries.Q1_Avg },
            new[] { ChartSeries.Q2_Max, ChartSeries.Q2_Min, ChartSeries.Q2_Avg },
            new[] { ChartSeries.Q3_Max, ChartSeries.Q3_Min, ChartSeries.Q3_Avg },
            new[] { ChartSeries.QSum_Max, ChartSeries.QSum_Min, ChartSeries.QSum_Avg },
        };
        static readonly ChartSeries[][] presetPF = {
            new[] { ChartSeries.PF1_Max, ChartSeries.PF1_Min, ChartSeries.PF1_Avg },
            new[] { ChartSeries.PF2_Max, ChartSeries.PF2_Min, ChartSeries.PF2_Avg },
            new[] { ChartSeries.PF3_Max, ChartSeries.PF3_Min, ChartSeries.PF3_Avg },
            new[] { ChartSeries.PFSum_Max, ChartSeries.PFSum_Min, ChartSeries.PFSum_Avg },
            new[] { ChartSeries.DPF1_Max, ChartSeries.DPF1_Min, ChartSeries.DPF1_Avg },
            new[] { ChartSeries.DPF2_Max, ChartSeries.DPF2_Min, ChartSeries.DPF2_Avg },
            new[] { ChartSeries.DPF3_Max, ChartSeries.DPF3_Min, ChartSeries.DPF3_Avg },
            new[] { ChartSeries.DPFSum_Max, ChartSeries.DPFSum_Min, ChartSeries.DPFSum_Avg },
        };
        static readonly ChartSeries[][] presetKF = {
            new[] { ChartSeries.KF1_Max, ChartSeries.KF1_Min, ChartSeries.KF1_Avg },
            new[] { ChartSeries.KF2_Max, ChartSeries.KF2_Min, ChartSeries.KF2_Avg },
            new[] { ChartSeries.KF3_Max, ChartSeries.KF3_Min, ChartSeries.KF3_Avg },

        };        
        /// <summary>
        /// Two rows, each pairing two series instead of a Max/Min/Avg triple.
        /// </summary>
        static readonly ChartSeries[][] presetWPWQ = {
            new[] { ChartSeries.WPP, ChartSeries.WPN },
            new[] { ChartSeries.WQLEAD, ChartSeries.WQLAG },
        };
        static readonly ChartSeries[][] presetunb = {
            new[] { ChartSeries.UUnb_Max, ChartSeries.UUnb_Min, ChartSeries.UUnb_Avg },
            new[] { ChartSeries.IUnb_Max, ChartSeries.IUnb_Min, ChartSeries.IUnb_Avg },
            new[] { ChartSeries.UUnb0_Max, ChartSeries.UUnb0_Min, ChartSeries.UUnb0_Avg },
            new[] { ChartSeries.IUnb0_Max, ChartSeries.IUnb0_Min, ChartSeries.IUnb0_Avg },
        };
        static readonly ChartSeries[][] presetFreq = {
            new[] { ChartSeries.Freq_Max, ChartSeries.Freq_Min, ChartSeries.Freq_Avg },
            new[] { ChartSeries.Freq10s_Max, ChartSeries.Freq10s_Min, ChartSeries.Freq10s_Avg }
        };

        /// <summary>
        /// Each row lists the Max series for orders 01, 03, 05, 07, 09 and 11 of one channel.
        /// </summary>
        static readonly ChartSeries[][] presetUharm = {
            new[] { ChartSeries.Harm_U1_01_Max, ChartSeries.Harm_U1_03_Max, ChartSeries.Harm_U1_05_Max, ChartSeries.Harm_U1_07_Max, ChartSeries.Harm_U1_09_Max, ChartSeries.Harm_U1_11_Max },
            new[] { ChartSeries.Harm_U2_01_Max, ChartSeries.Harm_U2_03_Max, ChartSeries.Harm_U2_05_Max, ChartSeries.Harm_U2_07_Max, ChartSeries.Harm_U2_09_Max, ChartSeries.Harm_U2_11_Max },
            new[] { ChartSeries.Harm_U3_01_Max, ChartSeries.Harm_U3_03_Max, ChartSeries.Harm_U3_05_Max, ChartSeries.Harm_U3_07_Max, ChartSeries.Harm_U3_09_Max, ChartSeries.Harm_U3_11_Max }
        };
        static readonly ChartSeries[][] presetIharm = {
            new[] { ChartSeries.Harm_I1_01_Max, ChartSeries.Harm_I1_03_Max, ChartSeries.Harm_I1_05_Max, ChartSeries.Harm_I1_07_Max, ChartSeries.Harm_I1_09_Max, ChartSeries.Harm_I1_11_Max },
            new[] { ChartSeries.Harm_I2_01_Max, ChartSeries.Harm_I2_03_Max, ChartSeries.Harm_I2_05_Max, ChartSeries.Harm_I2_07_Max, ChartSeries.Harm_I2_09_Max, ChartSeries.Harm_I2_11_Max },
            new[] { ChartSeries.Harm_I3_01_Max, ChartSeries.Harm_I3_03_Max, ChartSeries.Harm_I3_05_Max, ChartSeries.Harm_I3_07_Max, ChartSeries.Harm_I3_09_Max, ChartSeries.Harm_I3_11_Max }
        };
        static readonly ChartSeries[][] presetFlicker = {
            new[] { ChartSeries.Pst1min1_Max, ChartSeries.Pst1min1_Min, ChartSeries.Pst1min1_Avg },
            new[] { ChartSeries.Pst1min2_Max, ChartSeries.Pst1min2_Min, ChartSeries.Pst1min2_Avg },
            new[] { ChartSeries.Pst1min3_Max, ChartSeries.Pst1min3_Min, ChartSeries.Pst1min3_Avg },
            new[] { ChartSeries.Pst1_Max, ChartSeries.Pst1_Min, ChartSeries.Pst1_Avg },
            new[] { ChartSeries.Pst2_Max, ChartSeries.Pst2_Min, ChartSeries.Pst2_Avg },
            new[] { ChartSeries.Pst3_Max, ChartSeries.Pst3_Min, ChartSeries.Pst3_Avg },
            new[] { ChartSeries.Plt1_Max, ChartSeries.Plt1_Min, ChartSeries.Plt1_Avg },
            new[] { ChartSeries.Plt2_Max, ChartSeries.Plt2_Min, ChartSeries.Plt2_Avg },
            new[] { ChartSeries.Plt3_Max, ChartSeries.Plt3_Min, ChartSeries.Plt3_Avg },

        };

        /// <summary>
        /// Indexed like _prestNames, so the order of these entries must match the name order in the
        /// resource string.
        /// </summary>
        readonly ChartSeries[][][] _prests = new ChartSeries[][][] {
            presetUrms, presetIrms, presetUhrms, presetIhrms, presetUthdf, presetIthdf, presetUthdr, presetIthdr,
            presetKF, presetunb, presetFreq, presetP, presetS, presetQ, presetPF,
            presetWPWQ, presetFlicker,
            presetUharm, presetIharm
        };
        /// <summary>
        /// Log-scale flag for each entry of _prests, in the same order and with the same length,
        /// 19. Only the last two, the harmonic presets, can be true, and only when
        /// Program.UseHarmValue is false.
        /// </summary>
        readonly bool[] _prestsLogChart = {
            false,false,false,false,false,false,false,false,
            false,false,false,false,false,false,false,
            false, false,
            !Program.UseHarmValue, !Program.UseHarmValue,
        };

        // User Preset 관리
        readonly List<LogTrendPreset> _userPresets = new List<LogTrendPreset>();

        /// <summary>
        /// Histogram 모드
        /// </summary>
        public enum GroupingMode
        {
            /// <summary>
            /// Each value equals the index of its entry in _groupingComboBox, and the code casts
            /// between the two in both directions.
            /// </summary>
            None = 0,
            Week = 1,
            Daily = 2,
        }

        /// <summary>
        /// User Preset 데이터 구조
        /// </summary>
        private class LogTrendPreset
        {
            public string Name { get; set; }
            /// <summary>
            /// One entry per chart row. Each inner list holds that row's series together with the
            /// colour each was drawn in.
            /// </summary>
            public List<List<SeriesInfo>> Charts { get; set; } = new List<List<SeriesInfo>>();
            
            public LogTrendPreset(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// 시리즈 정보 (색상 포함)
        /// </summary>
        private class SeriesInfo
        {
            public ChartSeries Series { get; set; }
            public Color Color { get; set; }
            
            public SeriesInfo(ChartSeries series, Color color)
            {
                Series = series;
                Color = color;
            }
        }

        /// <summary>
        /// Charts registered for time-axis events. RegisterChartControl fills the list, and
        /// UnregisterChartControl trims it when a control leaves the table.
        /// </summary>
        readonly List<UserControl> _chartControls = new List<UserControl>();

        /// <summary>
        /// Builds the toolbar in a fixed order: the built-in preset combo with Add and Replace at
        /// positions 0 to 2, then Add Blank, the user preset group, the histogram group, and
        /// finally the zoom buttons moved to the end. RecordData must already be set on recordDock,
        /// because the harmonic and version checks read it here.
        /// </summary>
        public LogTrend(RecordDock recordDock)
        {
            _recordDock = recordDock;
            
            InitializeComponent();
            this.CloseButton = false;
            this.Text = Properties.Resources.LogTrend_Trend;

            // Must come before the combo and button handlers are wired, since they look up indexes
            // in _prestNames.
            _prestNames = _presetName.Split('|');
            
            ToolStripComboBox presetComboBox = new ToolStripComboBox();
            presetComboBox.Items.AddRange(_prestNames);
            // Items are removed by their exact text, so this only has an effect when the resource
            // names contain those strings.
            if (!_recordDock.RecordData.IsIncludeHarm) {
                presetComboBox.Items.Remove("Volt Harmonics");   // remove Volt Harmonics
                presetComboBox.Items.Remove("Amps Harmonics");   // remove Amps Harmonics
            }
            presetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            presetComboBox.SelectedIndex = 0;
            presetComboBox.AutoSize = false;
            presetComboBox.Width = 150;
            presetComboBox.Height = toolStrip1.Height;
            // Worked cases: a recording at version 1.0 or 0.0 loses Flicker, while 1.1 keeps it.
            if (recordDock.RecordData.RecInfo.VerMajor <= 1 && recordDock.RecordData.RecInfo.VerMinor <= 0)
            {
                // remove Flicker
                presetComboBox.Items.Remove("Flicker");
            }
            // Inserting at 0 puts the combo before the designer's items, and Add and Replace
            // follow at 1 and 2.
            toolStrip1.Items.Insert(0, presetComboBox);

            ToolStripButton addButton = new ToolStripButton(Properties.Resources.Add);
            addButton.Click += (a, b) =>
            {
                // IndexOf runs against the full name list, so the index stays valid after items
                // were removed from the combo.
                int index = _prestNames.ToList().IndexOf(presetComboBox.SelectedItem as string);
                // The task is discarded. On the UI thread, PresetAppend builds all rows inside a
                // synchronous Invoke, so they exist before the click returns.
                _ = PresetAppend(_prests[index], _prestsLogChart[index]);
            };
            toolStrip1.Items.Insert(1, addButton);

            ToolStripButton replaceButton = new ToolStripButton(Properties.Resources.Replace);
            replaceButton.Click += (a, b) => 
            {
                int index = _prestNames.ToList().IndexOf(presetComboBox.SelectedItem as string);
                // Replace clears every row first and then appends the selected preset.
                PresetReplace(_prests[index], _prestsLogChart[index]);
            };
            toolStrip1.Items.Insert(2, replaceButton);

            // panel5 holds checkedListBox1 and the Apply and Restore buttons in panel6, and it
            // starts hidden.
            panel5.Visible = false;
            
            ToolStripButton addBlankButton = new ToolStripButton(Properties.Resources.Add_Blank);
            addBlankButton.Click += (a, b) =>
            {
                // A single empty row. PresetAppend always adds a row that has no series, so this
                // yields one blank chart.
                ChartSeries[][] preset = { new ChartSeries[] { } };
                _ = PresetAppend(preset);
            };
            toolStrip1.Items.Add(addBlankButton);
            
            // Add User Preset UI components
            AddUserPresetUI();
            // Loading comes after AddUserPresetUI because it refreshes _userPresetComboBox and the
            // Load and Delete buttons, which must exist by then.
            LoadUserPresetsFromSettings();

            // Add Histogram mode (grouping) UI
            toolStrip1.Items.Add(new ToolStripSeparator());
            var groupingLabel = new ToolStripLabel("Histogram:");
            toolStrip1.Items.Add(groupingLabel);
            _groupingComboBox = new ToolStripComboBox("groupingComboBox");
            _groupingComboBox.Items.AddRange(new object[] { "None", "Week", "Daily" });
            _groupingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Starts at index 0 because _currentGroupingMode is initialised to None.
            _groupingComboBox.SelectedIndex = (int)_currentGroupingMode;
            _groupingComboBox.Width = 80;
            _groupingComboBox.SelectedIndexChanged += GroupingComboBox_SelectedIndexChanged;
            toolStrip1.Items.Add(_groupingComboBox);

            var groupingApplyBtn = new ToolStripButton("Apply")
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ToolTipText = "선택한 Histogram 모드를 현재 차트 세트에 적용합니다 (재생성)"
            };
            groupingApplyBtn.Click += GroupingApplyButton_Click;
            toolStrip1.Items.Add(groupingApplyBtn);

            // move Zoom buttons to the right-most
            toolStrip1.Items.Remove(toolStripSeparator3);
            // Removing these items and adding them again places the separator and the three zoom
            // buttons after every item added above.
            toolStrip1.Items.Remove(toolStripButton5);
            toolStrip1.Items.Remove(toolStripButton6);
            toolStrip1.Items.Remove(toolStripButton7);
            toolStrip1.Items.Add(toolStripSeparator3);
            toolStrip1.Items.Add(toolStripButton5);
            toolStrip1.Items.Add(toolStripButton6);
            toolStrip1.Items.Add(toolStripButton7);

            // Enable double buffering
            typeof(TableLayoutPanel).InvokeMember(
                "DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic,
                null, tableLayoutPanel1, new object[] { true }
            );

            // 초기화 시 기존에 로드된 모든 차트 도구 제거
            ClearAllChartRows();
        }
        
        /// <summary>
        /// 모든 차트 행을 제거하고 차트 컨트롤을 제거합니다
        /// </summary>
        private void ClearAllChartRows()
        {
            // 테이블에 추가된 모든 컨트롤 제거
            foreach (var control in tableLayoutPanel1.Controls.OfType<Control>().ToList())
            {
                // The loop runs over a ToList copy, because removing from the live collection
                // while enumerating it would fail. Each removal raises ControlRemoved, which
                // unhooks the chart's axis events and calls Removing on a TrendPlotControl before
                // it is disposed here.
                tableLayoutPanel1.Controls.Remove(control);
                // Dispose failures are swallowed so that one control cannot stop the others from
                // being cleared.
                try { control.Dispose(); } catch (Exception) { }
            }
            // 행 수 및 스타일 초기화
            tableLayoutPanel1.RowCount = 0;
            // RowCount and the row styles go back to zero, so the next AddControl scan starts
            // again at row 0.
            tableLayoutPanel1.RowStyles.Clear();
            tableLayoutPanel1.Controls.Clear();
        }

        // 복원 기능
        public void RestoreSeletions()
        {
            // The stored value is the comma-joined list that button1_Click writes. For example,
            // "A,B" checks A and B, and names not in the list are ignored.
            List<string> items = Program.Settings["LogTrend"]["CheckedItems"].ToString().Split(',').ToList();
            // Every item is unchecked first, so only the saved names end up checked.
            for (int i = 0; i < checkedListBox1.Items.Count; ++i)
            {
                checkedListBox1.SetItemChecked(i, false);
            }

            // checkedListBox1의 항목들을 반복
            foreach (var item in items)
            {
                if (checkedListBox1.Items.Contains(item))
                {
                    var index = checkedListBox1.Items.IndexOf(item);
                    checkedListBox1.SetItemChecked(index, true); // 항목을 체크 상태로 설정
                }
            }
        }

        /// <summary>
        /// The clear runs on the calling thread, and the append then marshals itself to the UI
        /// thread if needed.
        /// </summary>
        public void PresetReplace(ChartSeries[][] preset, bool logchart = false)
        {
            ClearAllChartRows();
            _ = PresetAppend(preset, logchart);
        }

        /// <summary>
        /// Appends one chart row for each inner array of preset, in order, below the existing rows.
        /// An empty inner array always gives a blank chart. Otherwise a row is added only if
        /// DispSeries holds at least one of its series, and only those series are added. Each chart
        /// gets CurrentGroupingMode and is registered for axis sync before AddControl places it.
        /// When progress is given, it reports values from 20 towards 50.
        /// </summary>
        public async Task PresetAppend(ChartSeries[][] preset, bool logchart = false, IProgress<(string status, int progress, string detail, int chartNumber)> progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            // Called off the UI thread, the whole call is run again on the UI thread and awaited.
            if (this.InvokeRequired) {
                await (Task)this.Invoke((Func<Task>)(async () => await PresetAppend(preset, logchart, progress, cancellationToken)));
                return;
            }

            // On the UI thread, Invoke runs the delegate at once, so every row exists by the time
            // PresetAppend returns.
            this.Invoke((MethodInvoker)delegate {
                progress?.Report((Properties.Resources.LoadingPreset, 20, "", 0));
                int n = 0;
                foreach (ChartSeries[] series in preset)
                {
                    bool add = false;
                    if (series.Length == 0) add = true;
                    else
                    {
                        foreach (var serie in series)
                        {
                            if (_recordDock.RecordData.DispSeries.Contains(serie))
                            {
                                add = true;
                                break;
                            }
                        }
                    }
                    if (add)
                    {
                        // RowCount grows before AddControl looks for the first empty cell in
                        // column 0.
                        tableLayoutPanel1.RowCount++;
                        // 새로운 통합 컨트롤 생성 (TrendPlotControl 또는 호환 LogTrendControl 래퍼)
                        var trendControl = TrendChartFactory.CreateTrendChart(_recordDock, this, logchart);
                        // When GetTrendChart yields null, the created control is not placed,
                        // registered or refreshed.
                        var iTrendChart = TrendChartFactory.GetTrendChart(trendControl);
                        if (iTrendChart != null)
                        {
                            foreach (var serie in series)
                            {
                                if (_recordDock.RecordData.DispSeries.Contains(serie))
                                {
                                    iTrendChart.AddSeries(serie);
                                }
                            }
                            // apply histogram grouping mode + register for time axis sync
                            iTrendChart.SetGroupingMode(CurrentGroupingMode);
                            // Registering subscribes TimeAxisChanged before placement, and the
                            // size refresh and redraw follow once the control is in the table.
                            RegisterChartControl(trendControl);
                            AddControl(trendControl);
                            iTrendChart.ChartSizeRefresh();
                            iTrendChart.RefreshChart();
                        }
                        n++;
                        // Integer progress is scaled by preset.Length, not by the number of rows
                        // added. With 8 rows and n = 4 added, it reports 20 + 120/8 = 35.
                        progress?.Report((Properties.Resources.LoadingPreset, 20 + (n * 30 / preset.Length), "", 0));
                    }
                }
            });
        }
        
        /// <summary>
        /// Sends the cursor time to every table chart, last row first, and then to the event chart.
        /// InitChart must have run first, because _eventChartControl is used here without a null
        /// check.
        /// </summary>
        public void SetCursorPosition(DateTime dt)
        {
            for (int i = tableLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                var chartControl = tableLayoutPanel1.Controls[i] as UserControl;
                var iTrendChart = TrendChartFactory.GetTrendChart(chartControl);
                if (iTrendChart != null)
                {
                    iTrendChart.SetCursorPosition(dt);
                }
            }
            _eventChartControl.SetCursorPosition(dt);
        }

        /// <summary>
        /// Resets the table on load: 10 pixels of side padding, no rows, and auto-scroll with only
        /// the vertical bar shown.
        /// </summary>
        private void LogTrend_Load(object sender, EventArgs e)
        {
            tableLayoutPanel1.BackColor = Color.White;
            tableLayoutPanel1.Padding = new Padding(10, 0, 10, 0);
            tableLayoutPanel1.RowCount = 0;
            tableLayoutPanel1.RowStyles.Clear();

            tableLayoutPanel1.VerticalScroll.Visible = true;
            tableLayoutPanel1.HorizontalScroll.Visible = false;
            tableLayoutPanel1.AutoScroll = true;
        }

        /// <summary>
        /// Creates the event chart in panel3 and registers it, so its axis changes reach the table
        /// charts. It then appends the voltage RMS preset as the first chart set. Must run once
        /// before SetCursorPosition or SetCursorRange are used for the event chart.
        /// </summary>
        public async Task InitChart(IProgress<(string status, int progress, string detail, int chartNumber)> progress = null, System.Threading.CancellationToken cancellationToken = default, bool isBlank = false)
        {
            panel3.Padding = new Padding(10, 0, 10, 0);
            // 이벤트 차트 생성 (공통)
            _eventChartControl = new TrendPlotControl(_recordDock, this, false);
            // SnapshotChartConfigs skips any chart whose Tag is "EVENT".
            _eventChartControl.Tag = "EVENT";
            _eventChartControl.Dock = DockStyle.Top;
            _eventChartControl.Height = 100;
            panel3.Controls.Add(_eventChartControl);
            _eventChartControl.AddSeries(ChartSeries.LogEvent);
            // The event chart is held at None, and OnGroupingModeChanged puts it back to None
            // after every mode change.
            _eventChartControl.SetGroupingMode(GroupingMode.None); // EVENT는 항상 None
            // 시간 축 공유: 이벤트 차트도 등록
            RegisterChartControl(_eventChartControl);
            _eventChartControl.ChartSizeRefresh();
            _eventChartControl.RefreshChart();

            panel2.Width = SystemInformation.VerticalScrollBarWidth;

            // Default chart set on open: the voltage RMS rows, on a linear scale.
            _ = PresetAppend(presetUrms);
        }

        /// <summary>
        /// Places c in the first empty cell of column 0, scanning rows 0, 1, 2 and so on, so a row
        /// freed by a removal is reused before the table grows. Off the UI thread it reposts itself
        /// with BeginInvoke and returns without waiting.
        /// </summary>
        private void AddControl(Control c)
        {
            if (this.tableLayoutPanel1.InvokeRequired)
            {
                this.tableLayoutPanel1.BeginInvoke(new Action<Control>(AddControl), new object[] { c });
            }
            else
            {
                int row = 0;
                while (true)
                {
                    if (tableLayoutPanel1.GetControlFromPosition(0, row) == null)
                    {
                        tableLayoutPanel1.Controls.Add(c, 0, row);
                        break;
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// Lays the scroll bar from x = 320 to the panel's right edge, at y = 100 and 15 pixels
        /// tall. For example, a 1100-pixel-wide panel gives a 780-pixel bar. The y offset equals
        /// the 100-pixel event chart height set in InitChart.
        /// </summary>
        private void panel1_Resize(object sender, EventArgs e)
        {
            hScrollBar1.Size = panel1.Size;
            hScrollBar1.Width -= 320;
            hScrollBar1.Left = 320;
            hScrollBar1.Top = 100;
            hScrollBar1.Height = 15;
        }

        /// <summary>
        /// Maps the record onto scroll units of seconds counted from FullStartDateTime. Example: a
        /// 24-hour record viewed from 06:00 to 12:00 gives Maximum 86400, LargeChange 21600 and
        /// Value 21600. The numbers are worked out on the calling thread and applied later through
        /// BeginInvoke.
        /// </summary>
        public void RefreshScrollbar()
        {
            double fs = 0, fe = (_recordDock.FullEndDateTime - _recordDock.FullStartDateTime).TotalSeconds;
            double ss = (_recordDock.StartDateTime - _recordDock.FullStartDateTime).TotalSeconds;
            double se = (_recordDock.EndDateTime - _recordDock.FullStartDateTime).TotalSeconds;
            this.BeginInvoke((Action)delegate
            {
                hScrollBar1.Minimum = (int)fs;
                hScrollBar1.Maximum = (int)fe;
                hScrollBar1.LargeChange = (int)(se - ss);
                // ss is clamped into fs..fe before it is assigned, because setting Value outside
                // Minimum..Maximum throws.
                if (ss < fs) ss = fs;
                if (ss > fe) ss = fe;
                hScrollBar1.Value = (int)ss;
            });
        }

        /// <summary>
        /// When the range equals RecordDock's current window, only the axis sync runs, guarded by
        /// _isSynchronizingTimeAxis against re-entry. Otherwise each table chart, last row first,
        /// and then the event chart get SetCursorRange.
        /// </summary>
        public void SetCursorRange(DateTime startDateTime, DateTime endDateTime)
        {
            if (_recordDock.StartDateTime == startDateTime && _recordDock.EndDateTime == endDateTime)
            {
                // This is a redraw with same range, just do synchronization
                if (!_isSynchronizingTimeAxis)
                {
                    try
                    {
                        _isSynchronizingTimeAxis = true;
                        SynchronizeAllChartsTimeAxis(startDateTime, endDateTime);
                    }
                    finally
                    {
                        _isSynchronizingTimeAxis = false;
                    }
                }
            }
            else
            {
                // normal update. 마지막으로 생성된 차트부터 갱신 후 event 갱신
                for (int i = tableLayoutPanel1.Controls.Count - 1; i >= 0; i--)
                {
                    var chartControl = tableLayoutPanel1.Controls[i] as UserControl;
                    var iTrendChart = TrendChartFactory.GetTrendChart(chartControl);
                    if (iTrendChart != null)
                    {
                        iTrendChart.SetCursorRange(startDateTime, endDateTime);
                    }
                }
                
                _eventChartControl?.SetCursorRange(startDateTime, endDateTime);
            }
        }

        /// <summary>
        /// Zoom reset: shows the full record range and puts the cursor at its midpoint. Does
        /// nothing while a histogram mode is active.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            if (CurrentGroupingMode != GroupingMode.None) return; // ignore zoom in grouping mode
            _recordDock.StartDateTime = _recordDock.FullStartDateTime;
            _recordDock.EndDateTime = _recordDock.FullEndDateTime;
            _recordDock.CursorDateTime = _recordDock.StartDateTime.AddSeconds((_recordDock.EndDateTime - _recordDock.StartDateTime).TotalSeconds / 2);

            // Explicitly synchronize time axis for all charts
            SynchronizeAllChartsTimeAxis(_recordDock.StartDateTime, _recordDock.EndDateTime);
        }

        /// <summary>
        /// Zoom out widens the window by a quarter of its length on each side and then clamps it to
        /// the record. With the record starting at 00:00, the window 04:00–08:00 becomes
        /// 03:00–09:00, and 00:30–04:30 becomes 00:00–05:30 after the start is clamped.
        /// </summary>
        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            if (CurrentGroupingMode != GroupingMode.None) return; // ignore zoom in grouping mode
            var s = _recordDock.StartDateTime;
            var ee = _recordDock.EndDateTime;
            var diff = ee - s;
            s = s.AddSeconds(diff.TotalSeconds / -4);
            ee = ee.AddSeconds(diff.TotalSeconds / 4);
            if (s < _recordDock.FullStartDateTime) s = _recordDock.FullStartDateTime;
            if (ee > _recordDock.FullEndDateTime) ee = _recordDock.FullEndDateTime;
            _recordDock.StartDateTime = s;
            _recordDock.EndDateTime = ee;
            _recordDock.CursorDateTime = _recordDock.StartDateTime.AddSeconds((_recordDock.EndDateTime - _recordDock.StartDateTime).TotalSeconds / 2);

            // Explicitly synchronize time axis for all charts
            SynchronizeAllChartsTimeAxis(_recordDock.StartDateTime, _recordDock.EndDateTime);
        }

        /// <summary>
        /// Zoom in narrows the window by a quarter of its length on each side and keeps the centre,
        /// so 00:00–08:00 becomes 02:00–06:00. No clamp is needed because the window only shrinks.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            if (CurrentGroupingMode != GroupingMode.None) return; // ignore zoom in grouping mode
            var s = _recordDock.StartDateTime;
            var ee = _recordDock.EndDateTime;
            var diff = ee - s;
            s = s.AddSeconds(diff.TotalSeconds / 4);
            ee = ee.AddSeconds(diff.TotalSeconds / -4);
            _recordDock.StartDateTime = s;
            _recordDock.EndDateTime = ee;
            // Start and end are written before the cursor, so the midpoint is taken from the new
            // window.
            _recordDock.CursorDateTime = _recordDock.StartDateTime.AddSeconds((_recordDock.EndDateTime - _recordDock.StartDateTime).TotalSeconds / 2);

            // Explicitly synchronize time axis for all charts
            SynchronizeAllChartsTimeAxis(_recordDock.StartDateTime, _recordDock.EndDateTime);
        }

        /// <summary>
        /// Keeps the window length and moves its start to FullStartDateTime plus NewValue seconds.
        /// For example, a 2-hour window with NewValue 3600 becomes 01:00–03:00 after the record
        /// start, and the cursor moves to the new midpoint.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // Events that leave the value unchanged return before RecordDock is touched.
            if (e.OldValue == e.NewValue) return;
            var ss = _recordDock.EndDateTime - _recordDock.StartDateTime;

            _recordDock.StartDateTime = _recordDock.FullStartDateTime.AddSeconds(e.NewValue);
            _recordDock.EndDateTime = _recordDock.StartDateTime + ss;
            _recordDock.CursorDateTime = _recordDock.StartDateTime.AddSeconds((_recordDock.EndDateTime - _recordDock.StartDateTime).TotalSeconds / 2);

            // Explicitly synchronize time axis for all charts
            SynchronizeAllChartsTimeAxis(_recordDock.StartDateTime, _recordDock.EndDateTime);
        }

        private void tableLayoutPanel1_ControlAdded(object sender, ControlEventArgs e)
        {
        }

        /// <summary>
        /// Runs for every removal, including each one made by ClearAllChartRows. It unhooks the
        /// chart's axis events, calls Removing on a TrendPlotControl, and then restores the table's
        /// scroll position.
        /// </summary>
        private void tableLayoutPanel1_ControlRemoved(object sender, ControlEventArgs e)
        {
            // save scorll bar position
            var pos = tableLayoutPanel1.AutoScrollPosition;
            
            // Unregister chart from time axis synchronization
            if (e.Control is UserControl uc)
                UnregisterChartControl(uc);
            if (e.Control is TrendPlotControl tpc)
                tpc.Removing();

            BeginInvoke((Action)(() =>
            {
                // AutoScrollPosition reads back negative offsets but must be set with positive
                // ones, hence Math.Abs. Posting through BeginInvoke applies the position after the
                // table has laid itself out again.
                tableLayoutPanel1.AutoScrollPosition = new Point(Math.Abs(pos.X), Math.Abs(pos.Y));
            }));
        }

        /// <summary>
        /// Saves the checked names to settings, then replaces all charts with the rows of every
        /// checked preset, flattened in checklist order into a single PresetAppend call.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) // 선택된 preset Apply
        {
            ClearAllChartRows(); // remove exist ctl
            List<string> cehckitems = new List<string>();
            foreach (var item in checkedListBox1.CheckedItems)
            {
                cehckitems.Add(item.ToString());
            }
            // The names are joined with ',', and RestoreSeletions splits them back on that
            // character.
            Program.Settings["LogTrend"]["CheckedItems"] = string.Join(",", cehckitems.ToArray());
            Program.SettingSave();

            List<ChartSeries[]> chartseries = new List<ChartSeries[]>();
            foreach (var item in checkedListBox1.CheckedItems)
            {
                // Each checked item's text is looked up in _prestNames to find its rows in
                // _prests.
                int index = _prestNames.ToList().IndexOf(item as string);
                for (int j = 0; j < _prests[index].Length; j++)
                {
                    chartseries.Add(_prests[index][j]);
                }
            }
            // Preserve current grouping mode across preset append (defensive)
            var currentMode = CurrentGroupingMode;
            // PresetAppend hands CurrentGroupingMode to each new chart itself.
            _ = PresetAppend(chartseries.ToArray());
            // Reapply grouping mode to avoid any accidental reset and refresh gap area
            if (currentMode != GroupingMode.None)
            {
                this.BeginInvoke((Action)(() =>
                {
                    CurrentGroupingMode = currentMode;
                }));
            }
        }

        /// <summary>
        /// Re-checks the list from saved settings without rebuilding any charts. The grouping mode
        /// is assigned again once the handler has finished, through BeginInvoke.
        /// </summary>
        private void button2_Click(object sender, EventArgs e) // 최종 체크된 사항 복원
        {
            var currentMode = CurrentGroupingMode;
            RestoreSeletions();
            this.BeginInvoke((Action)(() =>
            {
                CurrentGroupingMode = currentMode;
            }));
        }
        
        /// <summary>
        /// Histogram 모드 변경 이벤트 핸들러
        /// </summary>
        private void GroupingComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only records the new mode and toggles the zoom buttons. Charts keep their old mode
            // until Apply rebuilds them, because writing the field directly skips
            // OnGroupingModeChanged.
            if (!(sender is ToolStripComboBox combo)) return;
            var mode = (GroupingMode)combo.SelectedIndex;
            // When OnGroupingModeChanged sets the combo from code, the field already holds the
            // mode, so the handler returns here.
            if (_currentGroupingMode == mode) return;
            _currentGroupingMode = mode;
            // Apply zoom UI only; actual apply button triggers rebuild/refresh
            ApplyZoomUiForGroupingMode();
        }
        
        /// <summary>
        /// Histogram Apply 버튼 클릭 이벤트 핸들러
        /// </summary>
        private void GroupingApplyButton_Click(object sender, EventArgs e)
        {
            // Rebuilds every chart so that the selected mode takes effect.
            if (_groupingComboBox == null) return;
            var mode = (GroupingMode)_groupingComboBox.SelectedIndex;

            // 현재 차트 구성 수집 (행별 시리즈/로그체크 상태)
            var chartConfigs = SnapshotChartConfigs();
            // 모드 변경 및 버튼 상태 반영
            _currentGroupingMode = mode;
            // The mode is set before the rebuild, because PresetAppend gives CurrentGroupingMode
            // to each new chart. The snapshot was taken before ClearAllChartRows disposes the
            // controls it reads.
            ApplyZoomUiForGroupingMode();

            // 차트가 없으면 재구성할 필요 없음
            if (chartConfigs.Count == 0) return;

            // 전체 재생성: None 모드에서도 재구성하여 누적 문제 방지
            ClearAllChartRows();
            // Each saved row is appended as its own one-row preset with its own log flag, so rows
            // keep their order and their scale.
            foreach (var cfg in chartConfigs)
            {
                var seriesArray = new ChartSeries[][] { cfg.Series };
                _ = PresetAppend(seriesArray, cfg.LogChart);
            }
        }

        /// <summary>
        /// Reads column 0 row by row in table order. It skips cells with no chart GetTrendChart
        /// recognises, the "EVENT" chart, and charts with no series. Scanning up to the larger of
        /// RowCount and the control count also covers a table whose RowCount is behind its
        /// controls.
        /// </summary>
        private List<(ChartSeries[] Series, bool LogChart)> SnapshotChartConfigs()
        {
            var list = new List<(ChartSeries[] Series, bool LogChart)>();
            int rowCount = Math.Max(tableLayoutPanel1.RowCount, tableLayoutPanel1.Controls.Count);
            for (int i = 0; i < rowCount; i++)
            {
                var ctl = tableLayoutPanel1.GetControlFromPosition(0, i) as UserControl;
                var itc = TrendChartFactory.GetTrendChart(ctl);
                if (itc == null) continue;
                if (itc.Tag is string tag && tag == "EVENT") continue;
                // Only series are captured, from the keys of GetSeriesPlottables. Colours are not
                // taken here, so the rebuilt charts get whatever AddSeries assigns.
                var series = itc.GetSeriesPlottables().Keys.ToArray();
                if (series.Length == 0) continue;
                list.Add((series, itc.IsLogChart));
            }
            return list;
        }
        
        /// <summary>
        /// Histogram 모드에 따라 Zoom UI만 갱신 (데이터 재생성 없음)
        /// </summary>
        private void ApplyZoomUiForGroupingMode()
        {
            // The zoom buttons are disabled in Week and Daily modes, in line with the early
            // returns in their click handlers. Any error from setting Enabled is swallowed.
            bool grouping = _currentGroupingMode != GroupingMode.None;
            try
            {
                toolStripButton5.Enabled = !grouping;
                toolStripButton6.Enabled = !grouping;
                toolStripButton7.Enabled = !grouping;
            }
            catch { }
        }
        
        /// <summary>
        /// Called by the CurrentGroupingMode setter. It applies the mode to every table chart,
        /// keeps the event chart at None, redraws everything, and updates the combo when the mode
        /// was set in code.
        /// </summary>
        private void OnGroupingModeChanged()
        {
            // 모든 차트에 모드 적용
            for (int i = tableLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                var chartControl = tableLayoutPanel1.Controls[i] as UserControl;
                var iTrendChart = TrendChartFactory.GetTrendChart(chartControl);
                if (iTrendChart != null)
                {
                    iTrendChart.SetGroupingMode(CurrentGroupingMode);
                }
            }
            
            // 이벤트 차트는 항상 None
            if (_eventChartControl != null)
            {
                _eventChartControl.SetGroupingMode(GroupingMode.None);
            }
            
            // 차트 새로고침
            RefreshAllCharts();
            // Sync combo if changed programmatically
            if (_groupingComboBox != null && _groupingComboBox.SelectedIndex != (int)_currentGroupingMode)
            {
                // Setting SelectedIndex raises GroupingComboBox_SelectedIndexChanged, which
                // returns early because the field already holds this mode.
                _groupingComboBox.SelectedIndex = (int)_currentGroupingMode;
            }
            
            // Housekeeping(Zoom) 버튼 활성/비활성
            ApplyZoomUiForGroupingMode();
        }
        
        /// <summary>
        /// Redraws every table chart, last row first, and then the event chart.
        /// </summary>
        private void RefreshAllCharts()
        {
            for (int i = tableLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                var chartControl = tableLayoutPanel1.Controls[i] as UserControl;
                var iTrendChart = TrendChartFactory.GetTrendChart(chartControl);
                iTrendChart?.RefreshChart();
            }
            
            if (_eventChartControl != null)
            {
                _eventChartControl.RefreshChart();
            }
        }
        
        /// <summary>
        /// TrendPlotControl의 시간 축 변경 이벤트 핸들러
        /// </summary>
        private void OnTrendPlotTimeAxisChanged(object sender, TrendPlotControl.TimeAxisChangedEventArgs e)
        {
            // Prevent circular calls
            if (_isSynchronizingTimeAxis)
                return;
                
            // Handles an axis change raised by one chart. RecordDock gets the new window, and
            // every other table chart follows, with e.Source skipped so it is not sent its own
            // change. The flag drops nested events raised during the sync, failures are swallowed,
            // and finally always clears the flag.
            try
            {
                _isSynchronizingTimeAxis = true;
                
                // RecordDock 업데이트
                _recordDock.StartDateTime = e.StartTime;
                // CursorDateTime is left as it is here, unlike in the zoom and scroll handlers.
                _recordDock.EndDateTime = e.EndTime;
                
                // 모든 차트에 시간 축 동기화
                SynchronizeAllChartsTimeAxis(e.StartTime, e.EndTime, e.Source);
                // Histogram(Grouping) 모드일 때는 시간 축이 바뀌어도 재생성하지 않음
            }
            catch (Exception)
            {
                // Silently continue if synchronization fails
            }
            finally
            {
                _isSynchronizingTimeAxis = false;
            }
        }
        
        /// <summary>
        /// 모든 차트의 시간 축을 동기화합니다 (이벤트 차트 포함)
        /// </summary>
        private void SynchronizeAllChartsTimeAxis(DateTime startTime, DateTime endTime, TrendPlotControl excludeSource = null)
        {
            // Synchronize all TrendPlotControl charts including those in grouping mode
            for (int i = tableLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                // Only TrendPlotControl rows are synced, with animation off and updateRecordDock
                // false, because every caller has already written RecordDock. Other control types
                // in the table are left alone.
                var chartControl = tableLayoutPanel1.Controls[i] as UserControl;
                if (chartControl is TrendPlotControl trendControl && trendControl != excludeSource)
                {
                    trendControl.SynchronizeTimeAxis(startTime, endTime, useAnimation: false, updateRecordDock: false);
                }
            }
                
            // Also refresh event chart
            if (_eventChartControl != null)
            {
                // The event chart sits outside the table and is only redrawn here; it is not given
                // the new axis.
                _eventChartControl.RefreshChart();
            }
        }
        
        /// <summary>
        /// 차트 컨트롤을 등록하고 이벤트 핸들러를 설정합니다
        /// </summary>
        private void RegisterChartControl(UserControl control)
        {
            // Null is ignored, and a control already in _chartControls is not added a second time.
            if (control == null) return;
            
            // 차트 컨트롤 리스트에 추가
            if (!_chartControls.Contains(control))
            {
                _chartControls.Add(control);
            }
            
            // TrendPlotControl인 경우 이벤트 핸들러 추가 (중복 방지)
            if (control is TrendPlotControl trendPlot)
            {
                // Unsubscribing first means repeated registration still leaves exactly one handler
                // attached.
                trendPlot.TimeAxisChanged -= OnTrendPlotTimeAxisChanged;
                trendPlot.TimeAxisChanged += OnTrendPlotTimeAxisChanged;
            }
        }
        
        /// <summary>
        /// 차트 컨트롤을 제거합니다
        /// </summary>
        private void UnregisterChartControl(UserControl control)
        {
            // Called from ControlRemoved. List.Remove just returns false for a control that is not
            // in the list.
            if (control == null) return;
            
            // 차트 컨트롤 리스트에서 제거
            _chartControls.Remove(control);
            
            // TrendPlotControl인 경우 이벤트 핸들러 제거
            if (control is TrendPlotControl trendPlot)
            {
                trendPlot.TimeAxisChanged -= OnTrendPlotTimeAxisChanged;
            }
        }
        
        /// <summary>
        /// User Preset UI 컴포넌트 초기화
        /// </summary>
        private void AddUserPresetUI()
        {
            // Add separator
            toolStrip1.Items.Add(new ToolStripSeparator());
            
            // Add label
            ToolStripLabel label = new ToolStripLabel("User Preset:");
            // The user preset group is appended after the built-in preset controls: a label, the
            // combo, then Load, Save and Delete.
            toolStrip1.Items.Add(label);
            
            // Add ComboBox
            _userPresetComboBox = new ToolStripComboBox
            {
                Name = "userPresetComboBox",
                Width = 120,
                DropDownStyle = ComboBoxStyle.DropDownList,
                ToolTipText = "Select user preset"
            };
            // A selection change only toggles Load and Delete; nothing is loaded until Load is
            // clicked.
            _userPresetComboBox.SelectedIndexChanged += UserPresetComboBox_SelectedIndexChanged;
            toolStrip1.Items.Add(_userPresetComboBox);
            
            // Add Load button
            _loadPresetButton = new ToolStripButton
            {
                Text = "Load",
                ToolTipText = "Load selected preset",
                Enabled = false
            };
            _loadPresetButton.Click += LoadPresetButton_Click;
            toolStrip1.Items.Add(_loadPresetButton);
            
            // Add Save button
            _savePresetButton = new ToolStripButton
            {
                Text = "Save",
                ToolTipText = "Save current chart configuration as preset"
            };
            _savePresetButton.Click += SavePresetButton_Click;
            toolStrip1.Items.Add(_savePresetButton);
            
            // Add Delete button
            _deletePresetButton = new ToolStripButton
            {
                Text = "Delete",
                ToolTipText = "Delete selected preset",
                Enabled = false
            };
            _deletePresetButton.Click += DeletePresetButton_Click;
            toolStrip1.Items.Add(_deletePresetButton);
        }
        
        /// <summary>
        /// User Preset ComboBox 갱신
        /// </summary>
        private void RefreshUserPresetComboBox()
        {
            // Remembers the selected name, so the rebuilt list can select it again if that preset
            // still exists. After a delete nothing is selected, and Load and Delete are disabled.
            string selectedItem = _userPresetComboBox.SelectedItem?.ToString();
            
            _userPresetComboBox.Items.Clear();
            foreach (var preset in _userPresets)
            {
                _userPresetComboBox.Items.Add(preset.Name);
            }
            
            // 기존 선택 복원
            if (!string.IsNullOrEmpty(selectedItem) && _userPresetComboBox.Items.Contains(selectedItem))
            {
                _userPresetComboBox.SelectedItem = selectedItem;
            }
            
            // 버튼 활성화 상태 업데이트
            bool hasSelection = _userPresetComboBox.SelectedIndex >= 0;
            
            _loadPresetButton.Enabled = hasSelection;
            _deletePresetButton.Enabled = hasSelection;
        }
        
        /// <summary>
        /// User Preset ComboBox 선택 변경 이벤트
        /// </summary>
        private void UserPresetComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool hasSelection = _userPresetComboBox.SelectedIndex >= 0;
            _loadPresetButton.Enabled = hasSelection;
            _deletePresetButton.Enabled = hasSelection;
        }
        
        /// <summary>
        /// Load 버튼 클릭 이벤트
        /// </summary>
        private void LoadPresetButton_Click(object sender, EventArgs e)
        {
            // The preset is found by its display name. Names are unique, because Save replaces an
            // existing preset with the same name.
            if (_userPresetComboBox.SelectedIndex < 0)
                return;
                
            string presetName = _userPresetComboBox.SelectedItem.ToString();
            var preset = _userPresets.FirstOrDefault(p => p.Name == presetName);
            
            if (preset != null)
            {
                ApplyUserPreset(preset);
            }
        }
        
        /// <summary>
        /// Save 버튼 클릭 이벤트
        /// </summary>
        private void SavePresetButton_Click(object sender, EventArgs e)
        {
            // 저장할 차트가 있는지 확인
            if (tableLayoutPanel1.Controls.Count == 0)
            {
                MessageBox.Show(Properties.Resources.LogTrend_NoChartsToSave, Properties.Resources.LogTrend_SavePreset, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // 사용자에게 preset 이름 입력 받기
            string presetName = ShowInputDialog(Properties.Resources.LogTrend_EnterPresetName, Properties.Resources.LogTrend_SavePreset, "My Preset");
            
            // ShowInputDialog returns null on Cancel, so both Cancel and a blank name stop here.
            // The name arrives already trimmed.
            if (string.IsNullOrWhiteSpace(presetName))
                return;
                
            // 현재 차트 구성 수집
            var preset = GetCurrentChartConfiguration(presetName);
            
            // 이미 존재하는 이름인지 확인
            var existingPreset = _userPresets.FirstOrDefault(p => p.Name == presetName);
            // Overwriting needs a Yes. The old entry is removed and the new one is appended at the
            // end of the list, so it moves to the bottom of the combo.
            if (existingPreset != null)
            {
                var result = MessageBox.Show(string.Format(Properties.Resources.LogTrend_PresetExists, presetName), Properties.Resources.LogTrend_SavePreset, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    
                if (result != DialogResult.Yes)
                    return;
                    
                // 기존 preset 제거
                _userPresets.Remove(existingPreset);
            }
            
            // Preset 추가 및 저장
            _userPresets.Add(preset);
            // Settings are written before the combo is rebuilt, so the stored order matches the
            // combo order.
            SaveUserPresetsToSettings();
            RefreshUserPresetComboBox();
            
            // 새로 저장된 preset 선택
            _userPresetComboBox.SelectedItem = presetName;
            
            MessageBox.Show(string.Format(Properties.Resources.LogTrend_PresetSaved, presetName), 
                Properties.Resources.LogTrend_SavePreset, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        
        /// <summary>
        /// Delete 버튼 클릭 이벤트
        /// </summary>
        private void DeletePresetButton_Click(object sender, EventArgs e)
        {
            if (_userPresetComboBox.SelectedIndex < 0)
                return;
                
            string presetName = _userPresetComboBox.SelectedItem.ToString();
            
            var result = MessageBox.Show(string.Format(Properties.Resources.LogTrend_DeletePresetConfirm, presetName), 
                Properties.Resources.LogTrend_DeletePreset, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
            // Nothing changes unless the user confirms, and then settings and combo are updated
            // together.
            if (result == DialogResult.Yes)
            {
                var preset = _userPresets.FirstOrDefault(p => p.Name == presetName);
                if (preset != null)
                {
                    _userPresets.Remove(preset);
                    SaveUserPresetsToSettings();
                    RefreshUserPresetComboBox();
                    
                    MessageBox.Show(string.Format(Properties.Resources.LogTrend_PresetDeleted, presetName), 
                        Properties.Resources.LogTrend_DeletePreset, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        
        /// <summary>
        /// 현재 차트 구성을 LogTrendPreset 객체로 변환 (각 시리즈의 색상도 함께 저장)
        /// </summary>
        private LogTrendPreset GetCurrentChartConfiguration(string name)
        {
            // Walks rows 0 to RowCount-1 in column 0 and records each chart's series with its
            // current colour.
            var preset = new LogTrendPreset(name);

            // 각 차트의 시리즈 정보 수집 (색상 포함)
            for (int i = 0; i < tableLayoutPanel1.RowCount; i++)
            {
                if (!(tableLayoutPanel1.GetControlFromPosition(0, i) is UserControl chartControl))
                    continue;

                var iTrendChart = TrendChartFactory.GetTrendChart(chartControl);
                if (iTrendChart == null)
                    continue;

                var seriesInfoList = new List<SeriesInfo>();

                // 현재 차트에 표시된 시리즈와 색상 추가
                var currentSeries = iTrendChart.GetSeriesPlottables();
                // Colours come from a separate map keyed by series, while the plottables map
                // decides which series are saved. A series missing from the colour map is stored
                // as Black, and charts with no series are left out.
                var currentColors = iTrendChart.GetSeriesColors();
                
                foreach (ChartSeries series in currentSeries.Keys)
                {
                    Color seriesColor = currentColors.ContainsKey(series) ? 
                        currentColors[series] : Color.Black;
                    seriesInfoList.Add(new SeriesInfo(series, seriesColor));
                }

                // 시리즈가 있는 차트만 추가
                if (seriesInfoList.Count > 0)
                {
                    preset.Charts.Add(seriesInfoList);
                }
            }

            return preset;
        }
        
        /// <summary>
        /// 시리즈가 현재 데이터에서 사용 가능한지 확인
        /// </summary>
        private bool IsSeriesAvailable(ChartSeries series)
        {
            // 기본 조건: 데이터셋에 시리즈가 있는지 확인
            if (!_recordDock.RecordData.DispSeries.Contains(series))
                return false;
            
            // Harmonic voltage/current 시리즈는 헤더에 Harmonic 블록이 있어야 함
            if (series >= ChartSeries.Harm_U1_00_Min && series < ChartSeries.IntHarm_U1_00_Min && !_recordDock.RecordData.IsIncludeHarm)
                return false;
            
            // Interharmonic 시리즈는 헤더에 Interharmonic 블록이 있어야 함
            if (series >= ChartSeries.IntHarm_U1_00_Min && !_recordDock.RecordData.IsIncludeIntHarm)
                return false;
            
            // Reaching this line means DispSeries holds the series and the record includes any
            // harmonic block it needs (enum values from Harm_U1_00_Min up to, but not including,
            // IntHarm_U1_00_Min) or interharmonic block (from IntHarm_U1_00_Min on). Both checks
            // rely on that enum order.
            return true;
        }
        
        /// <summary>
        /// User Preset을 현재 차트에 적용 (저장된 색상으로)
        /// </summary>
        private void ApplyUserPreset(LogTrendPreset preset)
        {
            // 사용자 확인 가져오기
            var confirmResult = MessageBox.Show(
                string.Format(Properties.Resources.LogTrend_ApplyPresetConfirm, preset.Name),
                Properties.Resources.LogTrend_ApplyPreset,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question
            );
            
            // Declining the prompt leaves the current charts untouched.
            if (confirmResult != DialogResult.Yes)
                return;
            
            // 먼저 사용 가능한 차트 데이터를 준비
            var availableCharts = new List<List<SeriesInfo>>();
            foreach (var chart in preset.Charts)
            {
                // Series the current record cannot show are dropped from each chart, and a chart
                // left empty is dropped as a whole.
                var availableSeries = chart.Where(s => IsSeriesAvailable(s.Series)).ToList();
                if (availableSeries.Count > 0)
                {
                    availableCharts.Add(availableSeries);
                }
            }
            
            // 사용 가능한 차트가 없으면 기존 차트를 제거하지 않음
            if (availableCharts.Count == 0)
            {
                // With nothing usable, the existing charts are kept and the user is told.
                MessageBox.Show(Properties.Resources.LogTrend_NoSeriesAvailable, Properties.Resources.LogTrend_ApplyPreset, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // 사용 가능한 데이터가 있을 때만 기존 차트 제거
            ClearAllChartRows();

            // 사용 가능한 시리즈만 필터링하여 차트 생성
            foreach (var chartSeries in availableCharts)
            {
                // TrendPlotControl 생성
                tableLayoutPanel1.RowCount++;
                // Charts built from user presets always use a linear scale (log flag false) and
                // get their saved colours through the two-argument AddSeries. The other steps
                // match PresetAppend.
                var trendControl = TrendChartFactory.CreateTrendChart(_recordDock, this, false);
                var iTrendChart = TrendChartFactory.GetTrendChart(trendControl);
                
                if (iTrendChart != null)
                {
                    // 사용 가능한 시리즈만 추가 (저장된 색상 사용)
                    foreach (var seriesInfo in chartSeries)
                    {
                        iTrendChart.AddSeries(seriesInfo.Series, seriesInfo.Color);
                    }
                    
                    // apply histogram grouping mode + register for time axis sync
                    iTrendChart.SetGroupingMode(CurrentGroupingMode);
                    RegisterChartControl(trendControl);
                    AddControl(trendControl);
                    iTrendChart.ChartSizeRefresh();
                    iTrendChart.RefreshChart();
                }
            }
        }
        
        /// <summary>
        /// User Preset 설정을 IniFile에 저장 (색상 정보 포함)
        /// </summary>
        private void SaveUserPresetsToSettings()
        {
            // Format: presets are joined by '|', each written as the name and ':' followed by its
            // charts joined by ';', and each chart is a ','-joined list of the series id, '#', and
            // the ColorTranslator.ToHtml text without its leading '#'. Example: preset "A" with
            // one chart holding series id 12 drawn in Color.FromArgb(18, 52, 86) is stored as
            // "A:12#123456". Exceptions are swallowed.
            try
            {
                if (_userPresets.Count == 0)
                {
                    // An empty list is stored as an empty string, which
                    // LoadUserPresetsFromSettings treats as having no presets.
                    Program.Settings["LogTrend"]["UserPresets"] = ""; // 빈 값으로 설정
                    Program.SettingSave();
                    return;
                }
                
                // 간단한 문자열 형식으로 저장: "name:series#color,series#color;chart2...|name2:series..."
                var presetStrings = new List<string>();
                
                foreach (var preset in _userPresets)
                {
                    var chartStrings = new List<string>();
                    
                    // 각 차트의 시리즈와 색상 정보를 "series#color"로 저장
                    foreach (var chart in preset.Charts)
                    {
                        var seriesStrings = chart.Select(s => 
                            $"{(int)s.Series}#{ColorTranslator.ToHtml(s.Color).TrimStart('#')}");
                        // Each chart becomes its series strings joined by ','.
                        chartStrings.Add(string.Join(",", seriesStrings));
                    }
                    
                    // 각 preset을 ":"로 구분하여 저장
                    presetStrings.Add(preset.Name + ":" + string.Join(";", chartStrings));
                }
                
                Program.Settings["LogTrend"]["UserPresets"] = string.Join("|", presetStrings);
                Program.SettingSave();
            }
            catch (Exception)
            {
                // Ignore save errors
            }
        }
        
        /// <summary>
        /// IniFile에서 User Preset 설정을 로드 (색상 정보 포함)
        /// </summary>
        private void LoadUserPresetsFromSettings()
        {
            try
            {
                // Parses the format written by SaveUserPresetsToSettings. An empty value leaves
                // _userPresets as it is and only refreshes the combo; any other value clears the
                // list and rebuilds it.
                string data = Program.Settings["LogTrend"]["UserPresets"].ToString();
                if (string.IsNullOrEmpty(data))
                {
                    RefreshUserPresetComboBox();
                    return;
                }
                
                _userPresets.Clear();
                
                // 데이터 파싱: "name:series#color,series#color;chart2...|name2:series..."
                var presetStrings = data.Split('|');
                
                foreach (string presetString in presetStrings)
                {
                    if (string.IsNullOrEmpty(presetString) || !presetString.Contains(':'))
                        continue;
                        
                    int colonIndex = presetString.IndexOf(':');
                    // The name is everything before the first ':', trimmed. So "A:12#123456" gives
                    // the name "A" and the chart data "12#123456", and entries with an empty name
                    // are skipped.
                    string name = presetString.Substring(0, colonIndex).Trim();
                    string chartData = presetString.Substring(colonIndex + 1);
                    
                    if (string.IsNullOrEmpty(name))
                        continue;
                        
                    var preset = new LogTrendPreset(name);
                    // Empty pieces between separators are dropped, so "A:;12#123456" yields one
                    // chart.
                    var chartStrings = chartData.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    
                    foreach (string chartString in chartStrings)
                    {
                        var seriesInfoList = new List<SeriesInfo>();
                        var seriesStrings = chartString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        
                        for (int k = 0; k < seriesStrings.Length; k++)
                        {
                            var parts = seriesStrings[k].Split('#');
                            // A series whose id does not parse as an integer is skipped, and the
                            // rest of the chart is still read.
                            if (parts.Length >= 1 && int.TryParse(parts[0], out int seriesId))
                            {
                                ChartSeries series = (ChartSeries)seriesId;
                                Color color = Color.Black; // 기본값
                                
                                // 색상 정보 파싱 시도
                                if (parts.Length >= 2)
                                {
                                    try
                                    {
                                        // The '#' is added back before parsing. An unreadable
                                        // colour, or a missing colour part, falls back to Black.
                                        color = ColorTranslator.FromHtml("#" + parts[1]);
                                    }
                                    catch
                                    {
                                        // 색상 파싱 실패 시 기본값 사용
                                        color = Color.Black;
                                    }
                                }
                                
                                seriesInfoList.Add(new SeriesInfo(series, color));
                            }
                        }
                        
                        if (seriesInfoList.Count > 0)
                        {
                            preset.Charts.Add(seriesInfoList);
                        }
                    }
                    
                    // A preset whose charts all came out empty is not kept.
                    if (preset.Charts.Count > 0)
                    {
                        _userPresets.Add(preset);
                    }
                }
                
                // On an exception, the catch also refreshes the combo, which then shows whatever
                // presets were parsed before the error.
                RefreshUserPresetComboBox();
            }
            catch (Exception)
            {
                // Ignore load errors, start fresh
                RefreshUserPresetComboBox();
            }
        }
        
        /// <summary>
        /// 간단한 입력 다이얼로그
        /// </summary>
        private string ShowInputDialog(string prompt, string title, string defaultValue = "")
        {
            // Modal prompt built in code. It returns the trimmed text on OK and null on Cancel or
            // close. Enter and Escape map to OK and Cancel through AcceptButton and CancelButton,
            // and the using block disposes the form along with its controls.
            using (Form form = new Form())
            {
                form.Text = title;
                form.Width = 350;
                form.Height = 150;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                
                Label label = new Label() { Text = prompt, Left = 10, Top = 15, Width = 320, AutoSize = true };
                TextBox textBox = new TextBox() { Left = 10, Top = 40, Width = 310, Text = defaultValue };
                Button okButton = new Button() { Text = "OK", Left = 160, Top = 75, Width = 75, DialogResult = DialogResult.OK };
                Button cancelButton = new Button() { Text = "Cancel", Left = 245, Top = 75, Width = 75, DialogResult = DialogResult.Cancel };
                
                form.Controls.Add(label);
                form.Controls.Add(textBox);
                form.Controls.Add(okButton);
                form.Controls.Add(cancelButton);
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                
                return form.ShowDialog() == DialogResult.OK ? textBox.Text.Trim() : null;
            }
        }
    }
}
