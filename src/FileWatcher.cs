/*
 * Keeps the log and snapshot list docks in step with files on disk. Two FileSystemWatchers watch,
 * under the configured data path, the LOG tree for .tpr names and the SNAPSHOT tree for .bif
 * names. Each event sets a per-kind flag and restarts a one-shot 500 ms timer, so a burst of
 * events leads to a single refresh. When the timer fires, UpdateFileLists moves to the UI thread
 * and refreshes only the docks whose flag is set. Pause stops the refresh and remembers pending
 * changes, and Resume replays them at once.
 */
using System;
using System.IO;
using PQA_PC;
using System.Diagnostics;
using System.Timers;

namespace PQA_PC
{
    public class FileWatcher
    {
        /// <summary>
        /// Rebuilt by Restart and disposed by Restart and Dispose.
        /// </summary>
        private FileSystemWatcher logWatcher;
        private FileSystemWatcher snapshotWatcher;
        /// <summary>
        /// One-shot timer whose Elapsed handler runs on a thread-pool thread, which is why
        /// UpdateFileLists checks InvokeRequired.
        /// </summary>
        private System.Timers.Timer debounceTimer;
        private const int DEBOUNCE_INTERVAL = 500;
        /// <summary>
        /// Pending-refresh flags, set by watcher events and cleared by UpdateFileLists just before
        /// each refresh.
        /// </summary>
        private bool logFileChanged = false;
        private bool snapshotFileChanged = false;
        
        private bool isPaused = false;
        /// <summary>
        /// Changes seen while paused, replayed by Resume.
        /// </summary>
        private bool logChangedWhilePaused = false;
        private bool snapshotChangedWhilePaused = false;

        public FileWatcher()
        {
            InitializeWatchers();
            InitializeDebounceTimer();
        }

        private void InitializeWatchers()
        {
            // The LOG and SNAPSHOT folders must already exist under this path, because the
            // FileSystemWatcher constructor throws for a missing directory.
            string dataPath = Program.Settings["main"]["DataPath"].GetString();
            Trace.WriteLine("Initializing file watcher: " + dataPath);

            // Log 파일 watcher 초기화
            string logPath = Path.Combine(dataPath, "LOG");
            Trace.WriteLine("Setting log path: " + logPath);
            logWatcher = new FileSystemWatcher(logPath);
            logWatcher.IncludeSubdirectories = true;
            // Only name changes are reported (create, delete and rename, in subfolders too);
            // rewriting a file's contents under the same name does not trigger a refresh.
            logWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
            logWatcher.Filter = "*.tpr";
            
            logWatcher.Changed += OnLogFileChanged;
            logWatcher.Created += OnLogFileChanged;
            logWatcher.Deleted += OnLogFileChanged;
            logWatcher.Renamed += OnLogFileRenamed;
            logWatcher.EnableRaisingEvents = true;
            Trace.WriteLine("Log file watching enabled");

            // Snapshot 파일 watcher 초기화
            string snapshotPath = Path.Combine(dataPath, "SNAPSHOT");
            Trace.WriteLine("Setting snapshot path: " + snapshotPath);
            snapshotWatcher = new FileSystemWatcher(snapshotPath);
            snapshotWatcher.IncludeSubdirectories = true;
            snapshotWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
            snapshotWatcher.Filter = "*.bif";
            
            snapshotWatcher.Changed += OnSnapshotFileChanged;
            snapshotWatcher.Created += OnSnapshotFileChanged;
            snapshotWatcher.Deleted += OnSnapshotFileChanged;
            snapshotWatcher.Renamed += OnSnapshotFileRenamed;
            snapshotWatcher.EnableRaisingEvents = true;
            Trace.WriteLine("Snapshot file watching enabled");
        }

        /// <summary>
        /// Rebuilds both watchers from the current DataPath setting; pending flags and the timer
        /// are kept.
        /// </summary>
        public void Restart()
        {
            logWatcher?.Dispose();
            snapshotWatcher?.Dispose();
            InitializeWatchers();
        }

        private void InitializeDebounceTimer()
        {
            Trace.WriteLine("Starting debounce timer initialization");
            // The first tick, 500 ms after construction, finds both flags false and only writes
            // trace lines.
            debounceTimer = new System.Timers.Timer(DEBOUNCE_INTERVAL);
            debounceTimer.Elapsed += (s, e) =>
            {
                Trace.WriteLine("Starting debounce timer tick event processing");
                debounceTimer.Stop();
                UpdateFileLists();
            };
            // AutoReset false makes each Start fire once, so the handlers' Stop-then-Start pair
            // restarts the countdown.
            debounceTimer.AutoReset = false;
            debounceTimer.Enabled = true;
        }

        private void OnLogFileChanged(object sender, FileSystemEventArgs e)
        {
            Trace.WriteLine("Log file change detected: " + e.FullPath);
            // While paused, the change is only recorded for Resume and the timer stays stopped.
            if (isPaused)
            {
                logChangedWhilePaused = true;
                return;
            }
            
            logFileChanged = true;
            // Restarting pushes the refresh 500 ms past the latest event; events at 0, 200 and 400
            // ms give one refresh at about 900 ms.
            debounceTimer.Stop();
            debounceTimer.Start();
        }

        private void OnLogFileRenamed(object sender, RenamedEventArgs e)
        {
            Trace.WriteLine("Log file rename detected: " + e.FullPath);
            if (isPaused)
            {
                logChangedWhilePaused = true;
                return;
            }
            
            logFileChanged = true;
            debounceTimer.Stop();
            debounceTimer.Start();
        }

        private void OnSnapshotFileChanged(object sender, FileSystemEventArgs e)
        {
            Trace.WriteLine("Snapshot file change detected: " + e.FullPath);
            if (isPaused)
            {
                snapshotChangedWhilePaused = true;
                return;
            }
            
            snapshotFileChanged = true;
            debounceTimer.Stop();
            debounceTimer.Start();
        }

        private void OnSnapshotFileRenamed(object sender, RenamedEventArgs e)
        {
            Trace.WriteLine("Snapshot file rename detected: " + e.FullPath);
            if (isPaused)
            {
                snapshotChangedWhilePaused = true;
                return;
            }
            
            snapshotFileChanged = true;
            debounceTimer.Stop();
            debounceTimer.Start();
        }

        private void UpdateFileLists()
        {
            Trace.WriteLine("Starting file list update");
            // InvokeRequired is false both on the UI thread and when MainForm is null; in the null
            // case the flags are still cleared, with no dock to refresh.
            if (Program.MainForm?.InvokeRequired ?? false)
            {
                // Invoke blocks the timer thread until the UI thread has refreshed. Each flag is
                // cleared just before its refresh.
                Program.MainForm?.Invoke(new Action(() => {
                    if (logFileChanged)
                    {
                        logFileChanged = false;
                        Trace.WriteLine("Refreshing log list");
                        Program.MainForm?.LogListDock?.RefreshLocalList();
                    }
                    if (snapshotFileChanged)
                    {
                        snapshotFileChanged = false;
                        Trace.WriteLine("Refreshing snapshot list");
                        Program.MainForm?.SnapshotListDock?.RefreshLocalList();
                    }
                }));
            }
            else
            {
                // Direct path used when already on the UI thread, such as a Resume called from
                // that thread.
                if (logFileChanged)
                {
                    logFileChanged = false;
                    Trace.WriteLine("Refreshing log list");
                    Program.MainForm?.LogListDock?.RefreshLocalList();
                }
                if (snapshotFileChanged)
                {
                    snapshotFileChanged = false;
                    Trace.WriteLine("Refreshing snapshot list");
                    Program.MainForm?.SnapshotListDock?.RefreshLocalList();
                }
            }
            Trace.WriteLine("File list update completed");
        }

        public void Pause()
        {
            Trace.WriteLine("FileWatcher paused");
            isPaused = true;
            // Stopping the timer keeps a pending refresh from running while paused.
            debounceTimer.Stop();  // 타이머도 일시정지
            // Changes still awaiting the debounced refresh carry over to the refresh on Resume.
            logChangedWhilePaused = logFileChanged;
            snapshotChangedWhilePaused = snapshotFileChanged;
        }

        public void Resume()
        {
            Trace.WriteLine("FileWatcher resumed");
            isPaused = false;
            
            // The refresh runs right away on the calling thread, without the debounce delay; with
            // nothing recorded, Resume only clears isPaused.
            if (logChangedWhilePaused || snapshotChangedWhilePaused)
            {
                // 일시정지 상태에서 변경이 있었다면 즉시 업데이트 수행
                logFileChanged = logChangedWhilePaused;
                snapshotFileChanged = snapshotChangedWhilePaused;
                logChangedWhilePaused = false;
                snapshotChangedWhilePaused = false;
                UpdateFileLists();
            }
        }

        /// <summary>
        /// Releases both watchers and the timer, ending further change notifications and refreshes.
        /// </summary>
        public void Dispose()
        {
            logWatcher?.Dispose();
            snapshotWatcher?.Dispose();
            debounceTimer?.Dispose();
        }
    }
}
