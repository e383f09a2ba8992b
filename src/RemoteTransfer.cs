/*
 * Shows a device's snapshots and records in two checkable lists and imports the checked ones. The
 * constructor binds both lists to the connection's binding lists, refreshes them whenever those
 * lists change, and adds an Import toolbar button. Import runs behind a wait form. Each snapshot
 * is downloaded into the app-data transfer folder, imported from its BIN, BMP and BIF files, and
 * the folder is emptied; each record is then transferred. Every finished item is unchecked and the
 * overall count is reported. DisconnectCallback empties both lists.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using System.IO;

namespace PQA_PC
{
    public partial class RemoteTransfer : DockContent
    {
        readonly Comm _comm;
        RemoteDock _rdDock;

        private void UncheckSnapshotByPath(string path)
        {
            helper.UncheckListItemByPath(listBox1, path);
        }
        private void UncheckRecordByPath(string path)
        {
            helper.UncheckListItemByPath(listBox2, path);
        }

        /// <summary>
        /// Both lists are bound from Program.MainForm.comm, not from the comm argument; the two
        /// arguments are only stored.
        /// </summary>
        public RemoteTransfer(Comm comm, RemoteDock rdDock)
        {
            _comm = comm;
            _rdDock = rdDock;
            InitializeComponent();

            BindData(Program.MainForm.comm.SnapshotList, Program.MainForm.comm.RecordList);

            helper.AddToolStripButton(toolStrip1, "Import", async (s,e) =>
            {
                // The items are ListViewItem objects because the lists are bound to
                // BindingList<ListViewItem>; each Tag holds the remote path.
                var cheackedItems = listBox1.CheckedItems.Cast<ListViewItem>().ToList();
                var checkedLogItems = listBox2.CheckedItems.Cast<ListViewItem>().ToList();
                // Checking here stops the wait form from opening when nothing is selected.
                if ((cheackedItems.Count + checkedLogItems.Count) == 0)
                {
                    MessageBox.Show(Properties.Resources.LogListDock_button1_Click_No_items_selected_);
                    return;
                }
                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    // The chunk size is 512 KiB over USB and 16 KiB otherwise. It is passed only
                    // to record transfers, not to snapshot downloads.
                    var chunkSize = (uint)(Program.MainForm.comm.State == CommState.UsbConnected ? 512 * 1024 : 16 * 1024);
                    // The checked items are read again inside the task, so the work uses the
                    // selection as it stands when the task starts.
                    var cheackedItemsLocal = listBox1.CheckedItems.Cast<ListViewItem>().ToList();
                    var checkedLogItemsLocal = listBox2.CheckedItems.Cast<ListViewItem>().ToList();

                    // The percentage is divided only inside the loops, so cnt_all is at least 1
                    // whenever it is used. For example, with 3 items the first report is 1*100/3 =
                    // 33, using integer division.
                    int cnt_all = cheackedItemsLocal.Count + checkedLogItemsLocal.Count;
                    int cnt_transfered = 0;
                    foreach (var fi in cheackedItemsLocal)
                    {
                        var path = fi.Tag as string;
                        var name = Path.GetFileName(path);
                        // This report fills the third and fourth slots. The per-item reports below
                        // fill the first two instead and pass null and -1 for the rest.
                        progress.Report((null, -1, $"{Properties.Resources.RemoteTransfer_WorkerMethod2_Downloading_file___} : {name}", 0));
                        await Program.MainForm.comm.GetSnapshot(path, progress, cancellationToken);
                        // This scans the whole transfer folder recursively after each snapshot.
                        // The folder is emptied after the import, so only the snapshot just
                        // downloaded is found there.
                        var filesBif = Directory.GetFiles(Program.GetAppDataPath() + "\\transfer", "*.BIF", SearchOption.AllDirectories);

                        foreach (var fileBif in filesBif)
                        {
                            var bmpPath = Path.ChangeExtension(fileBif, ".BMP");
                            FileInfo fileBIN = new FileInfo(Path.ChangeExtension(fileBif, ".BIN"));
                            FileInfo fileBMP = new FileInfo(bmpPath);
                            FileInfo fileBIF = new FileInfo(fileBif);

                            // A snapshot is imported only when all three files sharing its base
                            // name exist. Incomplete sets are skipped, and the cleanup below still
                            // deletes them.
                            if (fileBIN.Exists && fileBMP.Exists && fileBIF.Exists)
                            {
                                await SnapshotListDock.ImportSanpshotSd(new object[] { fileBIN, fileBMP, fileBIF }, progress, cancellationToken);
                            }
                        }
                        // Emptied as RemoteListDock does, so no snapshot is imported twice.
                        foreach (var file in Directory.GetFiles(Program.GetAppDataPath() + "\\transfer", "*.*", SearchOption.AllDirectories))
                            File.Delete(file);
                        // An item is unchecked only after it finishes. If an exception or a
                        // cancellation stops the loop, the unfinished items stay checked for a
                        // retry.
                        UncheckSnapshotByPath(fi.Tag.ToString());
                        cnt_transfered++;
                        progress.Report(($"{Properties.Resources.RemoteTransfer_Importing} {cnt_transfered}/{cnt_all}", (cnt_transfered * 100 / cnt_all), null, -1));
                    }
                    foreach (var fi in checkedLogItemsLocal)
                    {
                        await RemoteListDock.RecordTransfer(fi.Tag.ToString(), chunkSize, progress, cancellationToken);
                        UncheckRecordByPath(fi.Tag.ToString());
                        cnt_transfered++;
                        progress.Report(($"{Properties.Resources.RemoteTransfer_Importing} {cnt_transfered}/{cnt_all}", (cnt_transfered * 100 / cnt_all), null, -1));
                    }
                }, "Importing...", true, true);
            }, -1, null);
        }
        void BindData(System.ComponentModel.BindingList<ListViewItem> snapshotListSd, System.ComponentModel.BindingList<ListViewItem> snapshotListLocal)
        {
            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = snapshotListSd;
            listBox1.DataSource = bindingSource;
            listBox1.DisplayMember = "Text";
            // ResetBindings(false) refreshes the values without re-reading the schema. The lambda
            // marshals to the UI thread when the change comes from another thread and the list's
            // handle exists.
            snapshotListSd.ListChanged += (s, e) =>
            {
                if (listBox1.InvokeRequired && listBox1.IsHandleCreated)
                {
                    listBox1.Invoke(new Action(() =>
                    {
                        bindingSource.ResetBindings(false);
                    }));
                }
                else
                    bindingSource.ResetBindings(false);
            };
            BindingSource bindingSourceLog = new BindingSource();
            bindingSourceLog.DataSource = snapshotListLocal;
            listBox2.DataSource = bindingSourceLog;
            listBox2.DisplayMember = "Text";
            snapshotListLocal.ListChanged += (s, e) =>
            {
                if (listBox2.InvokeRequired && listBox2.IsHandleCreated)
                {
                    listBox2.Invoke(new Action(() =>
                    {
                        bindingSourceLog.ResetBindings(false);
                    }));
                }
                else
                    bindingSourceLog.ResetBindings(false);
            };
        }
        /// <summary>
        /// BindingSource.Clear empties the underlying BindingList itself, which raises ListChanged
        /// and refreshes the list boxes.
        /// </summary>
        public void DisconnectCallback()
        {
            ((BindingSource)listBox1.DataSource).Clear();
            ((BindingSource)listBox2.DataSource).Clear();
        }

        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void listBox2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }
    }
}
