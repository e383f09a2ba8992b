/*
 * Drives the main form against a meter process reached over TCP and checks the meter jobs end to
 * end. Each test points both the USB and the Bluetooth link at one endpoint through environment
 * variables and waits until Comm's device list shows it. It then clicks the buttons a user would
 * and checks Comm's state, its remote and local lists, and the files written to disk. The
 * MeterCard class fixture holds the meter and the card's expected snapshots and record for every
 * test. The constructor waits for a dropped link, and Dispose disconnects, closes the meter
 * windows and deletes the transfer folder, so each test starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PQA_PC;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static RecordModal;
using static Ui;

/// <summary>
/// The meter jobs against the meter stand-in, as the program joins them: connect and list from the home
/// page (USB, Bluetooth), download into the local lists and open (the transfer list's and the realtime
/// window's Import), the realtime window's Auto Refresh; then the link rules Comm rests on: the
/// firmware gate, '#' blocks split across reads, and a timeout inside a block (a Bluetooth download's
/// chunk is asked for again).
/// </summary>
public class MeterTests : IClassFixture<MeterCard>, IDisposable
{
    /// <summary>
    /// Shared by all tests of the class through xUnit's IClassFixture, so the meter and its card
    /// files outlive each test instance.
    /// </summary>
    readonly MeterCard _card;
    readonly MainForm _form = TestEnv.MainForm();
    Comm Comm => _form.comm;

    public MeterTests(MeterCard card)
    {
        _card = card;
        // Waits until any link left by an earlier test is dropped, then points the link at the
        // fixture's endpoint; Use returns only once Comm lists that endpoint.
        Pump(() => Comm.State == CommState.NotConnected);
        Use(card.Sim.Endpoint);
    }

    public void Dispose()
    {
        // The state reset sits in finally so it still happens when Disconnect throws, though the
        // dock and folder cleanup after it is then skipped.
        try { Comm.Disconnect(); }
        finally { Comm.State = CommState.NotConnected; }   // a test that fails midway can leave the state set
        // ToList copies the matching docks first, because hiding or closing a dock changes the
        // Contents collection being walked.
        foreach (var d in _form.dockPanel1.Contents.OfType<DockContent>().Where(d => d is RemoteListDock || d is RemoteDock || d is SnapshotDock || d is RecordDock).ToList())
            if (d.HideOnClose) d.Hide(); else d.Close();   // as a tab's close button does
        // Downloads land under the app data's transfer folder, as the link tests read them from
        // transfer/<serial>, so deleting it keeps one test's files out of the next test's byte
        // comparisons.
        string transfer = Path.Combine(Program.GetAppDataPath(), "transfer");
        if (Directory.Exists(transfer)) Directory.Delete(transfer, true);
        Pump();
    }

    [Theory]
    [InlineData("USB", CommState.UsbConnected)]
    [InlineData("Bluetooth", CommState.BluetoothConnected)]
    public void HomePageConnectListsTheMetersSnapshotsAndRecords(string button, CommState state)
    {
        var dock = OpenTransferList(button, state);

        // Items are compared in order as (Text, Tag) pairs, so an extra, missing or reordered
        // entry fails; Tag must be the file's path on the meter as DevicePath gives it.
        Assert.Equal(_card.Snaps.Select(t => (Path.GetFileName(t.Bif), _card.DevicePath(t.Bif))),
            Items(Get<CheckedListBox>(dock, "checkedListBoxSnap")).Select(i => (i.Text, (string)i.Tag)));
        Assert.Equal(new[] { (Path.GetFileName(_card.Record.Inp), _card.DevicePath(_card.Record.Inp)) },
            Items(Get<CheckedListBox>(dock, "checkedListBoxLog")).Select(i => (i.Text, (string)i.Tag)));
    }

    [Theory]
    [InlineData("USB", false, 0)]
    [InlineData("Bluetooth", true, 1)]
    public void ImportBringsASnapshotAndARecordIntoTheLocalListsAndTheyOpen(string button, bool realtimeWindow, int snap)
    {
        // USB goes through the home page's transfer list with the first snapshot; Bluetooth goes
        // through the realtime window's Transfer pane with the second.
        var state = button == "USB" ? CommState.UsbConnected : CommState.BluetoothConnected;
        // Both owners carry a snapshot list, a record list and a tool strip with Import, only
        // under different control names, so the rest of the test runs unchanged on either; the
        // realtime owner is the RemoteTransfer pane held in the dock's _transfer field.
        var (owner, snapList, recordList, strip) = realtimeWindow
            ? ((object)Get<RemoteTransfer>(ConnectRealtime(button, state), "_transfer"), "listBox1", "listBox2", "toolStrip1")
            : (OpenTransferList(button, state), "checkedListBoxSnap", "checkedListBoxLog", "toolStrip2");
        var (snaps, records) = (Get<CheckedListBox>(owner, snapList), Get<CheckedListBox>(owner, recordList));
        var t = _card.Snaps[snap];
        // The imported snapshot is expected under DataPath/SNAPSHOT with its device stem and .bif
        // extension, the record under DataPath/LOG with the card's TPR name.
        string bif = Path.Combine(TestEnv.DataPath, "SNAPSHOT", Path.GetFileNameWithoutExtension(t.Bif) + ".bif");
        string tpr = Path.Combine(TestEnv.DataPath, "LOG", _card.Record.TprName);
        // the realtime window's Transfer pane gets every snapshot ticked
        var stems = (realtimeWindow ? _card.Snaps : new[] { t }).Select(x => Path.GetFileNameWithoutExtension(x.Bif)).ToList();
        try
        {
            // List entries are matched on their name without extension, and each entry's index in
            // Items is what SetItemChecked takes.
            foreach (var item in Items(snaps).ToList().Where(i => stems.Contains(Path.GetFileNameWithoutExtension(i.Text))))
                snaps.SetItemChecked(snaps.Items.IndexOf(item), true);
            // The one record sits at index 0, as the connect step waited for RecordList.Count to
            // be exactly 1.
            records.SetItemChecked(0, true);
            using (var modal = new RecordModal())
            {
                Click(owner, strip, "Import");
                Pump(ms: 500);   // the import's error list, if any, follows the wait form
                Assert.Empty(modal.Messages);
            }
            // The imported .bif, .bin and .bmp must equal the card's files byte for byte; each is
            // found by swapping the extension on the expected .bif path.
            foreach (var (card, ext) in new[] { (t.Bif, ".bif"), (t.Bin, ".bin"), (t.Bmp, ".bmp") })
                Assert.Equal(File.ReadAllBytes(card), File.ReadAllBytes(Path.ChangeExtension(bif, ext)));
            // The pattern stem*.bif also matches a renamed second copy, so Single proves each
            // snapshot was written exactly once.
            foreach (var stem in stems)   // each once
                Assert.Single(Directory.GetFiles(Path.GetDirectoryName(bif), stem + "*.bif"));
            // The local lists refresh on their own after the import, so the test waits until each
            // holds an item tagged with the imported path before opening it.
            Pump(() => Comm.SnapshotListLocal.Any(i => (string)i.Tag == bif));
            Pump(() => Comm.RecordListLocal.Any(i => (string)i.Tag == tpr));
            using (var modal = new RecordModal())
            {
                _form.SnapshotListDock.OpenSnapshotLocal(bif);
                // The snapshot window must show the U1 RMS that the card's spec gives for this
                // snapshot.
                Assert.Equal(t.Spec.Values["U1.RMS"], _form.SnapshotDock.Bc.Value.U1.Rms);
                var record = _form.LogListDock.LoadFromLocal(tpr);
                // as the program's loop does next: the lists move to the left edge now, not together
                // with the list refresh that deleting the files below brings
                Pump(() => _form.LogListDock.DockState == DockState.DockLeftAutoHide);
                // The record loaded from the .tpr must carry the card record's session name and
                // its first sample time.
                Assert.Equal((_card.Record.Session, _card.Record.Time(0)), (record.RecordData.RecInfo.SessionName, record.RecordData.RecInfo.StarTime));
                Assert.Empty(modal.Messages);
            }
        }
        finally
        {
            // Runs even when an assertion above failed, deleting every file that starts with a
            // chosen stem plus the .tpr, so a later import is not counted twice by the Single
            // check.
            foreach (var f in stems.SelectMany(stem => Directory.GetFiles(Path.GetDirectoryName(bif), stem + "*")).Append(tpr).Where(File.Exists))
                File.Delete(f);
        }
    }

    [Fact]
    public void AutoRefreshShowsTheMetersRealtimeValuesEachSecond()
    {
        var dock = ConnectRealtime("USB", CommState.UsbConnected);
        // The form's RemoteDock property must return this very dock, not another instance.
        Assert.Same(dock, _form.RemoteDock);
        // The Auto Refresh toggle is a CheckBox hosted in the tool strip, and exactly one is
        // expected.
        var auto = Get<ToolStrip>(dock, "toolStrip1").Items.OfType<ToolStripControlHost>().Select(h => h.Control).OfType<CheckBox>().Single();
        var panes = Get<DockPanel>(dock, "dockPanel1").Contents;
        var meter = panes.OfType<SnapshotMeter>().Single();
        // Distinct U1 RMS readings; the wait ends at two, and the final assertion requires them to
        // be exactly the card's snapshot values.
        var seen = new HashSet<float>();
        try
        {
            // Unticked again in finally, so polling stops even when the wait fails.
            auto.Checked = true;
            // the stand-in plays its card's snapshots in turn, one per request
            Pump(() =>
            {
                var d = Get<SnapshotData>(meter, "_data");
                // Until a reading from this meter arrives, the meter pane's data is null or
                // carries another serial, and the check keeps waiting.
                if (d?.SerialNo != MeterCard.Serial) return false;
                // The harmonics and wave panes must hold the same SnapshotData object as the meter
                // pane, so one reading feeds all three.
                Assert.Same(d, Get<SnapshotData>(panes.OfType<SnapshotHarmonics>().Single(), "_data"));
                Assert.Same(d, Get<SnapshotData>(panes.OfType<SnapshotWave>().Single(), "_snd"));
                // The dock's title ends with the reading's time after a '|' separator.
                Assert.EndsWith("|" + d.Value.Time.ToString("HH:mm:ss"), dock.Text);
                seen.Add(d.Value.U1.Rms);
                return seen.Count == 2;
            });
        }
        finally { auto.Checked = false; }
        Assert.Equal(_card.Snaps.Select(s => s.Spec.Values["U1.RMS"]).OrderBy(v => v), seen.OrderBy(v => v));

        // the report button (shown in the ko-KR culture) reports the last reading
        Pump(ms: 1500);
        // Taken after the pause, with auto refresh already off, so the report must show this
        // reading.
        var shown = Get<SnapshotData>(meter, "_data");
        KrReport report = null;
        // The click shows the report modally and blocks; a WinForms timer still ticks inside that
        // modal loop, finds the visible KrReport, stops itself and cancels the form so
        // PerformClick returns.
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                report = Application.OpenForms.OfType<KrReport>().FirstOrDefault(f => f.Visible);
                if (report == null) return;
                timer.Stop();
                report.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            Get<ToolStripButton>(dock, "toolStripButton1").PerformClick();
        }
        // Rows are keyed by label; serial and U1 RMS must match the meter and the last reading
        // shown.
        var rows = report.Rows.ToDictionary(r => r.Label, r => r.Value);
        Assert.Equal((MeterCard.Serial, shown.Value.U1.Rms), ((string)rows["Serial No"], (float)rows["U1 RMS [V]"]));
    }

    [Theory]
    [InlineData("1.2.2.0", true, false)]
    [InlineData("1.2.1.9", false, true)]    // below 1.2.2: refused with the update message
    [InlineData("1.2.2.0.1", false, false)] // not four parts: refused
    [InlineData("1..2.0", false, false)]    // a part that is no number: refused
    public void ConnectNeedsAFourPartFirmwareOfAtLeast122(string fw, bool accepted, bool updateMessage)
    {
        // A separate meter process started with the firmware argument serves this test only; the
        // next test's constructor points the link back at the fixture's endpoint.
        using (var sim = new MeterProcess(_card.Root, "fw=" + fw))
        {
            Use(sim.Endpoint);
            using (var modal = new RecordModal())
            {
                // FindDeviceAsync's bool is the gate's verdict; only the too-old case adds one
                // message containing "FW update".
                Assert.Equal(accepted, Wait(Comm.FindDeviceAsync()));
                Assert.Equal(updateMessage ? 1 : 0, modal.Messages.Count(m => m.Contains("FW update")));
            }
            // A refused link leaves the state at NotConnected.
            Assert.Equal(accepted ? CommState.UsbConnected : CommState.NotConnected, Comm.State);
            if (!accepted)   // the refused link is closed
                Pump(() => sim.Log.Count(l => l.EndsWith(" connected")) == sim.Log.Count(l => l.EndsWith(" closed")));
        }
    }

    [Fact]
    public void BlocksSplitAcrossReadsStillParse()
    {
        // The relay forwards to the fixture's port but splits the replies across reads, so '#'
        // blocks reach Comm in pieces.
        using (var relay = new SplitRelay(_card.Sim.Port))
        {
            Use(relay.Endpoint);
            Assert.True(Wait(Comm.FindDeviceAsync()));
            // Connecting also fills the remote snapshot list with one entry per card snapshot.
            Assert.Equal(_card.Snaps.Length, Comm.SnapshotList.Count);
            var t = _card.Snaps[0];
            Wait(Comm.GetSnapshot(_card.DevicePath(t.Bif)));   // USB: one reply with the three files as blocks
            // USB downloads land in transfer/<serial> under each file's own name.
            string dir = Path.Combine(Program.GetAppDataPath(), "transfer", MeterCard.Serial);
            foreach (var f in new[] { t.Bif, t.Bin, t.Bmp })
                Assert.Equal(File.ReadAllBytes(f), File.ReadAllBytes(Path.Combine(dir, Path.GetFileName(f))));
        }
    }

    [Fact]
    public void ATimeoutInsideABlockLeavesTheNextCommandWorking()
    {
        using (var relay = new SplitRelay(_card.Sim.Port))
        {
            Use(relay.Endpoint);
            Assert.True(Wait(Comm.FindDeviceAsync()));
            // CutNext makes the relay pass half of the next reply and then nothing, so
            // GetRemoteData times out and returns null.
            relay.CutNext = true;
            Assert.Null(Wait(Comm.GetRemoteData()));   // half a block, then silence
            // The next request must parse a whole reading, so the cut half must not spill into its
            // reply; its U1 RMS must be one of the card's values, and a null reading gives 0 and
            // fails.
            var live = Wait(Comm.GetRemoteData());
            Assert.Contains(live?.Value.U1.Rms ?? 0, _card.Snaps.Select(s => s.Spec.Values["U1.RMS"]));
        }
    }

    [Fact]
    public void ABluetoothSnapshotChunkThatTimesOutIsAskedForAgain()
    {
        using (var relay = new SplitRelay(_card.Sim.Port))
        {
            Use(relay.Endpoint);
            // The Bluetooth connect, under which downloads go chunk by chunk.
            Assert.True(Wait(Comm.FindDeviceAsyncBT()));
            var t = _card.Snaps[0];
            relay.CutNext = true;   // the BIF's first chunk: half, then silence
            Wait(Comm.GetSnapshot(_card.DevicePath(t.Bif)));   // Bluetooth: the files chunk by chunk
            string dir = Path.Combine(Program.GetAppDataPath(), "transfer", MeterCard.Serial);
            foreach (var f in new[] { t.Bif, t.Bin, t.Bmp })
                Assert.Equal(File.ReadAllBytes(f), File.ReadAllBytes(dir + _card.DevicePath(f)));
        }
    }

    // --- helpers ---

    /// <summary>Points the program's link at endpoint and waits until Comm lists it.</summary>
    void Use(string endpoint)
    {
        // Both variables get the same endpoint, so a USB or a Bluetooth connect reaches the same
        // meter.
        Environment.SetEnvironmentVariable("PQA_METER_USB", endpoint);
        Environment.SetEnvironmentVariable("PQA_METER_BT", endpoint);
        // devList is Comm's private device list read by reflection; the entry for this endpoint
        // starts with "tcp:", the endpoint and '|'.
        Pump(() => Get<List<BTCOM.DevInfo>>(Comm, "devList").Any(d => d.Name.StartsWith("tcp:" + endpoint + "|")));
    }

    RemoteListDock OpenTransferList(string button, CommState state)
    {
        using (var modal = new RecordModal())
        {
            HomeButton(button).PerformClick();
            // The wait covers the state, the single record and the wait form closing, so the list
            // is read only after the connect job has finished.
            Pump(() => Comm.State == state && Comm.RecordList.Count == 1 && !Application.OpenForms.OfType<WaitForm>().Any());
            Assert.Empty(modal.Messages);
        }
        // Last takes the newest transfer list in case an earlier one is still docked.
        return _form.dockPanel1.Contents.OfType<RemoteListDock>().Last();
    }

    RemoteDock ConnectRealtime(string button, CommState state)
    {
        // The realtime window opens from the home button whose text is the localized resource; its
        // Transfer pane is set later, hence the wait on _transfer.
        HomeButton(PQA_PC.Properties.Resources.RemoteDock_RemoteDock_실시간).PerformClick();
        var dock = _form.RemoteDock;
        Pump(() => Get<RemoteTransfer>(dock, "_transfer") != null);
        using (var modal = new RecordModal())
        {
            Click(dock, "toolStrip1", button);
            // Checked straight after the click, without waiting, so the connect must have finished
            // within it.
            Assert.Equal(state, Comm.State);
            Assert.Empty(modal.Messages);
        }
        return dock;
    }

    Button HomeButton(string text) =>
        Get<FlowLayoutPanel>(_form.IconMenu, "flowLayoutPanel1").Controls.OfType<Button>().Single(b => b.Text == text);

    /// <summary>
    /// The checked lists hold ListViewItem objects, not strings: Text is the file name and Tag the
    /// device path.
    /// </summary>
    static IEnumerable<ListViewItem> Items(CheckedListBox box) => box.Items.Cast<ListViewItem>();

    /// <summary>
    /// Returns the task's result only after the wait below, which has already rethrown any failure.
    /// </summary>
    static T Wait<T>(Task<T> task)
    {
        Wait((Task)task);
        return task.Result;
    }

    static void Wait(Task task)
    {
        // Pumps the message loop while waiting, so UI work the task posts can still run; the wait
        // is given 60 s.
        Pump(() => task.IsCompleted, 60000);
        // GetResult rethrows the task's own exception rather than an AggregateException.
        task.GetAwaiter().GetResult();
    }
}
