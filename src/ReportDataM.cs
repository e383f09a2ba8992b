using ClosedXML.Excel;
using System.Collections.Generic;
using LiteDB;
using System.IO;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Deedle;

namespace PQA_PC
{
	using MigraDoc = MigraDocCore;
	public class ReportDataM
	{
		public RecordDock _recordDock;
		//고객 정보
		public string ClientAddress1; //주소1
		public string ClientAddress2; //주소2
		public string ClientCompany; //업체명
		public string ClientEmail; //이메일
		public string ClientName; //담담자 성명
		public string ClientPhone; //연락처
										//규격
		public int[,] Dip; //[구간][강하율]
		public int DipAll; //강하건수
		public double Freq; //정격주파수
		public double Freq00_5; // 주파수 0.5% 편차
		public double Freq99_5; // 주파수 99.5% 이내율
		public double FreqLimit100Max; // 주파수 100% 기준 최대
		public double FreqLimit100Min; //주파수 100% 기준 최소
		public double FreqLimit99_5Max; //주파수 99.5% 기준 최대
		public double FreqLimit99_5Min; //주파수 99.5% 기준 최소
		public double FreqMax; //주파수 최대
		public double FreqMin; //주파수 최소
		public bool FreqPass100; //주파수 100% 기준 PASS 여부
		public bool FreqPass99_5; //주파수 99.5% 기준 PASS 여부
		public readonly float[] HarmLimit = new[] { 100, 100, 2, 5, 1, 6, 0.5f, 5, 0.5f, 1.5f, 0.5f, 3.5f, 0.5f, 3, 0.5f, 0.5f, 0.5f, 2, 0.5f, 1.5f, 0.5f, 0.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f, 1.5f, 0.5f }; //고조파 규격
		public double[,] HarmPer; //고조파 상차수별 95% 값
		public bool[,] HarmPass; //고조파 차수별 PASS 여부
		public bool HarmPassAll; //고조파 규격 전체 PASS 여부
		public double[,] IntHarmPer; //간고조파 상차수별 95% 값
		public double[,] IntHarmAvgPer; //간고조파 상차수별 AVG 값
		public double[,] IntHarmMaxPer; //간고조파 상차수별 RMS 값
		public int[] Interrupt; //[간단시간]
		public int InterruptlAll; //순시정전 전체 발생건수
		public string ImgFreq; //주파수 그래프
		public string ImgH1; //5,7,11 고조파 그래프
		public string ImgH2; //13,17 고조파 그래프
		public string ImgH3; //19,23 고조파 그래프
		public string ImgIH1; //5,7,11 간고조파 그래프
		public string ImgIH2; //13,17 간고조파 그래프
		public string ImgIH3; //19,23 간고조파 그래프
		public string ImgPlt1; //PLT 그래프
		public string ImgPlt2; //PLT 그래프
		public string ImgPlt3; //PLT 그래프
		public string ImgStr; //이벤트 그래프
		public string ImgUunb; //전압 불평형률 그래프
		public string ImgVoltL1; //L1 전압 그래프
		public string ImgVoltL2; //L2 전압 그래프
		public string ImgVoltL3; //L3 전압 그래프
		public double PltL1; //PLT L1
		public double PltL2; //PLT L2
		public double PltL3; //PLT L3
		public bool PltPass; //PLT PASS 여부
		public int[,] Swell; //[간단시간][상승율]
		public int SwellAll; //순시전압상승 건수
		public double Uunb; //불평형률 최대
		public bool UunbPass; //불평형률 PASS 여부
		public double VL1Max100; //전압 L1 100% 최대
		public double VL1Max95; //전압 L1 95% 최대
		public double VL1Min100; //전압 L1 100% 최소
		public double VL1Min95; //전압 L1 95% 최소
		public double VL2Max100; //전압 L2 100% 최대
		public double VL2Max95; //전압 L2 95% 최대
		public double VL2Min100; //전압 L2 100% 최소
		public double VL2Min95; //전압 L2 95% 최소
		public double VL3Max100; //전압 L3 100% 최대
		public double VL3Max95; //전압 L3 95% 최대
		public double VL3Min100; //전압 L3 100% 최소
		public double VL3Min95; //전압 L3 95% 최소
		public double VLimit100Max; //전압 100% 기준 최대
		public double VLimit100Min; //전압 100% 기준 최소
		public double VLimit95Max; //전압 95% 기준 최대
		public double VLimit95Min; //전압 95% 기준 최소
		public double vn; //기준전압
		public bool VPass100; //전압 100% 기준 PASS 여부
		public bool VPass95; //전압 95% 기준 PASS 여부

		/// <summary>
		/// 리포트 데이터 모델 생성자
		/// </summary>
		/// <param name="recordDock">녹취 Dock</param>
		/// <param name="cancellationToken">취소 토큰</param>
		public ReportDataM(RecordDock recordDock, IProgress<(string message, int progress, string sheetName, int rowIndex)> progress, CancellationToken cancellationToken)
		{
			// The value is built here, but nothing in this constructor uses it.
			string tempFilePrefix = $"DataM_{DateTime.Now:yyyyMMdd_HHmmss}_{Path.GetRandomFileName().Substring(0, 8)}";
			try
			{
				progress.Report(((PQA_PC.Properties.Resources.ReportDalleno_PreparingDocumentContent ?? ""), -2, null, -1));
				_recordDock = recordDock;
				var ms = recordDock.RecordData.RecSnapshot.Setting;
				var dataDir = recordDock.RecordData.DataDir;
				var dbPathForSave = recordDock.RecordData.DbPath;
				var recInfo = recordDock.RecordData.RecInfo;
				var sdt = recordDock.StartDateTime;
				var edt = recordDock.EndDateTime;
				var fileInterval = recInfo.IntervalSec;
				// Harmonic data is averaged into 600-second buckets before the 95th percentile is
				// taken.
				var calcResampleSec = 600;

				ClientName = Program.Settings["info"]["name"].GetString();
				ClientCompany = Program.Settings["info"]["company"].GetString();
				ClientAddress1 = Program.Settings["info"]["address1"].GetString();
				ClientAddress2 = Program.Settings["info"]["address2"].GetString();
				ClientPhone = Program.Settings["info"]["phone"].GetString();
				ClientEmail = Program.Settings["info"]["email"].GetString();

				List<float> y;
				Series<long, float> medianSeries;

				Freq = ms.FreqMode;
				// The limits are ±1% and +4%/−6% of the rated frequency. For 60 Hz that gives
				// 60.6/59.4 and 62.4/56.4.
				FreqLimit99_5Max = Math.Round(Freq * 1.01, 2);
				FreqLimit99_5Min = Math.Round(Freq * 0.99, 2);
				FreqLimit100Max = Math.Round(Freq * 1.04, 2);
				FreqLimit100Min = Math.Round(Freq * 0.94, 2);

				// The reference voltage is the nominal voltage scaled by the PT ratio. For
				// example, 220 × 1 = 220 V.
				vn = ms.VoltNorminal * ms.Pt;
				VLimit95Max = vn * 1.1;
				VLimit95Min = vn * 0.9;
				VLimit100Max = vn * 1.1;
				VLimit100Min = vn * 0.85;

				// Index h runs from 0 to 25, and HarmLimit[h] is the limit paired with the same
				// index.
				HarmPer = new double[3, 26]; // U1~U3, 0~50차
				HarmPass = new bool[3, 26]; // U1~U3, 0~50차
				HarmPassAll = true;
				IntHarmPer = new double[3, 26]; // U1~U3, 0~50차
				IntHarmAvgPer = new double[3, 26]; // U1~U3, 0~50차
				IntHarmMaxPer = new double[3, 26]; // U1~U3, 0~50차
				Interrupt = new int[2]; // 0.01 ~ 2 sec, 2 sec 초과
				Dip = new int[5, 5]; // 10ms ~ 200ms, 200ms ~ 500ms, 500ms ~ 1000ms, 1초 ~ 5초, 5초 ~ 1분
				Swell = new int[3, 2]; // 10ms ~ 500ms, 500ms ~ 5초, 5초 ~ 1분

				var events = recordDock.InpTimeSeries;
				// 고조파 데이터 수집
				if (recordDock.RecordData.IsIncludeHarm)
				{
					progress.Report(((PQA_PC.Properties.Resources.ReportDalleno_PreparingDocumentContentHarmonics ?? ""), -2, null, -1));
					var HarmZeroCnt = 0;
					for (var u = 0; u < 3; u++) // U1~3
					{
						ChartSeries serName;
						switch (u)
						{
							default:
							case 0:
								serName = ChartSeries.Harm_U1_00_Avg;
								break;
							case 1:
								serName = ChartSeries.Harm_U2_00_Avg;
								break;
							case 2:
								serName = ChartSeries.Harm_U3_00_Avg;
								break;
						}

						for (var h = 0; h < 26; h++)
						{
							using (LiteDatabase db = new LiteDatabase($"Filename={dbPathForSave};ReadOnly=true"))
							{
								if (!db.FileStorage.Exists(serName.ToString()))
								{
									continue;
								}
							}
							// Series for one phase are spaced three enum values apart per order,
							// so h * 3 steps from the order-0 series to order h.
							y = LogFileReader.GetSeriseData(dbPathForSave, serName + h * 3, ms, recInfo);
							if (y.Count == 0)
							{
								HarmZeroCnt++;
								break;
							}
							// Samples are clipped to the selected start/end window. Ticks are then
							// grouped into 600-second buckets, and each bucket is replaced by its
							// mean.
							medianSeries = new Series<DateTime, float>(recordDock.InhTimeSeries.Values, y).Where(x => x.Key >= sdt && x.Key <= edt)
								.ResampleEquivalence(x => x.Ticks / TimeSpan.TicksPerSecond / calcResampleSec, x => x.Values.Average());
							// The result is expressed as a percentage of the reference voltage.
							// For example, a 95th percentile of 4.4 V on 220 V gives 2%.
							HarmPer[u, h] = Percentile(medianSeries.Values.ToArray(), 0.95f) / vn * 100;
							// A value equal to the limit still counts as a pass.
							HarmPass[u, h] = HarmPer[u, h] <= HarmLimit[h];

							if (!HarmPass[u, h])
							{
								HarmZeroCnt++;
							}
						}
					}

					// One or more failing or empty orders on any phase marks the whole harmonic
					// check as failed.
					if (HarmZeroCnt > 0)
					{
						HarmPassAll = false;
					}
				}

				// 간고조파 데이터 수집
				if (recordDock.RecordData.IsIncludeIntHarm)
				{
					progress.Report(((PQA_PC.Properties.Resources.ReportDalleno_PreparingDocumentContentInterharmonics ?? ""), -2, null, -1));
					for (int ui = 0; ui < 3; ui++) // U1~3
					{
						ChartSeries intSerName;
						switch (ui)
						{
							default:
							case 0:
								intSerName = ChartSeries.IntHarm_U1_00_Avg;
								break;
							case 1:
								intSerName = ChartSeries.IntHarm_U2_00_Avg;
								break;
							case 2:
								intSerName = ChartSeries.IntHarm_U3_00_Avg;
								break;
						}

						for (int ih = 0; ih < 26; ih++)
						{
							// Check if series exists for this IntHarm component
							using (LiteDatabase db = new LiteDatabase($"Filename={dbPathForSave};ReadOnly=true"))
							{
								if (!db.FileStorage.Exists(intSerName.ToString()))
								{
									continue;
								}
							}
							// Interharmonic series use the same three-value spacing per order as
							// the harmonic ones.
							y = LogFileReader.GetSeriseData(dbPathForSave, intSerName + ih * 3, ms, recInfo);
							if (y.Count == 0)
							{
								break;
							}

							// Process IntHarm data same as Harm
							medianSeries = new Series<DateTime, float>(recordDock.IihTimeSeries.Values, y).Where(x => x.Key >= sdt && x.Key <= edt)
								.ResampleEquivalence(x => x.Ticks / TimeSpan.TicksPerSecond / calcResampleSec, x => x.Values.Average());

							IntHarmPer[ui, ih] = Percentile(medianSeries.Values.ToArray(), 0.95f) / vn * 100;
							// The average and maximum are taken over the same 600-second bucket
							// means as the percentile, not over the raw samples.
							IntHarmAvgPer[ui, ih] = medianSeries.Values.DefaultIfEmpty().Average() / vn * 100;
							IntHarmMaxPer[ui, ih] = medianSeries.Values.DefaultIfEmpty().Max() / vn * 100;
						}
					}
				}

				progress.Report(((PQA_PC.Properties.Resources.ReportDalleno_PreparingDocumentContentEvent ?? ""), -2, null, -1));
				foreach (var evt in _recordDock.RecordData.RecEvents)
				{
					if (evt.InOut == LogEventInOut.In)
					{
						// Duration in milliseconds, used for all the interval bins below.
						int period = (int)evt.Period.TotalMilliseconds;
						int seqPerU1 = 0;
						int seqPerU2 = 0;
						int seqPerU3 = 0;
						switch (evt.Type)
						{
							case LogEventType.Interrupt:
								if (period <= 2000)
								{
									Interrupt[0]++;
								}
								else
								{
									Interrupt[1]++;
								}

								InterruptlAll++;
								break;

							case LogEventType.Dip:
								// The dip depth is the worst value as a percentage of the
								// reference voltage. For example, 154 V on 220 V is 70%, which
								// falls in column 2.
								var per = evt.Worst / vn * 100;
								if (period >= 10 && period < 200) //10ms~200ms
								{
									seqPerU1 = 0;
								}
								else if (period >= 200 && period < 500) //200ms~500ms
								{
									seqPerU1 = 1;
								}
								else if (period >= 500 && period < 1000) //500ms~1000ms
								{
									seqPerU1 = 2;
								}
								else if (period >= 1000 && period < 5000) //1초~5초
								{
									seqPerU1 = 3;
								}
								else if (period >= 5000 && period < 60000) //5초~1분
								{
									seqPerU1 = 4;
								}
								else
								{
									// Dips outside 10 ms to 1 min are not binned or counted.
									break;
								}

								if (per >= 80 && per < 90) //80%~90%
								{
									seqPerU2 = 0;
								}
								else if (per >= 70 && per < 80) //70%~80%
								{
									seqPerU2 = 1;
								}
								else if (per >= 40 && per < 70) //40%~70%
								{
									seqPerU2 = 2;
								}
								else if (per >= 5 && per < 40) //5%~40%
								{
									seqPerU2 = 3;
								}
								else if (per < 5) //0%~5%
								{
									seqPerU2 = 4;
								}
								else
								{
									break;
								}

								// The row is the duration bin and the column is the
								// residual-voltage bin.
								Dip[seqPerU1, seqPerU2]++;
								DipAll++;
								break;

							case LogEventType.Swell:
								var swell = evt.Worst / vn * 100;
								if (period >= 10 && period < 500) //10ms~500ms
								{
									seqPerU1 = 0;
								}
								else if (period >= 500 && period < 5000) //500ms~5초
								{
									seqPerU1 = 1;
								}
								else if (period >= 5000 && period < 60000) //5초~1분
								{
									seqPerU1 = 2;
								}
								else
								{
									break;
								}

								if (swell >= 120) //120%~
								{
									seqPerU2 = 0;
								}
								else if (swell >= 110 && swell < 120) //110%~120%
								{
									seqPerU2 = 1;
								}
								else
								{
									break;
								}

								// The row is the duration bin and the column is the level bin;
								// events outside both ranges are skipped.
								Swell[seqPerU1, seqPerU2]++;
								SwellAll++;
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				int seq = 0;
				// This walks the inner-exception chain, then rethrows the original with its stack
				// intact.
				while (ex is not null)
				{
					if (seq != 0)
					{
						var t = $"내부 예외 {seq}";
					}
					ex = ex.InnerException;
					seq++;
				}
				throw;
			}
			finally
			{
			}
		}

		public string GetChartImageStr(ChartSeries[] seriesArr, Color[] seriesColors = null, double min = double.NaN, double max = double.NaN, double grid = double.NaN, uint resampleSec = 600, LogTrend.GroupingMode groupingMode = LogTrend.GroupingMode.None)
		{
			// The chart is sized 262 × 93 mm and returned as a "base64:"-prefixed PNG string.
			System.IO.MemoryStream s = GetChartImage(_recordDock, seriesArr, seriesColors, min, max, grid, resampleSec, 262, 93, groupingMode);
			s.Seek(0, System.IO.SeekOrigin.Begin);
			return $"base64:{Convert.ToBase64String(s.ToArray())}";
		}
		public static System.IO.MemoryStream GetChartImage(RecordDock recordDock, ChartSeries[] seriesArr, Color[] seriesColors, double min, double max, double grid, uint resampleSec, int width, int height, LogTrend.GroupingMode groupingMode = LogTrend.GroupingMode.None)
		{
			try
			{
				MemoryStream pngStream = new MemoryStream();
				string tempFilePrefix = $"Chart_{DateTime.Now:yyyyMMdd_HHmmss}_{Path.GetRandomFileName().Substring(0, 8)}";

				// The chart is a WinForms control, so creation, drawing and export all run on the
				// dock's UI thread.
				recordDock.Invoke(new Action(() =>
				{
					UserControl trendChart = TrendChartFactory.CreateTrendChart(recordDock, null, false);
					ITrendChart chart = TrendChartFactory.GetTrendChart(trendChart);
					if (chart == null)
					{
						throw new InvalidOperationException("TrendChart 생성 실패");
					}

					int bmpWidth, bmpHeight;
					PrintOption opt;

					// Millimetres are turned into points and then into pixels at 96 dpi. The cast
					// applies to the point value before the multiply, so 262 mm ≈ 742.7 pt becomes
					// 742 × 4/3 = 989 px.
					bmpWidth = (int)MigraDoc.DocumentObjectModel.Unit.FromMillimeter(width).Point * 4 / 3;
					bmpHeight = (int)MigraDoc.DocumentObjectModel.Unit.FromMillimeter(height).Point * 4 / 3;
					trendChart.Width = bmpWidth;
					trendChart.Height = bmpHeight;

					if (seriesColors == null)
					{
						foreach (var serie in seriesArr)
						{
							chart.AddSeries(serie, null);
						}
					}
					else
					{
						var seq = 0;
						foreach (var serie in seriesArr)
						{
							// seriesColors must have at least as many entries as seriesArr.
							chart.AddSeries(serie, seriesColors[seq]);
							seq++;
						}
					}

					// The tag marks the control as an event chart so other chart code can
					// recognise it. It is set through ITrendChart, because TrendPlotControl's Tag
					// hides Control.Tag.
					if (seriesArr.Length != 0 && seriesArr[0] == ChartSeries.LogEvent)
					{
						// Trend Event 차트임을 구분하기 위해 UserControl에 태그를 달아놓음.
						chart.Tag = "EVENT";
					}

					chart.SetGroupingMode(groupingMode);
					if (seriesArr.Length != 0 && seriesArr[0] != ChartSeries.LogEvent)
					{
						chart.SetLegendVisible(true);
					}

					// Grouped charts refresh without the min, max, grid and resample arguments.
					if (groupingMode != LogTrend.GroupingMode.None)
					{
						chart.RefreshChart();
					}
					else
					{
						chart.RefreshChart2(min, max, grid, resampleSec);
					}
					chart.ChartSizeRefresh();
					
					// Trend Event 차트인 경우 Y축 레이블을 명시적으로 설정
					if (seriesArr.Length > 0 && seriesArr[0] == ChartSeries.LogEvent)
					{
						if (chart is TrendPlotControl trendPlotControl)
						{
							try
							{
								// reflection을 사용하여 _formsPlot에 접근
								var field = typeof(TrendPlotControl).GetField("_formsPlot",
									System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
								if (field != null)
								{
									var formsPlot = field.GetValue(trendPlotControl);
									var plotProperty = formsPlot.GetType().GetProperty("Plot");
									if (plotProperty != null)
									{
										var plot = plotProperty.GetValue(formsPlot);
										var axesProperty = plot.GetType().GetProperty("Axes");
										if (axesProperty != null)
										{
											var axes = axesProperty.GetValue(plot);
											var leftProperty = axes.GetType().GetProperty("Left");
											if (leftProperty != null)
											{
												var leftAxis = leftProperty.GetValue(axes);

												// Y축 범위 설정 (0.5 ~ 11.5, 간격 2로 표시)
												try
												{
													var minProperty = leftAxis.GetType().GetProperty("Min");
													var maxProperty = leftAxis.GetType().GetProperty("Max");
													if (minProperty != null && maxProperty != null)
													{
														minProperty.SetValue(leftAxis, 0.5);
														maxProperty.SetValue(leftAxis, 11.5);
													}
												}
												catch (Exception)
												{
												}

												// 짝수만 표시하도록 틱 설정
												var setTicksMethod = leftAxis.GetType().GetMethod("SetTicks", new Type[] { typeof(double[]), typeof(string[]) });
												if (setTicksMethod != null)
												{
													// 짝수 위치에만 레이블 표시 (TrendEvent._lblY 역순)
													var tickPositions = new double[] { 2, 4, 6, 8, 10 };
													var tickLabels = new string[] { "Inrush", "Interrupt", "Dip", "Swell", "Transient" };
													setTicksMethod.Invoke(leftAxis, new object[] { tickPositions, tickLabels });
												}
											}
										}
									}
								}
							}
							catch (Exception)
							{
								// 실패 시 기본 메서드 호출 시도
								try
								{
									var method = typeof(TrendPlotControl).GetMethod("SetupEventChartYAxisLabels",
										System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
									if (method != null)
									{
										method.Invoke(trendPlotControl, null);
									}
								}
								catch (Exception)
								{
									// 모든 시도 실패 시 무시
								}
							}
						}
					}
					
					// Lets pending messages run so the chart can draw, then waits until the
					// refresh finishes before exporting.
					Application.DoEvents();
					while (chart.Refreshing)
					{
						System.Threading.Thread.Sleep(10);
					}

					opt = new PrintOption()
					{
						Width = bmpWidth,
						Height = bmpHeight,
						Dpi = 300
					};

					var bmp = chart.ExportBitmap(opt);
					bmp.Save(pngStream, ImageFormat.Png);
					bmp.Dispose();
					// The temporary chart is removed and disposed here on the UI thread once its
					// bitmap has been written.
					chart.Removing();
					trendChart.Dispose();
				}));

				// The stream is rewound so callers can read the PNG from its start.
				pngStream.Seek(0, System.IO.SeekOrigin.Begin);
				return pngStream;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Computes a linearly interpolated percentile (rank = (N − 1)·p + 1). The input array is
		/// sorted in place.
		/// </summary>
		public float Percentile(float[] sequence, float excelPercentile)
		{
			if (sequence.Length == 0)
			{
				// An empty input gives 0, so an order with no data in the window rates as 0%.
				return 0;
			}
			Array.Sort(sequence);
			int N = sequence.Length;
			float n = (N - 1) * excelPercentile + 1;
			// Another method: double n = (N + 1) * excelPercentile;
			if (n == 1d)
			{
				return sequence[0];
			}

			if (n == N)
			{
				return sequence[N - 1];
			}

			// For example, with N = 5 and p = 0.95, n is 4.8, k is 4 and d is 0.8, so the result
			// is s[3] + 0.8·(s[4] − s[3]).
			int k = (int)n;
			float d = n - k;
			return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
		}
	}
}
