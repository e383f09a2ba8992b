using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PQA_PC;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

/// <summary>Reaching into the program's docks and controls.</summary>
static class Ui
{
    public static IEnumerable<IDockContent> Contents(DockContent dock) => Get<DockPanel>(dock, "dockPanel1").Contents;
    public static T Content<T>(RecordDock dock) where T : class => Contents(dock).OfType<T>().FirstOrDefault();
    public static IEnumerable<TrendPlotControl> Charts(LogTrend trend) => Get<TableLayoutPanel>(trend, "tableLayoutPanel1").Controls.OfType<TrendPlotControl>();

    /// <summary>Clicks the item of that text on the owner's tool strip.</summary>
    public static void Click(object owner, string strip, string text) =>
        Get<ToolStrip>(owner, strip).Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();

    public static void Mouse(Control c, string method, int x, int y) =>
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });

    public static T Get<T>(object o, string field)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(field);
    }
}

/// <summary>
/// While alive, answers the program's modal windows from a UI-thread timer as a user would: the progress
/// window gets OK once its work is done, a file dialog gets fileName (or keeps its proposed folder and
/// name) and its Open/Save button, a message box is closed with answer and its text kept in Messages,
/// and with rename the rename box gets that name.
/// </summary>
sealed class RecordModal : IDisposable
{
    public readonly List<string> Messages = new List<string>();
    readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };

    public RecordModal(string fileName = null, string rename = null, DialogResult answer = DialogResult.OK)
    {
        _timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                string type = f.GetType().FullName;
                if (type == "System.Windows.Forms.MessageBox+MessageBoxForm")
                {
                    Messages.Add(Ui.Get<string>(f, "msgbox_text"));
                    f.DialogResult = answer;
                }
                else if (type == "System.Windows.Forms.CommonDialog+DialogForm")
                {
                    if (fileName != null) Ui.Get<ComboBox>(Ui.Get<object>(f, "owner"), "fileNameComboBox").Text = fileName;
                    ((IButtonControl)f.AcceptButton).PerformClick();
                }
                else if (f is WaitForm)
                    All(f).OfType<Button>().FirstOrDefault(b => (b.Tag as string) == "OK")?.PerformClick();
                else if (rename != null && All(f).OfType<TextBox>().Count() == 1)
                {
                    All(f).OfType<TextBox>().Single().Text = rename;
                    f.DialogResult = DialogResult.OK;
                }
            }
        };
        _timer.Start();
    }

    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    /// <summary>Runs the message loop until the condition holds (at most ms, 30 s unless given, then fails); without one, for ms (0.1 s unless given).</summary>
    public static void Pump(Func<bool> until = null, int? ms = null)
    {
        var end = DateTime.Now.AddMilliseconds(ms ?? (until == null ? 100 : 30000));
        do { Application.DoEvents(); Thread.Sleep(10); } while (until?.Invoke() != true && DateTime.Now < end);
        Application.DoEvents();
        Assert.True(until?.Invoke() ?? true, "timed out waiting for the program");
    }

    public void Dispose() => _timer.Dispose();
}
