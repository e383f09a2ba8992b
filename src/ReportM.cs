/*
 * Builds a PDF report of one recording, saves it to the path the caller gives, and then tries to
 * open it. ReportMWorkerMethod creates a MigraDoc document and applies shared named styles. It
 * fills a first section with two-column info tables and a second section with chart images, then
 * renders and saves the result through PdfSharpCore. The comma-separated checkbox names in the
 * report settings decide which tables and charts appear. GenerateReportCharts and three helpers
 * share one RGenData value passed by ref; its chartCount counts images on the current page and
 * triggers a page break when a new group would push it past three. Program.UseHarmValue is forced
 * false for the build and read back from settings afterwards.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using PQA_PC.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace PQA_PC
{
    using MigraDoc = MigraDocCore;
    /// <summary>
    /// Worker function to construct and save the report PDF file of the analysis results.
    /// </summary>
    public class ReportM
    {
        /// <summary>
        /// Mutable state shared by GenerateReportCharts and the chart helpers. As a struct it is
        /// copied on assignment, so every helper takes it by ref; a by-value copy would lose the
        /// helper's chartCount updates and resets, and later fit checks would count wrong.
        /// </summary>
        private struct RGenData
        {
            /// <summary>
            /// Number of chart images placed since the last page break, compared against 3 before
            /// each group is added; every AddPageBreak in the chart code is paired with a reset to
            /// 0.
            /// </summary>
            public int chartCount;
            /// <summary>
            /// Section that receives all chart titles, images and page breaks; its PageSetup
            /// margins also determine the chart width.
            /// </summary>
            public Section section;
            /// <summary>
            /// Source of every chart image string, through GetChartImageStr.
            /// </summary>
            public ReportDataM rd;
            /// <summary>
            /// Interval handed to every chart request, copied from the recording's IntervalSec.
            /// </summary>
            public uint resampleSec;
            /// <summary>
            /// Phase flags set from ConnMode in GenerateReportCharts; AddAndChartGraphs adds one
            /// chart for each flag that is set, in L1, L2, L3 order.
            /// </summary>
            public bool existL1;
            public bool existL2;
            public bool existL3;
        }

        /// <summary>
        /// Gives the recording's start and end times, settings snapshot, events and interval
        /// series; the same instance is passed to ReportDataM.
        /// </summary>
        private readonly RecordDock _recordDock;

        /// <summary>
        /// Only stores the dock; nothing is read from it until ReportMWorkerMethod runs.
        /// </summary>
        public ReportM(RecordDock recordDock)
        {
            _recordDock = recordDock;
        }

        /// <summary>
        /// Builds, renders, saves and opens the report in one synchronous call. Here the
        /// cancellation token is handed only to ReportDataM. Any exception from building, rendering
        /// or saving reaches the caller after the finally block runs.
        /// </summary>
        public void ReportMWorkerMethod(object sender, string path, IProgress<(string, int, string, int)> progress, CancellationToken cancellationToken)
        {
            // try/finally with no catch: the collections and the UseHarmValue reset in finally run
            // even when rendering or saving throws, and the error still propagates.
            try
            {
                // Forced false for the whole build, so any code that reads it while ReportDataM
                // and the charts are produced sees false. It is set back from the "main"
                // UseHarmValue setting after the charts and again in finally.
                Program.UseHarmValue = false;

                // fonts are not included separately
                var fontFamily = "Segoe UI";
                // The culture name must match a case exactly to pick a font family for the Normal
                // style; any other name, including a neutral one such as "ko", keeps the default
                // family set above. The zh-CN case and the zh-TW/zh-HK case assign the same
                // family.
                switch (Program.SysCultureInfo.Name)
                {
                    case "ko-KR":
                        fontFamily = "맑은 고딕";
                        break;

                    case "zh-CN":
                        fontFamily = "Microsoft JhengHei UI";
                        break;
                    case "zh-TW":
                    case "zh-HK":
                        fontFamily = "Microsoft JhengHei UI";
                        break;

                    case "ja-JP":
                        fontFamily = "Yu Gothic UI";
                        break;

                    case "am-ET":
                    case "ti-ET":
                    case "chr-CHER-US":
                        fontFamily = "Ebrima";
                        break;

                    case "th-TH":
                    case "km-KH":
                        fontFamily = "Leelawadee UI";
                        break;

                    case "as-IN":
                    case "bn-BD":
                    case "bn-IN":
                    case "gu-IN":
                    case "hi-IN":
                    case "kn-IN":
                    case "kok-IN":
                    case "ml-IN":
                    case "mr-IN":
                    case "ne-NP":
                    case "or-IN":
                    case "pa-IN":
                    case "si-LK":
                    case "ta-IN":
                    case "te-IN":
                        fontFamily = "Nirmala UI";
                        break;
                }

                // Built once and shared by everything below: the client fields, the nominal
                // voltage and all chart images come from it, and the header and footer of both
                // sections read it too.
                var rd = new ReportDataM(_recordDock, progress, cancellationToken);

                // CMYK with only 20% black gives the light gray used as the border color of every
                // info table in the first section.
                MigraDoc.DocumentObjectModel.Color col2 = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 20);

                // An object model only; nothing is laid out or drawn until PdfDocumentRenderer
                // renders it near the end.
                var document = new Document();

                // Document.Info values are written into the PDF's document properties; Title and
                // Author are fixed strings, not taken from the recording.
                document.Info.Title = "Measurement Report";
                document.Info.Subject = "";
                document.Info.Author = "Dalleno EA-1000";

                // Defines the named styles that later code refers to as strings ("Table", "Title
                // 1", "HorizontalRule"), so those names must match the ones created in SetDocStyle
                // exactly.
                SetDocStyle(document, fontFamily);

                // 보고서 첫 페이지
                {
                    // A4 is 210 mm wide, and with 1 cm left and right margins the usable width is
                    // 190 mm. The two-column tables therefore use 50 + 140 mm, and chart images
                    // are sized to the same 190 mm.
                    var section = document.AddSection();
                    section.PageSetup.PageFormat = PageFormat.A4;
                    section.PageSetup.TopMargin = "2.5cm";
                    section.PageSetup.BottomMargin = "2cm";
                    section.PageSetup.LeftMargin = "1cm";
                    section.PageSetup.RightMargin = "1cm";

                    // Headers and footers belong to a section, so the chart section calls this
                    // again; both sections then show the logo, the page numbers and the client
                    // name.
                    SetDocHeaderFooter(section, rd);

                    // The setting is one comma-separated string. Split yields whole tokens and
                    // Contains compares whole tokens, so names must appear without surrounding
                    // spaces. An empty setting gives a single empty token, and then none of the
                    // info tables are added.
                    var reportItems = Program.Settings["Report"]["CheckedItems"].ToString().Split(',');

                    // Each block is independent: a missing token skips both its title and its
                    // table. The blocks always appear in this fixed order, whatever order the
                    // tokens have in the setting.
                    if (reportItems.Contains("chkMeasurementInfo"))
                    {
                        // Only the text part of the progress tuple changes from call to call;
                        // every report in this file passes -2, null and -1 as the other three
                        // fields.
                        progress.Report(($"{Resources.Report_ReportWorkerMethod_Measurement_Information}...", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_MeasurementInformation);
                        paragraph.Style = "Title 1";
                        // The same table setup is repeated in each block: inner borders of 0.25
                        // pt, outer left and right borders of 0.5 pt, a 50 mm label column filled
                        // from resources, and a 140 mm value column.
                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;
                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_StartTime);
                        // Custom format with a colon before the milliseconds, so a time of
                        // 09:05:03.250 prints its time part as "09:05:03:250".
                        row.Cells[1].AddParagraph(_recordDock.StartDateTime.ToString("yyyy-MM-dd HH:mm:ss:fff"));

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_EndTime);
                        row.Cells[1].AddParagraph(_recordDock.EndDateTime.ToString("yyyy-MM-dd HH:mm:ss:fff"));

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Duration);
                        // The backslashes make the 'd' and the following space literal. For
                        // example, a span of 1 day, 2 h, 3 min and 4.5 s prints as "01d
                        // 02:03:04:500".
                        row.Cells[1].AddParagraph((_recordDock.EndDateTime - _recordDock.StartDateTime).ToString(@"dd\d\ hh\:mm\:ss\:fff"));

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_FileVersion);
                        // Version is printed as Major.Minor; for example, 1 and 12 give "1.12".
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecInfo.VerMajor.ToString() + "." + _recordDock.RecordData.RecInfo.VerMinor.ToString());
                    }

                    if (reportItems.Contains("chkClientInfo"))
                    {
                        progress.Report(($"{Resources.Report_ReportWorkerMethod_EN50160_Compliance_Report}...", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_ClientInformation);
                        paragraph.Style = "Title 1";

                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Name);
                        // Client rows take their values from rd rather than from the record dock,
                        // and print them as the text they hold.
                        row.Cells[1].AddParagraph(rd.ClientName);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Company);
                        row.Cells[1].AddParagraph(rd.ClientCompany);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Address1);
                        row.Cells[1].AddParagraph(rd.ClientAddress1);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Address2);
                        row.Cells[1].AddParagraph(rd.ClientAddress2);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Phone);
                        row.Cells[1].AddParagraph(rd.ClientPhone);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Email);
                        row.Cells[1].AddParagraph(rd.ClientEmail);
                    }

                    if (reportItems.Contains("chkMeasurementSettings"))
                    {
                        progress.Report(($"{Resources.ReportDalleno_MeasurementSettings}", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_MeasurementSettings);
                        paragraph.Style = "Title 1";

                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;
                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Connection);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Setting.ConnModeStr);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_NominalVoltage);
                        // The nominal voltage rd.vn is narrowed to float and formatted by
                        // Value.PrintVoltVal with the recording's settings, and then "V" is
                        // appended.
                        row.Cells[1].AddParagraph(Value.PrintVoltVal((float)rd.vn, _recordDock.RecordData.RecSnapshot.Setting, false) + "V");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_NominalFrequency);
                        // FreqMode is printed as it is, with " Hz" appended.
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Setting.FreqMode + " Hz");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Interval);
                        // The interval is printed in whole seconds with an "s" suffix, for example
                        // "10s" for an IntervalSec of 10.
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecInfo.IntervalSec}s");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Clamp);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Setting.ClampName);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_ClampRange);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecSnapshot.Setting.ClampRange}A");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_VoltageRatio);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecSnapshot.Setting.Pt}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_ClampRatio);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecSnapshot.Setting.Ct}");
                    }

                    if (reportItems.Contains("chkInstrumentInfo"))
                    {
                        progress.Report(($"{Resources.Report_ReportWorkerMethod_Instrument_Information}...", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_InstrumentInformation);
                        paragraph.Style = "Title 1";

                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;
                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Model);
                        row.Cells[1].AddParagraph("EA-1000");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Name);
                        row.Cells[1].AddParagraph("EA-1000");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_FirmwareVersion);
                        // Firmware version and serial number are read from the recording snapshot,
                        // so they describe the instrument that made the recording.
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.FwVersion);

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_SerialNumber);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.SerialNo);
                    }

                    if (reportItems.Contains("chkRecordSummary"))
                    {
                        progress.Report(($"{Resources.ReportDalleno_RecordSummary}", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_RecordSummaryTitle);
                        paragraph.Style = "Title 1";

                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_HarmonicRecord);
                        // Yes/No cells come from the recording's own flags, not from the current
                        // settings.
                        row.Cells[1].AddParagraph(_recordDock.RecordData.IsIncludeHarm ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_InterruptionRecord);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.IsIncludeIntHarm ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_DipEnable);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.DipEn ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_DipThreshold);
                        // Each threshold row prints its value with a unit only when the matching
                        // enable flag is set. Dip, swell and interrupt use %, inrush uses A, and
                        // transient uses V.
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.DipEn ? _recordDock.RecordData.RecSnapshot.Event.DipThreshold + "%" : "");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_SwellEnable);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.SwellEn ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_SwellThreshold);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.SwellEn ? _recordDock.RecordData.RecSnapshot.Event.SwellThreshold + "%" : "-");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_InterruptEnable);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.InterruptEn ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_InterruptThreshold);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.InterruptEn ? _recordDock.RecordData.RecSnapshot.Event.InterruptThreshold + "%" : "-");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_InrushEnable);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.InrushEn ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_InrushThreshold);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.InrushEn ? _recordDock.RecordData.RecSnapshot.Event.InrushThreshold + "A" : "-");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_TransientEnable);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.TransientEn ? "Yes" : "No");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_TransientThreshold);
                        row.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Event.TransientEn ? _recordDock.RecordData.RecSnapshot.Event.TransiThresholdt + "V" : "-");
                    }

                    if (reportItems.Contains("chkEventSummary"))
                    {
                        progress.Report(($"{Resources.ReportDalleno_EventSummary}", -2, null, -1));

                        var paragraph = section.AddParagraph(Resources.ReportDalleno_EventSummaryTitle);
                        paragraph.Style = "Title 1";

                        var table = section.AddTable();
                        table.Style = "Table";
                        table.Borders.Color = col2;
                        table.Borders.Width = 0.25;
                        table.Borders.Left.Width = 0.5;
                        table.Borders.Right.Width = 0.5;
                        table.Rows.LeftIndent = 0;
                        table.AddColumn(Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                        table.AddColumn(Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                        Row row;

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_IntervalData);
                        // Number of stored interval records, counted over all values of
                        // InpTimeSeries.
                        row.Cells[1].AddParagraph($"{_recordDock.InpTimeSeries.Values.Count()}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Dip);
                        // Counts only events of this type whose InOut is Out, so In records are
                        // never counted. Each of the five rows scans the whole event list again
                        // with its own Where and Count.
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecEvents.Where(x => x.Type == LogEventType.Dip && x.InOut == LogEventInOut.Out).Count()}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Swell);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecEvents.Where(x => x.Type == LogEventType.Swell && x.InOut == LogEventInOut.Out).Count()}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Interrupt);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecEvents.Where(x => x.Type == LogEventType.Interrupt && x.InOut == LogEventInOut.Out).Count()}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Inrush);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecEvents.Where(x => x.Type == LogEventType.Inrush && x.InOut == LogEventInOut.Out).Count()}");

                        row = table.AddRow();
                        row.Cells[0].AddParagraph(Resources.ReportDalleno_Transient);
                        row.Cells[1].AddParagraph($"{_recordDock.RecordData.RecEvents.Where(x => x.Type == LogEventType.Transient && x.InOut == LogEventInOut.Out).Count()}");
                    }
                }

                // 신규 section : charts
                {
                    // A new section starts the charts on a fresh page with the same A4 setup.
                    // Chart width is computed from this section's margins, so these values and the
                    // first section's should be kept alike.
                    var section = document.AddSection();
                    section.PageSetup.PageFormat = PageFormat.A4;
                    section.PageSetup.TopMargin = "2.5cm";
                    section.PageSetup.BottomMargin = "2cm";
                    section.PageSetup.LeftMargin = "1cm";
                    section.PageSetup.RightMargin = "1cm";

                    // Repeats the header and footer for the chart pages.
                    SetDocHeaderFooter(section, rd);

                    progress.Report(($"{Resources.ReportDalleno_GeneratingCharts}", -2, null, -1));

                    // The same token list is read again; it is identical to the one used for the
                    // first section.
                    var reportItems = Program.Settings["Report"]["CheckedItems"].ToString().Split(',');

                    // Every chart title, image and page break below this point goes into this
                    // section.
                    GenerateReportCharts(rd, section, reportItems, progress);
                 }

                // Read back as soon as the charts are built; finally repeats this so that a
                // failure during rendering or saving also restores it.
                Program.UseHarmValue = Program.Settings["main"]["UseHarmValue"].ToBool();

                progress.Report(($"{Resources.ReportDalleno_Saving}", -2, null, -1));

                // The true argument makes MigraDoc's renderer encode text as Unicode, which the
                // culture-specific fonts chosen above rely on for non-Latin report text.
                var pdfRenderer = new PdfDocumentRenderer(true)
                {
                    Document = document
                };

                // Lays every section out into a PdfDocument; the page-number fields in the footer
                // are resolved during this step.
                pdfRenderer.RenderDocument();

                //settings for Reduce size
                pdfRenderer.PdfDocument.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
                pdfRenderer.PdfDocument.Options.UseFlateDecoderForJpegImages = PdfUseFlateDecoderForJpegImages.Automatic;
                pdfRenderer.PdfDocument.Options.NoCompression = false;
                pdfRenderer.PdfDocument.Options.CompressContentStreams = true;
                // The compression options are set after rendering but before Save, which is the
                // step that writes the file to path; a path that cannot be written throws out of
                // this method.
                pdfRenderer.PdfDocument.Save(path);

                try
                {
                    // UseShellExecute opens the saved PDF with whatever program the system has
                    // associated with it. Any failure is swallowed, so a missing viewer does not
                    // turn an already saved report into an error.
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
                catch (Exception) { }

            }
            finally
            {
                // Collect, wait for finalizers, then collect again, so that objects finalized
                // during the first pass are reclaimed by the second before the method returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                // Runs on both success and failure, so the flag never stays at the false value set
                // at the start.
                Program.UseHarmValue = Program.Settings["main"]["UseHarmValue"].ToBool();
            }
        }

        /// <summary>
        /// Adds charts to the provided section based on ConnMode and existing phases
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="section">The section to which the images are added.</param>
        /// <param name="reportItems">Checked report items</param>
        /// <param name="progress">Progress reporter</param>
        private void GenerateReportCharts(ReportDataM rd, Section section, string[] reportItems, IProgress<(string, int, string, int)> progress)
        {

            // Starts from default values: chartCount 0 and all phase flags false until they are
            // set below.
            var a = new RGenData();

            a.section = section;
            a.rd = rd;
            // Every chart in this report uses the recording's own interval as its resample period.
            a.resampleSec = _recordDock.RecordData.RecInfo.IntervalSec;

            var mode = _recordDock.RecordData.RecSnapshot.Setting.ConnMode;
            // Only the two 3P3W modes chart the U12/U23/U31 voltage series; every other mode
            // charts U1/U2/U3.
            bool isThreePhase = (mode == ConnMode._3P3W || mode == ConnMode._3P3W2M);

            // 기본 : L1 있음
            // 1P2W : L2 없음
            // 1P2W, 1P3W : L3 없음

            a.existL1 = true;
            // Phases by mode: 1P2W gives L1 only, 1P3W gives L1 and L2, and every other mode gives
            // all three.
            a.existL2 = (mode != ConnMode._1P2W);
            a.existL3 = ((mode != ConnMode._1P2W) && (mode != ConnMode._1P3W));

            bool exist3L = a.existL3;

            // Number of per-phase charts one group will add, used in the fit check: 1 for 1P2W, 2
            // for 1P3W, 3 otherwise. For example, three phases with chartCount at 1 give 1 + 3 = 4
            // > 3, so the group starts a new page.
            int numOfResults = a.existL3 ? 3 : a.existL2 ? 2 : 1;

            // The chart section starts on a new page, so nothing has been placed on it yet.
            a.chartCount = 0;

            // The event chart has no fit check and no Max/Min/Avg filtering; it is a single
            // LogEvent series with no grouping, under its own title.
            if (reportItems.Contains("chkEvents"))
            {
                // Event Table
                progress.Report(($"{Resources.ReportDalleno_ChartingEvent}", -2, null, -1));

                a.section.AddParagraph(Resources.ReportDalleno_Event).Style = "Title 1";

                var events = new List<ChartSeries>();
                events.Add(ChartSeries.LogEvent);

                var imageEvents = a.section.AddImage(a.rd.GetChartImageStr(events.ToArray(), 
                    null, double.NaN, double.NaN, double.NaN, a.resampleSec, LogTrend.GroupingMode.None));

                // Width is 210 − 10 − 10 = 190 mm; with the aspect ratio locked, the height
                // follows from the image's proportions.
                imageEvents.LockAspectRatio = true; imageEvents.Width = Unit.FromMillimeter(210) - a.section.PageSetup.LeftMargin - a.section.PageSetup.RightMargin;

                // Counted like any other chart, so the next group's fit check includes it.
                a.chartCount++;
            }

            if (reportItems.Contains("chkVoltageRMS"))
            {
                // Voltage RMS
                progress.Report(($"{Resources.ReportDalleno_ChartingVoltageRMS}", -2, null, -1));

                // The voltage series depend on the connection mode, while the number of charts
                // still follows numOfResults.
                if (isThreePhase)
                {
                    AddAndChartGraphs(Resources.ReportDalleno_VoltageRMS, numOfResults,
                        reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                        new ChartSeries[] { ChartSeries.U12Rms_Max, ChartSeries.U12Rms_Min, ChartSeries.U12Rms_Avg },
                        new ChartSeries[] { ChartSeries.U23Rms_Max, ChartSeries.U23Rms_Min, ChartSeries.U23Rms_Avg },
                        new ChartSeries[] { ChartSeries.U31Rms_Max, ChartSeries.U31Rms_Min, ChartSeries.U31Rms_Avg }, ref a);
                }
                else
                {
                    AddAndChartGraphs(Resources.ReportDalleno_VoltageRMS, numOfResults, 
                        reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                        new ChartSeries[] { ChartSeries.U1Rms_Max, ChartSeries.U1Rms_Min, ChartSeries.U1Rms_Avg },
                        new ChartSeries[] { ChartSeries.U2Rms_Max, ChartSeries.U2Rms_Min, ChartSeries.U2Rms_Avg },
                        new ChartSeries[] { ChartSeries.U3Rms_Max, ChartSeries.U3Rms_Min, ChartSeries.U3Rms_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkCurrentRMS"))
            {
                // Current RMS
                progress.Report(($"{Resources.ReportDalleno_ChartingCurrentRMS}", -2, null, -1));

                // Current always uses the I1..I3 series, whatever the connection mode;
                // numOfResults still limits how many of them are drawn.
                AddAndChartGraphs(Resources.ReportDalleno_CurrentRMS, numOfResults,
                    reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                    new ChartSeries[] { ChartSeries.I1Rms_Max, ChartSeries.I1Rms_Min, ChartSeries.I1Rms_Avg },
                    new ChartSeries[] { ChartSeries.I2Rms_Max, ChartSeries.I2Rms_Min, ChartSeries.I2Rms_Avg },
                    new ChartSeries[] { ChartSeries.I3Rms_Max, ChartSeries.I3Rms_Min, ChartSeries.I3Rms_Avg }, ref a);
            }

            if (reportItems.Contains("chkUnbalance"))
            {
                // Unbalance
                progress.Report(($"{Resources.ReportDalleno_ChartingUnbalance}", -2, null, -1));

                // Unbalance is charted only when three phases exist, and it gets a page of its
                // own: a break and a reset, the voltage chart with a fit count of 2 (0 + 2 ≤ 3, so
                // no second break), and the current chart with 0 (no check).
                if (exist3L)
                {
                    a.section.AddPageBreak();
                    a.chartCount = 0;

                    AddAndMergedChartGraphs(Resources.ReportDalleno_Unbalance, 2,
                        reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                        new ChartSeries[] { ChartSeries.UUnb_Max, ChartSeries.UUnb_Min, ChartSeries.UUnb_Avg }, ref a);
                    AddAndMergedChartGraphs(null, 0,
                        reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                        new ChartSeries[] { ChartSeries.IUnb_Max, ChartSeries.IUnb_Min, ChartSeries.IUnb_Avg }, ref a);

                    // A second break after the unbalance charts, so the next group starts on a
                    // fresh page with the count at 0.
                    a.section.AddPageBreak();
                    a.chartCount = 0;
                }
            }

            if (reportItems.Contains("chkFrequency"))
            {
                // Frequency
                progress.Report(($"{Resources.ReportDalleno_ChartingFrequency}", -2, null, -1));

                // Frequency is a single merged chart with a fit count of 1; with chartCount at 3,
                // 3 + 1 = 4 > 3, so the page breaks before the title.
                AddAndMergedChartGraphs(Resources.ReportDalleno_Frequency, 1,
                    reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                    new ChartSeries[] { ChartSeries.Freq_Max, ChartSeries.Freq_Min, ChartSeries.Freq_Avg }, ref a);
            }

            if (reportItems.Contains("chkFlicker"))
            {
                // Flicker
                progress.Report(($"{Resources.ReportDalleno_ChartingFlicker}", -2, null, -1));

                AddAndChartGraphs(Resources.ReportDalleno_Flicker, numOfResults, 
                    reportItems.Contains("chkMax"), reportItems.Contains("chkMin"), reportItems.Contains("chkAvg"),
                    new ChartSeries[] { ChartSeries.Plt1_Max, ChartSeries.Plt1_Min, ChartSeries.Plt1_Avg },
                    new ChartSeries[] { ChartSeries.Plt2_Max, ChartSeries.Plt2_Min, ChartSeries.Plt2_Avg },
                    new ChartSeries[] { ChartSeries.Plt3_Max, ChartSeries.Plt3_Min, ChartSeries.Plt3_Avg }, ref a);
            }

            if (reportItems.Contains("chkVoltageTHDf"))
            {
                // Harmonic
                progress.Report(($"{Resources.ReportDalleno_ChartingVoltageTHDf}", -2, null, -1));

                // The harmonic groups filter on chkHarmMax, chkHarmMin and chkHarmAvg instead of
                // chkMax, chkMin and chkAvg.
                AddAndChartGraphs(Resources.ReportDalleno_VoltageTHDf, numOfResults, 
                    reportItems.Contains("chkHarmMax"), reportItems.Contains("chkHarmMin"), reportItems.Contains("chkHarmAvg"),
                    new ChartSeries[] { ChartSeries.U1ThdF_Max, ChartSeries.U1ThdF_Min, ChartSeries.U1ThdF_Avg },
                    new ChartSeries[] { ChartSeries.U2ThdF_Max, ChartSeries.U2ThdF_Min, ChartSeries.U2ThdF_Avg },
                    new ChartSeries[] { ChartSeries.U3ThdF_Max, ChartSeries.U3ThdF_Min, ChartSeries.U3ThdF_Avg }, ref a);
            }

            if (reportItems.Contains("chkVoltageTHDr"))
            {

                // Harmonic
                progress.Report(($"{Resources.ReportDalleno_ChartingVoltageTHDr}", -2, null, -1));

                AddAndChartGraphs(Resources.ReportDalleno_VoltageTHDr, numOfResults, 
                    reportItems.Contains("chkHarmMax"), reportItems.Contains("chkHarmMin"), reportItems.Contains("chkHarmAvg"),
                    new ChartSeries[] { ChartSeries.U1ThdR_Max, ChartSeries.U1ThdR_Min, ChartSeries.U1ThdR_Avg },
                    new ChartSeries[] { ChartSeries.U2ThdR_Max, ChartSeries.U2ThdR_Min, ChartSeries.U2ThdR_Avg },
                    new ChartSeries[] { ChartSeries.U3ThdR_Max, ChartSeries.U3ThdR_Min, ChartSeries.U3ThdR_Avg }, ref a);
            }

            if (reportItems.Contains("chkCurrentTHDf"))
            {

                // Harmonic
                progress.Report(($"{Resources.ReportDalleno_ChartingCurrentTHDf}", -2, null, -1));

                AddAndChartGraphs(Resources.ReportDalleno_CurrentTHDf, numOfResults,
                    reportItems.Contains("chkHarmMax"), reportItems.Contains("chkHarmMin"), reportItems.Contains("chkHarmAvg"),
                    new ChartSeries[] { ChartSeries.I1ThdF_Max, ChartSeries.I1ThdF_Min, ChartSeries.I1ThdF_Avg },
                    new ChartSeries[] { ChartSeries.I2ThdF_Max, ChartSeries.I2ThdF_Min, ChartSeries.I2ThdF_Avg },
                    new ChartSeries[] { ChartSeries.I3ThdF_Max, ChartSeries.I3ThdF_Min, ChartSeries.I3ThdF_Avg }, ref a);
            }

            if (reportItems.Contains("chkCurrentTHDr"))
            {

                // Harmonic
                progress.Report(($"{Resources.ReportDalleno_ChartingCurrentTHDr}", -2, null, -1));

                AddAndChartGraphs(Resources.ReportDalleno_CurrentTHDr, numOfResults, 
                    reportItems.Contains("chkHarmMax"), reportItems.Contains("chkHarmMin"), reportItems.Contains("chkHarmAvg"),
                    new ChartSeries[] { ChartSeries.I1ThdR_Max, ChartSeries.I1ThdR_Min, ChartSeries.I1ThdR_Avg },
                    new ChartSeries[] { ChartSeries.I2ThdR_Max, ChartSeries.I2ThdR_Min, ChartSeries.I2ThdR_Avg },
                    new ChartSeries[] { ChartSeries.I3ThdR_Max, ChartSeries.I3ThdR_Min, ChartSeries.I3ThdR_Avg }, ref a);
            }

            if (reportItems.Contains("chkKFactor"))
            {
                // Harmonic
                progress.Report(($"{Resources.ReportDalleno_ChartingKFactor}", -2, null, -1));

                AddAndChartGraphs(Resources.ReportDalleno_KFactor, numOfResults,
                    reportItems.Contains("chkHarmMax"), reportItems.Contains("chkHarmMin"), reportItems.Contains("chkHarmAvg"),
                    new ChartSeries[] { ChartSeries.KF1_Max, ChartSeries.KF1_Min, ChartSeries.KF1_Avg },
                    new ChartSeries[] { ChartSeries.KF2_Max, ChartSeries.KF2_Min, ChartSeries.KF2_Avg },
                    new ChartSeries[] { ChartSeries.KF3_Max, ChartSeries.KF3_Min, ChartSeries.KF3_Avg }, ref a);
            }

            if (reportItems.Contains("chkActivePower"))
            {
                // Power P
                progress.Report(($"{Resources.ReportDalleno_ChartingPower}", -2, null, -1));

                // Per-phase power charts need chkPhase and pass true for all three flags, so Max,
                // Min and Avg are always drawn, whatever the statistic checkboxes say.
                if (reportItems.Contains("chkPhase"))
                {
                    AddAndChartGraphs(Resources.ReportDalleno_ActivePower, numOfResults, true, true, true,
                    new ChartSeries[] { ChartSeries.P1_Max, ChartSeries.P1_Min, ChartSeries.P1_Avg },
                    new ChartSeries[] { ChartSeries.P2_Max, ChartSeries.P2_Min, ChartSeries.P2_Avg },
                    new ChartSeries[] { ChartSeries.P3_Max, ChartSeries.P3_Min, ChartSeries.P3_Avg }, ref a);
                }

                // The total chart needs three phases and chkTotal. It passes numOfChart 0, so
                // there is no fit check: it follows the phase charts directly and chartCount can
                // reach 4, and the next nonzero check then breaks the page. Without chkPhase this
                // total appears with no title above it.
                if (exist3L && reportItems.Contains("chkTotal"))
                {
                    AddAndMergedChartGraphs(null, 0, true, true, true,
                        new ChartSeries[] { ChartSeries.PSum_Max, ChartSeries.PSum_Min, ChartSeries.PSum_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkReactivePower"))
            {
                // Power Q
                progress.Report(($"{Resources.ReportDalleno_ChartingReactivePower}", -2, null, -1));

                if (reportItems.Contains("chkPhase"))
                {
                    AddAndChartGraphs(Resources.ReportDalleno_ReactivePower, numOfResults, true, true, true,
                    new ChartSeries[] { ChartSeries.Q1_Max, ChartSeries.Q1_Min, ChartSeries.Q1_Avg },
                    new ChartSeries[] { ChartSeries.Q2_Max, ChartSeries.Q2_Min, ChartSeries.Q2_Avg },
                    new ChartSeries[] { ChartSeries.Q3_Max, ChartSeries.Q3_Min, ChartSeries.Q3_Avg }, ref a);
                }

                if (exist3L && reportItems.Contains("chkTotal"))
                {
                    AddAndMergedChartGraphs(null, 0, true, true, true,
                        new ChartSeries[] { ChartSeries.QSum_Max, ChartSeries.QSum_Min, ChartSeries.QSum_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkApparentPower"))
            {
                // Power S
                progress.Report(($"{Resources.ReportDalleno_ChartingApparentPower}", -2, null, -1));

                if (reportItems.Contains("chkPhase"))
                {
                    AddAndChartGraphs(Resources.ReportDalleno_ApparentPower, numOfResults, true, true, true,
                    new ChartSeries[] { ChartSeries.S1_Max, ChartSeries.S1_Min, ChartSeries.S1_Avg },
                    new ChartSeries[] { ChartSeries.S2_Max, ChartSeries.S2_Min, ChartSeries.S2_Avg },
                    new ChartSeries[] { ChartSeries.S3_Max, ChartSeries.S3_Min, ChartSeries.S3_Avg }, ref a);
                }

                if (exist3L && reportItems.Contains("chkTotal"))
                {
                    AddAndMergedChartGraphs(null, 0, true, true, true,
                        new ChartSeries[] { ChartSeries.SSum_Max, ChartSeries.SSum_Min, ChartSeries.SSum_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkPowerFactorDPF"))
            {
                // Power Facotr DPF
                progress.Report(($"{Resources.ReportDalleno_ChartingPowerFactorDPF}", -2, null, -1));

                if (reportItems.Contains("chkPhase"))
                {
                    AddAndChartGraphs(Resources.ReportDalleno_PowerFactorDPF, numOfResults, true, true, true,
                    new ChartSeries[] { ChartSeries.DPF1_Max, ChartSeries.DPF1_Min, ChartSeries.DPF1_Avg },
                    new ChartSeries[] { ChartSeries.DPF2_Max, ChartSeries.DPF2_Min, ChartSeries.DPF2_Avg },
                    new ChartSeries[] { ChartSeries.DPF3_Max, ChartSeries.DPF3_Min, ChartSeries.DPF3_Avg }, ref a);
                }

                if (exist3L && reportItems.Contains("chkTotal"))
                {
                    AddAndMergedChartGraphs(null, 0, true, true, true,
                        new ChartSeries[] { ChartSeries.DPFSum_Max, ChartSeries.DPFSum_Min, ChartSeries.DPFSum_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkPowerFactorPF"))
            {
                // Power Factor PF
                progress.Report(($"{Resources.ReportDalleno_ChartingPowerFactorPF}", -2, null, -1));

                if (reportItems.Contains("chkPhase"))
                {
                    AddAndChartGraphs(Resources.ReportDalleno_PowerFactorPF, numOfResults, true, true, true,
                    new ChartSeries[] { ChartSeries.PF1_Max, ChartSeries.PF1_Min, ChartSeries.PF1_Avg },
                    new ChartSeries[] { ChartSeries.PF2_Max, ChartSeries.PF2_Min, ChartSeries.PF2_Avg },
                    new ChartSeries[] { ChartSeries.PF3_Max, ChartSeries.PF3_Min, ChartSeries.PF3_Avg }, ref a);
                }

                if (exist3L && reportItems.Contains("chkTotal"))
                {
                    AddAndMergedChartGraphs(null, 0, true, true, true,
                        new ChartSeries[] { ChartSeries.PFSum_Max, ChartSeries.PFSum_Min, ChartSeries.PFSum_Avg }, ref a);
                }
            }

            if (reportItems.Contains("chkEnergy"))
            {
                // Energy
                progress.Report(($"{Resources.ReportDalleno_ChartingEnergy}", -2, null, -1));

                // Energy uses single-series arrays (WPP, then WPN). AddAndMergedChartGraphs
                // filters only three-element arrays, so the flags passed here have no effect. A
                // fit count of 2 reserves room for both charts before the title.
                AddAndMergedChartGraphs(Resources.ReportDalleno_Energy, 2, true, true, true,
                    new ChartSeries[] { ChartSeries.WPP }, ref a);
                // Passes 0, so this chart always follows WPP without a check of its own.
                AddAndMergedChartGraphs(null, 0, true, true, true, new ChartSeries[] { ChartSeries.WPN }, ref a);
            }

            // Histograms use the Sum series, so each one needs its power item, chkTotal and three
            // phases. Each power type gets its own page with a weekly and a daily grouped chart.
            // The headings are literal strings, not resources.
            if (reportItems.Contains("chkHistograms"))
            {
                // Histograms
                progress.Report(("Histograms...", -2, null, -1));

                // Because of the reset on the line below, the first histogram chart never triggers
                // a second break.
                if (reportItems.Contains("chkActivePower") && exist3L && reportItems.Contains("chkTotal"))
                {
                    a.section.AddPageBreak(); a.chartCount = 0;
                    a.section.AddParagraph("Active Power Histogram").Style = "Title 1";
                    // After the reset, the weekly chart brings chartCount to 1 and the daily chart
                    // to 2, so both fit on the page.
                    AddAndChartHist("Weekly", LogTrend.GroupingMode.Week, ChartSeries.PSum_Max, ChartSeries.PSum_Min, ChartSeries.PSum_Avg, ref a);
                    AddAndChartHist("Daily", LogTrend.GroupingMode.Daily, ChartSeries.PSum_Max, ChartSeries.PSum_Min, ChartSeries.PSum_Avg, ref a);
                }

                if (reportItems.Contains("chkReactivePower") && exist3L && reportItems.Contains("chkTotal"))
                {
                    a.section.AddPageBreak(); a.chartCount = 0;
                    a.section.AddParagraph("Reactive Power Histogram").Style = "Title 1";
                    AddAndChartHist("Weekly", LogTrend.GroupingMode.Week, ChartSeries.QSum_Max, ChartSeries.QSum_Min, ChartSeries.QSum_Avg, ref a);
                    AddAndChartHist("Daily", LogTrend.GroupingMode.Daily, ChartSeries.QSum_Max, ChartSeries.QSum_Min, ChartSeries.QSum_Avg, ref a);
                }

                if (reportItems.Contains("chkApparentPower") && exist3L && reportItems.Contains("chkTotal"))
                {
                    a.section.AddPageBreak(); a.chartCount = 0;
                    a.section.AddParagraph("Apparent Power Histogram").Style = "Title 1";
                    AddAndChartHist("Weekly", LogTrend.GroupingMode.Week, ChartSeries.SSum_Max, ChartSeries.SSum_Min, ChartSeries.SSum_Avg, ref a);
                    AddAndChartHist("Daily", LogTrend.GroupingMode.Daily, ChartSeries.SSum_Max, ChartSeries.SSum_Min, ChartSeries.SSum_Avg, ref a);
                }

                if (reportItems.Contains("chkPowerFactorDPF") && exist3L && reportItems.Contains("chkTotal"))
                {
                    a.section.AddPageBreak(); a.chartCount = 0;
                    a.section.AddParagraph("Power Factor (DPF) Histogram").Style = "Title 1";
                    AddAndChartHist("Weekly", LogTrend.GroupingMode.Week, ChartSeries.DPFSum_Max, ChartSeries.DPFSum_Min, ChartSeries.DPFSum_Avg, ref a);
                    AddAndChartHist("Daily", LogTrend.GroupingMode.Daily, ChartSeries.DPFSum_Max, ChartSeries.DPFSum_Min, ChartSeries.DPFSum_Avg, ref a);
                }

                if (reportItems.Contains("chkPowerFactorPF") && exist3L && reportItems.Contains("chkTotal"))
                {
                    a.section.AddPageBreak(); a.chartCount = 0;
                    a.section.AddParagraph("Power Factor (TPF) Histogram").Style = "Title 1";
                    AddAndChartHist("Weekly", LogTrend.GroupingMode.Week, ChartSeries.PFSum_Max, ChartSeries.PFSum_Min, ChartSeries.PFSum_Avg, ref a);
                    AddAndChartHist("Daily", LogTrend.GroupingMode.Daily, ChartSeries.PFSum_Max, ChartSeries.PFSum_Min, ChartSeries.PFSum_Avg, ref a);
                }
            }

        }

        /// <summary>
        /// Builds the primary header and footer of one section: a logo, device and report labels
        /// across the top, and a rule line with page numbers, client name and recording span across
        /// the bottom.
        /// </summary>
        private static void SetDocHeaderFooter(Section section, ReportDataM rd)
        {
            // 로고 이미지 사용
            var bitmap = Resources.dalleno_logo;
            // The logo bitmap is encoded as PNG into memory and then into base64 with the
            // "base64:" prefix that MigraDoc accepts as an inline image source, so no temporary
            // file is written.
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            string imageSource = "base64:" + Convert.ToBase64String(ms.ToArray());

            // Three header columns of 80 + 30 + 80 = 190 mm fill the usable width between the 1 cm
            // margins.
            var table = section.Headers.Primary.AddTable();

            // All-zero CMYK means no ink, so the header and footer border lines come out white and
            // the tables look borderless on a white page.
            var col1 = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 0);
            table.Style = "Table";
            table.Borders.Color = col1;
            table.Borders.Width = 0.25;
            table.Borders.Left.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Rows.LeftIndent = 0;
            table.AddColumn(Unit.FromMillimeter(80)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromMillimeter(30)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromMillimeter(80)).Format.Alignment = ParagraphAlignment.Right;
            Row row;
            row = table.AddRow();
            // Rows[0] is the row that was just added.
            table.Rows[0].VerticalAlignment = VerticalAlignment.Center;
            table.Rows[0].Cells[0].Format.Alignment = ParagraphAlignment.Left;
            Image image = table.Rows[0].Cells[0].AddImage(imageSource);
            // The logo is scaled to 50 mm wide inside its 80 mm cell, with the height following
            // from the locked aspect ratio.
            image.LockAspectRatio = true; image.Width = Unit.FromMillimeter(50);
            row.Cells[1].AddParagraph(Resources.ReportDalleno_EA1000);
            row.Cells[2].AddParagraph(Resources.ReportDalleno_Report);

            // An empty paragraph in the HorizontalRule style draws only its bottom border, which
            // forms a line above the footer table.
            section.Footers.Primary.AddParagraph().Style = "HorizontalRule";

            var footerTable = section.Footers.Primary.AddTable();

            footerTable.Style = "Table";
            footerTable.Borders.Color = col1;
            footerTable.Borders.Width = 0.25;
            footerTable.Borders.Left.Width = 0.5;
            footerTable.Borders.Right.Width = 0.5;
            footerTable.Rows.LeftIndent = 0;
            // Footer columns of 75 + 40 + 75 = 190 mm, again the usable width.
            footerTable.AddColumn(Unit.FromMillimeter(75)).Format.Alignment = ParagraphAlignment.Left;
            footerTable.AddColumn(Unit.FromMillimeter(40)).Format.Alignment = ParagraphAlignment.Center;
            footerTable.AddColumn(Unit.FromMillimeter(75)).Format.Alignment = ParagraphAlignment.Right;
            row = footerTable.AddRow();
            footerTable.Rows[0].VerticalAlignment = VerticalAlignment.Center;
            footerTable.Rows[0].Cells[0].Format.Alignment = ParagraphAlignment.Left;

            var paragraph = row.Cells[0].AddParagraph();
            paragraph.AddText(Resources.ReportDalleno_Page + " ");
            // The page and page-count fields are filled in during rendering, giving the resource
            // label followed by, for example, "3 / 12".
            paragraph.AddPageField();
            paragraph.AddText(" / ");
            paragraph.AddNumPagesField();

            // The middle footer cell shows the same client name that the client table uses.
            row.Cells[1].AddParagraph(rd.ClientName);

            // 시점 및 끝 시각
            if (rd._recordDock.StartDateTime.Date == rd._recordDock.EndDateTime.Date)
            {
                // When start and end fall on the same calendar date, only the times are shown, for
                // example "09:00:00 ~ 17:30:00"; otherwise short dates are shown in the current
                // culture's format. The dock is reached through rd, not through the ReportM field.
                row.Cells[2].AddParagraph($"{rd._recordDock.StartDateTime.ToString("HH:mm:ss")} ~ {rd._recordDock.EndDateTime.ToString("HH:mm:ss")}");
            }
            else
            {
                row.Cells[2].AddParagraph($"{rd._recordDock.StartDateTime.ToShortDateString()} ~ {rd._recordDock.EndDateTime.ToShortDateString()}");
            }
        }

        // Set document's default style
        private static void SetDocStyle(Document document, string font)
        {
            // Every style added below derives from Normal, so the font set here carries into all
            // of them unless a style overrides it.
            document.Styles["Normal"].Font.Name = font;

            // Create a new style called Table based on style Normal
            var style = document.Styles.AddStyle("Table", "Normal");
            // A Unit cast from a number is in points, so table text is 9 pt.
            style.Font.Size = (MigraDoc.DocumentObjectModel.Unit)9;

            // reference 주석 스타일
            var style2 = document.Styles.AddStyle("Reference", "Normal");
            // 5 mm of space above and below, plus a right-aligned tab stop at 16 cm.
            style2.ParagraphFormat.SpaceBefore = "5mm";
            style2.ParagraphFormat.SpaceAfter = "5mm";
            style2.ParagraphFormat.TabStops.AddTabStop("16cm", TabAlignment.Right);

            // 표/그림 제목 스타일
            var style3 = document.Styles.AddStyle("Title 1", "Normal");
            // Used for every info-table heading, chart-group title and histogram heading; it sets
            // the font again, explicitly, even though it derives from Normal.
            style3.ParagraphFormat.SpaceBefore = "3mm";
            style3.ParagraphFormat.SpaceAfter = "3mm";
            style3.Font.Name = font;
            style3.Font.Bold = true;
            style3.Font.Size = (MigraDoc.DocumentObjectModel.Unit)11;
            // The title color is fixed in CMYK and does not depend on the culture or the settings.
            style3.Font.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 97, 92, 11);

            // 페이지 제목 좌단 가는 선
            var style4 = document.AddStyle("HorizontalRule", "Normal");
            // A new Border object is assigned as the bottom border, 1 pt wide and dark gray, so
            // only this style draws the rule.
            var border = new Border();
            border.Width = "1pt";
            border.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            style4.ParagraphFormat.Borders.Bottom = border;
            // With zero line spacing the empty paragraph takes almost no height, and 15 pt of
            // space before it separates the rule from the page content.
            style4.ParagraphFormat.LineSpacing = 0;
            style4.ParagraphFormat.SpaceBefore = 15;
        }

        /// <summary>
        /// Adds one chart image that combines the chosen series, after an optional fit check and
        /// title. numOfChart is the number of charts the caller is about to add as a group; 0 means
        /// no check happens here. Each call adds exactly one image and adds one to chartCount.
        /// </summary>
        private static void AddAndMergedChartGraphs(
            string title, int numOfChart, bool existMax, bool existMin, bool existAvg, ChartSeries[] series, ref RGenData a)
        {
            // 놓일 수 없을 때 : 페이지를 넘기고 chartCount 리셋
            if (numOfChart != 0 && (a.chartCount + numOfChart) > 3)
            {
                // For example, with chartCount at 2 and numOfChart at 2, 4 > 3, so the break comes
                // before the title and keeps the title with its charts.
                a.section.AddPageBreak();
                a.chartCount = 0;
            }

            // Callers pass null for the later charts of a group, so only the first chart of a
            // group carries the heading.
            if (title != null)
            {
                a.section.AddParagraph(title).Style = "Title 1";
            }

            ChartSeries[] cs = null;
            // A three-element array is read as Max, Min, Avg in that order and filtered by the
            // flags; for example, Max off with Min and Avg on gives {Min, Avg}. With all three
            // flags off, an empty array is passed on to the chart request.
            if (series.Length == 3)
            {
                // 3개의 시리즈가 요구된다 = Min, Max, Avg가 있어야 한다.
                // Max, Min, Avg 중 필요 없는 것을 확인
                var clist = new List<ChartSeries>();
                if (existMax) { clist.Add(series[0]); }
                if (existMin) { clist.Add(series[1]); }
                if (existAvg) { clist.Add(series[2]); }
                cs = clist.ToArray();
            }
            else
            {
                // Arrays of any other length, such as the single energy series, pass through
                // whatever the flags say.
                cs = series;
            }

            // GroupingMode None requests a plain time-series chart over the whole recording at the
            // resample interval.
            var image = a.section.AddImage(a.rd.GetChartImageStr(cs, null, double.NaN, double.NaN, double.NaN, a.resampleSec, LogTrend.GroupingMode.None));

            image.LockAspectRatio = true;
            // Same 190 mm width as every other chart, derived from the section's margins.
            image.Width = Unit.FromMillimeter(210) - a.section.PageSetup.LeftMargin - a.section.PageSetup.RightMargin;

            // Incremented once per image, including those added with numOfChart 0, which is how
            // the count can pass 3 between checks.
            a.chartCount++;
        }

        /// <summary>
        /// Adds one title and then one merged chart per existing phase. The fit check counts the
        /// whole group (numOfChart) before the title, and the per-phase calls pass 0, so the title
        /// and its phase charts stay on one page. For example, numOfChart 3 with chartCount 0 adds
        /// no break and ends with chartCount 3.
        /// </summary>
        private static void AddAndChartGraphs(string title, int numOfChart, bool existMax, bool existMin, bool existAvg, 
            ChartSeries[] l1Series, ChartSeries[] l2Series, ChartSeries[] l3Series, ref RGenData a)
        {
            // 놓일 수 없을 때 : 페이지를 넘기고 chartCount 리셋
            if (numOfChart != 0 && (a.chartCount + numOfChart) > 3)
            {
                a.section.AddPageBreak();
                a.chartCount = 0;
            }

            // 구분 제목
            if (title != null)
            {
                a.section.AddParagraph(title).Style = "Title 1";
            }

            // Phases are added in the order L1, L2, L3, each from its own series array with the
            // same flags; an array is ignored when its phase flag is false.
            if (a.existL1)
            {
                AddAndMergedChartGraphs(null, 0, existMax, existMin, existAvg, l1Series, ref a);
            }
            if (a.existL2)
            {
                AddAndMergedChartGraphs(null, 0, existMax, existMin, existAvg, l2Series, ref a);
            }
            if (a.existL3)
            {
                AddAndMergedChartGraphs(null, 0, existMax, existMin, existAvg, l3Series, ref a);
            }

        }

        /// <summary>
        /// Works like a one-chart group: it checks room for a single chart, adds an optional title,
        /// and always requests all three series with the given grouping mode (Week or Daily)
        /// instead of None.
        /// </summary>
        private static void AddAndChartHist(string title, LogTrend.GroupingMode groupingMode, ChartSeries maxSeries, ChartSeries minSeries, ChartSeries avgSeries, ref RGenData a)
        {

            // With chartCount at 3, 3 + 1 = 4 > 3, so the page breaks before the title.
            if ((a.chartCount + 1) > 3)
            {
                a.section.AddPageBreak();
                a.chartCount = 0;
            }

            if (title != null)
            {
                a.section.AddParagraph(title).Style = "Title 1";
            }

            // No flag filtering here: the chart always gets Max, Min and Avg in that order.
            var image = a.section.AddImage(a.rd.GetChartImageStr(
                new ChartSeries[] { maxSeries, minSeries, avgSeries }, null, double.NaN, double.NaN, double.NaN, a.resampleSec, groupingMode));

            image.LockAspectRatio = true;
            image.Width = Unit.FromMillimeter(210) - a.section.PageSetup.LeftMargin - a.section.PageSetup.RightMargin;

            // Counted like the other charts so that the next fit check includes this histogram.
            a.chartCount++;

        }

    }

}
