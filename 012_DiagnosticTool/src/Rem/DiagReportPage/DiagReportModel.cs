/*
 * Collects diagnostic data from the machine into one zip package and also starts and stops a
 * persistent trace session. A single shared model owns twelve collection tasks. Each task copies
 * or exports one kind of data, such as system information, registry keys, event logs, a DirectX
 * report or several application log folders. Each task records its status and output path through
 * a shared base class, which raises property-change notifications and updates a per-task data
 * point. Collect resets every task, runs the non-excluded ones in parallel, then hands the same
 * task array to the package task. The package task adds every result, the trace directory, a
 * manifest, the debug log and a packing list to the archive. StartLogging and StopLogging control
 * the trace session separately, and SettingsChanged marks when the trace object must be rebuilt
 * before the next start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CISHelper = Rem.BusinessLogic.CISHelper;
using Common = Rem.Common;
using GalretiaLogger = Logging.IncidentLog;
using PersistentCDFTracing = Rem.BusinessLogic.PersistentCDFTracing;
using ReceiverInfo = Rem.BusinessLogic.ReceiverInfo;
using ReceiverTraceCategory = Rem.BusinessLogic.ReceiverTraceCategory;
using RemUtility = Rem.BusinessLogic.RemUtility;
using InsightDataPoint = Rem.InsightService.DataPointCollection;
using StaticMethods = Rem.Common.StaticMethods;
using ZipLib = LorleVio.Zip.ZipLib;
using Microsoft.Win32;

namespace Rem.DiagReportPage
{
    #region Data Model
    /// <summary>
    /// The constructor is private, so the static field is the only instance, and PackageTask
    /// reaches this instance's task array through Instance. State here is changed by Collect,
    /// Discard, SettingsChanged and the two logging methods.
    /// </summary>
    class DiagReportModel
    {
        /// <summary>
        /// Eager static initializer. The constructor runs when the type is first touched, and that
        /// is when every task registers its data point in the shared list and when configuration is
        /// first read.
        /// </summary>
        private static readonly DiagReportModel mInstance = new DiagReportModel();
        /// <summary>
        /// Holds the zip path returned by the last Collect. Discard sets it back to null, so it is
        /// null again after StartLogging or a new Collect begins.
        /// </summary>
        private string mUploadPackageFilePath;
        /// <summary>
        /// Set by SettingsChanged and consumed by StartLogging. StartLogging rebuilds CDFTracing
        /// with the current level and size, then clears this flag, so a rebuild happens at most
        /// once per settings change.
        /// </summary>
        private bool mTraceSettingChanged;
        /// <summary>
        /// The order here is the order in which Collect launches the tasks and the order in which
        /// PackageTask adds their results to the archive.
        /// </summary>
        private DataCollectionTask[] mDataCollectionTasks;
        /// <summary>
        /// Becomes true at the first Collect, and nothing in this class sets it back to false.
        /// After that, SettingsChanged no longer refreshes the event log exclusion, but Discard
        /// still does.
        /// </summary>
        private bool mIsCollectionStarted;
        /// <summary>
        /// Data point for the trace session, registered once in the constructor. StartLogging
        /// starts it, and StopLogging either finishes it or marks it with an error.
        /// </summary>
        private InsightDataPoint mCdfDataPointSummary;
        /// <summary>
        /// Typed references to the same objects stored in the array. The two event log references
        /// are the ones UpdateTaskStatusFromSettings toggles between NOT_STARTED and EXCLUDED.
        /// </summary>
        private SystemInfoCollectionTask mSystemInfoCollectionTask;
        private RegistryInfoCollectionTask mRegistryInfoCollectionTask;
        private SystemLogCollectionTask mSystemLogCollectionTask;
        private ApplicationLogCollectionTask mApplicationLogCollectionTask;
        private DxDiagCollectionTask mDxDiagCollectionTask;
        private AlwaysOnLogsCollectionTask mAlwaysOnLogsCollectionTask;
        private InstallLogsCollectionTask mInstallLogsCollectionTask;
        private PackageTask mPackageTask;

        /// <summary>
        /// Readonly references assigned only inside the array initializer below. Code in this class
        /// reaches these tasks only through mDataCollectionTasks.
        /// </summary>
        private readonly AutoUpdateCollectionTask autoUpdateCollectionTask;
        private readonly SelfServiceCollectionTask selfServiceCollectionTask;
        private readonly AuthManagerCollectionTask authManagerCollectionTask;
        private readonly ReceiverCollectionTask receiverCollectionTask;
        private readonly BrowserLogCollectionTask browserLogCollectionTask;

        private DiagReportModel()
        {
            // An assignment expression yields the assigned object, so each field and its array
            // element are the same instance, and a Status change made through one is seen through
            // the other. Each task constructor sets Name, which registers that task's data point,
            // so the shared list receives them in this order.
            mDataCollectionTasks = new DataCollectionTask[] 
            {
                mSystemInfoCollectionTask = new SystemInfoCollectionTask(),
                mRegistryInfoCollectionTask = new RegistryInfoCollectionTask(),
                mSystemLogCollectionTask = new SystemLogCollectionTask(),
                mApplicationLogCollectionTask = new ApplicationLogCollectionTask(),
                mDxDiagCollectionTask = new DxDiagCollectionTask(),
                mAlwaysOnLogsCollectionTask = new AlwaysOnLogsCollectionTask(),
                mInstallLogsCollectionTask = new InstallLogsCollectionTask(),
                autoUpdateCollectionTask = new AutoUpdateCollectionTask(),
                selfServiceCollectionTask = new SelfServiceCollectionTask(),
                authManagerCollectionTask = new AuthManagerCollectionTask(),
                receiverCollectionTask = new ReceiverCollectionTask(),
                browserLogCollectionTask = new BrowserLogCollectionTask()
            };

            // The package task is not in the array. Discard resets it separately, and Collect runs
            // it only after the parallel loop has finished.
            mPackageTask = new PackageTask();
            // Builds the initial trace object from the configured path, level and maximum size.
            // StartLogging replaces it only when a settings change has been flagged.
            CDFTracing = new PersistentCDFTracing(Common.StaticMethods.PersistentCDFTracePath, Common.StaticMethods.RemConfig.CdfTraceLogLevel,
                Common.StaticMethods.RemConfig.CdfTraceMaxLogSize);
            this.mCdfDataPointSummary = new InsightDataPoint("CDF Tracing", false);
            // Registered after all the task data points, so it follows them in the shared list.
            Common.StaticMethods.DataPointCollectionList.Add(this.mCdfDataPointSummary);
            this.mTraceSettingChanged = false;
        }

        internal static DiagReportModel Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// StopLogging sets this to true whether or not the stop succeeded. No code in this class
        /// sets it to false.
        /// </summary>
        internal bool OutstandingTraceExists { get; private set; }

        /// <summary>
        /// Converts the verbosity string into a trace level and stores it in the shared
        /// configuration. The new level takes effect only when StartLogging next rebuilds
        /// CDFTracing; calling this does not touch a running session.
        /// </summary>
        internal void SettingsChanged(string verbosityLevel)
        {
            // Before the first Collect, a settings change immediately re-evaluates which event log
            // tasks are excluded. After that, the re-evaluation waits for the next Discard.
            if (!mIsCollectionStarted)
            {
                UpdateTaskStatusFromSettings();
            }
            Common.StaticMethods.RemConfig.CdfTraceLogLevel = Common.StaticMethods.ConvertStringToTraceLevel(verbosityLevel);
            mTraceSettingChanged = true;
        }

        /// <summary>
        /// Only moves a task between NOT_STARTED and EXCLUDED, and leaves IN_PROGRESS, COMPLETED,
        /// FAILED and NOT_FOUND untouched. For example, with SystemEventLog false, a NOT_STARTED
        /// system log task becomes EXCLUDED. If the flag later turns true, the EXCLUDED task
        /// returns to NOT_STARTED.
        /// </summary>
        private void UpdateTaskStatusFromSettings()
        {
            if (mSystemLogCollectionTask != null)
            {
                if (mSystemLogCollectionTask.Status == DataCollectionStatus.NOT_STARTED && !Common.StaticMethods.RemConfig.SystemEventLog)
                    mSystemLogCollectionTask.Status = DataCollectionStatus.EXCLUDED;
                else if (mSystemLogCollectionTask.Status == DataCollectionStatus.EXCLUDED && Common.StaticMethods.RemConfig.SystemEventLog)
                    mSystemLogCollectionTask.Status = DataCollectionStatus.NOT_STARTED;
            }

            if (mApplicationLogCollectionTask != null)
            {
                if (mApplicationLogCollectionTask.Status == DataCollectionStatus.NOT_STARTED && !Common.StaticMethods.RemConfig.ApplicationEventLog)
                    mApplicationLogCollectionTask.Status = DataCollectionStatus.EXCLUDED;
                else if (mApplicationLogCollectionTask.Status == DataCollectionStatus.EXCLUDED && Common.StaticMethods.RemConfig.ApplicationEventLog)
                    mApplicationLogCollectionTask.Status = DataCollectionStatus.NOT_STARTED;
            }
        }

        /// <summary>
        /// Returned as the interface so callers can observe Status and FilePath changes of the
        /// archive step without reaching CreateArchive.
        /// </summary>
        internal IDataCollectionTask GetPackageTask()
        {
            return mPackageTask;
        }

        /// <summary>
        /// Returns null when the trace file does not exist on disk. The fallback name is used only
        /// if CDFTracing is null; otherwise the trace object supplies the path.
        /// </summary>
        internal FileInfo GetTraceFileInfo()
        {
            string tracePath;

            if (CDFTracing != null)
            {
                tracePath = CDFTracing.TraceFilePath;
            }
            else
            {
                tracePath = Path.Combine(StaticMethods.PersistentCDFTracePath, "RcvrLogs.etl");
            }

            if (File.Exists(tracePath))
                return new FileInfo(tracePath);
            else
                return null;
        }

        /// <summary>
        /// Starts the trace session. It first calls Discard, so any previously collected package
        /// state and task results are cleared. If settings changed, it then builds a new trace
        /// object so the new level and size apply. Categories come from the configured module
        /// string. A false result marks the summary data point with an error and is returned to the
        /// caller.
        /// </summary>
        internal bool StartLogging()
        {
            mCdfDataPointSummary.Start("");
            Discard();
            bool result = true;

            if (mTraceSettingChanged)
            {
                mTraceSettingChanged = false;
                CDFTracing = new PersistentCDFTracing(StaticMethods.PersistentCDFTracePath,
                    StaticMethods.RemConfig.CdfTraceLogLevel,
                    StaticMethods.RemConfig.CdfTraceMaxLogSize);
            }

            if (result)
            {
                ReceiverTraceCategory groups = PersistentCDFTracing.GetTraceCategoryFromString(Common.StaticMethods.RemConfig.CdfTraceModules);
                result = CDFTracing.Start(groups);
                // A half-second pause runs after Start returns and before the result is reported.
                Thread.Sleep(500);
            }

            if (!result)
            {
                mCdfDataPointSummary.SetError("Error information can be found in log file.");
            }
            return result;
        }

        /// <summary>
        /// Stops the trace session. If CDFTracing is null, the result stays true. On success, a
        /// non-administrator run deletes the collector executable and its config, then finishes the
        /// data point. A deletion exception is logged and recorded as an error, but the return
        /// value stays true.
        /// </summary>
        internal bool StopLogging()
        {
            GalretiaLogger.AddInfo("StopLogging", "Stop trace collection");
            bool result = true;

            if (CDFTracing != null)
            {
                result = CDFTracing.Stop();
            }

            if (result)
            {
                try
                {
                    // File.Delete does not throw for a missing file. A missing directory or a
                    // locked file does throw, and that lands in the catch below.
                    if (!LorleVio.GalretiaUtils.IsAdministrator())
                    {
                        File.Delete(Common.StaticMethods.CdfCollectorExePath);
                        File.Delete(Common.StaticMethods.CdfCollectorExeConfigPath);
                    }
                    // Finish is inside the try after the deletions, so a deletion failure replaces
                    // the finish with an error message on the data point.
                    mCdfDataPointSummary.Finish();
                }
                catch (Exception ex)
                {
                    mCdfDataPointSummary.SetError("Exception while deleting the file.");
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }
            else
            {
                mCdfDataPointSummary.SetError("Error information can be found in log file.");
            }
            // Set on every path, including a failed stop, so callers reading this cannot tell
            // success from failure through it.
            OutstandingTraceExists = true;
            return result;
        }

        /// <summary>
        /// Resets every task and the package task to NOT_STARTED with no output path, then
        /// re-applies the event log exclusion. Files already on disk are not deleted; only the
        /// references to them are dropped. A task already at NOT_STARTED raises no event, because
        /// the Status setter ignores unchanged values.
        /// </summary>
        internal void Discard()
        {
            mUploadPackageFilePath = null;
            foreach (DataCollectionTask task in mDataCollectionTasks)
            {
                task.Status = DataCollectionStatus.NOT_STARTED;
                task.FilePath = null;
            }
            mPackageTask.Status = DataCollectionStatus.NOT_STARTED;
            mPackageTask.FilePath = null;
            // Must run after the loop. The loop has just moved every task, including excluded
            // ones, to NOT_STARTED, and this call moves disabled event log tasks back to EXCLUDED,
            // which resets their data points.
            UpdateTaskStatusFromSettings();
        }

        /// <summary>
        /// Runs one full collection. It marks collection as started, clears previous results,
        /// resets shared settings, runs every non-excluded task in parallel into the collection
        /// folder, then builds the archive. Every task's Collect here catches its own exceptions
        /// and records FAILED, so one failing task does not stop the rest. CreateArchive rethrows
        /// on failure, so the exception leaves this method and the stored path stays null.
        /// </summary>
        internal string Collect()
        {
            mIsCollectionStarted = true;
            Discard();
            Common.StaticMethods.ResetSettings();

            // Tasks run concurrently on thread-pool threads, so their PropertyChanged events are
            // raised on those threads. ForEach returns only when every task has finished, so the
            // archive step sees final statuses.
            Parallel.ForEach(mDataCollectionTasks, (task) =>
            {
                if (task.Status != DataCollectionStatus.EXCLUDED)
                {
                    task.Collect(Common.StaticMethods.RemDataCollectionPath);
                }
            });

            // The returned path is whatever CreateArchive stored in FilePath, which is set only
            // after the zip is closed.
            mPackageTask.CreateArchive();
            mUploadPackageFilePath = mPackageTask.FilePath;
            return mUploadPackageFilePath;
        }

        #region Private Class
        /// <summary>
        /// Base for the tasks in the collection array. Each subclass fills FilePath during Collect,
        /// and PackageTask later passes the archive to Archive to add that output.
        /// </summary>
        private abstract class DataCollectionTask : DataCollectionTaskBase
        {
            protected DataCollectionTask()
            {
                Status = DataCollectionStatus.NOT_STARTED;
            }

            /// <summary>
            /// Implementations set IN_PROGRESS first, then COMPLETED, FAILED or NOT_FOUND, and set
            /// FilePath to what Archive should add. Some implementations write under theTempFolder,
            /// while others write to fixed collection paths.
            /// </summary>
            internal abstract void Collect(string theTempFolder);

            /// <summary>
            /// Default behavior adds the single output file at the archive root. Overrides either
            /// place the file under a named folder or add a whole directory. A null FilePath, after
            /// a failure or when nothing was found, adds nothing.
            /// </summary>
            internal virtual void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Holds the name, status and output path of a task and ties status changes to its data
        /// point. IN_PROGRESS starts the data point, COMPLETED finishes it and EXCLUDED resets it.
        /// Other states leave the data point as it is; failures record their message separately
        /// through SetError.
        /// </summary>
        private class DataCollectionTaskBase : IDataCollectionTask, System.ComponentModel.INotifyPropertyChanged
        {
            private string mName;
            private InsightDataPoint dataPointSummary;
            private DataCollectionStatus mStatus;
            private string mFilePath;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public string Name
            {
                get { return mName; }
                // Each set creates and registers a new data point, so setting Name twice leaves
                // two entries in the shared list. Subclasses set it in their constructor.
                // DataPointSummary is null until then, and the Status setter dereferences it for
                // three of the states.
                protected set
                {
                    mName = value;
                    this.dataPointSummary = new InsightDataPoint(this.mName, false);
                    Common.StaticMethods.DataPointCollectionList.Add(this.dataPointSummary);
                }
            }

            public InsightDataPoint DataPointSummary
            {
                get { return this.dataPointSummary; }
            }

            public DataCollectionStatus Status
            {
                get
                {
                    return mStatus;
                }
                set
                {
                    // Assigning the current value does nothing. This prevents duplicate
                    // notifications and duplicate Start or Finish calls, for example when Discard
                    // sets NOT_STARTED on a task that is already NOT_STARTED.
                    if (mStatus != value)
                    {
                        mStatus = value;
                        // The event is raised before the data point is updated, so a handler sees
                        // the new Status while the data point still holds its previous state.
                        RaisePropertyChanged("Status");
                        switch (mStatus)
                        {
                            case DataCollectionStatus.IN_PROGRESS:
                                this.DataPointSummary.Start("");
                                break;
                            case DataCollectionStatus.COMPLETED:
                                this.DataPointSummary.Finish();
                                break;
                            case DataCollectionStatus.EXCLUDED:
                                this.dataPointSummary.Reset();
                                break;
                            default: break;
                        }
                    }
                }
            }

            public string FilePath
            {
                get
                {
                    return mFilePath;
                }
                set
                {
                    // String inequality compares by value, so assigning an equal path string
                    // raises no notification.
                    if (mFilePath != value)
                    {
                        mFilePath = value;
                        RaisePropertyChanged("FilePath");
                    }
                }
            }

            /// <summary>
            /// Raises the event only when at least one handler is attached.
            /// </summary>
            protected void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes the environment information returned as CSV into SystemDataCollectionPath rather
        /// than theTempFolder. The StreamWriter overwrites any earlier SystemInfo.csv, and Archive
        /// places the file under the System folder of the zip.
        /// </summary>
        private class SystemInfoCollectionTask : DataCollectionTask
        {
            internal SystemInfoCollectionTask()
            {
                Name = "System Information";
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Exporting system information ... ");

                    string systemInfoPath = Path.Combine(StaticMethods.SystemDataCollectionPath, "SystemInfo.csv");
                    using (StreamWriter sw = new StreamWriter(systemInfoPath))
                    {
                        string environmentInfo = StaticMethods.GetEnvironmentInfo("csv", true);
                        sw.Write(environmentInfo);
                    }

                    FilePath = systemInfoPath;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "System");
                }
            }
        }

        /// <summary>
        /// Copies up to four update-related log files. When running as administrator they come from
        /// the program-files log path; otherwise they come from the temp folder. The copies go into
        /// a subfolder of theTempFolder. Missing sources are skipped, so the task reports COMPLETED
        /// and archives the folder even if it ends up empty.
        /// </summary>
        private class AutoUpdateCollectionTask : DataCollectionTask
        {
            private readonly string AutoUpdateName = "AutoUpdate";

            internal AutoUpdateCollectionTask()
            {
                Name = AutoUpdateName;
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    string autoUpdatePath = RemUtility.IsAdministrator() ? RemUtility.GetProgramFilesLogPath() : RemUtility.GetTempFolderPath();
                    string autoUpdateMachineFile = Path.Combine(autoUpdatePath, "ObrotroAutoUpdate.log");
                    string autoUpdateUIFile = Path.Combine(autoUpdatePath, "UIObrotroAutoUpdate.log");
                    string updaterServiceFile = Path.Combine(autoUpdatePath, "UpdaterService.log");
                    string workspaceNotificationFile = Path.Combine(autoUpdatePath, "DradaDor.log");

                    // CreateSubdirectory returns the existing folder when it is already there, so
                    // repeated runs reuse it. File.Copy with overwrite true then replaces older
                    // copies.
                    string theAutoUpdateLogFolder = new DirectoryInfo(theTempFolder).CreateSubdirectory(AutoUpdateName).FullName;

                    string theAutoUpdateMachineFile = Path.Combine(theAutoUpdateLogFolder, "ObrotroAutoUpdate.log");
                    string theAutoUpdateUIFile = Path.Combine(theAutoUpdateLogFolder, "UIObrotroAutoUpdate.log");
                    string theUpdaterServiceFile = Path.Combine(theAutoUpdateLogFolder, "UpdaterService.log");
                    string theWorkspaceNotificationFile = Path.Combine(theAutoUpdateLogFolder, "DradaDor.log");

                    // Source path maps to destination path. The collection initializer calls Add,
                    // which would throw on a duplicate source, and the four names here differ.
                    Dictionary<string, string> filesToCopy = new Dictionary<string, string>
                    {
                        {
                            autoUpdateMachineFile, theAutoUpdateMachineFile
                        },
                        {
                            autoUpdateUIFile, theAutoUpdateUIFile
                        },
                        {
                            updaterServiceFile, theUpdaterServiceFile
                        },
                        {
                            workspaceNotificationFile, theWorkspaceNotificationFile
                        }
                    };

                    // Copies run in parallel. If any copy throws, Parallel.ForEach wraps the
                    // exception in an AggregateException, and the catch below records that
                    // wrapper's message with FAILED.
                    Parallel.ForEach(filesToCopy, (file) =>
                    {
                        string theSrcFilePath = file.Key;
                        string theDstFilePath = file.Value;

                        if (File.Exists(theSrcFilePath))
                        {
                            File.Copy(theSrcFilePath, theDstFilePath, true);
                        }
                    });

                    FilePath = theAutoUpdateLogFolder;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", base.FilePath);
                    theArchive.AddDirectory(base.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Same pattern as the update task, for six files under the user's local application data
        /// folder. The copies go into a subfolder named after the task, and files that do not exist
        /// are skipped without affecting the COMPLETED status.
        /// </summary>
        private class SelfServiceCollectionTask : DataCollectionTask
        {
            private readonly string SelfServiceName = "SelfService";

            internal SelfServiceCollectionTask()
            {
                this.Name = SelfServiceName;
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    this.Status = DataCollectionStatus.IN_PROGRESS;
                    // The relative part uses forward slashes. Windows file APIs accept either
                    // separator, so the combined path still resolves.
                    string selfServicePath = Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro/SelfService");
                    string baseClassLibraryFile = Path.Combine(selfServicePath, "BaseClassLibrary.log");
                    string obrotroWebControlFile = Path.Combine(selfServicePath, "ObrotroWebControl.log");
                    string cleanUpFile = Path.Combine(selfServicePath, "CleanUp.txt");
                    string problemFile = Path.Combine(selfServicePath, "problem.txt");
                    string selfServiceFile = Path.Combine(selfServicePath, "SelfService.txt");
                    string selfServicePluginFile = Path.Combine(selfServicePath, "SelfServicePlugin.txt");

                    string theSelfServiceLogFolder = new DirectoryInfo(theTempFolder).CreateSubdirectory(SelfServiceName).FullName;
                    string theBaseClassLibraryFile = Path.Combine(theSelfServiceLogFolder, "BaseClassLibrary.log");
                    string theObrotroWebControlFile = Path.Combine(theSelfServiceLogFolder, "ObrotroWebControl.log");
                    string theCleanUpFile = Path.Combine(theSelfServiceLogFolder, "CleanUp.txt");
                    string theProblemFile = Path.Combine(theSelfServiceLogFolder, "problem.txt");
                    string theSelfServiceFile = Path.Combine(theSelfServiceLogFolder, "SelfService.txt");
                    string theSelfServicePluginFile = Path.Combine(theSelfServiceLogFolder, "SelfServicePlugin.txt");

                    Dictionary<string, string> filesToCopy = new Dictionary<string, string>
                    {
                        {
                            baseClassLibraryFile, theBaseClassLibraryFile
                        },
                        {
                            obrotroWebControlFile , theObrotroWebControlFile
                        },
                        {
                            cleanUpFile, theCleanUpFile
                        },
                        {
                            problemFile, theProblemFile
                        },
                        {
                            selfServiceFile , theSelfServiceFile
                        },
                        {
                            selfServicePluginFile, theSelfServicePluginFile
                        }
                    };

                    Parallel.ForEach(filesToCopy, (file) =>
                    {
                        string theSrcFilePath = file.Key;
                        string theDstFilePath = file.Value;

                        if (File.Exists(theSrcFilePath))
                        {
                            File.Copy(theSrcFilePath, theDstFilePath, true);
                        }
                    });

                    this.FilePath = theSelfServiceLogFolder;
                    this.Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    this.Status = DataCollectionStatus.FAILED;
                    this.DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (this.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", this.FilePath);
                    theArchive.AddDirectory(this.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Copies one trace file from local application data into a subfolder named after the task.
        /// When the source is absent, the empty folder is still archived and the status is
        /// COMPLETED.
        /// </summary>
        private class AuthManagerCollectionTask : DataCollectionTask
        {
            private readonly string AuthManagerName = "AuthManager";

            internal AuthManagerCollectionTask()
            {
                Name = AuthManagerName;
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;

                    string authManagerPath = Path.Combine(Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro/AuthManager/Tracing"), "AuthManSvr.txt");
                    string theAuthManagerLogFolder = new DirectoryInfo(theTempFolder).CreateSubdirectory(AuthManagerName).FullName;
                    string theAuthManagerFile = Path.Combine(theAuthManagerLogFolder, "AuthManSvr.txt");
                    if (File.Exists(authManagerPath))
                    {
                        File.Copy(authManagerPath, theAuthManagerFile, true);
                    }
                    FilePath = theAuthManagerLogFolder;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", base.FilePath);
                    theArchive.AddDirectory(base.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Copies a debug log and a network log JSON file. The destination subfolder is named with
        /// the task's display name, spaces included, so the archive folder carries that same name.
        /// </summary>
        private class BrowserLogCollectionTask : DataCollectionTask
        {
            private readonly string BrowserName = "Obrotro Enterprise Browser";

            internal BrowserLogCollectionTask()
            {
                Name = BrowserName;
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    string browserLogsPath = Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro\\ObrotroEnterpriseBrowser\\User Data\\logs");                                        
                    string enterpriseDebugLogFile = Path.Combine(browserLogsPath, "ObrotroEnterpriseBrowser_debug.log");
                    string enterpriseNetLogFile = Path.Combine(browserLogsPath, "ObrotroEnterpriseBrowser-netlog.json");
                    
                    string theBrowserLogFolder = new DirectoryInfo(theTempFolder).CreateSubdirectory(BrowserName).FullName;
                    
                    string theEnterpriseDebugLogFile = Path.Combine(theBrowserLogFolder, "ObrotroEnterpriseBrowser_debug.log");
                    string theEnterpriseNetLogFile = Path.Combine(theBrowserLogFolder, "ObrotroEnterpriseBrowser-netlog.json");
                    
                    if (File.Exists(enterpriseDebugLogFile))
                    {
                        File.Copy(enterpriseDebugLogFile, theEnterpriseDebugLogFile, true);
                    }
                    if (File.Exists(enterpriseNetLogFile))
                    {
                        File.Copy(enterpriseNetLogFile, theEnterpriseNetLogFile, true);
                    }

                    FilePath = theBrowserLogFolder;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", base.FilePath);
                    theArchive.AddDirectory(base.FilePath, "");
                }
            }
        }


        /// <summary>
        /// Copies a single log file from local application data into its own subfolder. As with the
        /// other copy tasks, a missing source still yields COMPLETED and an archived empty folder.
        /// </summary>
        private class ReceiverCollectionTask : DataCollectionTask
        {
            private readonly string ReceiverName = "Receiver";

            internal ReceiverCollectionTask()
            {
                Name = ReceiverName;
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    string receiverFilePath = Path.Combine(Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro/Receiver"), "Receiver_.log");
                    string theReceiverLogFolder = new DirectoryInfo(theTempFolder).CreateSubdirectory(ReceiverName).FullName;
                    string thereceiverFile = Path.Combine(theReceiverLogFolder, "Receiver_.log");
                    if (File.Exists(receiverFilePath))
                    {
                        File.Copy(receiverFilePath, thereceiverFile, true);
                    }
                    FilePath = theReceiverLogFolder;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", base.FilePath);
                    theArchive.AddDirectory(base.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Exports selected registry subtrees from the machine and user hives into one CSV file.
        /// Machine keys come first, then user keys. Each subtree is walked recursively, producing
        /// one row per value, plus one row for each key that has no values. The file goes to
        /// SystemDataCollectionPath and is archived under the System folder.
        /// </summary>
        private class RegistryInfoCollectionTask : DataCollectionTask
        {
            /// <summary>
            /// Machine-hive roots: vendor keys, policy keys, Internet zone settings and the network
            /// provider order.
            /// </summary>
            private string[] mHKLMRegKeys = new string[]
            {
                @"SOFTWARE\Obrotro\AuthManager",
                @"SOFTWARE\Obrotro\ObrotroCAB",
                @"SOFTWARE\Obrotro\Dazzle",
                @"SOFTWARE\Obrotro\ICA Client",
                @"SOFTWARE\Obrotro\Install",
                @"SOFTWARE\Obrotro\InstallDetect",
                @"SOFTWARE\Obrotro\PluginPackages",
                @"SOFTWARE\Obrotro\Receiver",
                @"SOFTWARE\Obrotro\ReceiverInside",
                @"SOFTWARE\Obrotro\XenDesktop",
                @"SOFTWARE\Policies\Obrotro",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones",
                @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order"
            };

            /// <summary>
            /// User-hive roots. These are similar to the machine list, but add visual-effect
            /// settings and drop the network provider order.
            /// </summary>
            private string[] mHKCURegKeys = new string[]
            {
                @"SOFTWARE\Obrotro\AuthManager",
                @"SOFTWARE\Obrotro\ObrotroCAB",
                @"SOFTWARE\Obrotro\Dazzle",
                @"SOFTWARE\Obrotro\ICA Client",
                @"SOFTWARE\Obrotro\Install",
                @"SOFTWARE\Obrotro\InstallDetect",
                @"SOFTWARE\Obrotro\PluginPackages",
                @"SOFTWARE\Obrotro\Receiver",
                @"SOFTWARE\Obrotro\ReceiverInside",
                @"SOFTWARE\Obrotro\XenDesktop",
                @"SOFTWARE\Policies\Obrotro",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects",
                @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones"
            };

            /// <summary>
            /// Filled once from the arrays in the constructor. Collect iterates these lists.
            /// </summary>
            private List<string> mMachineKeys = new List<string>();
            private List<string> mUserKeys = new List<string>();

            internal RegistryInfoCollectionTask()
            {
                Name = "Registry Information";
                mMachineKeys.AddRange(mHKLMRegKeys);
                mUserKeys.AddRange(mHKCURegKeys);
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Exporting registry to csv file ...");

                    string regPath = Path.Combine(StaticMethods.SystemDataCollectionPath, "Registry.csv");
                    // Header row. The hive and path columns are written unquoted, and the value
                    // column is quoted or escaped according to its kind in WriteRegistryToCsvFile.
                    const string STR_ColDefinition = "\"Registry Hive\",\"Path\",\"Name\",\"Kind\",\"Value\"";

                    bool hasValues = false;
                    // FileMode.CreateNew requires that Registry.csv not exist yet. If it does, the
                    // constructor throws an IOException, and the catch records FAILED without
                    // writing anything.
                    using (FileStream fs = new FileStream(regPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(STR_ColDefinition);
                            foreach (string mKey in mMachineKeys)
                            {
                                // The OR keeps hasValues true once any root key has opened, so "0
                                // records" is written only when none of the listed keys exist in
                                // either hive.
                                hasValues |= ProcessRegistryKey(Registry.LocalMachine, mKey, sw);
                            }

                            foreach (string mKey in mUserKeys)
                            {
                                hasValues |= ProcessRegistryKey(Registry.CurrentUser, mKey, sw);
                            }

                            if (!hasValues)
                                sw.WriteLine("0 records");

                            // Set while the writer is still open. The data reaches disk when the
                            // using blocks dispose the writer and the stream.
                            FilePath = regPath;
                            Status = DataCollectionStatus.COMPLETED;
                            GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Registry successfully exported into {0}", fs.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "System");
                }
            }

            /// <summary>
            /// Opens the root key read-only. A missing key yields null, a warning and false. A
            /// SecurityException at this level is not caught here and ends the whole task through
            /// Collect's catch. The null check on mRegKey is always true on entry, so only the path
            /// check decides.
            /// </summary>
            private static bool ProcessRegistryKey(RegistryKey root, string path, StreamWriter sw)
            {
                RegistryKey mRegKey = null;

                if (mRegKey == null && !string.IsNullOrEmpty(path))
                {
                    mRegKey = root.OpenSubKey(path);
                }

                if (mRegKey != null)
                {
                    GetRegistry(mRegKey, true, true, sw);
                    return true;
                }
                else
                {
                    GalretiaLogger.AddWarning(System.Reflection.MethodBase.GetCurrentMethod().Name, "{0} Missing Registry key {1}", root.Name, path);
                    return false;
                }
            }

            /// <summary>
            /// Depth-first walk: the current key's values first, then each subkey in turn. If a
            /// subkey cannot be opened, OpenSubKey may return null, and that null fails inside the
            /// recursive call with a NullReferenceException. That exception, like a
            /// SecurityException, is logged, and only that branch is skipped.
            /// </summary>
            private static void GetRegistry(RegistryKey thisKey, bool getValue, bool recursive, StreamWriter sw)
            {
                if (getValue)
                {
                    WriteRegistryToCsvFile(thisKey, sw);
                }

                if (recursive)
                {
                    foreach (string subKeyName in thisKey.GetSubKeyNames())
                    {
                        try
                        {
                            GetRegistry(thisKey.OpenSubKey(subKeyName, false), getValue, recursive, sw);
                        }
                        catch (NullReferenceException ex)
                        {
                            GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                        }
                    }
                }
            }

            /// <summary>
            /// Splits the full key name at its first backslash into the hive and the remaining
            /// path. For example, HKEY_CURRENT_USER\SOFTWARE\Policies\X gives HKEY_CURRENT_USER and
            /// SOFTWARE\Policies\X. Keys reached from a root always contain a backslash, so
            /// slashPos is non-negative.
            /// </summary>
            private static void WriteRegistryToCsvFile(RegistryKey regKey, StreamWriter sw)
            {
                int slashPos = regKey.Name.IndexOf("\\", StringComparison.Ordinal);
                bool noValueEntries = true;
                foreach (string valueName in regKey.GetValueNames())
                {
                    noValueEntries = false;
                    RegistryValueKind valueKind = regKey.GetValueKind(valueName);
                    StringBuilder valueString = new StringBuilder();
                    string csvColumnString = null;
                    bool first = true;
                    switch (valueKind)
                    {
                        // Joins the strings with commas and then escapes the result as one CSV
                        // field. For example, the values a and b become the text a,b inside a
                        // single column.
                        case RegistryValueKind.MultiString:
                            string[] bin0 = (string[])regKey.GetValue(valueName);
                            first = true;
                            foreach (string b in bin0)
                            {
                                valueString.Append(first ? b : "," + b);
                                first = false;
                            }
                            csvColumnString = Common.StaticMethods.ConvertToCsv(valueString.ToString());
                            break;

                        // Each byte becomes two uppercase hex digits with no separator. For
                        // example, bytes 0x0A and 0xFF become "0AFF". The result is wrapped in
                        // quotes.
                        case RegistryValueKind.Binary:
                            foreach (byte b in (byte[])regKey.GetValue(valueName))
                            {
                                valueString.AppendFormat("{0:X2}", b);
                            }
                            csvColumnString = "\"" + valueString.ToString() + "\"";
                            break;

                        // Zero-padded hex: a DWORD of 255 becomes "000000FF". A QWORD uses sixteen
                        // digits, so 255 becomes "00000000000000FF".
                        case RegistryValueKind.DWord:
                            valueString.AppendFormat("{0:X8}", regKey.GetValue(valueName));
                            csvColumnString = "\"" + valueString.ToString() + "\"";
                            break;
                        case RegistryValueKind.QWord:
                            valueString.AppendFormat("{0:X16}", regKey.GetValue(valueName));
                            csvColumnString = "\"" + valueString.ToString() + "\"";
                            break;

                        // GetValue expands environment variables in ExpandString values by
                        // default, so the exported text is the expanded form, not the stored one.
                        case RegistryValueKind.String:
                        case RegistryValueKind.ExpandString:
                            valueString.AppendFormat("{0}", regKey.GetValue(valueName));
                            csvColumnString = Common.StaticMethods.ConvertToCsv(valueString.ToString());
                            break;

                        // Any other kind, such as None or Unknown, is written as the bare word
                        // Other without quotes.
                        default:
                            valueString.AppendFormat("{0}", "Other");
                            csvColumnString = valueString.ToString();
                            break;
                    }

                    // Columns are hive, path, value name, kind name and formatted value. The kind
                    // comes from RegistryValueKind.ToString, for example DWord or MultiString.
                    sw.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0},{1},{2},{3},{4}",
                        regKey.Name.Substring(0, slashPos),
                        regKey.Name.Substring(slashPos + 1),
                        valueName,
                        valueKind.ToString(),
                        csvColumnString));
                }

                // A key with no values still gets a row with empty name, kind and value, so empty
                // keys appear in the export.
                if (noValueEntries)
                {
                    sw.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0},{1},{2},{3},{4}", regKey.Name.Substring(0, slashPos),
                        regKey.Name.Substring(slashPos + 1), string.Empty, string.Empty, string.Empty));
                }
            }
        }

        /// <summary>
        /// Runs the Windows DirectX diagnostic tool to write an XML report into
        /// SystemDataCollectionPath. It then masks the machine name in the report and saves it
        /// back. A launch error, or a missing output directory, is recorded as FAILED with that
        /// message.
        /// </summary>
        private class DxDiagCollectionTask : DataCollectionTask
        {
            private string mExecutablePath;

            internal DxDiagCollectionTask()
            {
                Name = "DirectX Diagnostics Log";
                // Resolved once from the system root environment variable, for example
                // C:\Windows\system32\dxdiag.exe.
                mExecutablePath = Path.Combine(Environment.ExpandEnvironmentVariables("%systemroot%"), @"system32\dxdiag.exe");
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    string errorMessage = null;
                    Status = DataCollectionStatus.IN_PROGRESS;
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Exporting dxdiag information ... ");

                    if (Directory.Exists(StaticMethods.SystemDataCollectionPath))
                    {
                        string xmlDxDiagPath = Path.Combine(StaticMethods.SystemDataCollectionPath, "dxdiag.xml");

                        // The tool receives "/x" immediately followed by the output path, with no
                        // space, for example /xD:\data\dxdiag.xml. A null or empty return means
                        // the launch succeeded.
                        errorMessage = LorleVio.GalretiaUtils.LaunchProcess(mExecutablePath, string.Format("/x{0}", xmlDxDiagPath), true, false);
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            // PreserveWhitespace keeps the report's original layout when it is
                            // saved back.
                            XmlDocument xDoc = new XmlDocument() { PreserveWhitespace = true };
                            xDoc.Load(xmlDxDiagPath);
                            // The descendant axis from the document node finds the first
                            // MachineName element anywhere in the report. Only that first match is
                            // masked.
                            XmlNode node = xDoc.SelectSingleNode("descendant::MachineName");
                            if (node != null)
                            {
                                node.InnerText = "*****";
                            }
                            xDoc.Save(xmlDxDiagPath);

                            FilePath = xmlDxDiagPath;
                            Status = DataCollectionStatus.COMPLETED;
                        }
                    }
                    else { errorMessage = "System DataCollection direcotry doesn't exist"; }

                    // Reached both after a launch error and when the directory is missing. In
                    // either case the status moves to FAILED and the message goes to the data
                    // point and the log.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Status = DataCollectionStatus.FAILED;
                        DataPointSummary.SetError(errorMessage);
                        GalretiaLogger.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "Error - " + errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "System");
                }
            }
        }

        /// <summary>
        /// Shared helpers for the two event log tasks. The system log is read through a WMI query,
        /// and the application log is read through System.Diagnostics.EventLog.
        /// </summary>
        private abstract class EventLogCollectionTask : DataCollectionTask
        {
            protected EventLogCollectionTask()
            { }

            /// <summary>
            /// Converts the cutoff to UTC and formats it as a WMI datetime: fourteen digits, six
            /// zero microseconds and a zero offset. This selects System log events generated at or
            /// after that instant.
            /// </summary>
            protected static string GetSystemEventLogInOneCsvFile(string theTempFolder, string theCSVFileName, DateTime theFromDate)
            {
                const string theScope = "root\\cimv2";
                DateTime theMin = theFromDate.ToUniversalTime();
                string theQuery = "Select *From Win32_NTLogEvent Where LogFile='System' And TimeGenerated >='" + string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}.000000-000", theMin) + "'";

                return GetWMIObjectsInOneCsvFile(theTempFolder, theCSVFileName, theScope, theQuery);
            }

            /// <summary>
            /// Runs a WQL query and writes every returned object as one CSV row. The header comes
            /// from the first object: its system property names, its property names, then nine
            /// fixed object-level columns. The path of the CSV is returned on success, and null is
            /// returned after any exception. If the query returns no objects, the file stays empty
            /// but its path is still returned.
            /// </summary>
            protected static string GetWMIObjectsInOneCsvFile(string dirPath, string csvFile, string strScope, string strSearch)
            {
                // Enumeration options: forward-only, returning immediately, with a 58-second
                // timeout for each enumeration step.
                TimeSpan timeout = new TimeSpan(0, 0, 58);

                ManagementObjectCollection osQueryCollection = null;
                ManagementObjectSearcher forISV = new ManagementObjectSearcher();
                StreamWriter file = null;
                try
                {
                    Directory.CreateDirectory(dirPath);
                    string filePath = Path.Combine(dirPath, csvFile + ".csv");
                    // An existing file is made writable so the StreamWriter below, opened with
                    // append false, can overwrite it.
                    if (File.Exists(filePath))
                    {
                        FileInfo di = new FileInfo(filePath);
                        di.IsReadOnly = false;
                    }

                    file = new StreamWriter(filePath, false);

                    bool first = true;
                    ManagementScope scope = new ManagementScope(strScope);
                    EnumerationOptions options = new EnumerationOptions();
                    options.Rewindable = false;
                    options.ReturnImmediately = true;
                    options.Timeout = timeout;

                    forISV.Scope = scope;
                    forISV.Query = new WqlObjectQuery(strSearch);
                    forISV.Options = options;

                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Start Getting strScope: {0}, strSearch: {1}", strScope, strSearch);
                    osQueryCollection = forISV.Get();
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "End Getting strScope: {0}, strSearch: {1}", strScope, strSearch);

                    foreach (ManagementObject envVar in osQueryCollection)
                    {
                        if (first)
                        {
                            first = false;
                            foreach (PropertyData prop in envVar.SystemProperties)
                            {
                                // Every header name and every value is also written to the debug
                                // log at Info level, one entry each.
                                GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, prop.Name + "\t");
                                file.Write("\"" + prop.Name + "\",");
                            }

                            foreach (PropertyData prop in envVar.Properties)
                            {
                                file.Write("\"" + prop.Name + "\",");
                            }
                            // The row layout below must match this header order: system
                            // properties, then properties, then these nine fields. This assumes
                            // every returned object has the same properties as the first one.
                            file.WriteLine("\"Scope\",\"Path\",\"Options\",\"ClassPath\",\"Properties\",\"SystemProperties\",\"Qualifiers\",\"Site\",\"Container\"");
                        }

                        foreach (PropertyData prop in envVar.SystemProperties)
                        {
                            GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, prop.Value + "\t");
                            file.Write(string.Format(CultureInfo.InvariantCulture, "{0},", Rem.Common.StaticMethods.ConvertToCsv(((prop.Value == null) ? "" : prop.Value.ToString()))));
                        }

                        foreach (PropertyData prop in envVar.Properties)
                        {
                            GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, prop.Value + "\t");
                            file.Write(string.Format(CultureInfo.InvariantCulture, "{0},", Rem.Common.StaticMethods.ConvertToCsv(prop.Value == null ? "" : prop.Value.ToString())));
                        }
                        // Each object-level field becomes an empty string when null before CSV
                        // escaping, so every row has the same column count as the header.
                        file.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Scope == null) ? "" : envVar.Scope.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Path == null) ? "" : envVar.Path.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Options == null) ? "" : envVar.Options.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.ClassPath == null) ? "" : envVar.ClassPath.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Properties == null) ? "" : envVar.Properties.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.SystemProperties == null) ? "" : envVar.SystemProperties.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Qualifiers == null) ? "" : envVar.Qualifiers.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Site == null) ? "" : envVar.Site.ToString())),
                            Rem.Common.StaticMethods.ConvertToCsv(((envVar.Container == null) ? "" : envVar.Container.ToString()))
                            ));
                    }

                    file.Close();
                    osQueryCollection.Dispose();
                    return filePath;
                }
                catch (Exception ex)
                {
                    // The cleanup has its own try, so a failure while closing is logged and does
                    // not escape. The method returns null either way.
                    try
                    {
                        GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                        GalretiaLogger.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "strScope: {0}, strSearch: {1}", strScope, strSearch);
                        if (file != null)
                        {
                            file.Close();
                        }

                        if (osQueryCollection != null)
                        {
                            osQueryCollection.Dispose();
                        }
                    }
                    catch (Exception ex2)
                    {
                        GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex2);
                        GalretiaLogger.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "Exiting without closing csv, as it throws exception.");
                    }
                }

                return null;
            }

            /// <summary>
            /// Opens the named log through System.Diagnostics.EventLog and writes one CSV row per
            /// entry, from the last index downward. The walk stops at the first entry older than
            /// the cutoff, which relies on entries being stored in time order. CreateNew fails if
            /// the CSV already exists; that failure, like any other, is logged and returns null.
            /// </summary>
            protected static string ExportEventLogFile(string theTempFolder, string theCSVFileName, string theLogName, DateTime theFromDate)
            {
                GalretiaLogger.AddVerbose(System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin exporting {0} file", theCSVFileName);
                try
                {
                    using (System.Diagnostics.EventLog theEventLog = new System.Diagnostics.EventLog(theLogName))
                    {
                        using (FileStream fs = new FileStream(Path.Combine(theTempFolder, theCSVFileName + ".csv"), FileMode.CreateNew, FileAccess.Write, FileShare.None))
                        {
                            using (StreamWriter sw = new StreamWriter(fs))
                            {
                                const string STR_ColDefinition = "Level,Date and Time,Source,Event ID,Description";
                                sw.WriteLine(STR_ColDefinition);

                                if (0 < theEventLog.Entries.Count)
                                {
                                    for (int i = theEventLog.Entries.Count - 1; 0 <= i; i--)
                                    {
                                        System.Diagnostics.EventLogEntry entry = theEventLog.Entries[i];
                                        // With a seven-day setting, the cutoff is seven days
                                        // before now. Entries are read newest first, and the loop
                                        // ends at the first entry generated before that cutoff.
                                        if (entry.TimeGenerated < theFromDate) { break; }

                                        string strEventLogType = string.Empty;

                                        // EntryType is mapped to a label. Any value with no case
                                        // here leaves the Level column empty, while the row is
                                        // still written.
                                        switch (entry.EntryType)
                                        {
                                            case System.Diagnostics.EventLogEntryType.Error: strEventLogType = "Error"; break;
                                            case System.Diagnostics.EventLogEntryType.Warning: strEventLogType = "Warning"; break;
                                            case System.Diagnostics.EventLogEntryType.Information: strEventLogType = "Information"; break;
                                            case System.Diagnostics.EventLogEntryType.SuccessAudit: strEventLogType = "Success Audit"; break;
                                            case System.Diagnostics.EventLogEntryType.FailureAudit: strEventLogType = "Failure Audit"; break;
                                        }

                                        // The mask clears the top two bits of InstanceId, which
                                        // hold severity. For example, an InstanceId of 0xC0000005
                                        // is written as 5.
                                        sw.WriteLine("{0},{1},{2},{3},{4}",
                                                strEventLogType, entry.TimeGenerated, Rem.Common.StaticMethods.ConvertToCsv(entry.Source), (entry.InstanceId & 0x3fffffff), Rem.Common.StaticMethods.ConvertToCsv(entry.Message));
                                    }
                                }
                                else sw.WriteLine("0 records");

                                // Returns the full path of the CSV. If every entry is older than
                                // the cutoff, the file holds only the header row.
                                return fs.Name;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GalretiaLogger.AddException("ExportEventLogFile", ex);
                }
                finally
                {
                    GalretiaLogger.AddVerbose(System.Reflection.MethodBase.GetCurrentMethod().Name, "End exporting {0} file", theCSVFileName);
                }

                return null;
            }
        }

        /// <summary>
        /// Excluded at construction when the configured flag is off. Its output CSV goes to
        /// EventLogCollectionPath under the name System, and it is archived under the EventLog
        /// folder.
        /// </summary>
        private class SystemLogCollectionTask : EventLogCollectionTask
        {
            internal SystemLogCollectionTask()
            {
                Name = "System Event Log";
                if (!Common.StaticMethods.RemConfig.SystemEventLog)
                {
                    Status = DataCollectionStatus.EXCLUDED;
                }
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;

                    string theSystemFile = "System";
                    int theLastDays = Common.StaticMethods.RemConfig.NumberLastDaysEventLog;
                    // The cutoff is local now minus the configured number of days; for example, 3
                    // gives three days before now. The helper converts it to UTC for the query. A
                    // null result becomes FAILED below.
                    FilePath = GetSystemEventLogInOneCsvFile(StaticMethods.EventLogCollectionPath, theSystemFile, DateTime.Now.AddDays(-theLastDays));

                    if (FilePath != null)
                        Status = DataCollectionStatus.COMPLETED;
                    else
                    {
                        Status = DataCollectionStatus.FAILED;
                        DataPointSummary.SetError("Export event failed");
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "EventLog");
                }
            }
        }

        /// <summary>
        /// Excluded at construction when the configured flag is off. It uses the EventLog-class
        /// export, writes Application.csv to EventLogCollectionPath, and archives it under the
        /// EventLog folder.
        /// </summary>
        private class ApplicationLogCollectionTask : EventLogCollectionTask
        {
            internal ApplicationLogCollectionTask()
            {
                Name = "Application Event Log";
                if (!Common.StaticMethods.RemConfig.ApplicationEventLog)
                {
                    Status = DataCollectionStatus.EXCLUDED;
                }
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;

                    string theApplicationFile = "Application";
                    int theLastDays = Common.StaticMethods.RemConfig.NumberLastDaysEventLog;
                    // Both the CSV name and the log name are Application. The exporter refuses to
                    // overwrite an existing Application.csv, so a leftover file leads to a null
                    // path and FAILED.
                    base.FilePath = ExportEventLogFile(StaticMethods.EventLogCollectionPath, theApplicationFile, theApplicationFile,
                            DateTime.Now.AddDays(-theLastDays));

                    if (FilePath != null)
                        Status = DataCollectionStatus.COMPLETED;
                    else
                    {
                        Status = DataCollectionStatus.FAILED;
                        DataPointSummary.SetError("Export event failed");
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding file {0} ", base.FilePath);
                    theArchive.AddFile(base.FilePath, "EventLog");
                }
            }
        }

        /// <summary>
        /// Upper bound on how many install log folders Archive adds.
        /// </summary>
        private const int InstallLogFolderCount = 6;
        /// <summary>
        /// Collect only locates install log folders; Archive adds them to the zip directly from
        /// where they are. A non-admin install is searched in the user temp path, otherwise in the
        /// program-files log path. When folders are found, Collect leaves the status at
        /// IN_PROGRESS, and Archive sets COMPLETED.
        /// </summary>
        private class InstallLogsCollectionTask : DataCollectionTask
        {
            /// <summary>
            /// This list is cleared at the start of each Collect, which then adds the folders it
            /// finds.
            /// </summary>
            List<string> installationLogFolders = new List<string>();

            internal InstallLogsCollectionTask()
            {
                Name = "Installation Logs";
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    installationLogFolders.Clear();

                    if (!ReceiverInfo.IsNonAdminInstall())
                    {
                        bool foundInstallLogs = false;
                        string installLogsParentDirectory = RemUtility.GetProgramFilesLogPath();

                        if (Directory.Exists(installLogsParentDirectory))
                        {
                            // Matches every folder in that parent whose name starts with the given
                            // prefix.
                            List<string> directories = Directory.GetDirectories(installLogsParentDirectory, "GALRETIAReceiverInstallLogs*").ToList();
                            if (directories.Any())
                            {
                                installationLogFolders = installationLogFolders.Concat(directories).ToList();
                                foundInstallLogs = true;
                            }
                        }

                        // Covers both a missing parent directory and a parent with no matching
                        // folders.
                        if (!foundInstallLogs)
                        {
                            Status = DataCollectionStatus.NOT_FOUND;
                            DataPointSummary.SetError("Installation Logging folders not found in " + installLogsParentDirectory);
                            GalretiaLogger.AddWarning(System.Reflection.MethodBase.GetCurrentMethod().Name, "Installation Logging folders not found in " + installLogsParentDirectory);
                        }
                    }
                    else
                    {
                        string installLogFolder = Path.GetTempPath();
                        List<string> directories = Directory.GetDirectories(installLogFolder, "GALRETIAReceiverInstallLogs*").ToList();
                        if (directories.Any())
                        {
                            installationLogFolders = installationLogFolders.Concat(directories).ToList();
                        }
                        else
                        {
                            Status = DataCollectionStatus.NOT_FOUND;
                            DataPointSummary.SetError("Installation Logging folders not found in " + installLogFolder);
                            GalretiaLogger.AddWarning(System.Reflection.MethodBase.GetCurrentMethod().Name, "Installation Logging folders not found in " + installLogFolder);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                try
                {
                    if (installationLogFolders.Any())
                    {
                        // Sorts the full paths in descending order with the default string
                        // comparer and keeps the first six. For example, with eight matching
                        // folders, the two that sort lowest are left out. The field itself is
                        // replaced by the trimmed list.
                        installationLogFolders = installationLogFolders.OrderByDescending(i => i).Take(InstallLogFolderCount).ToList();
                        foreach (var item in installationLogFolders)
                        {
                            GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", item);
                            theArchive.AddDirectory(item, "InstallLogs");
                        }
                        // This is a label combining the zip path with InstallLogs, for example
                        // D:\data\run.zip\InstallLogs, not a folder on disk.
                        FilePath = Path.Combine(theArchive.FilePath, "InstallLogs");
                        Status = DataCollectionStatus.COMPLETED;
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                    // Rethrown, so CreateArchive's own catch marks the package FAILED and passes
                    // the exception on to Collect.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Copies the always-on log directory into a same-named subfolder of theTempFolder. Before
        /// copying it signals a named event in the session-local namespace, waits, and records a
        /// timestamp. If the event cannot be opened, OpenExisting throws; the exception is logged,
        /// and the copy goes ahead without the flushReference file.
        /// </summary>
        private class AlwaysOnLogsCollectionTask : DataCollectionTask
        {
            internal AlwaysOnLogsCollectionTask()
            {
                Name = "Always-On Logs";
            }

            internal override void Collect(string theTempFolder)
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;
                    if (!string.IsNullOrEmpty(StaticMethods.GALRETIAReceiverAoLogsPath))
                    {
                        DirectoryInfo aoLogDir = new DirectoryInfo(StaticMethods.GALRETIAReceiverAoLogsPath);
                        DirectoryInfo tempAoLogDir = new DirectoryInfo(theTempFolder).CreateSubdirectory(aoLogDir.Name);

                        // AoLog is flushed here before copying files to temp folder for packaging.
                        try
                        {
                            EventWaitHandle flushEvent = EventWaitHandle.OpenExisting(@"Local\Galretia_AoLog_Flush_Event");

                            if (flushEvent != null)
                            {
                                // Captured before the signal, so anything written in response to
                                // the flush is later than this timestamp.
                                DateTime referenceTime = DateTime.Now;

                                flushEvent.Set();
                                flushEvent.Close();

                                // A fixed one-second wait; nothing waits for an acknowledgement
                                // from the process that owns the event.
                                Thread.Sleep(1000);

                                // flushReference stores timestamp before flush event is set.

                                File.WriteAllText(Path.Combine(tempAoLogDir.FullName, "flushReference"), referenceTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            }
                        }
                        catch (Exception ex)
                        {
                            GalretiaLogger.AddException(this, ex);
                        }

                        // Copies the whole directory tree, so the archived folder holds the logs
                        // as they were after the flush wait.
                        RemUtility.CopyFilesRecursively(aoLogDir, tempAoLogDir);
                        FilePath = tempAoLogDir.FullName;

                        Status = DataCollectionStatus.COMPLETED;
                    }
                    else
                    {
                        // An empty or null configured path is reported as NOT_FOUND, not FAILED,
                        // and Archive then adds nothing because FilePath stays null.
                        Status = DataCollectionStatus.NOT_FOUND;
                        DataPointSummary.SetError("Always-On Logging folder not found");
                        GalretiaLogger.AddWarning(System.Reflection.MethodBase.GetCurrentMethod().Name, "Always-On Logging folder not found");
                    }
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                }
            }

            internal override void Archive(LorleVio.Zip.IGalretiaZip theArchive)
            {
                if (base.FilePath != null)
                {
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding folder {0} ", base.FilePath);
                    theArchive.AddDirectory(base.FilePath, "");
                }
            }
        }

        /// <summary>
        /// Builds the final archive from the results of the collection tasks. It is kept outside
        /// the task array, so Collect's parallel loop does not run it and Discard resets it on its
        /// own.
        /// </summary>
        private class PackageTask : DataCollectionTaskBase
        {
            internal PackageTask()
            {
                Name = "Package zip file";
            }

            internal void CreateArchive()
            {
                try
                {
                    Status = DataCollectionStatus.IN_PROGRESS;

                    // The zip is named after the last segment of the collection folder and stored
                    // inside that folder. For example, D:\data\Diag gives D:\data\Diag\Diag.zip.
                    string zipPath = Path.Combine(StaticMethods.RemDataCollectionPath,
                        new DirectoryInfo(Common.StaticMethods.RemDataCollectionPath).Name + ".zip");
                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Creating zip archive {0} ...", zipPath);

                    // Entries are added in this order: task outputs in array order, the trace
                    // directory, the manifest, the debug log and the packing list.
                    LorleVio.Zip.IGalretiaZip theArchive = new ZipLib(zipPath, FileMode.OpenOrCreate);

                    // FAILED and NOT_FOUND tasks are still asked to archive. Most add nothing
                    // because their FilePath is null, while the install log task uses its own
                    // folder list.
                    foreach (DataCollectionTask task in Instance.mDataCollectionTasks)
                    {
                        if (task.Status != DataCollectionStatus.EXCLUDED)
                            task.Archive(theArchive);
                    }

                    // The trace directory is added only if it exists on disk.
                    if (Directory.Exists(Common.StaticMethods.PersistentCDFTracePath))
                    {
                        GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding Cdf trace directory {0} to the archive", Common.StaticMethods.PersistentCDFTracePath);
                        theArchive.AddDirectory(Common.StaticMethods.PersistentCDFTracePath, "");
                    }

                    // The manifest text is built from the assembly name, the file version, a fixed
                    // page label and the deployment date, and is added at the zip root.
                    string manifestFile = CISHelper.CreateManifestXml(Common.StaticMethods.AssemblyName, Common.StaticMethods.AssemblyFileVersion, "DiagnosticsPage", Common.StaticMethods.GetDeploymentDate());
                    theArchive.AddFileFromString("Manifest.xml", manifestFile, "");

                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Adding the ReceiveDiag debug log to the zip package");
                    theArchive.AddFile(Common.StaticMethods.LogFilePath, "");

                    // Called before the packing list is built, so the list is produced after this
                    // data point's time has been updated.
                    this.DataPointSummary.UpdateTime();
                    string packingList = Common.StaticMethods.GetPackingListCsvString();
                    theArchive.AddFileFromString(@"PackingList.csv", packingList, "");

                    GalretiaLogger.AddInfo(System.Reflection.MethodBase.GetCurrentMethod().Name, "Closing the zip archive");
                    // FilePath and COMPLETED are set only after Close returns, so observers never
                    // see a path to an unclosed archive.
                    theArchive.Close();

                    FilePath = zipPath;
                    Status = DataCollectionStatus.COMPLETED;
                }
                catch (Exception ex)
                {
                    Status = DataCollectionStatus.FAILED;
                    DataPointSummary.SetError(ex.Message);
                    GalretiaLogger.AddException(this, ex);
                    // Rethrown so Collect does not return a path when packaging failed.
                    throw ex;
                }
            }
        }
        #endregion

        /// <summary>
        /// The current trace session object. It is set in the constructor and replaced only by
        /// StartLogging after a settings change.
        /// </summary>
        public PersistentCDFTracing CDFTracing { get; private set; }
    }
    #endregion
}
