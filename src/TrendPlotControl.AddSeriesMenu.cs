/*
 * Builds the cascading menu of chart series that can be added to the trend chart, and attaches it
 * to _cmsAddSeries. MakeMenu creates a tree of WinForms MenuItem objects. Each leaf's click
 * handler passes one or more ChartSeries values to AddSeries and then calls RefreshChart once, so
 * a multi-series choice redraws only after all its series are added. Which groups appear depends
 * on _recordDock.RecordData when MakeMenu runs: the connection mode decides whether unbalance
 * entries are shown, and three flags decide the harmonic, phase, inter-harmonic and
 * mains-signalling groups. That record data must be loaded before the call, and the menu does not
 * follow later changes to it.
 */
using Newtonsoft.Json;
using ScottPlot;
using ScottPlot.Plottables;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using static PQA_PC.TrendPlotControl;

namespace PQA_PC{
    public partial class TrendPlotControl : UserControl, ITrendChart
    {
        /// <summary>
        /// Runs as a single pass with no return value. It first builds every submenu as a local,
        /// then groups the submenus into top-level items, and only at the end adds anything to
        /// _cmsAddSeries. Every leaf handler is created whatever the record holds, but only the
        /// groups attached at the end can be reached by the user. Nothing here removes existing
        /// entries from _cmsAddSeries, so a second call to MakeMenu appends a second copy of every
        /// top-level group.
        /// </summary>
        private void MakeMenu()
        {
            // Sets the leaf pattern used throughout this method. The lambda arguments a and b are
            // the click sender and event args, and they are ignored. A leaf calls AddSeries once
            // for each ChartSeries value and then RefreshChart exactly once. The All entry adds
            // Min, then Max, then Avg. That is not the Max, Avg, Min order in which the single
            // entries are listed, so any effect of insertion order inside AddSeries sees Min
            // first.
            var miFreq200ms = new MenuItem("Frequency 200ms",
                new MenuItem[]
                {
            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.Freq_Min); AddSeries(ChartSeries.Freq_Max); AddSeries(ChartSeries.Freq_Avg) ;RefreshChart(); } ),
                new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.Freq_Max); RefreshChart(); } ),
                new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.Freq_Avg); RefreshChart(); } ),
                new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.Freq_Min); RefreshChart(); } )

                }
            );
            // Same four-entry shape as the 200ms submenu, but using the Freq10s_ members. These
            // are separate ChartSeries values, so adding a 10s statistic never adds the matching
            // 200ms one. The same statistic can be charted for both intervals side by side.
            var miFreq10s = new MenuItem("Frequency 10s",
                new MenuItem[]
                {
            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.Freq10s_Min); AddSeries(ChartSeries.Freq10s_Max); AddSeries(ChartSeries.Freq10s_Avg) ;RefreshChart(); } ),
                new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.Freq10s_Max); RefreshChart(); } ),
                new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.Freq10s_Avg); RefreshChart(); } ),
                new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.Freq10s_Min); RefreshChart(); } )

                }
            );
            // Three levels deep: group, then channel, then statistic. Phases U1 to U3 use their
            // own U1Rms to U3Rms members. The fourth channel, UAvg, is backed by the UPhaseAvgRms
            // members, so renaming the label does not change which series it adds. Each channel's
            // All adds three series, so choosing All on all four channels one after another queues
            // twelve series.
            var miURms = new MenuItem("U RMS",
                new MenuItem[]
                {
                    new MenuItem("U1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1Rms_Min); AddSeries(ChartSeries.U1Rms_Max); AddSeries(ChartSeries.U1Rms_Avg) ;RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U1Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2Rms_Min); AddSeries(ChartSeries.U2Rms_Max); AddSeries(ChartSeries.U2Rms_Avg) ;RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U2Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3Rms_Min); AddSeries(ChartSeries.U3Rms_Max); AddSeries(ChartSeries.U3Rms_Avg) ;RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U3Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("UAvg",
            new MenuItem[]
            {
            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.UPhaseAvgRms_Min); AddSeries(ChartSeries.UPhaseAvgRms_Max); AddSeries(ChartSeries.UPhaseAvgRms_Avg) ;RefreshChart(); } ),
                new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.UPhaseAvgRms_Max); RefreshChart(); } ),
                new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.UPhaseAvgRms_Avg); RefreshChart(); } ),
                new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.UPhaseAvgRms_Min); RefreshChart(); } )

            }
        )
                }
            );
            // Unlike U RMS, each channel here offers only Max and Min, with no Avg entry. All
            // therefore adds two series, Min then Max. There is no averaged channel, so only U1 to
            // U3 appear. Adding an Avg entry would need a matching ChartSeries member for it.
            var miUValue = new MenuItem("U 1/2 Cycle RMS",
                new MenuItem[]
                {
                    new MenuItem("U1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1Rms_Min); AddSeries(ChartSeries.U1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2Rms_Min); AddSeries(ChartSeries.U2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3Rms_Min); AddSeries(ChartSeries.U3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3Rms_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Positive-peak voltage per phase, using the Pkp members, with no averaged channel.
            // The channel blocks differ only in the phase digit and differ from the U Peak- block
            // only in the Pkp/Pkn part of the member name. When a block is copied to make another,
            // every member reference must be renamed, or the new item silently adds the old
            // series.
            var miUPeakP = new MenuItem("U Peak+",
                 new MenuItem[]
                 {
                    new MenuItem("U1",
                        new MenuItem[]
                        {
                         new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1Pkp_Min); AddSeries(ChartSeries.U1Pkp_Max); AddSeries(ChartSeries.U1Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U1Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1Pkp_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2Pkp_Min); AddSeries(ChartSeries.U2Pkp_Max);AddSeries(ChartSeries.U2Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U2Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2Pkp_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                             new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3Pkp_Min); AddSeries(ChartSeries.U3Pkp_Max); AddSeries(ChartSeries.U3Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U3Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3Pkp_Min); RefreshChart(); } )
                        }
                )
                 }
             );
            // Mirror of U Peak+, using the Pkn members. All adds Min, Max and Avg for the chosen
            // phase. Each single entry adds one series and redraws.
            var miUPeakN = new MenuItem("U Peak-",
                new MenuItem[]
                {
                    new MenuItem("U1",
                        new MenuItem[]
                        {
                             new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1Pkn_Min); AddSeries(ChartSeries.U1Pkn_Max); AddSeries(ChartSeries.U1Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U1Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1Pkn_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2Pkn_Min); AddSeries(ChartSeries.U2Pkn_Max); AddSeries(ChartSeries.U2Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U2Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2Pkn_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                             new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3Pkn_Min); AddSeries(ChartSeries.U3Pkn_Max); AddSeries(ChartSeries.U3Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U3Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3Pkn_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Built on every call, but attached to the Voltage group only when the connection mode
            // is neither _1P2W nor _1P3W (see the check near the end). Its two channels, Uunb and
            // Uunb0, are not per phase: they map to the UUnb and UUnb0 member families. Each
            // offers the usual All/Max/Avg/Min entries.
            var miUUnb = new MenuItem("U Unbalance",
                new MenuItem[]
                {
                    new MenuItem("Uunb",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.UUnb_Min); AddSeries(ChartSeries.UUnb_Max); AddSeries(ChartSeries.UUnb_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.UUnb_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.UUnb_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.UUnb_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("Uunb0",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.UUnb0_Min); AddSeries(ChartSeries.UUnb0_Max); AddSeries(ChartSeries.UUnb0_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.UUnb0_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.UUnb0_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.UUnb0_Min); RefreshChart(); } )
                        }
                    )
                }
                );
            // Per-phase voltage THD-f using the ThdF members. The All handlers here add Min, Max,
            // Avg in the same order as the other three-statistic groups.
            var miUThdF = new MenuItem("U THD-f",
            new MenuItem[]
            {
               new MenuItem("U1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1ThdF_Min); AddSeries(ChartSeries.U1ThdF_Max); AddSeries(ChartSeries.U1ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U1ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1ThdF_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2ThdF_Min); AddSeries(ChartSeries.U2ThdF_Max); AddSeries(ChartSeries.U2ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U2ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2ThdF_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3ThdF_Min); AddSeries(ChartSeries.U3ThdF_Max); AddSeries(ChartSeries.U3ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U3ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3ThdF_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Parallel to U THD-f but using the ThdR members for each phase. The two THD groups
            // are distinct menu items with distinct series, so both can be on the chart together.
            var miUThdR = new MenuItem("U THD-r",
                new MenuItem[]
                {
                               new MenuItem("U1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U1ThdR_Min); AddSeries(ChartSeries.U1ThdR_Max); AddSeries(ChartSeries.U1ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U1ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U1ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U1ThdR_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U2ThdR_Min); AddSeries(ChartSeries.U2ThdR_Max); AddSeries(ChartSeries.U2ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U2ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U2ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U2ThdR_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("U3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.U3ThdR_Min); AddSeries(ChartSeries.U3ThdR_Max); AddSeries(ChartSeries.U3ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.U3ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.U3ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.U3ThdR_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Current has five channels where voltage RMS has four. I1 to I3, IN and IAvg each map
            // to their own Rms member family: IN to INRms and IAvg to IAvgRms. Five channels of
            // three statistics means All on every channel queues fifteen series in total.
            var miIRms = new MenuItem("I RMS",
                new MenuItem[]
                {
                    new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1Rms_Min); AddSeries(ChartSeries.I1Rms_Max); AddSeries(ChartSeries.I1Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I1Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2Rms_Min); AddSeries(ChartSeries.I2Rms_Max); AddSeries(ChartSeries.I2Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I2Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3Rms_Min); AddSeries(ChartSeries.I3Rms_Max); AddSeries(ChartSeries.I3Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I3Rms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("IN",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.INRms_Min); AddSeries(ChartSeries.INRms_Max); AddSeries(ChartSeries.INRms_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.INRms_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.INRms_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.INRms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("IAvg",
                            new MenuItem[]
                            {
                        new MenuItem("All", (a,b) => { AddSeries(ChartSeries.IAvgRms_Min); AddSeries(ChartSeries.IAvgRms_Max); AddSeries(ChartSeries.IAvgRms_Avg); RefreshChart(); } ),
                                new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.IAvgRms_Max); RefreshChart(); } ),
                                new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.IAvgRms_Avg); RefreshChart(); } ),
                                new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.IAvgRms_Min); RefreshChart(); } )
                            }
                        )
                }
            );
            // Same shape as the voltage half-cycle menu. There are three phase channels, each with
            // All, Max and Min and no Avg, and All adds Min then Max.
            var miIValue = new MenuItem("I 1/2 Cycle RMS",
                new MenuItem[]
                {
                    new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1Rms_Min); AddSeries(ChartSeries.I1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2Rms_Min); AddSeries(ChartSeries.I2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2Rms_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3Rms_Min); AddSeries(ChartSeries.I3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3Rms_Max); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3Rms_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Positive-peak current per phase, using the Pkp members. There is no neutral or
            // averaged channel here, unlike I RMS.
            var miIpeakP = new MenuItem("I Peak+",
              new MenuItem[]
              {
                    new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1Pkp_Min); AddSeries(ChartSeries.I1Pkp_Max); AddSeries(ChartSeries.I1Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I1Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1Pkp_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2Pkp_Min); AddSeries(ChartSeries.I2Pkp_Max); AddSeries(ChartSeries.I2Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I2Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2Pkp_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3Pkp_Min); AddSeries(ChartSeries.I3Pkp_Max); AddSeries(ChartSeries.I3Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3Pkp_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I3Pkp_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3Pkp_Min); RefreshChart(); } )
                        }
                    )
              }
            );
            // Negative-peak current per phase, using the Pkn members. It mirrors I Peak+ entry for
            // entry.
            var miIPeakN = new MenuItem("I Peak-",
                new MenuItem[]
                {
                    new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1Pkn_Min); AddSeries(ChartSeries.I1Pkn_Max); AddSeries(ChartSeries.I1Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I1Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1Pkn_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2Pkn_Min); AddSeries(ChartSeries.I2Pkn_Max); AddSeries(ChartSeries.I2Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I2Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2Pkn_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3Pkn_Min); AddSeries(ChartSeries.I3Pkn_Max); AddSeries(ChartSeries.I3Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3Pkn_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I3Pkn_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3Pkn_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Current counterpart of U Unbalance, with two channels, Iunb and Iunb0. Like the
            // voltage one, it is always built but only attached to the current group when the
            // connection mode passes the check near the end.
            var miIUnb = new MenuItem("I Unbalance",
                new MenuItem[]
                {
                    new MenuItem("Iunb",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.IUnb_Min); AddSeries(ChartSeries.IUnb_Max); AddSeries(ChartSeries.IUnb_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.IUnb_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.IUnb_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.IUnb_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("Iunb0",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.IUnb0_Min); AddSeries(ChartSeries.IUnb0_Max); AddSeries(ChartSeries.IUnb0_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.IUnb0_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.IUnb0_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.IUnb0_Min); RefreshChart(); } )
                        }
                    )
                }
               );
            // Per-phase current THD-f using the ThdF members, with the same All/Max/Avg/Min
            // entries for each phase.
            var miIThdF = new MenuItem("I THD-f",
            new MenuItem[]
            {
               new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1ThdF_Min); AddSeries(ChartSeries.I1ThdF_Max); AddSeries(ChartSeries.I1ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I1ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1ThdF_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2ThdF_Min); AddSeries(ChartSeries.I2ThdF_Max); AddSeries(ChartSeries.I2ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I2ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2ThdF_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3ThdF_Min); AddSeries(ChartSeries.I3ThdF_Max); AddSeries(ChartSeries.I3ThdF_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3ThdF_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I3ThdF_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3ThdF_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Per-phase current THD-r using the ThdR members, parallel to I THD-f.
            var miIThdR = new MenuItem("I THD-r",
                new MenuItem[]
                {
                               new MenuItem("I1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I1ThdR_Min); AddSeries(ChartSeries.I1ThdR_Max); AddSeries(ChartSeries.I1ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I1ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I1ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I1ThdR_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I2ThdR_Min); AddSeries(ChartSeries.I2ThdR_Max); AddSeries(ChartSeries.I2ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I2ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I2ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I2ThdR_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("I3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.I3ThdR_Min); AddSeries(ChartSeries.I3ThdR_Max); AddSeries(ChartSeries.I3ThdR_Avg);  RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.I3ThdR_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.I3ThdR_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.I3ThdR_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Power P has three phase channels plus a PSum channel. Each channel offers
            // All/Max/Avg/Min, and All adds Min, Max, Avg. The same four-channel layout is
            // repeated for S, Q, the PF group and DPF.
            var miP = new MenuItem("P",
                new MenuItem[]
                {
                    new MenuItem("P1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.P1_Min); AddSeries(ChartSeries.P1_Max); AddSeries(ChartSeries.P1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.P1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.P1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.P1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("P2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.P2_Min); AddSeries(ChartSeries.P2_Max); AddSeries(ChartSeries.P2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.P2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.P2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.P2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("P3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.P3_Min); AddSeries(ChartSeries.P3_Max); AddSeries(ChartSeries.P3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.P3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.P3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.P3_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("PSum",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.PSum_Min); AddSeries(ChartSeries.PSum_Max); AddSeries(ChartSeries.PSum_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.PSum_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.PSum_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.PSum_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // S follows the P layout: S1 to S3 plus SSum, each with its own Min, Max and Avg
            // members.
            var miS = new MenuItem("S",
                new MenuItem[]
                {
                    new MenuItem("S1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.S1_Min); AddSeries(ChartSeries.S1_Max); AddSeries(ChartSeries.S1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.S1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.S1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.S1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("S2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.S2_Min); AddSeries(ChartSeries.S2_Max); AddSeries(ChartSeries.S2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.S2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.S2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.S2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("S3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.S3_Min); AddSeries(ChartSeries.S3_Max); AddSeries(ChartSeries.S3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.S3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.S3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.S3_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("SSum",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.SSum_Min); AddSeries(ChartSeries.SSum_Max); AddSeries(ChartSeries.SSum_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.SSum_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.SSum_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.SSum_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Q follows the P layout: Q1 to Q3 plus QSum, with the standard four entries per
            // channel.
            var miQ = new MenuItem("Q",
                new MenuItem[]
                {
                    new MenuItem("Q1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.Q1_Min); AddSeries(ChartSeries.Q1_Max); AddSeries(ChartSeries.Q1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.Q1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.Q1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.Q1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("Q2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.Q2_Min); AddSeries(ChartSeries.Q2_Max); AddSeries(ChartSeries.Q2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.Q2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.Q2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.Q2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("Q3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.Q3_Min); AddSeries(ChartSeries.Q3_Max); AddSeries(ChartSeries.Q3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.Q3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.Q3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.Q3_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("QSum",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.QSum_Min); AddSeries(ChartSeries.QSum_Max); AddSeries(ChartSeries.QSum_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.QSum_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.QSum_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.QSum_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Shown in the menu with the label PFF. It holds PF1 to PF3 and PFSum, mapped to the
            // PF members.
            var miPF = new MenuItem("PFF",
                 new MenuItem[]
                 {
                     new MenuItem("PF1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.PF1_Min); AddSeries(ChartSeries.PF1_Max); AddSeries(ChartSeries.PF1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.PF1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.PF1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.PF1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("PF2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.PF2_Min); AddSeries(ChartSeries.PF2_Max); AddSeries(ChartSeries.PF2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.PF2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.PF2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.PF2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("PF3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.PF3_Min); AddSeries(ChartSeries.PF3_Max); AddSeries(ChartSeries.PF3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.PF3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.PF3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.PF3_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("PFSum",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.PFSum_Min); AddSeries(ChartSeries.PFSum_Max); AddSeries(ChartSeries.PFSum_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.PFSum_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.PFSum_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.PFSum_Min); RefreshChart(); } )
                        }
                    )
                 }
           );
            // DPF1 to DPF3 plus DPFSum. The DPF2 and DPFSum items pass their child array on the
            // same line as the label. That is only layout: the structure is the same as the other
            // two channels.
            var miDPF = new MenuItem("DPF",
                new MenuItem[]
                {
                    new MenuItem("DPF1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.DPF1_Min); AddSeries(ChartSeries.DPF1_Max); AddSeries(ChartSeries.DPF1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.DPF1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.DPF1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.DPF1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("DPF2", new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.DPF2_Min); AddSeries(ChartSeries.DPF2_Max); AddSeries(ChartSeries.DPF2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.DPF2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.DPF2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.DPF2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("DPF3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.DPF3_Min); AddSeries(ChartSeries.DPF3_Max); AddSeries(ChartSeries.DPF3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.DPF3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.DPF3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.DPF3_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("DPFSum", new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.DPFSum_Min); AddSeries(ChartSeries.DPFSum_Max); AddSeries(ChartSeries.DPFSum_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.DPFSum_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.DPFSum_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.DPFSum_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Unlike the other power groups, KF has only the three phase channels and no Sum
            // channel. The Power group therefore ends with a three-channel submenu.
            var miKF = new MenuItem("KF",
                new MenuItem[]
                {
                    new MenuItem("KF1",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.KF1_Min); AddSeries(ChartSeries.KF1_Max); AddSeries(ChartSeries.KF1_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.KF1_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.KF1_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.KF1_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("KF2",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.KF2_Min); AddSeries(ChartSeries.KF2_Max); AddSeries(ChartSeries.KF2_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.KF2_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.KF2_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.KF2_Min); RefreshChart(); } )
                        }
                    ),
                    new MenuItem("KF3",
                        new MenuItem[]
                        {
                            new MenuItem("All", (a,b) => { AddSeries(ChartSeries.KF3_Min); AddSeries(ChartSeries.KF3_Max); AddSeries(ChartSeries.KF3_Avg); RefreshChart(); } ),
                            new MenuItem("Max", (a,b) => { AddSeries(ChartSeries.KF3_Max); RefreshChart(); } ),
                            new MenuItem("Avg", (a,b) => { AddSeries(ChartSeries.KF3_Avg); RefreshChart(); } ),
                            new MenuItem("Min", (a,b) => { AddSeries(ChartSeries.KF3_Min); RefreshChart(); } )
                        }
                    )
                }
            );
            // Energy items have no Min/Max/Avg level: each entry maps straight to one series. All
            // adds WPP then WPN. The labels WP+ and WP- correspond to WPP and WPN.
            var miWP = new MenuItem("WP",
                new MenuItem[]
                {
                    new MenuItem("All", (a,b) => { AddSeries(ChartSeries.WPP); AddSeries(ChartSeries.WPN); RefreshChart(); } ),
                    new MenuItem("WP+", (a,b) => { AddSeries(ChartSeries.WPP); RefreshChart(); } ),
                    new MenuItem("WP-", (a,b) => { AddSeries(ChartSeries.WPN); RefreshChart(); })
                });
            // Same flat shape as WP. All adds WQLEAD then WQLAG, and the two single entries add
            // one series each.
            var miWQ = new MenuItem("WQ",
                new MenuItem[]
                {
                    new MenuItem("All", (a,b) => { AddSeries(ChartSeries.WQLEAD); AddSeries(ChartSeries.WQLAG); RefreshChart(); } ),
                    new MenuItem("WQ Lead", (a,b) => { AddSeries(ChartSeries.WQLEAD); RefreshChart(); } ),
                    new MenuItem("WQ Lag", (a,b) => { AddSeries(ChartSeries.WQLAG); RefreshChart(); })
                });

            // The nine harmonic parents are created with a label only, with no children and no
            // click handler. Any entries they show come from the AddSubItemHarm calls below.
            // Without those calls they would appear as empty leaves that add nothing.
            var U1_Harmonics = new MenuItem("U1 Harmonics");
            var U2_Harmonics = new MenuItem("U2 Harmonics");
            var U3_Harmonics = new MenuItem("U3 Harmonics");
            var I1_Harmonics = new MenuItem("I1 Harmonics");
            var I2_Harmonics = new MenuItem("I2 Harmonics");
            var I3_Harmonics = new MenuItem("I3 Harmonics");
            var P1_Harmonics = new MenuItem("P1 Harmonics");
            var P2_Harmonics = new MenuItem("P2 Harmonics");
            var P3_Harmonics = new MenuItem("P3 Harmonics");

            AddSubItemHarm(U1_Harmonics, ChartSeries.Harm_U1_00_Min);
            AddSubItemHarm(U2_Harmonics, ChartSeries.Harm_U2_00_Min);
            AddSubItemHarm(U3_Harmonics, ChartSeries.Harm_U3_00_Min);
            AddSubItemHarm(I1_Harmonics, ChartSeries.Harm_I1_00_Min);
            AddSubItemHarm(I2_Harmonics, ChartSeries.Harm_I2_00_Min);
            AddSubItemHarm(I3_Harmonics, ChartSeries.Harm_I3_00_Min);
            AddSubItemHarm(P1_Harmonics, ChartSeries.Harm_P1_00_Min);
            AddSubItemHarm(P2_Harmonics, ChartSeries.Harm_P2_00_Min);
            AddSubItemHarm(P3_Harmonics, ChartSeries.Harm_P3_00_Min);

            var U1_Phase = new MenuItem("U1 Phase");
            var U2_Phase = new MenuItem("U2 Phase");
            var U3_Phase = new MenuItem("U3 Phase");
            var I1_Phase = new MenuItem("I1 Phase");
            var I2_Phase = new MenuItem("I2 Phase");
            var I3_Phase = new MenuItem("I3 Phase");
            var P1_Phase = new MenuItem("P1 Phase");
            var P2_Phase = new MenuItem("P2 Phase");
            var P3_Phase = new MenuItem("P3 Phase");

            // Three calls per line, same pattern as the harmonic calls but through AddSubItemPhase
            // with the Phase_ _00_Min members. Each parent is paired with the member of the same
            // channel and phase.
            AddSubItemPhase(U1_Phase, ChartSeries.Phase_U1_00_Min); AddSubItemPhase(U2_Phase, ChartSeries.Phase_U2_00_Min); AddSubItemPhase(U3_Phase, ChartSeries.Phase_U3_00_Min);
            AddSubItemPhase(I1_Phase, ChartSeries.Phase_I1_00_Min); AddSubItemPhase(I2_Phase, ChartSeries.Phase_I2_00_Min); AddSubItemPhase(I3_Phase, ChartSeries.Phase_I3_00_Min);
            AddSubItemPhase(P1_Phase, ChartSeries.Phase_P1_00_Min); AddSubItemPhase(P2_Phase, ChartSeries.Phase_P2_00_Min); AddSubItemPhase(P3_Phase, ChartSeries.Phase_P3_00_Min);

            var U1_IntHarmonics = new MenuItem("U1 Inter-Harmonics");
            var U2_IntHarmonics = new MenuItem("U2 Inter-Harmonics");
            var U3_IntHarmonics = new MenuItem("U3 Inter-Harmonics");
            var I1_IntHarmonics = new MenuItem("I1 Inter-Harmonics");
            var I2_IntHarmonics = new MenuItem("I2 Inter-Harmonics");
            var I3_IntHarmonics = new MenuItem("I3 Inter-Harmonics");

            // AddSubItemIntHarm receives each parent with its IntHarm _00_Min member. Like the
            // other two helpers, it is the only place these parents can get their children.
            AddSubItemIntHarm(U1_IntHarmonics, ChartSeries.IntHarm_U1_00_Min); AddSubItemIntHarm(U2_IntHarmonics, ChartSeries.IntHarm_U2_00_Min); AddSubItemIntHarm(U3_IntHarmonics, ChartSeries.IntHarm_U3_00_Min);
            AddSubItemIntHarm(I1_IntHarmonics, ChartSeries.IntHarm_I1_00_Min); AddSubItemIntHarm(I2_IntHarmonics, ChartSeries.IntHarm_I2_00_Min); AddSubItemIntHarm(I3_IntHarmonics, ChartSeries.IntHarm_I3_00_Min);

            MenuItem U, I ;
            // Reads the connection mode through four property hops. If any link in that chain is
            // null, the resulting NullReferenceException happens before anything is added to
            // _cmsAddSeries. _1P2W and _1P3W take the else branch. Every other value of ConnMode
            // takes the first branch, including any value added to the enum later. For example, a
            // mode other than those two gives seven voltage submenus, and _1P2W gives six.
            if (_recordDock.RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P2W && _recordDock.RecordData.RecSnapshot.Setting.ConnMode != ConnMode._1P3W)
            {
                // The array order is the display order: RMS, half-cycle, peaks, unbalance, then
                // the two THD variants. The current group uses the same order, under the label
                // "Ampare".
                U = new MenuItem("Voltage", new MenuItem[] { miURms, miUValue, miUPeakP, miUPeakN, miUUnb, miUThdF, miUThdR });
                I = new MenuItem("Ampare", new MenuItem[] { miIRms, miIValue, miIpeakP, miIPeakN, miIUnb, miIThdF, miIThdR });
            }
            else
            { 
                // Identical to the branch above except that miUUnb and miIUnb are left out. In
                // these two modes the unbalance submenus are built but never attached, so their
                // handlers cannot be reached.
                U = new MenuItem("Voltage", new MenuItem[] { miURms, miUValue, miUPeakP, miUPeakN, miUThdF, miUThdR });
                I = new MenuItem("Ampare", new MenuItem[] { miIRms, miIValue, miIpeakP, miIPeakN, miIThdF, miIThdR });
            }
            // Fixed Power group, independent of the record flags, holding P, S, Q, the PF group,
            // DPF and KF in that order.
            var miPower = new MenuItem("Power", new MenuItem[] { miP, miS, miQ, miPF, miDPF, miKF });
            // Energy group holding the flat WP and WQ submenus.
            var miEnergy = new MenuItem("Energy", new MenuItem[] { miWP, miWQ });
            // Frequency group placing the 200ms submenu above the 10s one.
            var miFreq = new MenuItem("Frequency", new MenuItem[] { miFreq200ms, miFreq10s });
            // Groups the nine harmonic parents as U1 to U3, then I1 to I3, then P1 to P3. They
            // only have children if AddSubItemHarm gave them some above.
            var miHarmonics = new MenuItem("Harmonics", new MenuItem[] { U1_Harmonics, U2_Harmonics, U3_Harmonics
                , I1_Harmonics, I2_Harmonics, I3_Harmonics,
            P1_Harmonics, P2_Harmonics, P3_Harmonics });

            // Phase group with the same nine channels in the same order as Harmonics.
            var miPhases = new MenuItem("Phase", new MenuItem[] { U1_Phase, U2_Phase, U3_Phase, I1_Phase,  I2_Phase,  I3_Phase,
            P1_Phase,  P2_Phase, P3_Phase});
            var miIntHarmonics = new MenuItem("Inter-Harmonics", new MenuItem[] { U1_IntHarmonics, U2_IntHarmonics, U3_IntHarmonics
                , I1_IntHarmonics, I2_IntHarmonics, I3_IntHarmonics});
            // Flat like the energy menus, with no statistic level. Both series belong to U1: All
            // adds MsV1_U1 then MsV2_U1, and each single entry adds one of them.
            var miMainsSignalling = new MenuItem("Mains Signalling",
                new MenuItem[]
                {
                    new MenuItem("All", (a,b) => { AddSeries(ChartSeries.MsV1_U1); AddSeries(ChartSeries.MsV2_U1); RefreshChart(); } ),
                    new MenuItem("MsV1 U1", (a,b) => { AddSeries(ChartSeries.MsV1_U1); RefreshChart(); } ),
                    new MenuItem("MsV2 U1", (a,b) => { AddSeries(ChartSeries.MsV2_U1); RefreshChart(); } )
                }
            );

            // These five groups are always present and always come first, in the order Voltage,
            // Ampare, Frequency, Power, Energy. AddRange appends after whatever _cmsAddSeries
            // already holds.
            _cmsAddSeries.MenuItems.AddRange(new MenuItem[] { U, I, miFreq, miPower, miEnergy });
            // One flag controls both Harmonics and Phase, so the two groups always appear or
            // disappear together. There is no separate switch for Phase.
            if (_recordDock.RecordData.IsIncludeHarm)
            {
                // Harmonics is appended before Phase, so it is shown above it.
                _cmsAddSeries.MenuItems.Add(miHarmonics);
                _cmsAddSeries.MenuItems.Add(miPhases);
            }
            // Independent of IsIncludeHarm, so Inter-Harmonics can appear even when Harmonics and
            // Phase are absent. In that case it follows Energy directly.
            if (_recordDock.RecordData.IsIncludeIntHarm)
            {
                _cmsAddSeries.MenuItems.Add(miIntHarmonics);
            }
            // Mains Signalling is always appended last. With all three flags true the menu has
            // nine top-level items: Voltage, Ampare, Frequency, Power, Energy, Harmonics, Phase,
            // Inter-Harmonics, Mains Signalling. With all three false it has the first five only.
            if (_recordDock.RecordData.IsIncludeSig)
            {
                _cmsAddSeries.MenuItems.Add(miMainsSignalling);
            }
        }
    }
}
