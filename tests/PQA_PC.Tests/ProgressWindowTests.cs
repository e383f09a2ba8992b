using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PQA_PC;
using Xunit;

/// <summary>
/// The progress window every long job runs under (WaitForm.ShowAsync): its caller learns how the work
/// ended, done (after the user's OK), failed or cancelled.
/// </summary>
public class ProgressWindowTests
{
    [Theory]
    [InlineData(null, DialogResult.OK)]
    [InlineData(typeof(IOException), DialogResult.Abort)]
    [InlineData(typeof(OperationCanceledException), DialogResult.Cancel)]
    public void TheCallerLearnsHowTheWorkEnded(Type thrown, DialogResult result)
    {
        var form = TestEnv.MainForm();
        using (new RecordModal())
        {
            var shown = WaitForm.ShowAsync(form, async (progress, cancellationToken) =>
            {
                await Task.Delay(10);
                if (thrown != null) throw (Exception)Activator.CreateInstance(thrown);
            });
            RecordModal.Pump(() => shown.IsCompleted);
            Assert.Equal(result, shown.Result);
        }
    }
}
