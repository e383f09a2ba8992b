/*
 * Shows PQA log records from two sources in a dockable panel: record folders on removable drives,
 * in a checked list imported through RemoteListDock.LogImport, and local .tpr files, in a plain
 * list opened as RecordDock and SnapshotDock documents. Both lists are shared BindingLists on
 * Program.MainForm.comm that the scan methods clear and refill, and BindData resets the bound
 * controls on every change, marshalling to the UI thread when needed. Load scans before binding
 * and before opening any reserved path. Toolbar and context-menu actions work on the selected
 * local item; import, rename and .tpr delete rescan the local folders afterwards.
 */
using PQA_PC.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Image = System.Drawing.Image;
using Path = System.IO.Path;

namespace PQA_PC;

/// <summary>
///     LogListDock Class
/// </summary>
public class LogListDock : DockContent
{
    /// <summary>
    /// Path handed to the constructor, opened once the lists are bound; an empty string means there
    /// is nothing to open.
    /// </summary>
    private string _reservOpen;
    /// <summary>
    /// Menu on the local list offering rename, delete, chart and snapshot for the row under the
    /// cursor.
    /// </summary>
    private ContextMenuStrip _contextMenuStripLocal;

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="LogListDock" /> class.
    /// </summary>
    /// <param name="path">path</param>
    /// <param name="local">local</param>
    /// <param name="sd">sd</param>
    public LogListDock(string path = "", bool local = true, bool sd = true)
    {
        // InitializeComponent must run first because the layout step reparents the controls it
        // creates. The firmware updater check is made only for docks that show the local list.
        InitializeComponent();
        SetupInitialLayout(local, sd);
        CloseButton = false;
        _reservOpen = path;

        SetupSdCardToolStrip();
        SetupLocalToolStrip();
        SetupContextMenu();

        if (local) CheckAndStartFirmwareUpdater();
    }

    /// <summary>
    /// When exactly one flag is set, that list and its toolstrip move straight onto the dock and
    /// the split container is hidden; with both set or neither set, the split view with both lists
    /// stays. Example: local=true, sd=false gives the local-only layout.
    /// </summary>
    private void SetupInitialLayout(bool local, bool sd)
    {
        if (local && !sd)
        {
            ConfigureLocalOnlyLayout();
            return;
        }

        if (sd && !local) ConfigureSdOnlyLayout();
    }

    private void ConfigureLocalOnlyLayout()
    {
        listBoxLogLocal.Parent = this;
        listBoxLogLocal.Dock = DockStyle.Fill;
        toolStrip2.Parent = this;
        // Bringing the Fill-docked list to the front makes it dock last, so it takes only the
        // space the toolstrip leaves instead of sliding under it.
        listBoxLogLocal.BringToFront();
        splitContainer1.Visible = false;
    }

    private void ConfigureSdOnlyLayout()
    {
        checkedListBoxLogFile.Parent = this;
        checkedListBoxLogFile.Dock = DockStyle.Fill;
        toolStrip1.Parent = this;
        checkedListBoxLogFile.BringToFront();
        splitContainer1.Visible = false;
    }

    private void SetupSdCardToolStrip()
    {
        helper.AddToolStripLabel(toolStrip1, Resources.LogListDock_LogListDock_SD_Card, 120);
        helper.AddToolStripButton(toolStrip1, Resources.LogListDock_LogListDock_Refresh, RefreshSdCardList);
        helper.AddToolStripButton(toolStrip1, Resources.LogListDock_LogListDock_Browse___, BrowseFiles);
        helper.AddToolStripButton(toolStrip1, "Import", ImportLog);
    }

    /// <summary>
    /// Imports every checked SD record one after another inside a WaitForm, unchecking each one
    /// once its import finishes and reporting an overall percentage. It then rescans the local
    /// folders so the new records appear.
    /// </summary>
    private async void ImportLog(object sender, EventArgs args)
    {
        // An empty selection stops here with a message, before any progress window opens.
        if (checkedListBoxLogFile.CheckedItems.Cast<ListViewItem>().ToList().Count == 0)
        {
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
            return;
        }

        await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
        {
            // Checked items are read again inside the callback; the division below runs only
            // inside the loop, where the count is at least one.
            var fileInfos = checkedListBoxLogFile.CheckedItems.Cast<ListViewItem>().ToList();
            var cnt_all = fileInfos.Count;
            var cnt_transfered = 0;

            foreach (var fi in fileInfos)
            {
                // Each import is awaited before the next one starts, so imports never overlap; the
                // cancellation token is handed on to LogImport.
                await Task.Run(() => RemoteListDock.LogImport(fi.Tag.ToString(), progress, cancellationToken));
                helper.UncheckListItemByPath(checkedListBoxLogFile, fi.Tag.ToString());

                cnt_transfered++;
                // Integer division rounds down: after the first of three files the bar shows 1 *
                // 100 / 3 = 33, and the last file always gives 100.
                progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, cnt_transfered, cnt_all),
                    cnt_transfered * 100 / cnt_all, null, -1));
            }
        }, "Importing...", true);

        RefreshLocalList();
    }

    private void SetupLocalToolStrip()
    {
        helper.AddToolStripLabel(toolStrip2, Resources.LogListDock_LogListDock_Copy_on_PC, 120);
        helper.AddToolStripButton(toolStrip2, Resources.LogListDock_LogListDock_Load, LoadLocalFile);
        helper.AddToolStripButton(toolStrip2, Resources.LogListDock_Rename, RenameLocalFile);
        helper.AddToolStripButton(toolStrip2, Resources.LogListDock_LogListDock_Delete, DeleteLocalFile);
        // The folder glyph gets an emoji-capable font so it renders as an icon on the narrow
        // button.
        helper.AddToolStripButton(toolStrip2, "📂",
            OpenLogFolder, 30, new Font("Segoe UI Emoji", 9, FontStyle.Regular));
        helper.AddToolStripButton(toolStrip2, Resources.LogListDock_LogListDock_다른_이름으로_저장, SaveAsLocalFile);
    }

    private void SetupContextMenu()
    {
        _contextMenuStripLocal = new ContextMenuStrip();
        _contextMenuStripLocal.Items.Add(Resources.LogListDock_Rename, null, RenameLocalFile);
        _contextMenuStripLocal.Items.Add(Resources.LogListDock_LogListDock_Delete, null, DeleteLocalFile);
        _contextMenuStripLocal.Items.Add(new ToolStripSeparator());
        _contextMenuStripLocal.Items.Add(Resources.LogListDock_Chart, null, ChartMenuItem_Click);
        _contextMenuStripLocal.Items.Add(Resources.IconMenu_ViewSnapshot, null, ViewSnapshotMenuItem_Click);
        // The Opening handler runs before the items are shown, so the menu actions act on the row
        // that was right-clicked.
        _contextMenuStripLocal.Opening += ContextMenuStripLocal_Opening;

        listBoxLogLocal.ContextMenuStrip = _contextMenuStripLocal;
    }

    private void ContextMenuStripLocal_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // A right-click does not move the ListBox selection by itself, so the row under the cursor
        // is selected here; over empty space the earlier selection is kept and the menu acts on
        // that.
        var pos = listBoxLogLocal.PointToClient(Cursor.Position);
        var idx = listBoxLogLocal.IndexFromPoint(pos);
        if (idx >= 0) listBoxLogLocal.SelectedIndex = idx;

        // With no selection at all the menu is cancelled, so its handlers can rely on there being
        // a selected item.
        if (listBoxLogLocal.SelectedItem == null) e.Cancel = true;
    }

    /// <summary>
    /// Opens the selected record as a chart document; a record whose RecordData has no snapshot is
    /// refused with a message.
    /// </summary>
    private void ChartMenuItem_Click(object sender, EventArgs e)
    {
        var filePath = (listBoxLogLocal.SelectedItem as ListViewItem)?.Tag as string;
        if (string.IsNullOrEmpty(filePath)) return;

        var recordData = new RecordData(filePath);
        if (recordData.RecSnapshot == null)
        {
            MessageBox.Show("Not found BIF file.");
            return;
        }

        var recordDockView = new RecordDock(recordData);
        recordDockView.Show(Program.MainForm.dockPanel1, DockState.Document);
        // Only the reference on the main form is replaced; a RecordDock opened earlier is not
        // closed here.
        Program.MainForm.RecordDock = recordDockView;
    }

    /// <summary>
    /// Same flow as ChartMenuItem_Click, but opens a SnapshotDock and stores it on the main form.
    /// </summary>
    private void ViewSnapshotMenuItem_Click(object sender, EventArgs e)
    {
        var filePath = (listBoxLogLocal.SelectedItem as ListViewItem)?.Tag as string;
        if (string.IsNullOrEmpty(filePath)) return;

        var recordData = new RecordData(filePath);

        if (recordData.RecSnapshot == null)
        {
            MessageBox.Show("Not found BIF file.");
            return;
        }

        var snapshotDock = new SnapshotDock(recordData);
        snapshotDock.Show(Program.MainForm.dockPanel1, DockState.Document);
        Program.MainForm.SnapshotDock = snapshotDock;
    }


    /// <summary>
    ///     GetLogFileListSd
    /// </summary>
    /// <param name="logFiles">logFiles</param>
    public static void GetLogFileListSd(BindingList<ListViewItem> logFiles)
    {
        // Refills Program.MainForm.comm.RecordListSd directly. The list is cleared first, so a
        // rescan replaces the earlier results instead of adding to them.
        Program.MainForm.comm.RecordListSd.Clear();
        // Drives that are not ready, such as an empty card reader, are skipped before any path is
        // built.
        var driveList = DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType == DriveType.Removable);

        foreach (var drive in driveList)
        {
            // DriveInfo.Name ends with a separator, for example "E:\", so the path becomes
            // E:\DALNELOR\PQA\LOG.
            var di = new DirectoryInfo($@"{drive.Name}DALNELOR\PQA\LOG");
            if (di.Exists)
            {
                foreach (var directory in di.GetDirectories())
                {
                    // A record counts only when its folder holds a file named after the folder:
                    // R001\R001.inp is listed with the text "R001.inp" and the full path as Tag.
                    // Folders without such a file are skipped.
                    var fi = new FileInfo($@"{di.FullName}\{directory.Name}\{directory.Name}.inp");
                    if (fi.Exists)
                    {
                        Program.MainForm.comm.RecordListSd.Add(new ListViewItem
                        {
                            Text = Path.GetFileName(fi.FullName),
                            Tag = fi.FullName
                        });
                    }
                }

                // The DALLENO tree is scanned only on drives that also have DALNELOR\PQA\LOG,
                // since this check sits inside that branch.
                di = new DirectoryInfo($@"{drive.Name}DALLENO\PQA\LOG");
                if (di.Exists)
                {
                    foreach (var directory in di.GetDirectories())
                    {
                        var fi = new FileInfo($@"{di.FullName}\{directory.Name}\{directory.Name}.inp");
                        if (fi.Exists)
                        {
                            Program.MainForm.comm.RecordListSd.Add(new ListViewItem
                            {
                                Text = Path.GetFileName(fi.FullName),
                                Tag = fi.FullName
                            });
                        }
                    }

                    // Any failure while writing the version file is ignored so that the listing of
                    // the other drives continues.
                    try
                    {
                        CreateVersionFileForLegacySystem(drive.Name);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }


    /// <summary>
    ///     GetLogFileListLocal
    /// </summary>
    /// <param name="logFiles">logFiles</param>
    public static void GetLogFileListLocal(BindingList<ListViewItem> logFiles)
    {
        // Rebuilds RecordListLocal from the *.tpr files that sit directly inside two folders.
        // TekonPQA\LOG under the common application data folder is scanned first; subfolders are
        // not searched.
        Program.MainForm.comm.RecordListLocal.Clear();
        var di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                   @"\TekonPQA\LOG");
        if (di.Exists)
        {
            var files = Directory.GetFiles(di.FullName, "*.tpr");
            foreach (var file in files)
            {
                Program.MainForm.comm.RecordListLocal.Add(new ListViewItem
                {
                    Text = Path.GetFileName(file),
                    Tag = file
                });
                Trace.WriteLine("Added :" + Path.GetFileName(file));
            }
        }

        // The second folder comes from the main/DataPath setting. Its entries are appended after
        // the first folder's without de-duplication, so a file reachable through both paths is
        // listed twice.
        di = new DirectoryInfo(Path.Combine(Program.Settings["main"]["DataPath"].ToString(), @"LOG"));

        if (di.Exists)
        {
            var files = Directory.GetFiles(di.FullName, "*.tpr");
            foreach (var file in files)
            {
                Program.MainForm.comm.RecordListLocal.Add(new ListViewItem
                {
                    Text = Path.GetFileName(file),
                    Tag = file
                });
                Trace.WriteLine("Added :" + Path.GetFileName(file));
            }
        }
    }

    /// <summary>
    ///     FileOpen
    /// </summary>
    /// <param name="filePath">filePath</param>
    public async void FileOpen(string filePath)
    {
        // Opens a path by its extension, compared case-insensitively. An .inp file is imported
        // like an SD record, with 0/1 and 1/1 progress steps; anything else is opened through
        // LoadFromLocal. Unlike ImportLog, no local rescan follows the import.
        var fi = new FileInfo(filePath);
        switch (fi.Extension.ToLower())
        {
            case ".inp":
            {
                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 0, 1), 0, null,
                        -1));

                    await Task.Run(() => RemoteListDock.LogImport(filePath, progress, cancellationToken));
                    helper.UncheckListItemByPath(checkedListBoxLogFile, filePath);

                    progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 1, 1), 100, null,
                        -1));
                }, "Importing...", true);
                break;
            }
            default:
                LoadFromLocal(filePath);
                break;
        }
    }


    /// <summary>
    ///     LoadFromLocal
    /// </summary>
    /// <param name="filePath">filePath</param>
    /// <param name="isHide">isHide</param>
    /// <param name="isBlank">isBlank</param>
    /// <returns>RecordDock</returns>
    public RecordDock LoadFromLocal(string filePath, bool isHide = false, bool isBlank = false)
    {
        // An empty path means the currently selected local item; with nothing selected the method
        // shows a message and returns null.
        if (string.IsNullOrEmpty(filePath))
        {
            if (listBoxLogLocal != null && listBoxLogLocal.SelectedItem == null)
            {
                MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
                return null;
            }

            filePath = (listBoxLogLocal.SelectedItem as ListViewItem).Tag.ToString();
        }

        // RecordData is built on the calling thread; only the dock calls below are marshalled.
        var recordData = new RecordData(filePath);
        if (recordData.RecSnapshot == null)
        {
            MessageBox.Show("Not found BIF file.");
            return null;
        }

        var recordDock = new RecordDock(recordData, isBlank);

        // Invoke runs the call on the UI thread, so callers on worker threads can use this method;
        // on the UI thread it runs directly.
        if (isHide)
            Invoke(new MethodInvoker(() =>
            {
                recordDock.Show(Program.MainForm.dockPanel1, DockState.Document);
            }));
        else
            Invoke(new MethodInvoker(() =>
            {
                recordDock.Show(Program.MainForm.dockPanel1, DockState.Document);
            }));

        // Every load that reaches this point also opens a SnapshotDock and collapses the list
        // docks on the left.
        if (recordData.RecSnapshot != null)
        {
            var snapshotDock = new SnapshotDock(recordData);
            Invoke(new MethodInvoker(() => { snapshotDock.Show(Program.MainForm.dockPanel1, DockState.Document); }));
            Invoke(new MethodInvoker(() => { Program.MainForm.ListDockToLeftHide(); }));
        }

        // Returns the new dock so callers can keep working with it; null marks a failed load.
        return recordDock;
    }

    /// <summary>
    ///     LoadFromLocal
    /// </summary>
    /// <param name="isHide">isHide</param>
    /// <param name="isBlank">isBlank</param>
    /// <returns>Record Dock</returns>
    public RecordDock LoadFromLocal(bool isHide = false, bool isBlank = false)
    {
        // Passing an empty path makes the main overload use the current selection.
        return LoadFromLocal("", isHide, isBlank);
    }

    /// <summary>
    /// Each list is wrapped in a BindingSource, and every ListChanged triggers
    /// ResetBindings(false), which redraws the values without rebuilding the schema. Clear and each
    /// Add in the scan methods raise ListChanged, so a rescan shows up as it happens.
    /// </summary>
    private void BindData(BindingList<ListViewItem> recordListLocal, BindingList<ListViewItem> recordListSd)
    {
        var bindingSourceLocal = new BindingSource();
        bindingSourceLocal.DataSource = recordListLocal;

        listBoxLogLocal.DataSource = bindingSourceLocal;
        listBoxLogLocal.DisplayMember = "Text";
        if (recordListLocal != null)
            recordListLocal.ListChanged += (s, e2) =>
            {
                // 다른 스레드에서 호출되면 Invoke 처리
                if (listBoxLogLocal.InvokeRequired)
                {
                    listBoxLogLocal.Invoke(new Action(() =>
                    {
                        bindingSourceLocal.ResetBindings(false);
                    }));
                }
                else
                {
                    bindingSourceLocal.ResetBindings(false);
                }
            };

        var bindingSourceSd = new BindingSource();
        // The SD source binds comm.RecordListSd while the handler below goes on recordListSd; Load
        // passes that same list, so both refer to one object.
        bindingSourceSd.DataSource = Program.MainForm.comm.RecordListSd;

        checkedListBoxLogFile.DataSource = bindingSourceSd;
        checkedListBoxLogFile.DisplayMember = "Text";
        if (recordListSd != null)
            recordListSd.ListChanged += (s, e2) =>
            {
                // 다른 스레드에서 호출되면 Invoke 처리
                if (checkedListBoxLogFile.InvokeRequired)
                {
                    checkedListBoxLogFile.Invoke(new Action(() =>
                    {
                        bindingSourceSd.ResetBindings(false);
                    }));
                }
                else
                {
                    bindingSourceSd.ResetBindings(false);
                }
            };
    }

    private void LogListDock_Load(object sender, EventArgs e)
    {
        // Both lists must be filled before binding; a reserved path is opened only after that.
        // Binding is queued until the dock panel has laid the dock out: at Load its pane still has a
        // provisional height, and Mono's ListBox scrolls past an item selected in a list shorter than
        // one row (with a single record, to an item that does not exist).
        GetLogFileListSd(Program.MainForm.comm.RecordListSd);
        GetLogFileListLocal(Program.MainForm.comm.RecordListLocal);

        BeginInvoke(new Action(() =>
        {
            BindData(Program.MainForm.comm.RecordListLocal, Program.MainForm.comm.RecordListSd);

            if (_reservOpen == "")
                return;

            LoadFromLocal(_reservOpen);
            // Cleared after use so that the reserved path is opened only once.
            _reservOpen = "";
        }));
    }

    private void listBoxLogFile_MouseDoubleClick(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Uses the row under the pointer rather than the selection, so a double-click on empty space
    /// (index -1) does nothing. The path is then dispatched by extension exactly as in FileOpen.
    /// </summary>
    private async void listBoxLogLocal_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        var idx = listBoxLogLocal.IndexFromPoint(e.Location);
        if (idx == -1) return;

        var filePath = (listBoxLogLocal.Items[idx] as ListViewItem).Tag as string;
        var fi = new FileInfo(filePath);
        switch (fi.Extension.ToLower())
        {
            case ".inp":
            {
                await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
                {
                    progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 0, 1), 0, null,
                        -1));

                    await Task.Run(() => RemoteListDock.LogImport(filePath, progress, cancellationToken));
                    helper.UncheckListItemByPath(checkedListBoxLogFile, filePath);

                    progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 1, 1), 100, null,
                        -1));
                }, "Importing...", true);
                break;
            }
            default:
                LoadFromLocal(filePath);
                break;
        }
    }

    /// <summary>
    /// Rescans the drives; the bound checked list updates through ListChanged.
    /// </summary>
    private void RefreshSdCardList(object sender, EventArgs args)
    {
        GetLogFileListSd(Program.MainForm.comm.RecordListSd);
    }

    /// <summary>
    /// Imports one .inp file chosen in a file dialog; if the same path is listed and checked on the
    /// SD side, it is unchecked afterwards.
    /// </summary>
    private async void BrowseFiles(object sender, EventArgs args)
    {
        var openFileDialog1 = new OpenFileDialog
        {
            Filter = Resources.LogListDock_BrowseFiles_inp_files____inp____inp,
            FilterIndex = 1,
            RestoreDirectory = true
        };

        if (openFileDialog1.ShowDialog() == DialogResult.OK)
        {
            await WaitForm.ShowAsync(Program.MainForm, async (progress, cancellationToken) =>
            {
                progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 0, 1), 0, null, -1));


                await Task.Run(() => RemoteListDock.LogImport(openFileDialog1.FileName, progress, cancellationToken));
                helper.UncheckListItemByPath(checkedListBoxLogFile, openFileDialog1.FileName);

                progress.Report((string.Format("{0} {1}/{2}", Resources.LogListDock_Importing, 1, 1), 100, null, -1));
            }, "Importing...", true);
        }
    }

    /// <summary>
    /// Routes the selected item through FileOpen, so the extension decides between import and load.
    /// </summary>
    private void LoadLocalFile(object sender, EventArgs args)
    {
        if (listBoxLogLocal?.SelectedItem == null)
        {
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
            return;
        }

        var filePath = (listBoxLogLocal.SelectedItem as ListViewItem).Tag as string;
        FileOpen(filePath);
    }

    /// <summary>
    /// The user edits the name without its extension and the old extension is appended: "rec1.tpr"
    /// renamed to "rec2" becomes rec2.tpr in the same folder.
    /// </summary>
    private void RenameLocalFile(object sender, EventArgs args)
    {
        if (listBoxLogLocal.SelectedItem == null)
        {
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
            return;
        }

        // The list is rescanned after a rename; MoveTo throws if the target name already
        // exists or is not valid.
        var fi = new FileInfo((listBoxLogLocal.SelectedItem as ListViewItem).Tag as string);

        var renameDialog = new Form { Width = 260, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, Text = Resources.LogListDock_RenameFile, StartPosition = FormStartPosition.CenterParent };
        var inputBox = new TextBox { Left = 20, Top = 10, Width = 200, Text = Path.GetFileNameWithoutExtension(fi.Name) };
        var okButton = new Button { Text = Resources.UserSettings_OK, Left = 20, Width = 90, Top = 50, DialogResult = DialogResult.OK };
        var cancelButton = new Button { Text = Resources.LogListDock_CancelButton, Left = 130, Width = 90, Top = 50, DialogResult = DialogResult.Cancel };

        renameDialog.Controls.AddRange([inputBox, okButton, cancelButton]);
        // AcceptButton and CancelButton let Enter and Esc close the dialog with the matching
        // result.
        renameDialog.AcceptButton = okButton;
        renameDialog.CancelButton = cancelButton;

        if (renameDialog.ShowDialog() == DialogResult.OK)
        {
            var newFileName = Path.Combine(fi.DirectoryName, inputBox.Text + fi.Extension);
            try
            {
                fi.MoveTo(newFileName);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The rescan runs even when the move failed, which keeps the list in step with the
            // folder either way.
            RefreshLocalList();
        }
    }

    /// <summary>
    /// A .tpr entry is a single file. Any other extension is treated as part of a record folder,
    /// and the folder containing the file is deleted with all its contents.
    /// </summary>
    private void DeleteLocalFile(object sender, EventArgs args)
    {
        if (listBoxLogLocal?.SelectedItem == null)
        {
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
            return;
        }

        var fi = new FileInfo((listBoxLogLocal.SelectedItem as ListViewItem).Tag as string);
        switch (fi.Extension.ToLower())
        {
            case ".tpr":
                DeleteTprFile(fi);
                break;
            default:
                DeleteRecordFolder(fi);
                break;
        }
    }

    /// <summary>
    /// Deletes the file after a Yes answer and rescans the local list.
    /// </summary>
    private void DeleteTprFile(FileInfo fi)
    {
        if (MessageBox.Show(Resources.LogListDock_button3_Click_Are_you_sure_you_want_to_delete_, "",
            MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            fi.Delete();
            RefreshLocalList();
        }
    }

    /// <summary>
    /// Requires the file to exist and a Yes answer, then removes its parent directory recursively;
    /// no rescan follows here.
    /// </summary>
    private void DeleteRecordFolder(FileInfo fi)
    {
        if (fi.Exists)
            if (MessageBox.Show(Resources.LogListDock_button3_Click_Are_you_sure_you_want_to_delete_, "",
                MessageBoxButtons.YesNo) == DialogResult.Yes)
                fi.Directory?.Delete(true);
    }

    /// <summary>
    ///     RefreshLocalList
    /// </summary>
    public void RefreshLocalList()
    {
        // Rescans both local folders; the bound list refreshes through ListChanged.
        GetLogFileListLocal(Program.MainForm.comm.RecordListLocal);
    }

    /// <summary>
    ///     SaveAsLocalFile
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="args">Args</param>
    private void SaveAsLocalFile(object sender, EventArgs args)
    {
        if (listBoxLogLocal?.SelectedItem == null)
        {
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
            return;
        }

        var fi = new FileInfo((listBoxLogLocal.SelectedItem as ListViewItem).Tag as string);
        // Only .tpr entries can be saved elsewhere; other extensions fall through with no action.
        switch (fi.Extension.ToLower())
        {
            case ".tpr":
                // FilterIndex is 1-based, so 2 preselects the second filter pair of the resource
                // string.
                var newSaveFileDialog = new SaveFileDialog
                {
                    FileName = fi.Name,
                    Filter = Resources.LogListDock_SaveAsLocalFile_tpr_files____tpr____tpr,
                    FilterIndex = 2,
                    Title = Resources.LogListDock_SaveAsLocalFile_Save_as_Record,
                    RestoreDirectory = true
                };

                // The dialog asks before overwriting by default, so CopyTo may then overwrite the
                // target; the source file stays in place.
                if (newSaveFileDialog.ShowDialog() == DialogResult.OK) fi.CopyTo(newSaveFileDialog.FileName, true);
                break;
        }
    }

    /// <summary>
    /// Writes a VERSION file under DALNELOR on the drive when none exists, taking the serial
    /// number, firmware version and hardware version from the first DALLENO record folder that
    /// holds a &lt;name&gt;.bif snapshot. Lines are separated by carriage returns only. Nothing is
    /// written when no record has a .bif file, and an existing VERSION file is never replaced.
    /// </summary>
    private static void CreateVersionFileForLegacySystem(string directoryName)
    {
        var di = new DirectoryInfo(directoryName + @"DALLENO\PQA\LOG");
        var fvi = new FileInfo(directoryName + @"DALNELOR\VERSION");

        if (!fvi.Exists)
            foreach (var directory in di.GetDirectories())
            {
                var fi = new FileInfo($@"{di.FullName}\{directory.Name}\{directory.Name}.bif");
                if (fi.Exists)
                {
                    var snapshot = Snapshot.ReadSnapshotBif(fi.FullName);
                    string text = "DALNELOR560\r" + snapshot.SerialNo + "\r" + snapshot.FwVersion + "\r" +
                                  snapshot.HwVersion;

                    File.WriteAllText(fvi.FullName, text);
                    return;
                }
            }
    }

    /// <summary>
    /// Launches the firmware update downloader from the entry assembly's folder at most once per
    /// process. The static flag is set before the launch, so a failed start is not retried. Launch
    /// errors are written to the console and ignored.
    /// </summary>
    private void CheckAndStartFirmwareUpdater()
    {
        if (!Program.FwUpdateCheck)
        {
            Program.FwUpdateCheck = true;
            try
            {
                Process.Start(Path.Combine(new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName,
                    "DALNELOR FW Update Downloder.exe"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>
    ///     로그 폴더 열기 - 탐색기로 LOG 폴더를 엽니다
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="args">Args</param>
    private void OpenLogFolder(object sender, EventArgs args)
    {
        // Opens only the DataPath LOG folder in Explorer, not the common application data folder
        // that is also scanned.
        var logFolderPath = Path.Combine(Program.Settings["main"]["DataPath"].ToString(), @"LOG");
        if (Directory.Exists(logFolderPath))
        {
            Process.Start("explorer.exe", logFolderPath);
        }
        else
        {
            // A missing folder reuses the no-selection message.
            MessageBox.Show(Resources.LogListDock_button1_Click_No_items_selected_);
        }
    }

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">Disposing</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(LogListDock));
        splitContainer1 = new SplitContainer();
        checkedListBoxLogFile = new CheckedListBox();
        toolStrip1 = new ToolStrip();
        listBoxLogLocal = new ListBox();
        toolStrip2 = new ToolStrip();
        ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
        splitContainer1.Panel1.SuspendLayout();
        splitContainer1.Panel2.SuspendLayout();
        splitContainer1.SuspendLayout();
        SuspendLayout();
        // 
        // splitContainer1
        // 
        resources.ApplyResources(splitContainer1, "splitContainer1");
        splitContainer1.Name = "splitContainer1";
        // 
        // splitContainer1.Panel1
        // 
        splitContainer1.Panel1.Controls.Add(checkedListBoxLogFile);
        splitContainer1.Panel1.Controls.Add(toolStrip1);
        // 
        // splitContainer1.Panel2
        // 
        splitContainer1.Panel2.Controls.Add(listBoxLogLocal);
        splitContainer1.Panel2.Controls.Add(toolStrip2);
        // 
        // toolStrip1
        // 
        resources.ApplyResources(toolStrip1, "toolStrip1");
        toolStrip1.Name = "toolStrip1";
        // 
        // checkedListBoxLogFile
        // 
        checkedListBoxLogFile.CheckOnClick = true;
        checkedListBoxLogFile.Dock = DockStyle.Fill;
        checkedListBoxLogFile.FormattingEnabled = true;
        checkedListBoxLogFile.Location = new Point(0, 0);
        checkedListBoxLogFile.Name = "checkedListBoxLogFile";
        checkedListBoxLogFile.Size = new Size(150, 150);
        checkedListBoxLogFile.TabIndex = 0;
        checkedListBoxLogFile.MouseDoubleClick += listBoxLogFile_MouseDoubleClick;
        // 
        // toolStrip2
        // 
        resources.ApplyResources(toolStrip2, "toolStrip2");
        toolStrip2.Name = "toolStrip2";
        // 
        // listBoxLogLocal
        // 
        resources.ApplyResources(listBoxLogLocal, "listBoxLogLocal");
        listBoxLogLocal.FormattingEnabled = true;
        listBoxLogLocal.Name = "listBoxLogLocal";
        listBoxLogLocal.MouseDoubleClick += listBoxLogLocal_MouseDoubleClick;
        // 
        // LogListDock
        // 
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(splitContainer1);
        Name = "LogListDock";
        Load += LogListDock_Load;
        splitContainer1.Panel1.ResumeLayout(false);
        splitContainer1.Panel1.PerformLayout();
        splitContainer1.Panel2.ResumeLayout(false);
        splitContainer1.Panel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
        splitContainer1.ResumeLayout(false);
        ResumeLayout(false);
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer1;
    /// <summary>
    /// SD record list; each item is a ListViewItem with the .inp path in Tag, and CheckOnClick
    /// makes a single click toggle the check.
    /// </summary>
    private System.Windows.Forms.CheckedListBox checkedListBoxLogFile;
    /// <summary>
    /// Local record list; its items carry the full .tpr path in Tag.
    /// </summary>
    private System.Windows.Forms.ListBox listBoxLogLocal;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStrip toolStrip2;
}
