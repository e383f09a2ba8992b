/*
 * Lists record files and snapshot files from a device connected over Bluetooth or USB, or from
 * removable disks in "sd" mode, and imports the checked ones. The constructor binds two checked
 * list boxes to lists owned by Program.MainForm.comm and builds the toolbars. The Shown handler
 * fills those lists, either by a device search or by scanning drives. Import walks the checked
 * items: snapshots go to SnapshotListDock.ImportSanpshotSd, and records go through RecordTransfer
 * (chunked download, then LogImport) or straight to LogImport. LogImport turns an .inp header plus
 * its companion files into a LiteDB .tpr file under the data path, and deletes that file again on
 * any failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LiteDB;
using PQA_PC.Properties;
using WeifenLuo.WinFormsUI.Docking;
using static PQA_PC.helper;

namespace PQA_PC
{
    public partial class RemoteListDock : DockContent
    {
        /// <summary>
        /// Set once in the constructor to "bt", "usb" or "sd". It picks the bound lists, the mode
        /// label, what Shown does and which import path runs; any other value binds nothing, Shown
        /// does nothing and Import only performs its empty-selection check.
        /// </summary>
        private string _mode;

        /// <summary>
        /// Wraps each list in a fresh BindingSource so the box shows the ListViewItem.Text of every
        /// entry. It hooks ListChanged on the list object itself, which is shared through comm, so
        /// changes made anywhere refresh this box. A null list unbinds the box instead.
        /// </summary>
        private void BindData(BindingList<ListViewItem> snapshotList, BindingList<ListViewItem> logList)
        {
            // Both boxes are created by InitializeComponent; without them there is nothing to
            // bind.
            if (checkedListBoxSnap == null || checkedListBoxLog == null)
            {
                return;
            }

            // Snapshot List
            if (snapshotList != null)
            {
                var snapshotBindingSource = new BindingSource();
                snapshotBindingSource.DataSource = snapshotList;
                checkedListBoxSnap.DataSource = snapshotBindingSource;
                checkedListBoxSnap.DisplayMember = "Text"; // Displaying the filename

                // The list can change from a worker thread. The reset is marshalled synchronously
                // through Invoke only when the handle exists, because Invoke needs a window
                // handle. ResetBindings(false) makes the box reread every item while keeping the
                // same item schema.
                snapshotList.ListChanged += (s, e) =>
                {
                    // Use Invoke to ensure UI updates happen on the UI thread
                    if (checkedListBoxSnap.InvokeRequired && checkedListBoxSnap.IsHandleCreated)
                    {
                        checkedListBoxSnap.Invoke(new Action(() =>
                        {
                            snapshotBindingSource.ResetBindings(false);
                        }));
                    }
                    else
                    {
                        // Already on the UI thread, or the handle is not created yet; in both
                        // cases the reset runs directly.
                        snapshotBindingSource.ResetBindings(false);
                    }
                };
            }
            else
            {
                // With no list, the box is unbound and shows nothing.
                checkedListBoxSnap.DataSource = null;
            }

            // Log List
            if (logList != null)
            {
                // Same scheme as the snapshot list above, applied to the record (log) list and its
                // box.
                var logBindingSource = new BindingSource();
                logBindingSource.DataSource = logList;
                checkedListBoxLog.DataSource = logBindingSource;
                checkedListBoxLog.DisplayMember = "Text"; // Displaying the filename

                // Marshals the reset to the UI thread when ListChanged is raised off it and the
                // handle exists, exactly as for snapshots.
                logList.ListChanged += (s, e) =>
                {
                    // Use Invoke to ensure UI updates happen on the UI thread
                    if (checkedListBoxLog.InvokeRequired && checkedListBoxLog.IsHandleCreated)
                    {
                        checkedListBoxLog.Invoke(new Action(() =>
                        {
                            logBindingSource.ResetBindings(false);
                        }));
                    }
                    else
                    {
                        logBindingSource.ResetBindings(false);
                    }
                };
            }
            else
            {
                // A null record list leaves the log box empty.
                checkedListBoxLog.DataSource = null;
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because BindData and the toolbar helpers use the
        /// designer-created boxes and tool strips. Bluetooth and USB share comm.SnapshotList and
        /// comm.RecordList, while "sd" binds the separate Sd lists that the drive scan fills.
        /// </summary>
        public RemoteListDock(string mode)
        {
            InitializeComponent();

            _mode = mode;
            if (_mode == "bt")
            {
                AddToolStripLabel(toolStrip1, "Bluetooth", 60);
                // Both device modes bind the same two lists, so a device listing from either
                // transport appears here.
                BindData(Program.MainForm.comm.SnapshotList, Program.MainForm.comm.RecordList);
            }
            else if (_mode == "usb")
            {
                AddToolStripLabel(toolStrip1, "USB", 60);
                BindData(Program.MainForm.comm.SnapshotList, Program.MainForm.comm.RecordList);
            }
            else if (_mode == "sd")
            {
                AddToolStripLabel(toolStrip1, "SD", 60);
                BindData(Program.MainForm.comm.SnapshotListSd, Program.MainForm.comm.RecordListSd);
            }

            // The second strip holds Import followed by three glyph buttons. The glyph buttons run
            // the same handlers as Ctrl+A, Ctrl+D and Ctrl+I.
            AddToolStripSeparator(toolStrip2);
            AddToolStripButton(toolStrip2, "Import", Import, -1, null);

            AddToolStripSeparator(toolStrip2);

            // The check-box and shuffle glyphs need a font that has emoji, so these buttons get
            // their own font.
            Font emojiFont = new Font("Segoe UI Emoji", 9); // Font with emoji support
            AddToolStripButton(toolStrip2, "☑\uFE0F", SelectAll, 30, emojiFont);
            AddToolStripButton(toolStrip2, "☐", DeselectAll, 30, emojiFont);
            AddToolStripButton(toolStrip2, "🔀", InvertSelection, 30, emojiFont);

            // KeyPreview lets the form see key presses before the focused list box, so the Ctrl
            // shortcuts work wherever focus is inside the dock.
            SetupContextMenus();
            this.KeyPreview = true;
            this.KeyDown += RemoteListDock_KeyDown;
        }

        /// <summary>
        /// Toolbar and Ctrl+A handler; it checks every item in both lists.
        /// </summary>
        private void SelectAll(object sender, EventArgs e)
        {
            SetAllItemsChecked(true);
        }

        /// <summary>
        /// Toolbar and Ctrl+D handler; it unchecks every item in both lists.
        /// </summary>
        private void DeselectAll(object sender, EventArgs e)
        {
            SetAllItemsChecked(false);
        }

        /// <summary>
        /// Flips each item on its own, in both lists. For example, 3 of 5 snapshots checked becomes
        /// the other 2 of 5.
        /// </summary>
        private void InvertSelection(object sender, EventArgs e)
        {
            for (int i = 0; i < checkedListBoxSnap.Items.Count; i++)
            {
                checkedListBoxSnap.SetItemChecked(i, !checkedListBoxSnap.GetItemChecked(i));
            }

            for (int i = 0; i < checkedListBoxLog.Items.Count; i++)
            {
                checkedListBoxLog.SetItemChecked(i, !checkedListBoxLog.GetItemChecked(i));
            }
        }

        /// <summary>
        /// Shared body of SelectAll and DeselectAll; an empty list simply skips its loop.
        /// </summary>
        private void SetAllItemsChecked(bool isChecked)
        {
            for (int i = 0; i < checkedListBoxSnap.Items.Count; i++)
            {
                checkedListBoxSnap.SetItemChecked(i, isChecked);
            }

            for (int i = 0; i < checkedListBoxLog.Items.Count; i++)
            {
                checkedListBoxLog.SetItemChecked(i, isChecked);
            }
        }

        /// <summary>
        /// The right-click menus act only on the list they belong to, unlike the toolbar and
        /// keyboard commands, which act on both. The menu texts come from the resource strings.
        /// </summary>
        private void SetupContextMenus()
        {
            // Context menu for checkedListBoxSnap (Snapshots)
            var contextMenuSnap = new ContextMenuStrip();
            contextMenuSnap.Items.Add(Resources.RemoteListDock_SelectAll, null, (s, e) => SelectAllInListBox(checkedListBoxSnap));
            contextMenuSnap.Items.Add(Resources.RemoteListDock_DeselectAll, null, (s, e) => DeselectAllInListBox(checkedListBoxSnap));
            contextMenuSnap.Items.Add(Resources.RemoteListDock_InvertSelection, null, (s, e) => InvertSelectionInListBox(checkedListBoxSnap));
            checkedListBoxSnap.ContextMenuStrip = contextMenuSnap;

            // Context menu for checkedListBoxLog (Logs)
            var contextMenuLog = new ContextMenuStrip();
            contextMenuLog.Items.Add(Resources.RemoteListDock_SelectAll, null, (s, e) => SelectAllInListBox(checkedListBoxLog));
            contextMenuLog.Items.Add(Resources.RemoteListDock_DeselectAll, null, (s, e) => DeselectAllInListBox(checkedListBoxLog));
            contextMenuLog.Items.Add(Resources.RemoteListDock_InvertSelection, null, (s, e) => InvertSelectionInListBox(checkedListBoxLog));
            checkedListBoxLog.ContextMenuStrip = contextMenuLog;
        }

        /// <summary>
        /// Checks every item of the given box only.
        /// </summary>
        private void SelectAllInListBox(CheckedListBox listBox)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                listBox.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// Unchecks every item of the given box only.
        /// </summary>
        private void DeselectAllInListBox(CheckedListBox listBox)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                listBox.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Flips every item of the given box only.
        /// </summary>
        private void InvertSelectionInListBox(CheckedListBox listBox)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                listBox.SetItemChecked(i, !listBox.GetItemChecked(i));
            }
        }

        private void RemoteListDock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.A:
                        SelectAll(sender, e);
                        e.Handled = true;
                        break;
                    case Keys.D:
                        DeselectAll(sender, e);
                        e.Handled = true;
                        break;
                    case Keys.I:
                        InvertSelection(sender, e);
                        e.Handled = true;
                        break;
                }
            }
        }

        public static async Task<string> LogImport(string inpPath, IProgress<(string title, int value, string subtitle, int subvalue)> progress = null, CancellationToken cancellationToken = default)
        {
            string ServerDbPath;
            string selectedFolder;

            // A null path does no work at all, and the null result looks the same as a successful
            // import to callers.
            if (inpPath == null)
                return null;
            
            byte[] data;

            using (FileStream stream = new FileStream(inpPath, FileMode.Open, FileAccess.Read))
            {
                stream.Seek(0, SeekOrigin.Begin);

                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // ReadBytes returns fewer bytes for a shorter file, so the header is parsed
                    // from at most the first 4096 bytes.
                    data = reader.ReadBytes(4096);
                }
            }

            // A null result means the header could not be parsed; the file is reported as
            // corrupted and nothing is written.
            LogInfo record = LogFileReader.ExtractRecordInfo(data);
            if (record == null)
            {
                FileInfo fi = new FileInfo(inpPath);
                return fi.Name + ": " + Resources.LogListDock_WorkerMethod_File_corrupted_;
            }

            // Version is encoded as major*100+minor. For example, 1.4 gives 104 and is accepted,
            // 1.5 gives 105 and 2.0 gives 200, and both are rejected. Any lower value passes.
            if ((record.VerMajor * 100 + record.VerMinor) > 104)
            {
                FileInfo fi = new FileInfo(inpPath);
                return fi.Name + ": " + Resources.LogListDock_WorkerMethod_Incompatible_record_file_version;
            }

            // Records land in a LOG subfolder of the configured data path.
            string DataPath = Path.Combine(Program.Settings["main"]["DataPath"].ToString(), "LOG");
            // Characters invalid in file names are replaced by underscores. For example, serial
            // "123" with session "A/B" gives "123_A_B.tpr".
            string dbFileName = record.DevSerial + "_" + record.SessionName + ".tpr";
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                dbFileName = dbFileName.Replace(invalidChar, '_');
            }
            ServerDbPath = Path.Combine(DataPath, dbFileName);
            
            // This is a no-op when the folder already exists.
            Directory.CreateDirectory(DataPath);

            // A cancellation at this point leaves no .tpr file behind, since none has been created
            // yet.
            cancellationToken.ThrowIfCancellationRequested();

            // The companion files are looked up in the folder of the .inp file.
            selectedFolder = Path.GetDirectoryName(inpPath);

            // Check for existing files and add (..) to the session name if needed
            if (File.Exists(ServerDbPath))
            {
                // Never overwrites an existing record. If "X.tpr" and "X (2).tpr" exist, the loop
                // settles on "X (3).tpr".
                string baseName = Path.Combine(Path.GetDirectoryName(ServerDbPath), Path.GetFileNameWithoutExtension(ServerDbPath));
                string extension = Path.GetExtension(ServerDbPath);
                int count = 2;

                while (File.Exists(ServerDbPath))
                {
                    ServerDbPath = $"{baseName} ({count}){extension}";
                    count++;
                }
            }

            // Every failure inside this block deletes the partly built .tpr before it is reported
            // or rethrown.
            try
            {
                // Processing files - start
                progress?.Report((null, -1, "[1/5] " + Resources.RemoteListDock_Processing + "...", 0));
                // Assigned only when an .inp file is present; the .inh and .iih steps use their
                // own formats.
                List<ChartSeries> seriesColl;

                // The database handle is disposed at the end of this block. The extraction steps
                // below receive the path, not this handle.
                using (LiteDatabase dbe = LiteDbFile.Open(ServerDbPath))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Lists every file in the folder of the .inp, including the .inp itself.
                    string[] ewaFiles = Directory.GetFiles(selectedFolder);

                    List<FileInfo> filesToUpload = new List<FileInfo>();
                    long totalBytes = 0;

                    //스냅샷 파일 등 수집
                    foreach (string snap in ewaFiles)
                    {
                        FileInfo fileInfo = new FileInfo(snap);
                        string extension = fileInfo.Extension.ToLower();
                        // A file is collected unless its extension is .inp, .inh, .iih or .tpr.
                        // Those four are handled by the extraction steps or are database files.
                        // The comparison is case-insensitive because the extension is lowered
                        // first.
                        if (extension == ".evf" || extension == ".ewa" || (extension != ".inp" && extension != ".inh" && extension != ".iih" && extension != ".tpr"))
                        {
                            filesToUpload.Add(fileInfo);
                            totalBytes += fileInfo.Length;
                        }
                    }

                    int totalFiles = filesToUpload.Count;
                    int fileProcessed = 0;
                    long uploadedBytes = 0;

                    foreach (FileInfo fileInfo in filesToUpload)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        fileProcessed++;

                        string extension = fileInfo.Extension.ToLower();
                        // Maps bytes already stored onto 0–20 before the current file is uploaded.
                        // For example, 3 MB done of 12 MB gives 3*20/12 = 5. With totalBytes zero
                        // it stays 0, which avoids a division by zero.
                        int percent = totalBytes > 0 ? (int)(uploadedBytes * 20 / totalBytes) : 0;

                        string sizeText = $"{FormatFileSize(uploadedBytes)} / {FormatFileSize(totalBytes)}";

                        progress?.Report((
                            null,
                            -1,
                            $"[1/5] {Resources.RemoteListDock_FileUploading} ({fileProcessed}/{totalFiles}) {sizeText}",
                            percent
                        ));

                        // .evf and .ewa files keep their full file name as the storage id. Every
                        // other file is stored under its extension without the dot, so "data.csv"
                        // gets the id "csv".
                        if (extension == ".evf" || extension == ".ewa")
                        {
                            // SNAPSHOT 등은 파일명 그대로 업로드 (확장자 필요)
                            dbe.FileStorage.Upload(fileInfo.Name, fileInfo.FullName);
                        }
                        else
                        {
                            // 기존 방식: 점을 뺀 확장자를 이름으로 업로드
                            dbe.FileStorage.Upload(extension.Substring(1), fileInfo.FullName);
                        }

                        // Counted after the upload, so the next report includes this file.
                        uploadedBytes += fileInfo.Length;
                    }

                    // Pins the sub-progress to exactly 20 at the end of stage 1, whether or not
                    // anything was uploaded.
                    if (totalFiles > 0)
                    {
                        string sizeText = $"{FormatFileSize(totalBytes)} / {FormatFileSize(totalBytes)}";
                        progress?.Report((
                            null,
                            -1,
                            $"[1/5] {Resources.RemoteListDock_FileUploading} ({totalFiles}/{totalFiles}) {sizeText}",
                            20
                        ));
                    }
                    else
                    {
                        progress?.Report((null, -1, "[1/5] " + Resources.RemoteListDock_Processing + "...", 20));
                    }
                }

                // Only the first match of each pattern is extracted below.
                string[] inpFiles = Directory.GetFiles(selectedFolder, "*.inp");
                string[] inhFiles = Directory.GetFiles(selectedFolder, "*.inh");
                string[] iihFiles = Directory.GetFiles(selectedFolder, "*.iih");

                // Calculate progress range for each file type
                int totalFileTypes = 0;
                if (inpFiles.Length > 0) totalFileTypes++;
                if (inhFiles.Length > 0) totalFileTypes++;
                if (iihFiles.Length > 0) totalFileTypes++;

                // Progress range: 20-90 (70% total), divided among file types
                int progressPerFileType = totalFileTypes > 0 ? (90 - 20) / totalFileTypes : 70;
                // Each present step starts where the previous one ended.
                int currentProgressBase = 20;

                // Process INP files
                if (inpFiles.Length != 0)
                {
                    // The .inp step takes the first slice of the band.
                    int inpProgressStart = currentProgressBase;
                    int inpProgressEnd = currentProgressBase + progressPerFileType;

                    // Rescales the reader's 0–100 into this slice. With start 20, end 43 and p=50,
                    // the report is 20+50*23/100 = 31.
                    var inpProgress = new Progress<int>(p =>
                    {
                        progress?.Report((null, -1, "[2/5] " + Resources.RemoteListDock_Processing + "...", inpProgressStart + (p * (inpProgressEnd - inpProgressStart) / 100)));
                    });
                    progress?.Report((null, -1, "[2/5] " + Resources.RemoteListDock_Processing + "...", inpProgressStart));

                    Stopwatch sw2 = new Stopwatch();
                    sw2.Restart();

                    cancellationToken.ThrowIfCancellationRequested();

                    // Versions 1.0 and 1.1 have separate layouts for 3P3W/3P3W2M and for other
                    // connection modes. Every other accepted version uses the 1.2 layout.
                    if (record.VerMajor == 1 && record.VerMinor == 0)
                    {
                        if (record.Conn == ConnMode._3P3W || record.Conn == ConnMode._3P3W2M)
                        {
                            seriesColl = LogFileReader.InpFormatV1_0_3P3W();
                        }
                        else
                        {
                            seriesColl = LogFileReader.InpFormatV1_0_3P4W();
                        }
                    }
                    else if (record.VerMajor == 1 && record.VerMinor == 1)
                    {
                        if (record.Conn == ConnMode._3P3W || record.Conn == ConnMode._3P3W2M)
                        {
                            seriesColl = LogFileReader.InpFormatV1_1_3P3W();
                        }
                        else
                        {
                            seriesColl = LogFileReader.InpFormatV1_1_3P4W();
                        }
                    }
                    else
                    {
                        seriesColl = LogFileReader.InpFormatV1_2();
                    }

                    try
                    {
                        // Only the .inp extraction gets the record's interval size; the .inh and
                        // .iih calls pass 0.
                        LogFileReader.ExtractFileData4(inpFiles[0], ServerDbPath, seriesColl, cancellationToken, record.IntervalSize, inpProgress);
                    }
                    catch (OperationCanceledException)
                    {
                        // Clean up database file on cancellation
                        if (File.Exists(ServerDbPath))
                        {
                            try { File.Delete(ServerDbPath); } catch (Exception) { }
                        }
                        throw;
                    }
                    sw2.Stop();

                    // The next kind starts where this slice ended.
                    currentProgressBase = inpProgressEnd;
                }

                // Process INH files
                if (inhFiles.Length != 0)
                {
                    // Starts after the .inp slice, or at 20 when there is no .inp file.
                    int inhProgressStart = currentProgressBase;
                    int inhProgressEnd = currentProgressBase + progressPerFileType;

                    // If no IIH file follows, end at 90
                    if (iihFiles.Length == 0)
                    {
                        // With no .iih step following, .inh is the last step and stretches to 90.
                        // For example, .inh alone runs 20–90.
                        inhProgressEnd = 90; // Last progress
                    }

                    var inhProgress = new Progress<int>(p =>
                    {
                        progress?.Report((null, -1, "[3/5] " + Resources.RemoteListDock_Processing + "...", inhProgressStart + (p * (inhProgressEnd - inhProgressStart) / 100)));
                    });

                    progress?.Report((null, -1, "[3/5] " + Resources.RemoteListDock_Processing + "...", inhProgressStart));

                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // .inh data is written into the same .tpr path using its own fixed format.
                        LogFileReader.ExtractFileData4(inhFiles[0], ServerDbPath, LogFileReader.InhFormat(), cancellationToken, 0, inhProgress);
                    }
                    catch (OperationCanceledException)
                    {
                        // Clean up database file on cancellation
                        if (File.Exists(ServerDbPath))
                        {
                            try { File.Delete(ServerDbPath); } catch (Exception) { }
                        }
                        throw;
                    }

                    // Hands the end point to the .iih step.
                    currentProgressBase = inhProgressEnd;
                }

                // Process IIH files
                if (iihFiles.Length != 0)
                {
                    // Always ends at 90, which absorbs integer rounding. With all three kinds it
                    // runs 66–90, a slice of 24 rather than 23.
                    int iihProgressStart = currentProgressBase;
                    int iihProgressEnd = 90; // Last File

                    var iihProgress = new Progress<int>(p =>
                    {
                        progress?.Report((null, -1, "[4/5] " + Resources.RemoteListDock_Processing + "...", iihProgressStart + (p * (iihProgressEnd - iihProgressStart) / 100)));
                    });
                    progress?.Report((null, -1, "[4/5] " + Resources.RemoteListDock_Processing + "...", iihProgressStart));

                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // .iih data is written into the same .tpr path using its own fixed format.
                        LogFileReader.ExtractFileData4(iihFiles[0], ServerDbPath, LogFileReader.IihFormat(), cancellationToken, 0, iihProgress);
                    }
                    catch (OperationCanceledException)
                    {
                        // Clean up database file on cancellation
                        if (File.Exists(ServerDbPath))
                        {
                            try { File.Delete(ServerDbPath); } catch (Exception) { }
                        }
                        throw;
                    }
                }
                // Stage 5 only reports completion; there is no further work.
                progress?.Report((null, -1, "[5/5] " + Resources.RemoteListDock_Processing + "...", 100));
            }
            catch (Exception e)
            {
                // Clean up database file on any error or cancellation
                if (File.Exists(ServerDbPath))
                {
                    // A failed delete is ignored so that the original error is still reported.
                    try { File.Delete(ServerDbPath); } catch (Exception) { }
                }
                // Cancellation goes back to the caller. Every other error becomes the returned
                // message, which includes the exception text.
                if (e is OperationCanceledException)
                    throw;
                else
                {
                    FileInfo fileInfo = new FileInfo(inpPath);
                    return fileInfo.Name + ": " + Resources.RemoteListDock_ErrorOccurredWhileImportingRecord + " - " + e.Message;
                }
            }

            // The only await in the method; everything before it runs synchronously on the
            // caller's thread, which is why callers wrap the call in Task.Run.
            await Task.Delay(500);
            return null;
        }


        /// <summary>
        /// Asks the device for the listing of the record's folder and downloads every listed file
        /// in chunks through comm.GetFile2. It then imports the downloaded copy of filePath with
        /// LogImport and removes the per-device temp folder. Returns (true, success text), or
        /// (false, LogImport's message) when the import fails. Cancellation surfaces as
        /// OperationCanceledException.
        /// </summary>
        public static async Task<(bool, string)> RecordTransfer(string filePath, uint chunkSize, IProgress<(string title, int value, string subtitle, int subvalue)> progress = null, CancellationToken cancellationToken = default)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            string path = Path.GetDirectoryName(filePath);
            string filename = Path.GetFileName(filePath);

            string parsedPath = path;

            progress?.Report((null, -1, Resources.RemoteListDock_PreparingTransfer + " : " + filename, 0));
            cancellationToken.ThrowIfCancellationRequested();
            // Each entry is a dictionary read through its "size" and "path" keys. A null result
            // means nothing is downloaded.
            var fileInfos = await Program.MainForm.comm.GetDir(parsedPath);

            progress?.Report((null, -1, Resources.RemoteListDock_CheckingFileList ?? "", 0));
            
            // fullsize is the byte total of all listed files and serves as the denominator for the
            // overall percentage; transfered holds bytes of completed files.
            int fullsize = 0;
            int transfered = 0;

            if (fileInfos != null)
            {
                foreach (Dictionary<string, string> fileInfo in fileInfos)
                {
                    int _size = Convert.ToInt32(fileInfo["size"]);
                    fullsize += _size;
                }
            }

            if (fileInfos != null)
            {
                foreach (Dictionary<string, string> fileInfo in fileInfos)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    uint _size = Convert.ToUInt32(fileInfo["size"]);
                    // Zero-length files are never requested.
                    if (_size > 0)
                    {
                        uint _pos = 0;
                        uint _remain = _size;

                        do
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Requests full chunks, then the remainder. For a 40000-byte file with
                            // 16384-byte chunks: 16384 at 0, 16384 at 16384, then 7232 at 32768,
                            // leaving 0. A remainder exactly equal to chunkSize goes through the
                            // else branch and ends the loop.
                            if (_remain < chunkSize)
                            {
                                // A chunk that returns false is requested again at the same
                                // offset; only cancellation breaks this retry loop.
                                while (!await Program.MainForm.comm.GetFile2(fileInfo["path"], _pos, _remain))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                }

                                _pos += _remain;
                                _remain -= _remain;
                            }
                            else
                            {
                                // Full-size chunk request, retried at the same offset until
                                // GetFile2 reports success.
                                while (!await Program.MainForm.comm.GetFile2(fileInfo["path"], _pos, chunkSize))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                }

                                _pos += chunkSize;
                                _remain -= chunkSize;
                            }

                            Trace.WriteLine($"transfered: {transfered} size: {_size} remain: {_remain}");

                            // Long arithmetic keeps the *100 from overflowing. For example, 40000
                            // bytes of finished files plus 10000 of a 20000-byte file, out of
                            // 60000, gives 50000*100/60000 = 83.
                            int percent = (int)(((transfered + ((long)_size - (long)_remain)) * 100) / fullsize);
                            progress?.Report((null, -1, $@"{Resources.RemoteListDock_TransferringRecord} : {transfered + (_size - _remain)}/{fullsize}", percent));
                        } while (_remain > 0);

                        // Adds the whole file once its last chunk has arrived.
                        transfered += (int)_size;
                    }
                }
            }

            stopwatch.Stop();

            cancellationToken.ThrowIfCancellationRequested();

            var root = Program.GetAppDataPath();
            _ = Directory.CreateDirectory(root + "\\transfer");

            // The per-device folder is named after the connected serial and is the folder deleted
            // afterwards.
            string tmp = root + "\\transfer\\" + Program.MainForm.comm._connectedDevSerial;
            _ = Directory.CreateDirectory(tmp);

            // The device path is mapped under the per-device folder with slashes turned into
            // backslashes. For example, "/LOG/S1/S1.inp" with serial X gives
            // root\transfer\X\LOG\S1\S1.inp.
            string srcfile = root + "\\transfer\\" + Program.MainForm.comm._connectedDevSerial + filePath.Replace("/", "\\");
            if (new FileInfo(srcfile).Exists)
            {
                progress?.Report((null, -1, Resources.RemoteListDock_ImportingRecord ?? "", 0));
                // Runs on the thread pool because LogImport does its work synchronously; it
                // reports into the same progress sink.
                string result = await Task.Run(() => LogImport(srcfile, progress, cancellationToken));
                // On a failed import the temp folder is removed before the message is returned.
                if (result != null)
                {
                    try
                    {
                        DirectoryInfo di2 = new DirectoryInfo(tmp);
                        di2.Delete(true);
                    }
                    catch { }

                    return (false, result);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Recursive delete of the per-device folder; failures are ignored and do not
                // change the result.
                DirectoryInfo di = new DirectoryInfo(tmp);
                di.Delete(true);
            }
            catch (Exception) { }

            return (true, Resources.RemoteListDock_Success);
        }

        /// <summary>
        /// Runs from the Import button. Device modes download, then import; "sd" imports straight
        /// from the disk. The file watcher is paused for the whole run and resumed in finally, even
        /// on cancellation or error. Errors are gathered and shown in one box after the wait form
        /// closes.
        /// </summary>
        private async void Import(object sender, EventArgs e)
        {
            // This first read serves only the empty-selection check; the work lambdas read the
            // checked items again.
            List<ListViewItem> selectedSnapItems = checkedListBoxSnap.CheckedItems.Cast<ListViewItem>().ToList();
            List<ListViewItem> selectedLogItems = checkedListBoxLog.CheckedItems.Cast<ListViewItem>().ToList();
            if (selectedSnapItems.Count + selectedLogItems.Count == 0)
            {
                MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
                return;
            }

            if (_mode == "usb" || _mode == "bt")
            {
                // USB moves 512 KiB per request (524288) and Bluetooth 16 KiB (16384).
                uint chunkSize = (uint)(_mode == "usb" ? 524288 : 16384);
                // Filled inside the wait-form lambda and read after it finishes.
                var errors = new List<string>();

                Program.MainForm.fileWatcher?.Pause();
                try
                {
                    await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                    {
                        // Rereads the checked items at the moment the work starts.
                        List<ListViewItem> checkedItems = checkedListBoxSnap.CheckedItems.Cast<ListViewItem>().ToList();
                        List<ListViewItem> checkedLogItems = checkedListBoxLog.CheckedItems.Cast<ListViewItem>().ToList();

                        // cnt_all is at least 1 whenever a loop body runs, so the percentage
                        // division below cannot be by zero.
                        int cnt_all = checkedItems.Count + checkedLogItems.Count;
                        int cnt_transfered = 0;

                        foreach (var fi in checkedItems)
                        {
                            string localPathName = fi.Tag as string;
                            string filename = Path.GetFileName(localPathName);

                            // The item Tag holds the device path of the snapshot.
                            progress.Report((null, -1, Resources.RemoteListDock_DownloadingFile + " : " + filename, 0));
                            await Program.MainForm.comm.GetSnapshot(localPathName, progress, cancellationToken);

                            var root = Program.GetAppDataPath();
                            string tmp = root + "\\transfer";
                            // Picks up every .BIF anywhere under the transfer folder, not only the
                            // one just downloaded.
                            string[] target_array = Directory.GetFiles(tmp, "*.BIF", SearchOption.AllDirectories);

                            foreach (var item in target_array)
                            {
                                string targetPathName = Path.ChangeExtension(item, ".BMP");
                                var targetBinFileInfo = new FileInfo(Path.ChangeExtension(item, ".BIN"));
                                var targetBmpFileInfo = new FileInfo(targetPathName);
                                var targetBifFileInfo = new FileInfo(item);

                                // A snapshot is imported only when its .BIN, .BMP and .BIF
                                // siblings all exist; an incomplete set is skipped silently.
                                if (targetBinFileInfo.Exists && targetBmpFileInfo.Exists && targetBifFileInfo.Exists)
                                {
                                    // The array order is .bin, .bmp, .bif, the same order the "sd"
                                    // path uses.
                                    await SnapshotListDock.ImportSanpshotSd(new object[] { targetBinFileInfo, targetBmpFileInfo, targetBifFileInfo }, progress, cancellationToken);
                                }
                            }

                            // Deletes only files, leaving the folders, so the next snapshot's scan
                            // starts from an empty set; delete errors are ignored.
                            try
                            {
                                if (Directory.Exists(tmp))
                                {
                                    string[] files = Directory.GetFiles(tmp, "*.*", SearchOption.AllDirectories);
                                    foreach (string file in files)
                                    {
                                        File.Delete(file);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // Unchecked items drop out of CheckedItems, so running Import again
                            // retries only what is still checked.
                            UncheckListItemByPath(checkedListBoxSnap, fi.Tag.ToString());

                            ++cnt_transfered;
                            // Overall count as a percentage. For example, 2 of 5 gives 40.
                            progress.Report(($@"{Resources.RemoteListDock_Importing} {cnt_transfered}/{cnt_all}", cnt_transfered * 100 / cnt_all, null, -1));
                        }

                        // A failed record stays checked and its message is collected; a successful
                        // one is unchecked.
                        foreach (var fi in checkedLogItems)
                        {
                            var tup = await RecordTransfer(fi.Tag.ToString(), chunkSize, progress, cancellationToken);
                            if (!tup.Item1)
                            {
                                errors.Add(tup.Item2);
                            }
                            else
                            {
                                UncheckListItemByPath(checkedListBoxLog, fi.Tag.ToString());
                            }

                            ++cnt_transfered;
                            progress.Report(($@"{Resources.RemoteListDock_Importing} {cnt_transfered}/{cnt_all}", cnt_transfered * 100 / cnt_all, null, -1));
                        }

                    }, Resources.RemoteListDock_Importing, true, true);
                    // 에러가 있으면 리스트 출력
                    if (errors.Count > 0)
                    {
                        string errorMsg = string.Join(Environment.NewLine, errors);
                        MessageBox.Show(Program.MainForm,
                            Resources.RemoteListDock_ImportCompletedWithErrors + ":\n\n" + errorMsg,
                            Resources.RemoteListDock_ImportResult,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                finally
                {
                    // Always resumes the watcher paused above.
                    Program.MainForm.fileWatcher?.Resume();
                }
            }
            // Only reached in "sd" mode, since the modes exclude each other.
            if (_mode == "sd")
            {
                var errors = new List<string>();

                Program.MainForm.fileWatcher?.Pause();
                try
                {
                    await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                    {
                        List<ListViewItem> checkedItems = checkedListBoxSnap.CheckedItems.Cast<ListViewItem>().ToList();
                        List<ListViewItem> checkedLogItems = checkedListBoxLog.CheckedItems.Cast<ListViewItem>().ToList();

                        int cnt_all = checkedItems.Count + checkedLogItems.Count;
                        int cnt_transfered = 0;

                        foreach (var fi in checkedItems)
                        {
                            // Tag is the full .bif path found by the drive scan; the .bin and .bmp
                            // must sit beside it with the same base name.
                            var pathname = fi.Tag.ToString();

                            string binPath = Path.ChangeExtension(pathname, ".bin");
                            string bmpPath = Path.ChangeExtension(pathname, ".bmp");

                            var binFileInfo = new FileInfo(binPath);
                            var bmpFileInfo = new FileInfo(bmpPath);
                            var bifFileInfo = new FileInfo(pathname);

                            // A missing sibling is logged as an error and counted. No progress
                            // report is sent for it, so the next item's report catches up.
                            if (!binFileInfo.Exists || !bmpFileInfo.Exists || !bifFileInfo.Exists)
                            {
                                errors.Add(Path.GetFileName(pathname) + ": " + Resources.SnapshotListDock_button1_Click_Some_files_could_not_be_found_);
                                ++cnt_transfered;
                                continue;
                            }

                            await SnapshotListDock.ImportSanpshotSd(new object[] { binFileInfo, bmpFileInfo, bifFileInfo }, progress, cancellationToken);

                            UncheckListItemByPath(checkedListBoxSnap, fi.Tag.ToString());

                            ++cnt_transfered;
                            progress.Report(($@"{Resources.RemoteListDock_Importing} {cnt_transfered}/{cnt_all}", cnt_transfered * 100 / cnt_all, null, -1));
                        }

                        foreach (var fi in checkedLogItems)
                        {
                            // The SD .inp is imported in place, so its companion files are read
                            // from its own folder.
                            string result = await Task.Run(() => LogImport(fi.Tag.ToString(), progress, cancellationToken));
                            if (result != null)
                            {
                                errors.Add(result);
                            }
                            else
                            {
                                UncheckListItemByPath(checkedListBoxLog, fi.Tag.ToString());
                            }

                            ++cnt_transfered;
                            progress.Report(($@"{Resources.RemoteListDock_Importing} {cnt_transfered}/{cnt_all}", cnt_transfered * 100 / cnt_all, null, -1));
                        }
                    }, Resources.RemoteListDock_Importing, true, true);

                    if (errors.Count > 0)
                    {
                        string errorMsg = string.Join(Environment.NewLine, errors);
                        MessageBox.Show(Program.MainForm,
                            Resources.RemoteListDock_ImportCompletedWithErrors + ":\n\n" + errorMsg,
                            Resources.RemoteListDock_ImportResult,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                finally
                {
                    Program.MainForm.fileWatcher?.Resume();
                }
            }
        }

        /// <summary>
        /// Designer-wired Load handler with no body.
        /// </summary>
        private void RemoteListDock_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the list, then scans each ready removable drive. A drive counts only if
        /// DALNELOR\PQA\LOG and DALLENO\PQA\LOG both exist. Each subfolder of the second that holds
        /// &lt;name&gt;\&lt;name&gt;.inp adds one item whose Tag is the full path. Returns false
        /// only when no removable drive is ready; a drive with no records still returns true.
        /// </summary>
        public async Task<(bool, string)> GetLogFileListSdTask(BindingList<ListViewItem> logFiles, IProgress<(string title, int value, string subtitle, int subvalue)> progress = null, CancellationToken cancellationToken = default)
        {
            logFiles.Clear();

            progress?.Report((Resources.RemoteListDock_SearchingRemovableDisk, 0, "", 0));
            Trace.WriteLine("Searching for removable disk...");

            // The query is deferred, so each Count() and the foreach below enumerate the drives
            // again.
            IEnumerable<DriveInfo> drives = from drive in DriveInfo.GetDrives()
                                            where drive.IsReady && drive.DriveType == DriveType.Removable
                                            select drive;

            progress?.Report((Resources.RemoteListDock_SearchingRemovableDisk, 20, "", 100));

            Trace.WriteLine($"Found {drives.Count()} removable disks");

            if (drives.Count() == 0)
            {
                Trace.WriteLine(Resources.NoRemovableDiskFound);
                progress?.Report((Resources.RemoteListDock_SearchingRemovableDisk, 100, "", 100));
                return (false, Resources.NoRemovableDiskFound);
            }

            foreach (DriveInfo drive in drives)
            {
                Trace.WriteLine("Checking removable disk: " + drive.Name + "");
                // Each drive is scanned on the thread pool; a return inside the lambda skips only
                // this drive.
                await Task.Run(() =>
                {
                    progress?.Report((Resources.RemoteListDock_SearchingRecordDirectory, 20, "", 0));

                    Trace.WriteLine("Searching for DALNELOR path: " + drive.Name + "DALNELOR\\PQA\\LOG");

                    var dirInfo = new DirectoryInfo(drive.Name + "DALNELOR\\PQA\\LOG");
                    // Both DALNELOR\PQA\LOG and DALLENO\PQA\LOG must exist on a drive. If either is
                    // missing, the drive is skipped.
                    if (dirInfo.Exists == false)
                    {
                        Trace.WriteLine($"Path does not exist");
                        return;
                    }

                    progress?.Report((Resources.RemoteListDock_SearchingRecordData, 30, "", 50));
                    Trace.WriteLine("Searching for DALLENO path: " + drive.Name + "DALLENO\\PQA\\LOG");

                    dirInfo = new DirectoryInfo(drive.Name + "DALLENO\\PQA\\LOG");
                    if (dirInfo.Exists == false)
                    {
                        Trace.WriteLine($"Path does not exist");
                        return;
                    }

                    foreach (var dir in dirInfo.GetDirectories())
                    {
                        // For a subfolder "S1" the expected file is ...\LOG\S1\S1.inp.
                        string str = dirInfo.FullName + "\\" + dir.Name + "\\" + dir.Name + ".inp";
                        Trace.WriteLine($"Checking file: " + str);
                        var fi = new FileInfo(str);
                        if (fi.Exists)
                        {
                            var item = new ListViewItem()
                            {
                                Text = Path.GetFileName(fi.FullName),
                                Tag = fi.FullName
                            };
                            // The bound list is changed on the UI thread, so the list box is updated there.
                            Invoke(new Action(() => logFiles.Add(item)));
                            Trace.WriteLine(@"Found INP file: " + (dirInfo.FullName + "\\" + dir.Name + "\\" + dir.Name + ".inp"));
                        }
                    }

                    // A failure here is only traced and does not stop the listing.
                    try
                    {
                        Trace.WriteLine($"Attempting to create version file for legacy system: " + drive.Name);
                        CreateVersionFileForLegacySystem(drive.Name);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine($"Error creating version file: {e}");
                    }

                    progress?.Report((Resources.RemoteListDock_SearchingRecordData, 50, "", 100));
                    // Counts items from all drives scanned so far, because the list is cumulative.
                    Trace.WriteLine($"Found {logFiles.Count} log files");
                    foreach (var c in logFiles)
                    {
                        FileInfo fi = new FileInfo(c.Tag as string);
                        Trace.WriteLine($@"Added log file: {fi.FullName}");
                    }
                });
            }

            return (true, Resources.RemoteListDock_Success);
        }

        /// <summary>
        /// Clears the collection and adds one item per .bif file found at the top level of
        /// DALNELOR\PQA\SNAPSHOT on each ready removable drive. Tag holds the full .bif path that
        /// the "sd" import expects. Drives without the folder are skipped.
        /// </summary>
        public async Task GetSnapshotFileListSdTask(ICollection<ListViewItem> logFiles, IProgress<(string title, int value, string subtitle, int subvalue)> progress = null, CancellationToken cancellationToken = default)
        {
            logFiles.Clear();
            progress?.Report((Resources.RemoteListDock_SearchingSnapshotFiles, 50, "", 0));

            foreach (DriveInfo drive in from drive in DriveInfo.GetDrives()
                                        where drive.IsReady && drive.DriveType == DriveType.Removable
                                        select drive)
            {
                Trace.WriteLine("Checking drive: " + drive.Name + "");
                Console.WriteLine(drive.Name);
                var dirInfo = new DirectoryInfo(drive.Name + "DALNELOR\\PQA\\SNAPSHOT");
                Trace.WriteLine("Checking DALNELOR path: " + dirInfo.FullName);

                if (dirInfo.Exists == false)
                {
                    Trace.WriteLine("Directory not found: " + dirInfo.FullName);
                    continue;
                }

                Trace.WriteLine("Directory exists: " + dirInfo.FullName);
                string[] files = Directory.GetFiles(dirInfo.FullName, "*.bif");
                Trace.WriteLine($"Found {files.Length} BIF files");

                foreach (var file in files)
                {
                    if (file.Length > 0)
                    {
                        logFiles.Add(new ListViewItem()
                        {
                            Text = Path.GetFileName(file),
                            Tag = file
                        });
                        Trace.WriteLine($"Added file: " + file);
                    }
                }
            }
            Trace.WriteLine($"Found {logFiles.Count} snapshot files");
            progress?.Report((Resources.RemoteListDock_SearchingSnapshotFiles, 100, "", 100));

            // The only await in the method; all scanning above runs synchronously.
            await Task.Delay(10);
        }

        /// <summary>
        /// Writes DALNELOR\VERSION only when it is absent, so an existing file is never
        /// overwritten. The data comes from the first subfolder of DALLENO\PQA\LOG that holds
        /// &lt;name&gt;\&lt;name&gt;.bif. The file has four CRLF-separated lines: a fixed tag, then
        /// the snapshot's serial, firmware version and hardware version. If no such .bif exists,
        /// nothing is written. The caller checks the LOG folder exists first, because
        /// GetDirectories needs it.
        /// </summary>
        private static void CreateVersionFileForLegacySystem(string directoryName)
        {
            // Compose logDir. Directories with log files, BIF files.
            DirectoryInfo logDir = new DirectoryInfo(directoryName + "DALLENO\\PQA\\LOG");

            // Already a VERSION file existing.
            var versionFileInfo = new FileInfo(directoryName + "DALNELOR\\VERSION");

            if (versionFileInfo.Exists == false)
            {
                foreach (var dir in logDir.GetDirectories())
                {
                    FileInfo fi = new FileInfo(logDir.FullName + "\\" + dir.Name + "\\" + dir.Name + ".bif");

                    if (fi.Exists)
                    {
                        SnapshotData bif = Snapshot.ReadSnapshotBif(fi.FullName);

                        string fwString = "DALNELOR560" + "\r\n" +
                            bif.SerialNo.ToString() + "\r\n" +
                            bif.FwVersion + "\r\n" +
                            bif.HwVersion.ToString();

                        File.WriteAllText(versionFileInfo.FullName, fwString);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the lists once the dock is visible. The device modes first drop a connection on
        /// the other transport, then search for a device inside a wait form. "sd" lists records,
        /// then snapshots, from removable drives and traces what was found.
        /// </summary>
        private async void RemoteListDock_Shown(object sender, EventArgs e)
        {
            if (_mode == "bt")
            {
                // A USB link is closed before the Bluetooth search. Clearing the lists raises
                // ListChanged, so the bound boxes empty at once.
                if (Program.MainForm.comm.State == CommState.UsbConnected)
                {
                    Program.MainForm.comm.Disconnect();
                    Program.MainForm.comm.RecordList.Clear();
                    Program.MainForm.comm.SnapshotList.Clear();
                    Program.MainForm.comm.State = CommState.NotConnected;
                }

                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    if (!await Program.MainForm.comm.FindDeviceAsyncBT(progress, cancellationToken))
                    {
                        MessageBox.Show(Resources.DeviceNotFoundOrConnectionFailed);
                    }
                }, Resources.RemoteListDock_SearchingForDevice, false, false);
            }
            else if (_mode == "usb")
            {
                // The mirror case: a Bluetooth link is closed before the USB search.
                if (Program.MainForm.comm.State == CommState.BluetoothConnected)
                {
                    Program.MainForm.comm.Disconnect();
                    Program.MainForm.comm.RecordList.Clear();
                    Program.MainForm.comm.SnapshotList.Clear();
                    Program.MainForm.comm.State = CommState.NotConnected;
                }

                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    if (!await Program.MainForm.comm.FindDeviceAsync(progress, cancellationToken))
                    {
                        MessageBox.Show(Resources.DeviceNotFoundOrConnectionFailed);
                    }
                }, Resources.RemoteListDock_SearchingForDevice, false, false);
            }
            else if (_mode == "sd")
            {
                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    // Log Files
                    var (status, msg) = await GetLogFileListSdTask(Program.MainForm.comm.RecordListSd, progress, cancellationToken);
                    // With no removable drive, the message is shown and the snapshot scan is
                    // skipped.
                    if (!status)
                    {
                        MessageBox.Show(msg);
                        return;
                    }

                    // Snapshot Files
                    await GetSnapshotFileListSdTask(Program.MainForm.comm.SnapshotListSd, progress, cancellationToken);
                    await Task.Delay(1000, cancellationToken);
                }, Resources.RemoteListDock_SearchingForDevice, false, false);

                foreach (var log in Program.MainForm.comm.RecordListSd)
                {
                    FileInfo fi = new FileInfo(log.Tag as string);
                    Debug.WriteLine($@"SD, Log File: {fi.FullName}");
                }

                foreach (var snap in Program.MainForm.comm.SnapshotListSd)
                {
                    FileInfo fi = new FileInfo(snap.Tag as string);
                    Debug.WriteLine($@"SD, SNAPSHOT File: {fi.FullName}");
                }
            }
        }

        // Helper function
        static string FormatFileSize(long bytes)
        {
            // Divides by 1024 until the value is under 1024 or GB is reached, then prints at most
            // one decimal. For example, 500 gives "500 B", 1536 gives "1.5 KB" and 1048576 gives
            // "1 MB". Larger sizes stay in GB, so 5 TB prints as "5120 GB".
            string[] sizes = { "B", "KB", "MB", "GB" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return $"{len:0.#} {sizes[order]}";
        }
    }
}
