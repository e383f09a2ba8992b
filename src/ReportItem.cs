/*
 * Builds the catalogue of report checkbox items, sorted into named groups, plus built-in presets
 * that pick subsets of those items by key. The group list returned by GetReportGroups is the only
 * definition of which keys exist, and every lookup and validation helper rebuilds it and derives
 * its answer from it. Presets store plain key strings, so they can be checked and trimmed against
 * that catalogue before use. Items, groups and presets are plain mutable objects, and each call
 * hands out fresh instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace PQA_PC
{
	/// <summary>
	/// Report 아이템 정보를 담는 클래스
	/// </summary>
	public class ReportItem
	{
		public string Key { get; set; }
		public string DisplayNameKey { get; set; } // Resource 키
		public string Description { get; set; }
		public bool IsSelected { get; set; }

		public ReportItem(string key, string displayNameKey, string description = "")
		{
			Key = key;
			DisplayNameKey = displayNameKey;
			Description = description;
			// Items start unselected, and GetReportGroups creates new items on each call, so a
			// selection made on one returned list does not show up in the next.
			IsSelected = false;
		}
	}

	/// <summary>
	/// Report 그룹 정보를 담는 클래스
	/// </summary>
	public class ReportGroup
	{
		public string GroupKey { get; set; }
		public string GroupNameKey { get; set; } // Resource 키
		public List<ReportItem> Items { get; set; }

		public ReportGroup(string groupKey, string groupNameKey)
		{
			GroupKey = groupKey;
			GroupNameKey = groupNameKey;
			// Items starts as an empty list so callers can AddRange or iterate without a null
			// check.
			Items = new List<ReportItem>();
		}

		/// <summary>
		/// 그룹 내 모든 아이템 선택/해제
		/// </summary>
		public void SelectAll(bool selected)
		{
			foreach (var item in Items)
			{
				// This sets the flag on every item in this group only, whatever its current state;
				// an empty group is left unchanged.
				item.IsSelected = selected;
			}
		}

		/// <summary>
		/// 선택된 아이템 개수
		/// </summary>
		public int SelectedCount => Items.FindAll(item => item.IsSelected).Count;
		
		/// <summary>
		/// 전체 아이템 개수
		/// </summary>
		public int TotalCount => Items.Count;
	}

	/// <summary>
	/// 프리셋 정보
	/// </summary>
	public class ReportPreset
	{
		public string Name { get; set; }
		public List<string> SelectedItemKeys { get; set; }

		public ReportPreset(string name)
		{
			Name = name;
			// Keys here are meant to match ReportItem.Key values such as "chkMin", not display
			// names; anything else is removed by ValidateAndCleanPreset.
			SelectedItemKeys = new List<string>();
		}
	}

	/// <summary>
	/// ReportItemForm에서 사용하는 체크박스 항목 및 프리셋 관리
	/// </summary>
	public static class ReportItemConfiguration
	{
		/// <summary>
		/// 모든 ReportGroup 목록 반환
		/// </summary>
		public static List<ReportGroup> GetReportGroups()
		{
			// A fresh list is built on every call, so callers may change the returned groups
			// without affecting later calls, but each lookup helper below pays for a full rebuild.
			var groups = new List<ReportGroup>();

			// Basic Information
			var basicInfo = new ReportGroup("BasicInfo", "Basic Information");
			basicInfo.Items.AddRange(new[]
			{
				new ReportItem("chkMeasurementInfo", "Measurement Information"),
				new ReportItem("chkClientInfo", "Client Information"),
				new ReportItem("chkMeasurementSettings", "Measurement Settings"),
				new ReportItem("chkInstrumentInfo", "Instrument Information")
			});
			groups.Add(basicInfo);

			// Summary
			var summary = new ReportGroup("Summary", "Summary Information");
			summary.Items.AddRange(new[]
			{
				new ReportItem("chkRecordSummary", "Record Summary"),
				new ReportItem("chkEventSummary", "Event Summary")
			});
			groups.Add(summary);

			// Basic Measurements
			var basicMeasurements = new ReportGroup("BasicMeasurements", "Basic Measurements");
			basicMeasurements.Items.AddRange(new[]
			{
				new ReportItem("chkVoltageRMS", "Voltage RMS"),
				new ReportItem("chkCurrentRMS", "Current RMS"),
				new ReportItem("chkUnbalance", "Unbalance"),
				new ReportItem("chkFrequency", "Frequency"),
				new ReportItem("chkFlicker", "Flicker"),
				new ReportItem("chkEvents", "Events")
			});
			groups.Add(basicMeasurements);

			// Statistics
			var statistics = new ReportGroup("Statistics", "Statistics");
			statistics.Items.AddRange(new[]
			{
				new ReportItem("chkMin", "MIN"),
				new ReportItem("chkMax", "MAX"),
				new ReportItem("chkAvg", "AVG")
			});
			groups.Add(statistics);

			// Harmonics
			var harmonics = new ReportGroup("Harmonics", "Harmonics");
			harmonics.Items.AddRange(new[]
			{
				new ReportItem("chkVoltageTHDf", "Voltage THDf"),
				new ReportItem("chkVoltageTHDr", "Voltage THDr"),
				new ReportItem("chkCurrentTHDf", "Current THDf"),
				new ReportItem("chkCurrentTHDr", "Current THDr"),
				new ReportItem("chkKFactor", "K Factor"),
				new ReportItem("chkVoltageHarmonics", "Voltage Harmonics"),
				new ReportItem("chkCurrentHarmonics", "Current Harmonics")
			});
			groups.Add(harmonics);

			// Harmonics Statistics
			var harmonicsStat = new ReportGroup("HarmonicsStatistics", "Harmonics Statistics");
			harmonicsStat.Items.AddRange(new[]
			{
				new ReportItem("chkHarmMin", "Harm MIN"),
				new ReportItem("chkHarmMax", "Harm MAX"),
				new ReportItem("chkHarmAvg", "Harm AVG")
			});
			groups.Add(harmonicsStat);

			// Power and Others
			var power = new ReportGroup("Power", "Power & Others");
			// Nine items, the largest group; the seven groups hold 34 items in total.
			power.Items.AddRange(new[]
			{
				new ReportItem("chkActivePower", "Active Power"),
				new ReportItem("chkReactivePower", "Reactive Power"),
				new ReportItem("chkApparentPower", "Apparent Power"),
				new ReportItem("chkPowerFactorDPF", "Power Factor (DPF)"),
				new ReportItem("chkPowerFactorPF", "Power Factor (PF)"),
				new ReportItem("chkHistograms", "Histograms"),
				new ReportItem("chkEnergy", "Energy"),
				new ReportItem("chkTotal", "Total"),
				new ReportItem("chkPhase", "Phase")
			});
			groups.Add(power);

			return groups;
		}

		/// <summary>
		/// 기본 프리셋 생성
		/// </summary>
		public static List<ReportPreset> GetDefaultPresets()
		{
			var presets = new List<ReportPreset>();

			// Basic Report
			var basicReport = new ReportPreset("Basic Report");
			// Basic Report selects 19 keys, covering the info and summary items, the core
			// measurements, statistics and some power items, but no harmonics, flicker or
			// histograms.
			basicReport.SelectedItemKeys.AddRange(new[]
			{
				"chkMeasurementInfo", "chkClientInfo", "chkMeasurementSettings", "chkInstrumentInfo",
				"chkRecordSummary", "chkEventSummary", "chkVoltageRMS", "chkCurrentRMS",
				"chkFrequency", "chkEvents", "chkUnbalance",
				"chkMin", "chkMax", "chkAvg", "chkActivePower", "chkEnergy", "chkTotal", "chkPhase", "chkPowerFactorPF"
			});
			presets.Add(basicReport);

			// Harmonics Analysis
			var harmonicsAnalysis = new ReportPreset("Harmonics Analysis");
			// Harmonics Analysis selects 22 keys; it adds the THD, harmonic and
			// harmonic-statistics items but leaves out Unbalance, K Factor, Flicker and all power
			// items.
			harmonicsAnalysis.SelectedItemKeys.AddRange(new[]
			{
				"chkMeasurementInfo", "chkClientInfo", "chkMeasurementSettings", "chkInstrumentInfo",
				"chkRecordSummary", "chkEventSummary", "chkVoltageRMS", "chkCurrentRMS",
				"chkFrequency", "chkEvents",
				"chkMin", "chkMax", "chkAvg", "chkVoltageTHDf", "chkVoltageTHDr",
				"chkCurrentTHDf", "chkCurrentTHDr", "chkVoltageHarmonics", "chkCurrentHarmonics",
				"chkHarmMin", "chkHarmMax", "chkHarmAvg"
			});
			presets.Add(harmonicsAnalysis);

			// Full Report
			var fullReport = new ReportPreset("Full");
			// Full lists each of the 34 keys defined in GetReportGroups once, in an order
			// different from the groups.
			fullReport.SelectedItemKeys.AddRange(new[]
			{
				"chkMeasurementInfo", "chkClientInfo", "chkMeasurementSettings", "chkInstrumentInfo",
				"chkRecordSummary", "chkEventSummary", "chkVoltageRMS", "chkCurrentRMS", "chkUnbalance",
				"chkFrequency", "chkFlicker", "chkEvents",
				"chkVoltageTHDf", "chkVoltageTHDr", "chkCurrentTHDf", "chkCurrentTHDr", "chkKFactor",
				"chkVoltageHarmonics", "chkCurrentHarmonics",
				"chkActivePower", "chkReactivePower", "chkApparentPower", "chkPowerFactorDPF",
				"chkPowerFactorPF", "chkEnergy", "chkHistograms",
				"chkMin", "chkMax", "chkAvg", "chkHarmMin", "chkHarmMax", "chkHarmAvg",
				"chkTotal", "chkPhase"
			});
			presets.Add(fullReport);

			return presets;
		}

		public static HashSet<string> GetAllCheckBoxKeys()
		{
			// A HashSet is used so lookups are fast and any key repeated across groups is stored
			// once.
			var keys = new HashSet<string>();
			var groups = GetReportGroups();
			
			foreach (var group in groups)
			{
				foreach (var item in group.Items)
				{
					keys.Add(item.Key);
				}
			}
			
			return keys;
		}

		/// <summary>
		/// 주어진 키가 유효한지 확인
		/// </summary>
		public static bool IsValidCheckBoxKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			// Every call rebuilds the whole group catalogue before checking membership.
			return GetAllCheckBoxKeys().Contains(key);
		}

		/// <summary>
		/// 유효한 키만 필터링
		/// </summary>
		public static List<string> FilterValidKeys(IEnumerable<string> keys)
		{
			if (keys == null)
			{
				return new List<string>();
			}

			var validKeys = GetAllCheckBoxKeys();
			// Input order and duplicates are kept; for example ["chkMin", "bogus", "chkMin", null]
			// gives ["chkMin", "chkMin"].
			return keys.Where(key => !string.IsNullOrEmpty(key) && validKeys.Contains(key)).ToList();
		}

		/// <summary>
		/// 키와 그룹 키 매핑
		/// </summary>
		public static Dictionary<string, string> GetKeyToGroupMapping()
		{
			var mapping = new Dictionary<string, string>();
			var groups = GetReportGroups();

			foreach (var group in groups)
			{
				foreach (var item in group.Items)
				{
					// The indexer assignment overwrites instead of throwing, so if a key appeared
					// in two groups the later group would win.
					mapping[item.Key] = group.GroupKey;
				}
			}

			return mapping;
		}

		/// <summary>
		/// 특정 그룹의 키 목록 반환
		/// </summary>
		public static List<string> GetKeysForGroup(string groupKey)
		{
			var group = GetReportGroups().FirstOrDefault(g => g.GroupKey == groupKey);
			// An unknown or null group key matches no group and yields an empty list, not null.
			return group?.Items.Select(item => item.Key).ToList() ?? new List<string>();
		}

		/// <summary>
		/// 프리셋 검증 및 유효하지 않은 키 제거
		/// </summary>
		public static ReportPreset ValidateAndCleanPreset(ReportPreset preset)
		{
			if (preset == null)
			{
				// A null preset is passed through as null rather than turned into an empty preset.
				return null;
			}

			// A new preset is returned with the same name; the caller's preset and its key list
			// are left untouched.
			var cleanedPreset = new ReportPreset(preset.Name)
			{
				SelectedItemKeys = FilterValidKeys(preset.SelectedItemKeys)
			};

			return cleanedPreset;
		}
	}
}
