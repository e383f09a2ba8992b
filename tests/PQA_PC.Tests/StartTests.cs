/*
 * Checks the program's start-up in two ways. The first test checks that the shared window becomes
 * the program's main form, creates its LOG and SNAPSHOT folders and settings file, and docks both
 * lists and the icon menu. The second test checks that a window started on a fresh data folder
 * lists that folder's single record and snapshot.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PQA_PC;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartBuildsTheMainWindowWithItsDocks()
    {
        // TestEnv builds the window only once, so this may be the window another test left open.
        var form = TestEnv.MainForm();

        Assert.Same(form, Program.MainForm);
        Assert.True(Directory.Exists(Path.Combine(TestEnv.DataPath, "LOG")));
        Assert.True(Directory.Exists(Path.Combine(TestEnv.DataPath, "SNAPSHOT")));
        Assert.True(File.Exists(Path.Combine(Program.GetAppDataPath(), "settings.ini")));
        var contents = form.dockPanel1.Contents.ToList();
        Assert.Contains(form.LogListDock, contents);
        Assert.Contains(form.SnapshotListDock, contents);
        Assert.Contains(form.IconMenu, contents);
    }

    /// <summary>A data folder of its own holding one record and one snapshot, started as the program starts.</summary>
    [Fact]
    public void StartShowsTheOnlyRecordAndSnapshotOfTheDataFolder()
    {
        var shared = TestEnv.MainForm();
        // The shared data path is kept so the finally block can restore it for later tests.
        string data = Path.Combine(TestEnv.Root, "one"), dataPath = TestEnv.DataPath;
        Directory.CreateDirectory(Path.Combine(data, "LOG"));
        Directory.CreateDirectory(Path.Combine(data, "SNAPSHOT", "S"));
        File.WriteAllBytes(Path.Combine(data, "LOG", "SN1_Run1.tpr"), new byte[0]);
        // Of these three files, the snapshot list is expected to show only the .bif one.
        foreach (var ext in new[] { ".bif", ".bin", ".bmp" }) File.WriteAllBytes(Path.Combine(data, "SNAPSHOT", "S", "S1" + ext), new byte[0]);
        Program.Settings["main"]["DataPath"] = data;
        try
        {
            // A new MainForm can take over Program.MainForm, so the finally block puts the shared
            // window back.
            using (var form = new MainForm(""))
            {
                form.Show();
                var records = Ui.Get<ListBox>(form.LogListDock, "listBoxLogLocal");
                var snapshots = Ui.Get<ListBox>(form.SnapshotListDock, "listBoxSnapshotLocal");
                // Both lists may fill later, so the message loop runs until each list holds one
                // item or 30 s pass.
                RecordModal.Pump(() => records.Items.Count == 1 && snapshots.Items.Count == 1);
                Assert.Equal(("SN1_Run1.tpr", 0), (((ListViewItem)records.Items[0]).Text, records.TopIndex));
                Assert.Equal(("S1.bif", 0), (((ListViewItem)snapshots.Items[0]).Text, snapshots.TopIndex));
                // A point near the top-left corner must hit the first row, which means the list is
                // not scrolled.
                Assert.Equal(0, records.IndexFromPoint(2, 2));
                form.Close();
            }
        }
        finally
        {
            Program.Settings["main"]["DataPath"] = dataPath;
            Program.MainForm = shared;
        }
    }
}
