/*
 * Builds an EN50160 compliance report for one recorded measurement as a PDF, saves it to the path
 * handed to the worker and opens it. ReportWorkerMethod picks a font from the UI culture and wraps
 * the record in a ReportData that supplies every computed figure, pass flag and chart image. It
 * then lays out a first section of summary tables and a second section of per-test chapters.
 * SetDocStyle must run before any paragraph names its styles, and SetDocHeaderFooter gives only
 * the second section a header and footer. Harmonic, interharmonic, interruption, dip and swell
 * chapters appear only when the record enables them, and the global harmonic-value flag stays
 * false until just before rendering.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using static PQA_PC.Value;
using static PQA_PC.Properties.Resources;
using PQA_PC.Properties;

namespace PQA_PC
{
    using MigraDoc = MigraDocCore;
    /// <summary>
    /// Holds a single record and turns it into a PDF on request. The class keeps no document state
    /// between calls, so each run of ReportWorkerMethod builds a fresh Document from scratch and
    /// two runs on the same instance produce independent files.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// The record every chapter reads from: start and end times, device settings, serial and
        /// firmware, the harmonic and interharmonic inclusion flags, and the dip, interruption and
        /// swell enable flags. The same instance is also handed to ReportData, so the computed
        /// figures and the values read directly here describe one recording.
        /// </summary>
        readonly RecordDock _recordDock;

        /// <summary>
        /// Only stores the record; nothing is computed or validated here. The record must be fully
        /// loaded by the time the worker runs, because every section dereferences RecordData and
        /// RecSnapshot without null checks.
        /// </summary>
        public Report(RecordDock recordDock)
        {
            _recordDock = recordDock;
        }

        /// <summary>
        /// Runs the whole report as a wait-window worker. It takes the output path from the first
        /// worker argument and updates e.Window.Message before each chapter so the wait window
        /// shows progress. It builds the MigraDoc document top to bottom in a fixed order, renders
        /// and saves it, and finally asks the shell to open the saved file. When the path cannot be
        /// read, it returns before creating any document.
        /// </summary>
        public void ReportWorkerMethod(object sender, WaitWindowEventArgs e)
        {
            // The global flag is forced to false for the whole build, so any code that reads
            // Program.UseHarmValue while the document is assembled, ReportData's constructor
            // included, sees false. It is reloaded from the settings file only after the last
            // chapter, just before the PDF renderer runs.
            Program.UseHarmValue = false;

            string path;
            // Reading the path can fail in several ways: a null argument array, an empty one that
            // throws on index 0, or a first argument that is not a string and fails the cast.
            // Every such exception lands in the catch below and the method stops, so no partial
            // PDF is ever written.
            try
            {
                path = (string)e.Arguments[0];
            }
            catch (Exception ex)
            {
                // The failure is only written to the console; the wait window gets no message and
                // the user sees no report.
                Console.WriteLine(ex);
                return;
            }
            
            // Default font for every culture the switch below does not list. The switch matches
            // the full culture name exactly, so a neutral name such as "ko" or a regional name
            // such as "en-GB" keeps this default rather than picking up a related entry.
            var font = "Segoe UI";
            // The chosen font name is used in three places: the Normal style through SetDocStyle,
            // the big title paragraph, and the bold value columns of the result tables. A culture
            // whose script the default font lacks should get a case here, or its text may render
            // without glyphs.
            switch (Program.SysCultureInfo.Name)
            {
                case "ko-KR":
                    font = "맑은 고딕";
                    break;
                case "zh-CN":
                    font = "Microsoft JhengHei UI";
                    break;
                case "zh-TW":
                case "zh-HK":
                    font = "Microsoft JhengHei UI";
                    break;
                case "ja-JP":
                    font = "Yu Gothic UI";
                    break;
                // The fifteen South Asian culture names from here down to te-IN fall through to
                // one shared font that covers their scripts; adding another culture of that region
                // only needs one more case label in this run.
                case "as-IN": /* Assamese (India): */
                case "bn-BD": /* Bangla (Bangladesh): */
                case "bn-IN": /* Bangla (India): */
                case "gu-IN": /* Gujarati (India): */
                case "hi-IN": /* Hindi (India): */
                case "kn-IN": /* Kannada (India): */
                case "kok-IN": /* Konkani (India): */
                case "ml-IN": /* Malayalam (India): */
                case "mr-IN": /* Marathi (India): */
                case "ne-NP": /* Nepali (Nepal): */
                case "or-IN": /* Odia (India): */
                case "pa-IN": /* Punjabi (India): */
                case "si-LK": /* Sinhala (Sri Lanka): */
                case "ta-IN": /* Tamil (India): */
                case "te-IN": /* Telugu (India): */
                    font = "Nirmala UI";
                    break;
                // This culture name falls through, together with the two Ethiopian cultures below,
                // to the same font; a case label without a body of its own shares the next
                // assignment.
                case "chr-CHER-US":
                //"Ebrima" Client Requested / Unicode Block Ethiopic
                case "am-ET": /* Amharic (Ethiopia) */
                case "ti-ET": /* Tigrinya (Ethiopia) */
                    font = "Ebrima";
                    break;
                // Khmer and Thai both fall through to a single font; any culture name not matched
                // by a label keeps the default chosen above.
                case "km-KH": /* Central Khmer (Cambodia) */
                case "th-TH": /* Thai (Thailand) */
                    font = "Leelawadee UI";
                    break;
            }

            // Built once and then read throughout: limits, per-phase minimum and maximum values,
            // pass flags, harmonic arrays, event counts and chart image sources all come from this
            // object. It also receives the event arguments, and it is later passed to
            // SetDocHeaderFooter for the header text and date range.
            var reportData = new ReportData(_recordDock, e);

            //중간 데이터
            var gridDarkColor = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 0);
            // The two border colours are chosen once here and reused by chapter: gridDarkColor
            // borders each two-column requirement table in the second section and gridLightColor
            // each result table, so changing either value restyles every table of that kind.
            var gridLightColor = MigraDoc.DocumentObjectModel.Color.FromCmyk(20, 20, 20, 20);

            // The document lives in memory until the renderer runs at the end; nothing touches the
            // disk before PdfDocument.Save, so an exception anywhere above leaves no file behind.
            var document = new Document();
            // Title metadata comes from the localized resources, so the PDF title property follows
            // the UI language while the subject stays empty.
            document.Info.Title = Report_ReportWorkerMethod_EN50160_Report;
            document.Info.Subject = "";
            document.Info.Author = "DALNELOR 560";

            // Must come before any paragraph or table names "Title 1", "Table" or
            // "HorizontalRule", and it also sets the Normal font that every other style inherits.
            // The style names are plain strings, so a misspelling elsewhere in this method would
            // not match a defined style.
            SetDocStyle(document, font);

            #region 문서 설정

            // First section on A4 with 2.5 cm side margins. That leaves 210 − 25 − 25 = 160 mm of
            // body width, which is exactly the 50 + 110 mm of the two columns used by every table
            // in this section.
            var section = document.AddSection();
            section.PageSetup.PageFormat = PageFormat.A4;
            section.PageSetup.TopMargin = "2cm";
            section.PageSetup.BottomMargin = "2cm";
            section.PageSetup.LeftMargin = "2.5cm";
            section.PageSetup.RightMargin = "2.5cm";

            #endregion

            #region 제목 및 날짜

            // Each chapter sets the wait-window message to its own heading plus "..." before
            // building, so a slow step shows which part of the report is being built.
            e.Window.Message = Report_ReportWorkerMethod_EN50160_Compliance_Report + "...";

            // The title paragraph uses the "Title 1" style but overrides its size and colour
            // directly, so the style's 11-point heading look applies to the other headings and
            // this paragraph alone renders at 24 points.
            var titleParagraph = section.AddParagraph(Report_ReportWorkerMethod_EN50160_Compliance_Report);
            titleParagraph.Style = "Title 1";
            titleParagraph.Format.Alignment = ParagraphAlignment.Center;
            titleParagraph.Format.Font.Name = font;
            titleParagraph.Format.Font.Bold = true;
            titleParagraph.Format.Font.Size = 24;
            // CMYK with only the black channel at 100 gives plain black, replacing the tinted
            // colour that "Title 1" sets for the other headings.
            titleParagraph.Format.Font.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 100);
            // An empty paragraph used only as vertical spacing between the title and the first
            // heading.
            section.AddParagraph("");

            section.AddParagraph(Report_ReportWorkerMethod_Customer_Information).Style = "Title 1";
            // This border and column setup is repeated for every table in the file. Borders.Width
            // sets all lines to 0.25 points, and the two following assignments then thicken only
            // the outer left and right edges to 0.5 points.
            var customerTable = section.AddTable();
            customerTable.Style = "Table";
            customerTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 20);
            customerTable.Borders.Width = 0.25;
            customerTable.Borders.Left.Width = 0.5;
            customerTable.Borders.Right.Width = 0.5;
            // A zero left indent keeps the table flush with the section margin, so its 160 mm of
            // columns fill the body width exactly.
            customerTable.Rows.LeftIndent = 0;
            customerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            customerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(110)).Format.Alignment = ParagraphAlignment.Left;

            // The six customer rows always appear in this order, name, company, both address
            // lines, phone and e-mail, whether or not the values are filled in.
            var customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Name_);
            Cell customerCell = customerRow.Cells[1];
            // Every client field is coalesced to an empty string, so a value ReportData leaves
            // null prints as a blank cell rather than passing null to AddParagraph.
            var clientName = reportData.ClientName ?? "";
            customerCell.AddParagraph(clientName);

            customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Company_);
            var cell = customerRow.Cells[1];
            var clientCompany = reportData.ClientCompany ?? "";
            cell.AddParagraph(clientCompany);

            customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Address_1_);
            cell = customerRow.Cells[1];
            var clientAddress1 = reportData.ClientAddress1 ?? "";
            cell.AddParagraph(clientAddress1);

            customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Address_2_);
            cell = customerRow.Cells[1];
            var clientAddress2 = reportData.ClientAddress2 ?? "";
            cell.AddParagraph(clientAddress2);

            customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Phone_);
            cell = customerRow.Cells[1];
            var clientPhone = reportData.ClientPhone ?? "";
            cell.AddParagraph(clientPhone);

            customerRow = customerTable.AddRow();
            customerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_E_mail_);
            cell = customerRow.Cells[1];
            var clientEmail = reportData.ClientEmail ?? "";
            cell.AddParagraph(clientEmail);

            #endregion


            #region 측정 정보

            e.Window.Message = Report_ReportWorkerMethod_Measurement_Information + "...";

            section.AddParagraph(Report_ReportWorkerMethod_Measurement_Information).Style = "Title 1";

            var measureTable = section.AddTable();
            measureTable.Style = "Table";
            measureTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 20);
            measureTable.Borders.Width = 0.25;
            measureTable.Borders.Left.Width = 0.5;
            measureTable.Borders.Right.Width = 0.5;
            measureTable.Rows.LeftIndent = 0;
            measureTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            measureTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(110)).Format.Alignment = ParagraphAlignment.Left;

            var measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Start_Time_);
            cell = measureRow.Cells[1];
            // Times print with a colon before the milliseconds, not a dot. For a time of
            // 14:03:04.5 the cell shows "14:03:04:500" after the date part.
            cell.AddParagraph(_recordDock.StartDateTime.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_End_Time_);
            cell = measureRow.Cells[1];
            cell.AddParagraph(_recordDock.EndDateTime.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Duration_);
            cell = measureRow.Cells[1];
            // The duration is End − Start formatted as a custom TimeSpan. For 7 days 2 h 3 min 4.5
            // s the cell reads "07d 02:03:04:500". Custom TimeSpan formats print no sign, so the
            // end time is expected to follow the start time.
            cell.AddParagraph((_recordDock.EndDateTime - _recordDock.StartDateTime).ToString(@"dd\d\ hh\:mm\:ss\:fff"));

            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Interval_);
            // The interval is printed through the default number formatting of IntervalSec with a
            // bare "s" suffix and no space.
            measureRow.Cells[1].AddParagraph(_recordDock.RecordData.RecInfo.IntervalSec + "s");
            
            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Connection_);
            cell = measureRow.Cells[1];
            // GetDescription turns the connection mode into display text; a null result becomes an
            // empty string so the cell is still created.
            cell.AddParagraph(_recordDock.RecordData.RecSnapshot.Setting.ConnMode.GetDescription() ?? "");

            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_voltage_);
            // The voltage text comes from PrintVoltVal, which also receives the device Setting,
            // and only the "V" unit is appended here. The same call and unit appear in each
            // chapter that shows this row.
            measureRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.vn, _recordDock.RecordData.RecSnapshot.Setting) + "V");

            measureRow = measureTable.AddRow();
            measureRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_frequency_);
            // FreqMode is printed through its own ToString with " Hz" appended, so the cell shows
            // whatever text that value produces.
            measureRow.Cells[1].AddParagraph(_recordDock.RecordData.RecSnapshot.Setting.FreqMode + " Hz");


            #endregion

            #region 계측기 정보

            e.Window.Message = Report_ReportWorkerMethod_Instrument_Information + "...";

            section.AddParagraph(Report_ReportWorkerMethod_Instrument_Information).Style = "Title 1";

            var instrumentTable = section.AddTable();
            instrumentTable.Style = "Table";
            instrumentTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 20);
            instrumentTable.Borders.Width = 0.25;
            instrumentTable.Borders.Left.Width = 0.5;
            instrumentTable.Borders.Right.Width = 0.5;
            instrumentTable.Rows.LeftIndent = 0;
            instrumentTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            instrumentTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(110)).Format.Alignment = ParagraphAlignment.Left;

            var instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Instrument_Name_);
            // The instrument name, model and manufacturer come from the non-translated resource
            // class, so these three cells read the same in every UI language while their labels
            // are localized.
            instrumentRow.Cells[1].AddParagraph(NoTranslated.Report_ReportWorkerMethod_DALNELOR_Power_Quality_Analyzer);

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Instrument_Model_);
            instrumentRow.Cells[1].AddParagraph(NoTranslated.Report_ReportWorkerMethod_DALNELOR560);

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Manufacturer_);
            instrumentRow.Cells[1].AddParagraph(NoTranslated.Report_ReportWorkerMethod_DALNELOR__Inc_);

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Serial_Number_);
            cell = instrumentRow.Cells[1];
            // Serial number, firmware version and clamp name are read straight from the record's
            // snapshot, each coalesced to empty so a missing value leaves a blank cell.
            var serial = _recordDock.RecordData.RecSnapshot.SerialNo ?? "";
            cell.AddParagraph(serial);

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Firmware_version_);
            cell = instrumentRow.Cells[1];
            var fwVersion = _recordDock.RecordData.RecSnapshot.FwVersion ?? "";
            cell.AddParagraph(fwVersion);

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Operator_name_);
            // The operator row is always written with an empty value; nothing in the record or
            // ReportData fills it.
            instrumentRow.Cells[1].AddParagraph("");

            instrumentRow = instrumentTable.AddRow();
            instrumentRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Current_clamps_);
            cell = instrumentRow.Cells[1];
            var clampName = _recordDock.RecordData.RecSnapshot.Setting.ClampName ?? "";
            cell.AddParagraph(clampName);

            #endregion


            #region 결과 

            // The summary table gives one verdict row per test, using the same pass flags the
            // detail chapters print later, so a flag changed in ReportData changes both places
            // together.
            e.Window.Message = Report_ReportWorkerMethod_Summary_of_Result + "...";

            section.AddParagraph(Report_ReportWorkerMethod_Summary_of_Result).Style = "Title 1";
            var resultTable = section.AddTable();
            resultTable.Style = "Table";
            resultTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 20);
            resultTable.Borders.Width = 0.25;
            resultTable.Borders.Left.Width = 0.5;
            resultTable.Borders.Right.Width = 0.5;
            resultTable.Rows.LeftIndent = 0;
            resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(110)).Format.Alignment = ParagraphAlignment.Left;

            var resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Power_Frequency_);
            // The frequency verdict combines both frequency checks: it is Fail when either flag is
            // false. With FreqPass100 true and FreqPass99_5 false the row reads Fail, while the
            // detail chapter shows one passing row and one failing row.
            resultRow.Cells[1].AddParagraph((!reportData.FreqPass100 || !reportData.FreqPass99_5) ?
                Report_ReportWorkerMethod_Fail :
                Report_ReportWorkerMethod_Pass);
            // The colour is chosen with the same condition as the text above, so the two
            // expressions must be changed together or the verdict and its colour can disagree.
            resultRow.Cells[1].Format.Font.Color = (!reportData.FreqPass100
                                                    || !reportData.FreqPass99_5)
                ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Supply_Voltage_Variations_);
            // The supply-voltage verdict likewise fails when either the 100 % or the 95 % flag is
            // false; the detail chapter prints those two flags on separate rows.
            resultRow.Cells[1].AddParagraph((!reportData.VPass100 || !reportData.VPass95) ?
                Report_ReportWorkerMethod_Fail :
                Report_ReportWorkerMethod_Pass);
            resultRow.Cells[1].Format.Font.Color = (!reportData.VPass100 || !reportData.VPass95)
                ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Flicker_Severity_);
            // Flicker and unbalance each have a single pass flag, so their summary rows mirror the
            // one result row of their detail chapters.
            resultRow.Cells[1].AddParagraph((!reportData.PltPass) ?
                Report_ReportWorkerMethod_Fail :
                Report_ReportWorkerMethod_Pass);
            resultRow.Cells[1].Format.Font.Color = (!reportData.PltPass) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Valtage_Unbalnce_);
            resultRow.Cells[1].AddParagraph((!reportData.UunbPass) ?
                Report_ReportWorkerMethod_Fail :
                Report_ReportWorkerMethod_Pass);
            resultRow.Cells[1].Format.Font.Color = (!reportData.UunbPass) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Harmonic_Voltage_);
            // The harmonic verdict is shown only when the record includes harmonic data. The same
            // flag later decides whether the harmonic chapter is built at all, so the summary and
            // the detail pages stay consistent.
            if (_recordDock.RecordData.IsIncludeHarm)
            {
                resultRow.Cells[1].AddParagraph((!reportData.HarmPassAll) ?
                    Report_ReportWorkerMethod_Fail :
                    Report_ReportWorkerMethod_Pass);
                resultRow.Cells[1].Format.Font.Color = (!reportData.HarmPassAll) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
            }
            else
            {
                // When harmonics were not recorded, the cell gets the "not measured" resource text
                // and no colour, so it keeps the table's default text colour.
                resultRow.Cells[1].AddParagraph(RemoteDock_측정되지_않음);
            }

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Dip_);
            var resultCell = resultRow.Cells[1];
            // Dip, interruption and swell rows show a total count rather than a verdict, and no
            // colour. When the matching event detection is off in the snapshot, they show the "not
            // measured" text instead, and the detail chapter for that event is skipped below.
            resultCell.AddParagraph((!_recordDock.RecordData.RecSnapshot.Event.DipEn) ? RemoteDock_측정되지_않음 : reportData.DipAll.ToString());

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_interrupt_);
            resultCell = resultRow.Cells[1];
            // Same rule as the dip row: with InterruptEn false the cell reads "not measured";
            // otherwise it reads the total interruption count from ReportData.
            resultCell.AddParagraph((!_recordDock.RecordData.RecSnapshot.Event.InterruptEn) ? RemoteDock_측정되지_않음 : reportData.InterruptlAll.ToString());

            resultRow = resultTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Swell_);
            resultCell = resultRow.Cells[1];
            // The swell row follows the same pattern, keyed on the snapshot's SwellEn flag.
            resultCell.AddParagraph((!_recordDock.RecordData.RecSnapshot.Event.SwellEn) ? RemoteDock_측정되지_않음 : reportData.SwellAll.ToString());


            #endregion





            #region 이미지 삽입
            // The logo bitmap is saved as PNG into memory and turned into a string with a
            // "base64:" prefix, a form MigraDoc accepts as an image source, so no temporary image
            // file is needed. The footer builds the same string again on its own.
            var img = Resources.dalnelor_logo;
            var img255 = new MemoryStream();
            img.Save(img255, ImageFormat.Png);
            var imgData255 = "base64:" + Convert.ToBase64String(img255.ToArray());

            // Seven empty paragraphs push the logo down below the summary table on the first page;
            // changing the count moves the logo up or down.
            for (var i = 0; i < 7; i++)
            {
                section.AddParagraph();
            }

            var image = section.AddImage(imgData255);
            image.LockAspectRatio = true;
            // Left 60 mm with a width of 40 mm centres the logo in the 160 mm body: (160 − 40) / 2
            // = 60. The height follows from the locked aspect ratio.
            image.Left = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(60);
            image.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40);
            #endregion

            // The second section starts a new page with 1 cm side margins, so its body is 210 − 10
            // − 10 = 190 mm wide. The detail tables are sized to that width. Only this section
            // receives a header and footer, so the first section's pages have none.
            section = document.AddSection();
            section.PageSetup.PageFormat = PageFormat.A4;
            section.PageSetup.TopMargin = "2cm";
            section.PageSetup.BottomMargin = "2cm";
            section.PageSetup.LeftMargin = "1cm";
            section.PageSetup.RightMargin = "1cm";

            // Must run after the margins are set on this section, because the header and footer
            // tables are sized to the same 190 mm body.
            SetDocHeaderFooter(section, reportData);


            #region 전압 변동

            // Each detail chapter follows one pattern: progress message, title, requirement
            // paragraph, a dark-bordered requirement table, a blank line, a light-bordered result
            // table, another blank line and the charts.
            e.Window.Message = Report_ReportWorkerMethod_Supply_Voltage_Variations + "...";

            section.AddParagraph(Report_ReportWorkerMethod_Supply_Voltage_Variations)
                .Style = "Title 1";
            section.AddParagraph(Report_ReportWorkerMethod_Requirment);

            // Requirement tables in this section use 50 + 140 = 190 mm columns, filling the
            // narrower-margined body exactly.
            var sVoltageTable = section.AddTable();
            sVoltageTable.Style = "Table";
            sVoltageTable.Borders.Color = gridDarkColor;
            sVoltageTable.Borders.Width = 0.25;
            sVoltageTable.Borders.Left.Width = 0.5;
            sVoltageTable.Borders.Right.Width = 0.5;
            sVoltageTable.Rows.LeftIndent = 0;
            sVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            sVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

            var sVoltageRow = sVoltageTable.AddRow();
            sVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_voltage_);
            // The value cell is set bold in the chosen font at cell level, so only this row stands
            // out; the definition rows below keep the Table style.
            sVoltageRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.vn, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            sVoltageRow.Cells[1].Format.Font.Name = font;
            sVoltageRow.Cells[1].Format.Font.Bold = true;

            sVoltageRow = sVoltageTable.AddRow();
            sVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
            sVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__10_minute_mean_RMS_value_of_the_supply_voltage);
            sVoltageRow = sVoltageTable.AddRow();
            sVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
            sVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_For_systems_with_a_synchronous_connection_to_an_interconnected_system);
            sVoltageRow = sVoltageTable.AddRow();
            sVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
            // The standard's clause reference is a fixed literal in every chapter and is not
            // translated.
            sVoltageRow.Cells[1].AddParagraph("EN50160 Section 4.2.2");
            section.AddParagraph("");

            // Result table: five columns of 60 + 35 + 35 + 35 + 25 = 190 mm. The font and bold
            // settings sit on columns 1–4, so every cell in those columns, including the verdict
            // column, inherits them.
            var resVoltageTable = section.AddTable();
            resVoltageTable.Style = "Table";
            resVoltageTable.Borders.Color = gridLightColor;
            resVoltageTable.Borders.Width = 0.25;
            resVoltageTable.Borders.Left.Width = 0.5;
            resVoltageTable.Borders.Right.Width = 0.5;
            resVoltageTable.Rows.LeftIndent = 0;
            resVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(60)).Format.Alignment = ParagraphAlignment.Center;
            var column = resVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(25));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;

            // The header row is shaded light grey and bold, and its first cell is centred
            // vertically. The limit rows below start at row 1.
            var resVoltageRow = resVoltageTable.AddRow();
            resVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_EN50160_Requirement);
            resVoltageRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
            resVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_V_L1);
            resVoltageRow.Cells[2].AddParagraph(Report_ReportWorkerMethod_V_L2);
            resVoltageRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_V_L3);
            resVoltageRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Result);
            resVoltageRow.VerticalAlignment = VerticalAlignment.Center;
            resVoltageRow.Format.Font.Name = font;
            resVoltageRow.Format.Font.Bold = true;
            resVoltageRow.Shading.Color = Colors.LightGray;

            resultRow = resVoltageTable.AddRow();
            // The first cell joins the localized "95 % of week" label with the lower and upper
            // limits, each formatted by PrintVoltVal and joined by "V~". Each phase cell shows
            // that phase's minimum and maximum 95 % values in the same form.
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod__95__of_week__
                + PrintVoltVal((float)reportData.VLimit95Min, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VLimit95Max, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.VL1Min95, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL1Max95, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[2].AddParagraph(PrintVoltVal((float)reportData.VL2Min95, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL2Max95, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[3].AddParagraph(PrintVoltVal((float)reportData.VL3Min95, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL3Max95, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            // Only the 95 % flag decides this row's verdict and colour; the summary row above
            // combined it with the 100 % flag.
            resultRow.Cells[4].AddParagraph((!reportData.VPass95)
                ? Report_ReportWorkerMethod_Fail
                : Report_ReportWorkerMethod_Pass);
            resultRow.Cells[4].Format.Font.Color = (!reportData.VPass95)
                ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c")
                : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resVoltageTable.AddRow();
            // The 100 % row repeats the same layout with the 100 % limits, each phase's absolute
            // minimum and maximum, and the VPass100 flag.
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod__100__of_week__
                + PrintVoltVal((float)reportData.VLimit100Min, _recordDock.RecordData.RecSnapshot.Setting)
                + " V~" + PrintVoltVal((float)reportData.VLimit100Max, _recordDock.RecordData.RecSnapshot.Setting) + "V");

            resultRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.VL1Min100, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL1Max100, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[2].AddParagraph(PrintVoltVal((float)reportData.VL2Min100, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL2Max100, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[3].AddParagraph(PrintVoltVal((float)reportData.VL3Min100, _recordDock.RecordData.RecSnapshot.Setting)
                + "V~" + PrintVoltVal((float)reportData.VL3Max100, _recordDock.RecordData.RecSnapshot.Setting) + "V");
            resultRow.Cells[4].AddParagraph(
                (!reportData.VPass100)
                ? Report_ReportWorkerMethod_Fail
                : Report_ReportWorkerMethod_Pass);
            resultRow.Cells[4].Format.Font.Color = (!reportData.VPass100)
                ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c")
                : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            section.AddParagraph("");

            // The three phase charts come from ReportData as image source strings that AddImage
            // must be able to load. They are stacked one per paragraph at full body width, each
            // with its height taken from its own aspect ratio.
            var image1 = section.AddImage(reportData.ImgVoltL1);
            image1.LockAspectRatio = true;
            // The width is A4's 210 mm minus this section's margins, 210 − 10 − 10 = 190 mm.
            // Changing the margins resizes every chart that uses this expression automatically.
            image1.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            var image2 = section.AddImage(reportData.ImgVoltL2);
            image2.LockAspectRatio = true;
            image2.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            var image3 = section.AddImage(reportData.ImgVoltL3);
            image3.LockAspectRatio = true;
            image3.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            #endregion

            #region 깜빡임

            e.Window.Message = Report_ReportWorkerMethod_Flicker_Severity + "...";

            // Flicker starts on a new page. The frequency, harmonic, interharmonic, interruption
            // and swell chapters also start with page breaks, while unbalance and dip follow on
            // the current page.
            section.AddPageBreak();
            section.AddParagraph(Report_ReportWorkerMethod_Flicker_Severity)
                .Style = "Title 1";
            section.AddParagraph(Report_ReportWorkerMethod_Requirment);

            var flickerTable = section.AddTable();
            flickerTable.Style = "Table";
            flickerTable.Borders.Color = gridDarkColor;
            flickerTable.Borders.Width = 0.25;
            flickerTable.Borders.Left.Width = 0.5;
            flickerTable.Borders.Right.Width = 0.5;
            flickerTable.Rows.LeftIndent = 0;
            flickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            flickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

            var flickerRow = flickerTable.AddRow();
            flickerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
            flickerRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Long_term_flicker_severity_Plt__2_hour_intervals_);

            flickerRow = flickerTable.AddRow();
            flickerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
            flickerRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Under_normal_operating_conditions);

            flickerRow = flickerTable.AddRow();
            flickerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
            flickerRow.Cells[1].AddParagraph("EN50160 Section 4.2.3");
            section.AddParagraph("");

            // The flicker result table uses the same five-column 190 mm layout as the voltage
            // table, with one data row instead of two.
            var resFlickerTable = section.AddTable();
            resFlickerTable.Style = "Table";
            resFlickerTable.Borders.Color = gridLightColor;
            resFlickerTable.Borders.Width = 0.25;
            resFlickerTable.Borders.Left.Width = 0.5;
            resFlickerTable.Borders.Right.Width = 0.5;
            resFlickerTable.Rows.LeftIndent = 0;
            resFlickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(60)).Format.Alignment = ParagraphAlignment.Center;
            column = resFlickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resFlickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resFlickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(35));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resFlickerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(25));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;

            var resFlickerRow = resFlickerTable.AddRow();
            resFlickerRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_EN50160_Requirement);
            resFlickerRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
            resFlickerRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Measured_L1_Plt);
            resFlickerRow.Cells[2].AddParagraph(Report_ReportWorkerMethod_Measured_L2_Plt);
            resFlickerRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Measured_L3_Plt);
            resFlickerRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Result);
            resFlickerRow.VerticalAlignment = VerticalAlignment.Center;
            resFlickerRow.Format.Font.Name = font;
            resFlickerRow.Format.Font.Bold = true;
            resFlickerRow.Shading.Color = Colors.LightGray;

            resultRow = resFlickerTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_);
            // Plt values use "#0.00", which always shows two decimals and at least one integer
            // digit: 0.456 prints "0.46" and 12.3 prints "12.30".
            resultRow.Cells[1].AddParagraph(reportData.PltL1.ToString("#0.00"));
            resultRow.Cells[2].AddParagraph(reportData.PltL2.ToString("#0.00"));
            resultRow.Cells[3].AddParagraph(reportData.PltL3.ToString("#0.00"));
            // A single PltPass flag gives the verdict for all three phases together; the per-phase
            // cells only show values.
            resultRow.Cells[4].AddParagraph((!reportData.PltPass) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
            resultRow.Cells[4].Format.Font.Color = (!reportData.PltPass) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            section.AddParagraph("");
            // The three flicker charts are sized like the voltage charts: full 190 mm width with
            // the height from their aspect ratio.
            var image7 = section.AddImage(reportData.ImgPlt1);
            image7.LockAspectRatio = true;
            image7.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            var image8 = section.AddImage(reportData.ImgPlt2);
            image8.LockAspectRatio = true;
            image8.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            var image9 = section.AddImage(reportData.ImgPlt3);
            image9.LockAspectRatio = true;
            image9.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            #endregion

            #region 전원 주파수
            e.Window.Message = Report_ReportWorkerMethod_Power_Frequency + "...";

            // The frequency chapter opens on a new page; the unbalance chapter after it has no
            // break and continues on the same page.
            section.AddPageBreak();
            section.AddParagraph(Report_ReportWorkerMethod_Power_Frequency)
                .Style = "Title 1";
            section.AddParagraph(Report_ReportWorkerMethod_Requirment);

            var freqTable = section.AddTable();
            freqTable.Style = "Table";
            freqTable.Borders.Color = gridDarkColor;
            freqTable.Borders.Width = 0.25;
            freqTable.Borders.Left.Width = 0.5;
            freqTable.Borders.Right.Width = 0.5;
            freqTable.Rows.LeftIndent = 0;
            freqTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            freqTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

            var freqrow = freqTable.AddRow();
            freqrow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_frequency_);
            // The nominal frequency here comes from ReportData.Freq, while the first section's
            // measurement table printed the snapshot's FreqMode, so the two rows can come from
            // different sources.
            freqrow.Cells[1].AddParagraph((reportData.Freq) + " Hz");
            freqrow.Cells[1].Format.Font.Name = font;
            freqrow.Cells[1].Format.Font.Bold = true;

            freqrow = freqTable.AddRow();
            freqrow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
            freqrow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Mean_value_of_the_fundamental_frequency_measured_over_10_seconds);

            freqrow = freqTable.AddRow();
            freqrow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
            freqrow.Cells[1].AddParagraph(Report_ReportWorkerMethod_For_systems_with_a_synchronous_connection_to_an_interconnected_system);

            freqrow = freqTable.AddRow();
            freqrow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
            freqrow.Cells[1].AddParagraph("EN50160 Section 4.2.1");
            section.AddParagraph("");

            var resFreqTable = section.AddTable();
            resFreqTable.Style = "Table";
            resFreqTable.Borders.Color = gridLightColor;
            resFreqTable.Borders.Width = 0.25;
            resFreqTable.Borders.Left.Width = 0.5;
            resFreqTable.Borders.Right.Width = 0.5;
            resFreqTable.Rows.LeftIndent = 0;
            // Three columns of 100 + 50 + 40 = 190 mm; the font and bold settings sit on the
            // measured and verdict columns.
            resFreqTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(100)).Format.Alignment = ParagraphAlignment.Center;
            column = resFreqTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resFreqTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;

            var resFreqRow = resFreqTable.AddRow();
            resFreqRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_EN50160_Requirement);
            resFreqRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Measured_frequency);
            resFreqRow.Cells[2].AddParagraph(Report_ReportWorkerMethod_Result);
            resFreqRow.Format.Font.Name = font;
            resFreqRow.Format.Font.Bold = true;
            resFreqRow.Shading.Color = Colors.LightGray;

            resultRow = resFreqTable.AddRow();
            // The limits use "#0.00" with " Hz - " between them, so limits of 47 and 52 print as
            // "47.00 Hz - 52.00 Hz".
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod__99_5__of_week__ + reportData.FreqLimit99_5Min.ToString("#0.00") + " Hz - " + reportData.FreqLimit99_5Max.ToString("#0.00") + " Hz");
            // The 99.5 % row shows the range from Freq00_5 to Freq99_5; the 100 % row below shows
            // FreqMin to FreqMax. Both use "#0.00" and a " Hz ~ " separator.
            resultRow.Cells[1].AddParagraph(reportData.Freq00_5.ToString("#0.00") + " Hz ~ " + reportData.Freq99_5.ToString("#0.00") + " Hz");
            resultRow.Cells[2].AddParagraph((!reportData.FreqPass99_5) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass); ;
            resultRow.Cells[2].Format.Font.Color = (!reportData.FreqPass99_5) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            resultRow = resFreqTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod__100__of_week__ + reportData.FreqLimit100Min.ToString("#0.00") + " Hz - " + reportData.FreqLimit100Max.ToString("#0.00") + " Hz");
            // Each frequency row has its own flag here, FreqPass99_5 and FreqPass100, which the
            // summary table combined into one verdict.
            resultRow.Cells[1].AddParagraph(reportData.FreqMin.ToString("#0.00") + " Hz ~ " + reportData.FreqMax.ToString("#0.00") + " Hz");
            resultRow.Cells[2].AddParagraph((!reportData.FreqPass100) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass); ;
            resultRow.Cells[2].Format.Font.Color = (!reportData.FreqPass100) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            section.AddParagraph("");
            // The single frequency chart is sized to the full 190 mm body with its height from its
            // aspect ratio.
            var image4 = section.AddImage(reportData.ImgFreq);
            image4.LockAspectRatio = true;
            image4.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;

            #endregion

            #region 전압 불평형
            e.Window.Message = Report_ReportWorkerMethod_Voltage_Unbalance + "...";

            section.AddParagraph(Report_ReportWorkerMethod_Voltage_Unbalance)
                .Style = "Title 1";
            section.AddParagraph(Report_ReportWorkerMethod_Requirment);

            // The unbalance requirement table reuses the two-column 190 mm layout and the dark
            // border colour.
            var unbalanceTable = section.AddTable();
            unbalanceTable.Style = "Table";
            unbalanceTable.Borders.Color = gridDarkColor;
            unbalanceTable.Borders.Width = 0.25;
            unbalanceTable.Borders.Left.Width = 0.5;
            unbalanceTable.Borders.Right.Width = 0.5;
            unbalanceTable.Rows.LeftIndent = 0;
            unbalanceTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            unbalanceTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

            var unbalanceRow = unbalanceTable.AddRow();
            unbalanceRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
            unbalanceRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__10_minute_mean_RMS_values_of_the_negative_sequence_ratio_u2);

            unbalanceRow = unbalanceTable.AddRow();
            unbalanceRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
            unbalanceRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Under_normal_operating_conditions);

            unbalanceRow = unbalanceTable.AddRow();
            unbalanceRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
            unbalanceRow.Cells[1].AddParagraph("EN50160 Section 4.2.4");
            section.AddParagraph("");

            var resUnbalanceTable = section.AddTable();
            resUnbalanceTable.Style = "Table";
            resUnbalanceTable.Borders.Color = gridLightColor;
            resUnbalanceTable.Borders.Width = 0.25;
            resUnbalanceTable.Borders.Left.Width = 0.5;
            resUnbalanceTable.Borders.Right.Width = 0.5;
            resUnbalanceTable.Rows.LeftIndent = 0;
            // Three columns of 80 + 70 + 40 = 190 mm for the unbalance result.
            resUnbalanceTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(80)).Format.Alignment = ParagraphAlignment.Center;
            column = resUnbalanceTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(70));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;
            column = resUnbalanceTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = font;
            column.Format.Font.Bold = true;

            var resUnbalanceRow = resUnbalanceTable.AddRow();
            resUnbalanceRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_EN50160_Requirement);
            resUnbalanceRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Measured_Unbalance_u2);
            resUnbalanceRow.Cells[2].AddParagraph(Report_ReportWorkerMethod_Result);
            resUnbalanceRow.VerticalAlignment = VerticalAlignment.Center;
            resUnbalanceRow.Format.Font.Name = font;
            resUnbalanceRow.Format.Font.Bold = true;
            resUnbalanceRow.Shading.Color = Colors.LightGray;

            resultRow = resUnbalanceTable.AddRow();
            resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod__95__of_week__0____2__u2);
            // Unbalance is one value, not per phase, printed with "#0.00"; UunbPass gives the
            // verdict and its colour.
            resultRow.Cells[1].AddParagraph(reportData.Uunb.ToString("#0.00"));
            resultRow.Cells[2].AddParagraph((!reportData.UunbPass) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass); ;
            resultRow.Cells[2].Format.Font.Color = (!reportData.UunbPass) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");

            section.AddParagraph("");
            var image10 = section.AddImage(reportData.ImgUunb);
            image10.LockAspectRatio = true;
            image10.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
            #endregion

            // The harmonic chapter is built only when the record includes harmonic data. It
            // contains the requirement table, one order table per phase U1–U3, and three charts.
            if (_recordDock.RecordData.IsIncludeHarm)
            {
                #region 고조파 전압 

                e.Window.Message = Report_ReportWorkerMethod_Harmonic_Voltages + "...";

                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_Harmonic_Voltages)
                    .Style = "Title 1";
                section.AddParagraph(Report_ReportWorkerMethod_Requirment);

                var harmVoltageTable = section.AddTable();
                harmVoltageTable.Style = "Table";
                harmVoltageTable.Borders.Color = gridDarkColor;
                harmVoltageTable.Borders.Width = 0.25;
                harmVoltageTable.Borders.Left.Width = 0.5;
                harmVoltageTable.Borders.Right.Width = 0.5;
                harmVoltageTable.Rows.LeftIndent = 0;
                harmVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                harmVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                var harmVoltageRow = harmVoltageTable.AddRow();
                harmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
                harmVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__10_minute_mean_RMS_values_of_each_individual_harmonic_voltage);

                harmVoltageRow = harmVoltageTable.AddRow();
                harmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
                harmVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Under_normal_operating_conditions);

                harmVoltageRow = harmVoltageTable.AddRow();
                harmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
                harmVoltageRow.Cells[1].AddParagraph("EN50160 Section 4.2.5");
                section.AddParagraph("");


                #region 고조파 차수별 결과 표시
                // Each phase table below has the same twelve-column layout; only the first index
                // into HarmPer and HarmPass changes: 0 for U1, 1 for U2, 2 for U3.
                section.AddParagraph(Report_ReportWorkerMethod_U1_Harmonics).Style = "Title 1";

                var harmOrderTable = section.AddTable();
                harmOrderTable.Style = "Table";
                harmOrderTable.Borders.Color = gridLightColor;
                harmOrderTable.Borders.Width = 0.25;
                harmOrderTable.Borders.Left.Width = 0.5;
                harmOrderTable.Borders.Right.Width = 0.5;
                harmOrderTable.Rows.LeftIndent = 0;
                // Twelve columns in three groups of four: 15 + 15 + 18.3 + 15 = 63.3 mm each, so 3
                // × 63.3 = 189.9 mm fits the 190 mm body. The last two columns of each group carry
                // the bold font.
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                var harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Harmonics);
                // In row 0, MergeRight 7 makes cell 0 span cells 0–7 under the odd heading. Cell 8
                // spans cells 8–11 and, through MergeDown 1, also covers row 1, so row 1 leaves
                // cells 8–11 empty.
                harmOrderRow.Cells[0].MergeRight = 7;
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Harmonics);
                harmOrderRow.Cells[8].MergeRight = 3;
                harmOrderRow.Cells[8].MergeDown = 1;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                // Row 1 splits the odd block in two: cells 0–3 for orders not divisible by 3 and
                // cells 4–7 for multiples of 3. Cells 8–11 are already covered by the merge from
                // row 0.
                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                harmOrderRow.Cells[0].MergeRight = 3;
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                harmOrderRow.Cells[4].MergeRight = 3;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                // Row 2 holds the four column captions for each group: order, limit, 95 % value
                // and verdict. Data therefore starts at row 3.
                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                // Twelve empty rows make rows 3–14. The even group needs all twelve (orders 2 to
                // 24), the odd non-multiple group needs eight and the multiples-of-3 group four,
                // so their lower rows stay blank.
                for (var i = 0; i < 12; i++)
                {
                    harmOrderTable.AddRow();
                }

                //홀수 5 7 11 13 17 19 23 25

                var row = 3;
                // Odd orders 5 to 25 are filtered by the modulo check, which drops 9, 15 and 21.
                // That leaves eight orders, 5, 7, 11, 13, 17, 19, 23 and 25, written to rows 3–10;
                // row advances only when a row is actually written.
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        harmOrderTable.Rows[row].Cells[0].AddParagraph("H" + order);
                        // HarmLimit is indexed by order alone and shared by all three phases,
                        // while HarmPer and HarmPass take the phase first. All three need at least
                        // 26 entries per phase, since the largest order read is 25.
                        harmOrderTable.Rows[row].Cells[1].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                        harmOrderTable.Rows[row].Cells[2].AddParagraph(reportData.HarmPer[0, order].ToString("0.00") + "%");
                        // Each order gets its own pass flag, and the colour uses the same flag.
                        // The summary row above used HarmPassAll instead.
                        harmOrderTable.Rows[row].Cells[3].AddParagraph((!reportData.HarmPass[0, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                        harmOrderTable.Rows[row].Cells[3].Format.Font.Color = (!reportData.HarmPass[0, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                // Starting at 3 and stepping by 6 gives exactly the odd multiples of 3 up to 25:
                // 3, 9, 15 and 21, in rows 3–6. Order 3 appears only here, because the loop above
                // starts at 5.
                for (var order = 3; order <= 25; order += 6)
                {
                    harmOrderTable.Rows[row].Cells[4].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[5].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[6].AddParagraph(reportData.HarmPer[0, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[7].AddParagraph((!reportData.HarmPass[0, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[7].Format.Font.Color = (!reportData.HarmPass[0, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                // Even orders 2 to 24 fill rows 3–14; the next step, 26, exceeds 25 and ends the
                // loop. This is the group that sets the twelve-row count.
                for (var order = 2; order <= 25; order += 2)
                {
                    harmOrderTable.Rows[row].Cells[8].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[9].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[10].AddParagraph(reportData.HarmPer[0, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[11].AddParagraph((!reportData.HarmPass[0, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[11].Format.Font.Color = (!reportData.HarmPass[0, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }
                #endregion

                #region 고조파 U2 차수별 결과 표시
                // The U2 table rebuilds the identical layout in a new table object; the
                // harmOrderTable variable is simply reassigned, and the U1 table is already in the
                // section.
                section.AddParagraph(Report_ReportWorkerMethod_U2_Harmonics).Style = "Title 1";

                harmOrderTable = section.AddTable();
                harmOrderTable.Style = "Table";
                harmOrderTable.Borders.Color = gridLightColor;
                harmOrderTable.Borders.Width = 0.25;
                harmOrderTable.Borders.Left.Width = 0.5;
                harmOrderTable.Borders.Right.Width = 0.5;
                harmOrderTable.Rows.LeftIndent = 0;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Harmonics);
                harmOrderRow.Cells[0].MergeRight = 7;
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Harmonics);
                harmOrderRow.Cells[8].MergeRight = 3;
                harmOrderRow.Cells[8].MergeDown = 1;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                harmOrderRow.Cells[0].MergeRight = 3;
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                harmOrderRow.Cells[4].MergeRight = 3;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                for (var i = 0; i < 12; i++)
                {
                    harmOrderTable.AddRow();
                }

                //홀수 5 7 11 13 17 19 23 25

                row = 3;
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        harmOrderTable.Rows[row].Cells[0].AddParagraph("H" + order);
                        harmOrderTable.Rows[row].Cells[1].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                        // Phase index 1 selects U2's 95 % values and pass flags, while the limits
                        // still come from the shared HarmLimit.
                        harmOrderTable.Rows[row].Cells[2].AddParagraph(reportData.HarmPer[1, order].ToString("0.00") + "%");
                        harmOrderTable.Rows[row].Cells[3].AddParagraph((!reportData.HarmPass[1, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                        harmOrderTable.Rows[row].Cells[3].Format.Font.Color = (!reportData.HarmPass[1, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                for (var order = 3; order <= 25; order += 6)
                {
                    harmOrderTable.Rows[row].Cells[4].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[5].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[6].AddParagraph(reportData.HarmPer[1, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[7].AddParagraph((!reportData.HarmPass[1, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[7].Format.Font.Color = (!reportData.HarmPass[1, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                for (var order = 2; order <= 25; order += 2)
                {
                    harmOrderTable.Rows[row].Cells[8].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[9].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[10].AddParagraph(reportData.HarmPer[1, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[11].AddParagraph((!reportData.HarmPass[1, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[11].Format.Font.Color = (!reportData.HarmPass[1, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }

                #endregion

                #region 고조파 U3 차수별 결과 표시
                // U3 starts on a new page, and the harmonic charts that follow share that page
                // with it.
                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_U3_Harmonics).Style = "Title 1";

                harmOrderTable = section.AddTable();
                harmOrderTable.Style = "Table";
                harmOrderTable.Borders.Color = gridLightColor;
                harmOrderTable.Borders.Width = 0.25;
                harmOrderTable.Borders.Left.Width = 0.5;
                harmOrderTable.Borders.Right.Width = 0.5;
                harmOrderTable.Rows.LeftIndent = 0;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = harmOrderTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Harmonics);
                harmOrderRow.Cells[0].MergeRight = 7;
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Harmonics);
                harmOrderRow.Cells[8].MergeRight = 3;
                harmOrderRow.Cells[8].MergeDown = 1;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                harmOrderRow.Cells[0].MergeRight = 3;
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                harmOrderRow.Cells[4].MergeRight = 3;
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                harmOrderRow = harmOrderTable.AddRow();
                harmOrderRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                harmOrderRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_EN50160_limit);
                harmOrderRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                harmOrderRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Result);
                harmOrderRow.VerticalAlignment = VerticalAlignment.Center;
                harmOrderRow.Format.Font.Name = font;
                harmOrderRow.Format.Font.Bold = true;
                harmOrderRow.Shading.Color = Colors.LightGray;

                for (var i = 0; i < 12; i++)
                {
                    harmOrderTable.AddRow();
                }

                //홀수 5 7 11 13 17 19 23 25

                row = 3;
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        harmOrderTable.Rows[row].Cells[0].AddParagraph("H" + order);
                        harmOrderTable.Rows[row].Cells[1].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                        // Phase index 2 selects U3's values and flags; the row placement logic is
                        // unchanged from U1 and U2.
                        harmOrderTable.Rows[row].Cells[2].AddParagraph(reportData.HarmPer[2, order].ToString("0.00") + "%");
                        harmOrderTable.Rows[row].Cells[3].AddParagraph((!reportData.HarmPass[2, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                        harmOrderTable.Rows[row].Cells[3].Format.Font.Color = (!reportData.HarmPass[2, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                for (var order = 3; order <= 25; order += 6)
                {
                    harmOrderTable.Rows[row].Cells[4].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[5].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[6].AddParagraph(reportData.HarmPer[2, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[7].AddParagraph((!reportData.HarmPass[2, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[7].Format.Font.Color = (!reportData.HarmPass[2, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                for (var order = 2; order <= 25; order += 2)
                {
                    harmOrderTable.Rows[row].Cells[8].AddParagraph("H" + order);
                    harmOrderTable.Rows[row].Cells[9].AddParagraph(reportData.HarmLimit[order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[10].AddParagraph(reportData.HarmPer[2, order].ToString("0.00") + "%");
                    harmOrderTable.Rows[row].Cells[11].AddParagraph((!reportData.HarmPass[2, order]) ? Report_ReportWorkerMethod_Fail : Report_ReportWorkerMethod_Pass);
                    harmOrderTable.Rows[row].Cells[11].Format.Font.Color = (!reportData.HarmPass[2, order]) ? MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c") : MigraDoc.DocumentObjectModel.Color.Parse("0xFF1B5E20");
                    row++;
                }
                #endregion

                #region 고조파 차트
                // The harmonic charts have the aspect lock turned off and are forced to 190 × 50
                // mm, so each one is stretched to that box whatever its pixel size.
                section.AddParagraph(Report_ReportWorkerMethod_Harmonics_Chart).Style = "Title 1";
                var image11 = section.AddImage(reportData.ImgH1);
                image11.LockAspectRatio = false;
                image11.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image11.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);
                var image12 = section.AddImage(reportData.ImgH2);
                image12.LockAspectRatio = false;
                image12.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image12.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);
                var image13 = section.AddImage(reportData.ImgH3);
                image13.LockAspectRatio = false;
                image13.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image13.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);
                #endregion
                #endregion
            }

            // The interharmonic chapter is gated by its own flag, independently of the harmonic
            // one, so either chapter can appear without the other.
            if (_recordDock.RecordData.IsIncludeIntHarm)
            {
                #region 간 고조파
                e.Window.Message = Report_ReportWorkerMethod_Interharmonic_Voltages + "...";

                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_Interharmonic_Voltages)
                    .Style = "Title 1";
                section.AddParagraph(Report_ReportWorkerMethod_Requirment);

                var IntharmVoltageTable = section.AddTable();
                IntharmVoltageTable.Style = "Table";
                IntharmVoltageTable.Borders.Color = gridDarkColor;
                IntharmVoltageTable.Borders.Width = 0.25;
                IntharmVoltageTable.Borders.Left.Width = 0.5;
                IntharmVoltageTable.Borders.Right.Width = 0.5;
                IntharmVoltageTable.Rows.LeftIndent = 0;
                IntharmVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                IntharmVoltageTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                var IntharmVoltageRow = IntharmVoltageTable.AddRow();
                IntharmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Prameter_definition_);
                IntharmVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__10_minute_mean_RMS_values_of_each_interharmonic_voltage_group);

                IntharmVoltageRow = IntharmVoltageTable.AddRow();
                IntharmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Limitation_);
                // No limits are applied, so the interharmonic tables show average, 95 % and
                // maximum values with no verdict column or colour.
                IntharmVoltageRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Levels_are_under_consideration_in_EN50160__but_there_are_no_limits_at_present);

                IntharmVoltageRow = IntharmVoltageTable.AddRow();
                IntharmVoltageRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
                IntharmVoltageRow.Cells[1].AddParagraph("EN50160 Section 4.2.6");

                // Unlike the harmonic chapter, no blank paragraph separates the requirement table
                // from this heading.
                section.AddParagraph(Report_ReportWorkerMethod_U1_Interharmonics).Style = "Title 1";

                var inHarmTable = section.AddTable();
                inHarmTable.Style = "Table";
                inHarmTable.Borders.Color = gridLightColor;
                inHarmTable.Borders.Width = 0.25;
                inHarmTable.Borders.Left.Width = 0.5;
                inHarmTable.Borders.Right.Width = 0.5;
                inHarmTable.Rows.LeftIndent = 0;
                // Columns are added as twelve in repeating 15/15/18.3 mm triples, with the bold
                // font on the 18.3 mm columns. That gives indices 0–11, which the merged header
                // and the three data groups address.
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                // The header rows reuse the harmonic layout: the odd block spans cells 0–7, the
                // even block spans cells 8–11 and merges down over row 1, and row 1 splits the odd
                // block at cell 4.
                var inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Interharmonics);
                inHarmRow.Cells[0].MergeRight = 7;
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Interharmonics);
                inHarmRow.Cells[8].MergeRight = 3;
                inHarmRow.Cells[8].MergeDown = 1;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                inHarmRow.Cells[0].MergeRight = 3;
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                inHarmRow.Cells[4].MergeRight = 3;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                // Twelve empty rows again make rows 3–14, enough for the even group's twelve
                // entries.
                for (var i = 0; i < 12; i++)
                {
                    inHarmTable.AddRow();
                }

                //5 7 11 13 17 19 23 25
                var row = 3;
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        // The label adds 0.5 to the integer order, producing a double, so order 5
                        // prints "H5.5". String concatenation formats it with the current culture,
                        // so a culture with a comma decimal separator prints "H5,5". The arrays
                        // are still indexed by the integer order.
                        inHarmTable.Rows[row].Cells[0].AddParagraph("H" + (order + 0.5));
                        // The three arrays are indexed [phase, order] like the harmonic ones. Each
                        // value uses "0.00" plus a percent sign: 0.123 prints "0.12%".
                        inHarmTable.Rows[row].Cells[1].AddParagraph(reportData.IntHarmAvgPer[0, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[2].AddParagraph(reportData.IntHarmPer[0, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[3].AddParagraph(reportData.IntHarmMaxPer[0, order].ToString("0.00") + "%");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                // The multiples-of-3 group uses orders 3, 9, 15 and 21 in rows 3–6, labelled H3.5,
                // H9.5, H15.5 and H21.5.
                for (var order = 3; order <= 25; order += 6)
                {
                    inHarmTable.Rows[row].Cells[4].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[5].AddParagraph(reportData.IntHarmAvgPer[0, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[6].AddParagraph(reportData.IntHarmPer[0, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[7].AddParagraph(reportData.IntHarmMaxPer[0, order].ToString("0.00") + "%");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                // The even group labels run from H2.5 to H24.5 and fill all twelve rows, 3–14.
                for (var order = 2; order <= 25; order += 2)
                {
                    inHarmTable.Rows[row].Cells[8].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[9].AddParagraph(reportData.IntHarmAvgPer[0, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[10].AddParagraph(reportData.IntHarmPer[0, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[11].AddParagraph(reportData.IntHarmMaxPer[0, order].ToString("0.00") + "%");
                    row++;
                }
                #endregion

                #region 간 고조파 U2

                // The U2 interharmonic table repeats the U1 layout in a new table and reads phase
                // index 1.
                section.AddParagraph(Report_ReportWorkerMethod_U2_Interharmonics).Style = "Title 1";

                inHarmTable = section.AddTable();
                inHarmTable.Style = "Table";
                inHarmTable.Borders.Color = gridLightColor;
                inHarmTable.Borders.Width = 0.25;
                inHarmTable.Borders.Left.Width = 0.5;
                inHarmTable.Borders.Right.Width = 0.5;
                inHarmTable.Rows.LeftIndent = 0;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Interharmonics);
                inHarmRow.Cells[0].MergeRight = 7;
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Interharmonics);
                inHarmRow.Cells[8].MergeRight = 3;
                inHarmRow.Cells[8].MergeDown = 1;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                inHarmRow.Cells[0].MergeRight = 3;
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                inHarmRow.Cells[4].MergeRight = 3;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                for (var i = 0; i < 12; i++)
                {
                    inHarmTable.AddRow();
                }

                //5 7 11 13 17 19 23 25
                row = 3;
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        inHarmTable.Rows[row].Cells[0].AddParagraph("H" + (order + 0.5));
                        // Phase index 1 selects the U2 entries; the same loop bounds and row
                        // counter apply as for U1.
                        inHarmTable.Rows[row].Cells[1].AddParagraph(reportData.IntHarmAvgPer[1, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[2].AddParagraph(reportData.IntHarmPer[1, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[3].AddParagraph(reportData.IntHarmMaxPer[1, order].ToString("0.00") + "%");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                for (var order = 3; order <= 25; order += 6)
                {
                    inHarmTable.Rows[row].Cells[4].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[5].AddParagraph(reportData.IntHarmAvgPer[1, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[6].AddParagraph(reportData.IntHarmPer[1, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[7].AddParagraph(reportData.IntHarmMaxPer[1, order].ToString("0.00") + "%");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                for (var order = 2; order <= 25; order += 2)
                {
                    inHarmTable.Rows[row].Cells[8].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[9].AddParagraph(reportData.IntHarmAvgPer[1, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[10].AddParagraph(reportData.IntHarmPer[1, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[11].AddParagraph(reportData.IntHarmMaxPer[1, order].ToString("0.00") + "%");
                    row++;
                }
                #endregion

                #region 간 고조파 U3

                // U3 interharmonics start on a new page, and the interharmonic charts then follow
                // on that page.
                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_U3_Interharmonics).Style = "Title 1";

                inHarmTable = section.AddTable();
                inHarmTable.Style = "Table";
                inHarmTable.Borders.Color = gridLightColor;
                inHarmTable.Borders.Width = 0.25;
                inHarmTable.Borders.Left.Width = 0.5;
                inHarmTable.Borders.Right.Width = 0.5;
                inHarmTable.Rows.LeftIndent = 0;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(15)).Format.Alignment = ParagraphAlignment.Center;
                column = inHarmTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(18.3));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Odd_Interharmonics);
                inHarmRow.Cells[0].MergeRight = 7;
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_Even_Interharmonics);
                inHarmRow.Cells[8].MergeRight = 3;
                inHarmRow.Cells[8].MergeDown = 1;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Not_multiples_of_3);
                inHarmRow.Cells[0].MergeRight = 3;
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_Multiples_of_3);
                inHarmRow.Cells[4].MergeRight = 3;
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                inHarmRow = inHarmTable.AddRow();
                inHarmRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[2].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[3].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[4].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[5].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[6].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[7].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.Cells[8].AddParagraph(Report_ReportWorkerMethod_order_h);
                inHarmRow.Cells[9].AddParagraph(Report_ReportWorkerMethod_Average_value);
                inHarmRow.Cells[10].AddParagraph(Report_ReportWorkerMethod__95__value);
                inHarmRow.Cells[11].AddParagraph(Report_ReportWorkerMethod_Max_value);
                inHarmRow.VerticalAlignment = VerticalAlignment.Center;
                inHarmRow.Format.Font.Name = font;
                inHarmRow.Format.Font.Bold = true;
                inHarmRow.Shading.Color = Colors.LightGray;

                for (var i = 0; i < 12; i++)
                {
                    inHarmTable.AddRow();
                }

                //5 7 11 13 17 19 23 25
                row = 3;
                for (var order = 5; order <= 25; order += 2)
                {
                    if (order % 3 != 0)
                    {
                        // Phase index 2 selects the U3 entries.
                        inHarmTable.Rows[row].Cells[0].AddParagraph("H" + (order + 0.5));
                        inHarmTable.Rows[row].Cells[1].AddParagraph(reportData.IntHarmAvgPer[2, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[2].AddParagraph(reportData.IntHarmPer[2, order].ToString("0.00") + "%");
                        inHarmTable.Rows[row].Cells[3].AddParagraph(reportData.IntHarmMaxPer[2, order].ToString("0.00") + "%");
                        row++;
                    }
                }

                //3 9 15 21
                row = 3;
                for (var order = 3; order <= 25; order += 6)
                {
                    inHarmTable.Rows[row].Cells[4].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[5].AddParagraph(reportData.IntHarmAvgPer[2, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[6].AddParagraph(reportData.IntHarmPer[2, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[7].AddParagraph(reportData.IntHarmMaxPer[2, order].ToString("0.00") + "%");
                    row++;
                }

                //짝수 2 4 6 8 10 12 14 16 18 20 22 24
                row = 3;
                for (var order = 2; order <= 25; order += 2)
                {
                    inHarmTable.Rows[row].Cells[8].AddParagraph("H" + (order + 0.5));
                    inHarmTable.Rows[row].Cells[9].AddParagraph(reportData.IntHarmAvgPer[2, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[10].AddParagraph(reportData.IntHarmPer[2, order].ToString("0.00") + "%");
                    inHarmTable.Rows[row].Cells[11].AddParagraph(reportData.IntHarmMaxPer[2, order].ToString("0.00") + "%");
                    row++;
                }

                #endregion

                #region 간고조파 차트

                // Like the harmonic charts, these three are stretched to a fixed 190 × 50 mm with
                // the aspect lock off.
                section.AddParagraph(Report_ReportWorkerMethod_InterHarmonics_Chart).Style = "Title 1";
                var image14 = section.AddImage(reportData.ImgIH1);
                image14.LockAspectRatio = false;
                image14.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image14.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);
                var image15 = section.AddImage(reportData.ImgIH2);
                image15.LockAspectRatio = false;
                image15.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image15.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);
                var image16 = section.AddImage(reportData.ImgIH3);
                image16.LockAspectRatio = false;
                image16.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(210) - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                image16.Height = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50);

                #endregion
            }

            // The interruption chapter appears only when interruption detection is enabled in the
            // snapshot, the same flag that switched the summary row between a count and "not
            // measured".
            if (_recordDock.RecordData.RecSnapshot.Event.InterruptEn)
            {
                #region 인터럽트 
                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_Interruptions)
                    .Style = "Title 1";

                section.AddParagraph(Report_ReportWorkerMethod_Requirment);
                var processTable = section.AddTable();
                processTable.Style = "Table";
                processTable.Borders.Color = gridDarkColor;
                processTable.Borders.Width = 0.25;
                processTable.Borders.Left.Width = 0.5;
                processTable.Borders.Right.Width = 0.5;
                processTable.Rows.LeftIndent = 0;

                processTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                processTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                var processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_voltage_);
                processRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.vn, _recordDock.RecordData.RecSnapshot.Setting) + "V");
                processRow.Cells[1].Format.Font.Name = font;
                processRow.Cells[1].Format.Font.Bold = true;

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measured_quantity_);
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Number_of_interrupts_within_predefined_duration_ranges);

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measurement_method_);
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Voltage_interruption_begins_when);

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Interrupt_threshold_);
                // The threshold, hysteresis and operating-condition rows are fixed resource
                // strings; they are not read from the record's settings.
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__5_00___of_nominal_voltage);

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Hysteresis_);
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__2_00___of_nominal_voltage);

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Operating_conditions_);
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Normal);

                processRow = processTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
                processRow.Cells[1].AddParagraph("EN50160 Section 4.3.2.4");
                section.AddParagraph("");


                // resultTable is reassigned to a new table here. The summary table it first
                // referred to is already complete in the first section, so reusing the variable
                // does not change it.
                resultTable = section.AddTable();
                resultTable.Style = "Table";
                resultTable.Borders.Color = gridLightColor;
                resultTable.Borders.Width = 0.25;
                resultTable.Borders.Left.Width = 0.5;
                resultTable.Borders.Right.Width = 0.5;
                resultTable.Rows.LeftIndent = 0;
                // Three columns of 80 + 55 + 55 = 190 mm: a label column and two duration bands.
                resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(80)).Format.Alignment = ParagraphAlignment.Center;
                column = resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(55));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;
                column = resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(55));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                processRow = resultTable.AddRow();
                processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_);
                processRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                // The header spans two rows. Cell 0 merges down over row 1, and cell 1 merges
                // right over cell 2 to hold the duration caption, so row 1 below fills only cells
                // 1 and 2 with the band labels.
                processRow.Cells[0].MergeDown = 1;
                processRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Duration__s_);
                processRow.Cells[1].MergeRight = 1;
                processRow.VerticalAlignment = VerticalAlignment.Center;
                processRow.Format.Font.Name = font;
                processRow.Format.Font.Bold = true;
                processRow.Shading.Color = Colors.LightGray;

                processRow = resultTable.AddRow();
                processRow.Cells[1].AddParagraph("t ≤ 2.00 s");
                processRow.Cells[2].AddParagraph("t > 2.00 s");
                processRow.VerticalAlignment = VerticalAlignment.Center;
                processRow.Format.Font.Name = font;
                processRow.Format.Font.Bold = true;
                processRow.Shading.Color = Colors.LightGray;

                // The single data row puts Interrupt[0] under the "t ≤ 2.00 s" column and
                // Interrupt[1] under "t > 2.00 s".
                processRow = resultTable.AddRow();
                processRow.Cells[0].AddParagraph("U < 5.00");
                processRow.Cells[1].AddParagraph(reportData.Interrupt[0].ToString());
                processRow.Cells[2].AddParagraph(reportData.Interrupt[1].ToString());

                // Only non-zero counts are coloured with the fail colour; zero counts keep the
                // default text colour. For counts {0, 3}, only the second cell turns that colour.
                for (var i = 0; i < 2; i++)
                {
                    if (reportData.Interrupt[i] > 0)
                    {
                        processRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }
                #endregion
            }
            // This blank paragraph is added even when the interruption chapter is skipped. The dip
            // chapter has no page break, so it continues on the current page.
            section.AddParagraph();
            // The dip chapter is gated by the snapshot's dip-detection flag and builds a
            // five-by-five count table.
            if (_recordDock.RecordData.RecSnapshot.Event.DipEn)
            {
                #region 딥
                section.AddParagraph(Report_ReportWorkerMethod_Dip).Style = "Title 1";

                section.AddParagraph(Report_ReportWorkerMethod_Requirment);
                resultTable = section.AddTable();
                resultTable.Style = "Table";
                resultTable.Borders.Color = gridDarkColor;
                resultTable.Borders.Width = 0.25;
                resultTable.Borders.Left.Width = 0.5;
                resultTable.Borders.Right.Width = 0.5;
                resultTable.Rows.LeftIndent = 0;
                resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_voltage_);
                resultRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.vn, _recordDock.RecordData.RecSnapshot.Setting) + "V");
                resultRow.Cells[1].Format.Font.Name = font;
                resultRow.Cells[1].Format.Font.Bold = true;

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measured_quantity_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Number_of_dips_within_predefined_voltage_and_duration_ranges);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measurement_method_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Dip_begins);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Hysteresis_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__2_00___of_nominal_voltage);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Operating_conditions_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Normal);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
                resultRow.Cells[1].AddParagraph("EN50160 Section 4.3.2.4");
                section.AddParagraph("");


                var resultResultTable = section.AddTable();
                resultResultTable.Style = "Table";
                resultResultTable.Borders.Color = gridLightColor;
                resultResultTable.Borders.Width = 0.25;
                resultResultTable.Borders.Left.Width = 0.5;
                resultResultTable.Borders.Right.Width = 0.5;
                resultResultTable.Rows.LeftIndent = 0;
                // One 40 mm label column plus five 30 mm duration columns: 40 + 5 × 30 = 190 mm.
                resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40)).Format.Alignment = ParagraphAlignment.Center;
                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(30));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(30));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(30));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(30));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(30));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_);
                resultRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                resultRow.Cells[0].MergeDown = 1;
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Duration__ms_);
                // MergeRight 4 makes the duration caption span cells 1–5, and cell 0 merges down,
                // so the second header row fills only cells 1–5.
                resultRow.Cells[1].MergeRight = 4;
                resultRow.VerticalAlignment = VerticalAlignment.Center;
                resultRow.Format.Font.Name = font;
                resultRow.Format.Font.Bold = true;
                resultRow.Shading.Color = Colors.LightGray;

                resultRow = resultResultTable.AddRow();
                resultRow.Cells[1].AddParagraph("10 ≤ t ≤ 200");
                resultRow.Cells[2].AddParagraph("200 ≤ t ≤ 500");
                resultRow.Cells[3].AddParagraph("500 ≤ t ≤ 1000");
                resultRow.Cells[4].AddParagraph("1000 ≤ t ≤ 5000");
                // The embedded line break splits the last band label across two lines so it fits
                // its 30 mm column.
                resultRow.Cells[5].AddParagraph("5 000 < t\r\n" + "≤60 000");
                resultRow.VerticalAlignment = VerticalAlignment.Center;
                resultRow.Format.Font.Name = font;
                resultRow.Format.Font.Bold = true;
                resultRow.Shading.Color = Colors.LightGray;

                //90 미만 80 이상
                resultRow = resultResultTable.AddRow();
                // Dip is indexed [duration band, level band]: the first index picks the column
                // (0–4, left to right) and the second picks the row (0 for 90 > U ≥ 80 through 4
                // for U < 5). For example, Dip[2, 1] is the 500–1000 ms count for 80 > U ≥ 70.
                resultRow.Cells[0].AddParagraph("90 > U ≥ 80");
                resultRow.Cells[1].AddParagraph(reportData.Dip[0, 0].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Dip[1, 0].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Dip[2, 0].ToString());
                resultRow.Cells[4].AddParagraph(reportData.Dip[3, 0].ToString());
                resultRow.Cells[5].AddParagraph(reportData.Dip[4, 0].ToString());
                // Each non-zero count in the row gets the fail colour, checked cell by cell; this
                // loop repeats for all five level rows.
                for (var i = 0; i < 5; i++)
                {
                    if (reportData.Dip[i, 0] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                //80 미만 70 이상
                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph("80 > U ≥ 70");
                resultRow.Cells[1].AddParagraph(reportData.Dip[0, 1].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Dip[1, 1].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Dip[2, 1].ToString());
                resultRow.Cells[4].AddParagraph(reportData.Dip[3, 1].ToString());
                resultRow.Cells[5].AddParagraph(reportData.Dip[4, 1].ToString());
                for (var i = 0; i < 5; i++)
                {
                    if (reportData.Dip[i, 1] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                //70 미만 40 이상
                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph("70 > U ≥ 40");
                resultRow.Cells[1].AddParagraph(reportData.Dip[0, 2].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Dip[1, 2].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Dip[2, 2].ToString());
                resultRow.Cells[4].AddParagraph(reportData.Dip[3, 2].ToString());
                resultRow.Cells[5].AddParagraph(reportData.Dip[4, 2].ToString());
                for (var i = 0; i < 5; i++)
                {
                    if (reportData.Dip[i, 2] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                //40 미만 5 이상
                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph("40 > U ≥ 5");
                resultRow.Cells[1].AddParagraph(reportData.Dip[0, 3].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Dip[1, 3].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Dip[2, 3].ToString());
                resultRow.Cells[4].AddParagraph(reportData.Dip[3, 3].ToString());
                resultRow.Cells[5].AddParagraph(reportData.Dip[4, 3].ToString());
                for (var i = 0; i < 5; i++)
                {
                    if (reportData.Dip[i, 3] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                //5 미만 
                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph("U < 5");
                resultRow.Cells[1].AddParagraph(reportData.Dip[0, 4].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Dip[1, 4].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Dip[2, 4].ToString());
                resultRow.Cells[4].AddParagraph(reportData.Dip[3, 4].ToString());
                resultRow.Cells[5].AddParagraph(reportData.Dip[4, 4].ToString());
                for (var i = 0; i < 5; i++)
                {
                    if (reportData.Dip[i, 4] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                #endregion

            }
            // The swell chapter starts on a new page and is gated by the snapshot's
            // swell-detection flag.
            if (_recordDock.RecordData.RecSnapshot.Event.SwellEn)
            {
                #region Swell
                section.AddPageBreak();
                section.AddParagraph(Report_ReportWorkerMethod_Swells).Style = "Title 1";

                section.AddParagraph(Report_ReportWorkerMethod_Requirment);
                resultTable = section.AddTable();
                resultTable.Style = "Table";
                resultTable.Borders.Color = gridDarkColor;
                resultTable.Borders.Width = 0.25;
                resultTable.Borders.Left.Width = 0.5;
                resultTable.Borders.Right.Width = 0.5;
                resultTable.Rows.LeftIndent = 0;
                resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
                resultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Left;

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Nominal_voltage_);
                resultRow.Cells[1].AddParagraph(PrintVoltVal((float)reportData.vn, _recordDock.RecordData.RecSnapshot.Setting) + "V");
                resultRow.Cells[1].Format.Font.Name = font;
                resultRow.Cells[1].Format.Font.Bold = true;

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measured_quantity_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Number_of_dips_within_predefined_voltage_and_duration_ranges);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Measurement_method_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Swell_begins);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Hysteresis_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod__2_00___of_nominal_voltage);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Operating_conditions_);
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Normal);

                resultRow = resultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Standard_);
                resultRow.Cells[1].AddParagraph("EN50160 Section 4.3.2.5");
                section.AddParagraph("");


                var resultResultTable = section.AddTable();
                resultResultTable.Style = "Table";
                resultResultTable.Borders.Color = gridLightColor;
                resultResultTable.Borders.Width = 0.25;
                resultResultTable.Borders.Left.Width = 0.5;
                resultResultTable.Borders.Right.Width = 0.5;
                resultResultTable.Rows.LeftIndent = 0;
                // One 70 mm label column plus three 40 mm duration columns: 70 + 3 × 40 = 190 mm.
                resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(70)).Format.Alignment = ParagraphAlignment.Center;
                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                column = resultResultTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40));
                column.Format.Alignment = ParagraphAlignment.Center;
                column.Format.Font.Name = font;
                column.Format.Font.Bold = true;

                // The header spans two rows in the same way as the dip table: cell 0 merges down
                // and cell 1 merges right across cells 1–3 for the duration caption.
                resultRow = resultResultTable.AddRow();
                resultRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_Swell_voltage____of_nominal_);
                resultRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                resultRow.Cells[0].MergeDown = 1;
                resultRow.Cells[1].AddParagraph(Report_ReportWorkerMethod_Duration__ms_);
                resultRow.Cells[1].MergeRight = 2;
                resultRow.VerticalAlignment = VerticalAlignment.Center;
                resultRow.Format.Font.Name = font;
                resultRow.Format.Font.Bold = true;
                resultRow.Shading.Color = Colors.LightGray;

                resultRow = resultResultTable.AddRow();
                resultRow.Cells[1].AddParagraph("10 ≤ t ≤ 500");
                resultRow.Cells[2].AddParagraph("500 ≤ t ≤ 5000");
                resultRow.Cells[3].AddParagraph("5000 ≤ t ≤ 60000");
                resultRow.VerticalAlignment = VerticalAlignment.Center;
                resultRow.Format.Font.Name = font;
                resultRow.Format.Font.Bold = true;
                resultRow.Shading.Color = Colors.LightGray;

                //120 이상
                resultRow = resultResultTable.AddRow();
                // The higher voltage band is printed first, so the row order here is the reverse
                // of the level index order.
                resultRow.Cells[0].AddParagraph("U ≥ 120");
                // The first index of Swell is the duration band and the second is the level band:
                // column 1 is U > 120 and column 0 is U ≤ 120 (ReportData), so this row prints column 1.
                resultRow.Cells[1].AddParagraph(reportData.Swell[0, 1].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Swell[1, 1].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Swell[2, 1].ToString());
                // Non-zero counts in the upper band get the fail colour, one cell at a time across
                // the three duration columns.
                for (var i = 0; i < 3; i++)
                {
                    if (reportData.Swell[i, 1] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                //120 미만 110 초과
                resultRow = resultResultTable.AddRow();
                // The lower band reads level index 0 across the same three duration columns.
                resultRow.Cells[0].AddParagraph("120 > U > 110");
                resultRow.Cells[1].AddParagraph(reportData.Swell[0, 0].ToString());
                resultRow.Cells[2].AddParagraph(reportData.Swell[1, 0].ToString());
                resultRow.Cells[3].AddParagraph(reportData.Swell[2, 0].ToString());
                for (var i = 0; i < 3; i++)
                {
                    if (reportData.Swell[i, 0] > 0)
                    {
                        resultRow.Cells[i + 1].Format.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0xFFb71c1c");
                    }
                }

                #endregion
            }

            // The flag is read from the "main" section of the program settings. ToBool(false)
            // turns a missing or unreadable value into false, so rendering and everything after it
            // run with the configured value.
            var iniValue = Program.Settings["main"]["UseHarmValue"];
            Program.UseHarmValue = iniValue.ToBool(false);

            e.Window.Message = "Saving...";
            // The true argument asks the renderer for Unicode text encoding, which the non-Latin
            // fonts chosen at the top need to show their glyphs.
            var pdfRenderer = new PdfDocumentRenderer(true);
            pdfRenderer.Document = document;
            // Rendering lays out every page and resolves the page-number fields in the footer. The
            // PDF exists only in memory after this call.
            pdfRenderer.RenderDocument();

            // These compression options are set after layout but before Save, which is when the
            // output streams are written, so they still affect the saved file.
            pdfRenderer.PdfDocument.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
            pdfRenderer.PdfDocument.Options.UseFlateDecoderForJpegImages = PdfUseFlateDecoderForJpegImages.Automatic;
            pdfRenderer.PdfDocument.Options.NoCompression = false;
            pdfRenderer.PdfDocument.Options.CompressContentStreams = true;

            // The PDF is written to the path taken from the worker argument. An I/O failure here
            // is not caught and leaves the method with an exception, before the viewer step below.
            pdfRenderer.PdfDocument.Save(path);
            // The saved file is opened with its default shell handler. Any failure, such as no
            // registered viewer, is swallowed, because the file is already on disk.
            try
            {
                var processStartInfo = new ProcessStartInfo(path)
                {
                    UseShellExecute = true
                };
                Process.Start(processStartInfo);
            }
            catch { }
        }

        /// <summary>
        /// Builds the second section's header and footer. The header is a two-column table with the
        /// localized report title and "company - name". The footer is a rule line above a
        /// three-column table holding the logo, "page / total" and the recording's date range.
        /// String concatenation treats null as empty, so two null client fields still print " - ".
        /// </summary>
        static void SetDocHeaderFooter(Section section, ReportData rd)
        {
            // docWidth is used only to size the footer logo, at 63 / 2 = 31.5 mm wide.
            var docWidth = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(63);

            var headerTable = section.Headers.Primary.AddTable();
            headerTable.Style = "Table";
            headerTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 0);
            headerTable.Borders.Width = 0.25;
            headerTable.Borders.Left.Width = 0.5;
            headerTable.Borders.Right.Width = 0.5;
            headerTable.Rows.LeftIndent = 0;
            //230826 문서 폭 축소
            headerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(50)).Format.Alignment = ParagraphAlignment.Left;
            headerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(140)).Format.Alignment = ParagraphAlignment.Right;

            var processRow = headerTable.AddRow();
            processRow.Cells[0].AddParagraph(Report_ReportWorkerMethod_EN50160_Report);
            processRow.Cells[1].AddParagraph(rd.ClientCompany + " - " + rd.ClientName);

            // An empty paragraph in the HorizontalRule style draws its bottom border as a line
            // separating the page body from the footer table.
            section.Footers.Primary.AddParagraph().Style = "HorizontalRule";

            var footerTable = section.Footers.Primary.AddTable();
            footerTable.Style = "Table";
            footerTable.Borders.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(0, 0, 0, 0);
            footerTable.Borders.Width = 0.25;
            footerTable.Borders.Left.Width = 0.5;
            footerTable.Borders.Right.Width = 0.5;
            footerTable.Rows.LeftIndent = 0;
            //230826 문서 폭 축소
            footerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(75)).Format.Alignment = ParagraphAlignment.Left;
            footerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(40)).Format.Alignment = ParagraphAlignment.Center;
            footerTable.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(75)).Format.Alignment = ParagraphAlignment.Right;

            processRow = footerTable.AddRow();
            // The paragraph holds a tab, the current page field, " / " and the total page count.
            // Both fields are resolved at render time, so page 3 of 12 shows "3 / 12".
            var paragraph = processRow.Cells[1].AddParagraph();
            paragraph.AddTab();
            paragraph.AddPageField();
            paragraph.AddText(" / ");
            paragraph.AddNumPagesField();

            // The logo is converted to a "base64:" PNG string again here, the same way as on the
            // first page.
            var img = Properties.Resources.dalnelor_logo;
            var img255 = new MemoryStream();
            img.Save(img255, ImageFormat.Png);
            var imgData255 = "base64:" + Convert.ToBase64String(img255.ToArray());
            // Rows[0] is the row just added as processRow. Centring it vertically lines the logo
            // up with the page numbers and dates.
            footerTable.Rows[0].VerticalAlignment = VerticalAlignment.Center;
            footerTable.Rows[0].Cells[0].Format.Alignment = ParagraphAlignment.Left;
            var image255 = footerTable.Rows[0].Cells[0].AddImage(imgData255);
            image255.LockAspectRatio = true;
            image255.Width = docWidth / 2;

            // Both dates use ToShortDateString, so their format follows the current culture; the
            // times of day are left out.
            processRow.Cells[2].AddParagraph(rd._recordDock.StartDateTime.ToShortDateString() + " ~ " + rd._recordDock.EndDateTime.ToShortDateString());
        }

        /// <summary>
        /// Defines the named styles the rest of the report refers to by string, and sets the Normal
        /// font that every derived style inherits unless it overrides it.
        /// </summary>
        static void SetDocStyle(Document document, string font)
        {
            // Normal is the base for Table, Reference, Title 1 and HorizontalRule, so setting its
            // font here carries the chosen font into all of them.
            var style = document.Styles["Normal"];
            style.Font.Name = font;

            // Table is Normal at 9 points. Every table in the report uses it, so changing this
            // size changes all table text at once.
            style = document.Styles.AddStyle("Table", "Normal");
            style.Font.Size = 9;

            // Style for Hyperlink and References.
            style = document.Styles.AddStyle("Reference", "Normal");
            style.ParagraphFormat.SpaceBefore = "5mm";
            style.ParagraphFormat.SpaceAfter = "5mm";
            style.ParagraphFormat.TabStops.AddTabStop("16cm", MigraDoc.DocumentObjectModel.TabAlignment.Right);

            // Heading1 style, used for section headings and the date.
            style = document.Styles.AddStyle("Title 1", "Normal");
            style.ParagraphFormat.SpaceBefore = "3mm";
            style.ParagraphFormat.SpaceAfter = "3mm";
            style.Font.Name = font;
            style.Font.Bold = true;
            style.Font.Size = 11;
            style.Font.Color = MigraDoc.DocumentObjectModel.Color.FromCmyk(100, 20, 0, 20);

            // HorizontalRule draws a 1-point dark grey bottom border. Line spacing 0 keeps the
            // paragraph itself flat, and SpaceBefore 15 is taken as points, placing the line
            // slightly above the footer table.
            var style2 = document.AddStyle("HorizontalRule", StyleNames.Normal);
            var borderH = new Border
            {
                Width = "1pt",
                Color = Colors.DarkGray
            };
            style2.ParagraphFormat.Borders.Bottom = borderH;
            style2.ParagraphFormat.LineSpacing = 0;
            style2.ParagraphFormat.SpaceBefore = 15;
        }
    }
}
