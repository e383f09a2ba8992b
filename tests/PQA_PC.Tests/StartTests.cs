using System.IO;
using System.Linq;
using PQA_PC;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartBuildsTheMainWindowWithItsDocks()
    {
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
}
