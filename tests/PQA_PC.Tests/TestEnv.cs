using System;
using System.IO;
using System.Windows.Forms;
using PQA_PC;

/// <summary>
/// Points the program's settings and data folders at a fresh temporary folder and runs its setup once,
/// then gives every test the same main window, as the program itself holds one.
/// </summary>
static class TestEnv
{
    static MainForm _mainForm;

    public static string Root { get; private set; }

    public static void Init()
    {
        if (Root != null) return;
        Root = Path.Combine(Path.GetTempPath(), "pqa_tests_" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        Program.Setup();
    }

    public static MainForm MainForm()
    {
        Init();
        if (_mainForm == null || _mainForm.IsDisposed)
        {
            _mainForm = new MainForm("");
            _mainForm.Show();
            Application.DoEvents();
        }
        return _mainForm;
    }

    public static string DataPath => Program.Settings["main"]["DataPath"].ToString();
}
