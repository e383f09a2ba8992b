using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace PQA_PC
{
    static class Program
    {
        /// <summary>
        /// User settings (settings.ini under GetAppDataPath()), read as Settings["section"]["key"].
        /// </summary>
        public static IniFile Settings { get; private set; }

        /// <summary>
        /// True: harmonic series are shown as absolute values; false: as % of the fundamental.
        /// Starts from main.UseHarmValue.
        /// </summary>
        public static bool UseHarmValue { get; set; }

        /// <summary>
        /// Set once the firmware updater has been launched in this process.
        /// </summary>
        public static bool FwUpdateCheck { get; set; }

        /// <summary>
        /// The UI culture the program started with.
        /// </summary>
        public static CultureInfo SysCultureInfo { get; private set; }

        public static MainForm MainForm { get; set; }

        private static string SettingsPath => Path.Combine(GetAppDataPath(), "settings.ini");

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Setup();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : ""));
        }

        /// <summary>
        /// Everything the program needs before its first window: culture, fonts, settings with their
        /// default folders, and the PDF renderer's image and font setup.
        /// </summary>
        public static void Setup()
        {
            SysCultureInfo = CultureInfo.CurrentUICulture;
            ScottPlot.Fonts.Default = "DejaVu Sans";
            PdfImageBridge.Init();

            Settings = new IniFile();
            if (File.Exists(SettingsPath)) Settings.Load(SettingsPath);

            // Data and report folders default to the application data folder.
            var main = Settings["main"];
            if (string.IsNullOrEmpty(main["DataPath"].Value)) main["DataPath"] = Path.Combine(GetAppDataPath(), "Data");
            if (string.IsNullOrEmpty(main["ReportPath"].Value)) main["ReportPath"] = Path.Combine(GetAppDataPath(), "Report");
            SettingSave();

            // FileWatcher needs both folders to exist.
            Directory.CreateDirectory(Path.Combine(main["DataPath"].GetString(), "LOG"));
            Directory.CreateDirectory(Path.Combine(main["DataPath"].GetString(), "SNAPSHOT"));

            UseHarmValue = main["UseHarmValue"].ToBool(false);
        }

        public static void SettingSave()
        {
            Settings.Save(SettingsPath);
        }

        /// <summary>
        /// The program's folder under the user's application data, without a trailing separator.
        /// It is created when missing.
        /// </summary>
        public static string GetAppDataPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PQA_PC");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
