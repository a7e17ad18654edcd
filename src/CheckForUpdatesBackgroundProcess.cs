/*
 * Drives the download and installation of utility and plug-in updates found by an earlier check,
 * and shows each step to a WPF view through change-notifying properties. The constructor sorts the
 * pending WebUpdates into an AvailableUpdateType. StartDownload subscribes to NGEvents and asks
 * ApplicationManager to download, and the handlers chain each finished step into the next:
 * application download, plug-in download, application install, then plug-in install, skipping
 * steps that do not apply. CurrentState tells the handlers which step an event belongs to, and
 * ErrorOccured lets only the first failure of a run be reported. Every screen change goes through
 * SetUpdateStates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using NGSolutionGlobals;
using System.Threading;
using System.Windows.Threading;
using NGApplicationManager;
using NGCheckForUpdates.Properties;


namespace NGCheckForUpdates
{
    /// <summary>
    /// Holds both the run's flow state and the values the view binds to. Each setter raises
    /// PropertyChanged synchronously, so whichever thread runs the NGEvents handlers is also the
    /// thread that raises the change notifications.
    /// </summary>
    public class CheckForUpdatesBackgroundProcess : INotifyPropertyChanged
    {
        private string PLUGIN_NOT_FOUND_MSG = " " + NGCheckForUpdatesRes.PluginNotFound;
        /// <summary>
        /// Byte thresholds for GetDownloadSize: sizes from 1024 up are shown in KB, and sizes from
        /// 1048576 (1024 × 1024) up are shown in MB.
        /// </summary>
        private const int KB_LIMIT = 1024;
        private const int MB_LIMIT = 1048576;
        /// <summary>
        /// Supplies the pending lists once, in the constructor; the download and install steps
        /// never read this property again, and its setter raises no change notification.
        /// </summary>
        private CheckForUpdatesInfo _UpdateInfo;
        public CheckForUpdatesInfo UpdateInfo
        {
            get { return _UpdateInfo; }
            set { _UpdateInfo = value; }
        }

        /// <summary>
        /// Gets or sets the download progress percentage.
        /// </summary>
        /// <value>The download progress percentage.</value>
        int _ProgressPercentageComplete = 0;
        /// <summary>
        /// Set to the ProgValue of each state that shows a progress bar, and to the PercentComplete
        /// carried by ApplicationManager download and install progress events, passed through as
        /// reported.
        /// </summary>
        public int ProgressPercentageComplete
        {
            get { return _ProgressPercentageComplete; }
            set
            {
                _ProgressPercentageComplete = value;
                NotifyPropertyChanges("ProgressPercentageComplete");
            }
        }

        /// <summary>
        /// Starts with a resource message, but the constructor replaces it with the checking
        /// message whenever updateInfo is not null.
        /// </summary>
        string _UpdateStatusMessage = NGCheckForUpdatesRes.YourUtilityAndPlugI_Message1;

        public string UpdateStatusMessage
        {
            get { return _UpdateStatusMessage; }
            set
            {
                _UpdateStatusMessage = value;
                NotifyPropertyChanges("UpdateStatusMessage");
            }
        }
        /// <summary>
        /// Only the Plugins_Only_Download call in StartDownload passes a non-empty text here;
        /// during a download, OnWebDownloadProgressEvent overwrites it with the size and time-left
        /// line on every progress event.
        /// </summary>
        string _ProgressPercentageCompleteProgMsg = "";
        public string ProgressPercentageCompleteProgMsg
        {
            get { return _ProgressPercentageCompleteProgMsg; }
            set
            {
                _ProgressPercentageCompleteProgMsg = value;
                NotifyPropertyChanges("ProgressPercentageCompleteProgMsg");
            }
        }
        string _VersionUpdatedTo = string.Empty;
        public string VersionUpdatedTo
        {
            get { return _VersionUpdatedTo; }
            set
            {
                _VersionUpdatedTo = value;
                NotifyPropertyChanges("VersionUpdatedTo");
            }
        }
        /// <summary>
        /// Visible only in the download and install states, where the bar shows
        /// ProgressPercentageComplete.
        /// </summary>
        Visibility _ProgressBarVisibility = Visibility.Collapsed;
        public Visibility ProgressBarVisibility
        {
            get { return _ProgressBarVisibility; }
            set
            {
                _ProgressBarVisibility = value;
                NotifyPropertyChanges("ProgressBarVisibility");
            }
        }

        /// <summary>
        /// Visible only in the three download states, so the size and time text shows while
        /// downloading but is hidden while installing.
        /// </summary>
        Visibility _ProgressStatusVisibility = Visibility.Collapsed;
        public Visibility ProgressStatusVisibility
        {
            get { return _ProgressStatusVisibility; }
            set
            {
                _ProgressStatusVisibility = value;
                NotifyPropertyChanges("ProgressStatusVisibility");
            }
        }

        /// <summary>
        /// Collapsed while checking, retrying, downloading or installing, and visible in every
        /// finished, error, pending and preferences state.
        /// </summary>
        Visibility _UpdateReportButton = Visibility.Collapsed;
        public Visibility UpdateReportButton
        {
            get { return _UpdateReportButton; }
            set
            {
                _UpdateReportButton = value;
                NotifyPropertyChanges("UpdateReportButton");
            }
        }

        Visibility _ContinueBtn = Visibility.Collapsed;
        public Visibility ContinueBtn
        {
            get { return _ContinueBtn; }
            set
            {
                _ContinueBtn = value;
                NotifyPropertyChanges("ContinueBtn");
            }
        }

        Visibility _RestartButton = Visibility.Collapsed;
        public Visibility RestartButton
        {
            get { return _RestartButton; }
            set
            {
                _RestartButton = value;
                NotifyPropertyChanges("RestartButton");
            }
        }

        /// <summary>
        /// Visible only in the four error states: disk space, install, network and web service.
        /// </summary>
        Visibility _RetryBtn = Visibility.Collapsed;
        public Visibility RetryBtn
        {
            get { return _RetryBtn; }
            set
            {
                _RetryBtn = value;
                NotifyPropertyChanges("RetryBtn");
            }
        }

        /// <summary>
        /// Visible only in Error_Network; the other three error states keep it collapsed.
        /// </summary>
        Visibility _NetworkReqButton = Visibility.Collapsed;
        public Visibility NetworkReqButton
        {
            get { return _NetworkReqButton; }
            set
            {
                _NetworkReqButton = value;
                NotifyPropertyChanges("NetworkReqButton");
            }
        }

        /// <summary>
        /// Has no initializer, so it starts as Visible, the zero value of Visibility. When the
        /// constructor gets a null updateInfo, no state is applied, so this and _ImInfo_Visbility
        /// stay Visible while the other visibilities stay Collapsed.
        /// </summary>
        Visibility _Image_Visibility;
        public Visibility Image_Visibility
        {
            get { return _Image_Visibility; }
            set
            {
                _Image_Visibility = value;
                NotifyPropertyChanges("Image_Visibility");
            }

        }
        /// <summary>
        /// In every case of SetUpdateStates this is the opposite of Image_Visibility: the busy icon
        /// shows while checking, retrying, downloading or installing, and the image shows
        /// otherwise.
        /// </summary>
        Visibility _BusyIcon_Visibility = Visibility.Collapsed;
        public Visibility BusyIcon_Visibility
        {
            get { return _BusyIcon_Visibility; }
            set
            {
                _BusyIcon_Visibility = value;
                NotifyPropertyChanges("BusyIcon_Visibility");
            }
        }

        /// <summary>
        /// Visible only in the four error states; finished, pending and preferences states show the
        /// info icon instead.
        /// </summary>
        Visibility _ImError_Visbility = Visibility.Collapsed;
        public Visibility ImError_Visbility
        {
            get { return _ImError_Visbility; }
            set
            {
                _ImError_Visbility = value;
                NotifyPropertyChanges("ImError_Visbility");
            }
        }

        Visibility _ImWarning_Visbility = Visibility.Collapsed;
        public Visibility ImWarning_Visbility
        {
            get { return _ImWarning_Visbility; }
            set
            {
                _ImWarning_Visbility = value;
                NotifyPropertyChanges("ImWarning_Visbility");
            }
        }
        /// <summary>
        /// Also has no initializer, so it starts as Visible until a state is applied.
        /// </summary>
        Visibility _ImInfo_Visbility;
        public Visibility ImInfo_Visbility
        {
            get { return _ImInfo_Visbility; }
            set
            {
                _ImInfo_Visbility = value;
                NotifyPropertyChanges("ImInfo_Visbility");
            }
        }

        /// <summary>
        /// Visible in the no-update, plug-in-complete, pending and preferences states, and
        /// collapsed in both states reached after a utility install.
        /// </summary>
        Visibility _C4UButton = Visibility.Collapsed;
        public Visibility C4UButton
        {
            get { return _C4UButton; }
            set
            {
                _C4UButton = value;
                NotifyPropertyChanges("C4UButton");
            }
        }

        /// <summary>
        /// Visible in the no-update, Plugins_Only_Complete, Util_Only_Complete and pending states;
        /// the partial, combined-complete and preferences states hide it.
        /// </summary>
        Visibility _SupportedModelsButton = Visibility.Collapsed;
        public Visibility SupportedModelsButton
        {
            get { return _SupportedModelsButton; }
            set
            {
                _SupportedModelsButton = value;
                NotifyPropertyChanges("SupportedModelsButton");
            }
        }

        /// <summary>
        /// Follows SupportedModelsButton, except that Start_Preferences also shows it.
        /// </summary>
        Visibility _RelNotesButton = Visibility.Collapsed;
        public Visibility RelNotesButton
        {
            get { return _RelNotesButton; }
            set
            {
                _RelNotesButton = value;
                NotifyPropertyChanges("RelNotesButton");
            }
        }

        /// <summary>
        /// Set to a resource message only in Util_Only_Complete and Util_Plugin_Complete, and set
        /// to null by every other state.
        /// </summary>
        string _ImageHeader_Tooltip;
        public string ImageHeader_Tooltip
        {
            get { return _ImageHeader_Tooltip; }
            set
            {
                _ImageHeader_Tooltip = value;
                NotifyPropertyChanges("ImageHeader_Tooltip");
            }
        }
        /// <summary>
        /// Visible only in Start_Preferences, which SetAutoC4UDisabled applies.
        /// </summary>
        Visibility _PreferencesBtn_Visbility = Visibility.Collapsed;
        public Visibility PreferencesBtn_Visbility
        {
            get { return _PreferencesBtn_Visbility; }
            set
            {
                _PreferencesBtn_Visbility = value;
                NotifyPropertyChanges("PreferencesBtn_Visbility");
            }
        }


        /// <summary>
        /// The update lists for the current run. The constructor replaces this instance with
        /// UpdateInfo.AutoDownloadWebUpdates, so both refer to one object, and corrupted plug-ins
        /// removed here also disappear from the lists reached through UpdateInfo. ViewUpdateReport
        /// passes the field by reference, so the report can replace it.
        /// </summary>
        WebUpdates webUpdates = new WebUpdates();

        /// <summary>
        /// Screen states, each applied by one case of SetUpdateStates.
        /// Util_Plugin_Download_Available has an empty case and Util_Only_Download_Available has
        /// none, so applying either one leaves every property as it was.
        /// </summary>
        private enum UpdateStates
        {
            Plugins_Only_Download,
            Plugins_Only_Install,
            Plugins_Only_Complete,
            Plugins_Only_Complete_partially,
            Util_Only_Download_Available,
            Util_Only_Download,
            Util_Only_Install,
            Util_Only_Complete,
            Util_Plugin_Download_Available,
            Util_Plugin_Download_Util,
            Util_Plugin_Download_Plugin,
            Util_Plugin_Install_Util,
            Util_Plugin_Install_Plugin,
            Util_Plugin_Complete,
            No_Updates,
            No_Plugin_Updates,
            No_Utility_Updates,
            Checking_in_Progress,
            Retry_Download,
            Pending_Updates_Available,
            Start_Preferences,
            Error_WebService_Unavailable,
            Error_Install_Updates,
            Error_Network,
            Error_Disk_Space
        }
        /// <summary>
        /// The kind of run. The constructor picks it from which lists are non-empty, and
        /// OnInstallUpdateEvent later narrows it to Plugins_Only_Partially when corrupted plug-ins
        /// are reported. StartDownload, ContinueUpdate and both status handlers branch on it.
        /// </summary>
        public enum AvailableUpdateType
        {
            Plugins_Only,
            Plugins_Only_Partially,
            Utility_Only,
            Utility_And_Plugins,
            No_Updates,
            No_Utility_Updates,
            No_Plugin_Updates
        }

        /// <summary>
        /// The asynchronous step now running. The status handlers read this, not the event
        /// arguments, to tell an application completion from a plug-in completion.
        /// </summary>
        private enum CheckForUpdatesFlowState
        {
            Idle,
            DownloadingAppUpdates,
            DownloadingPlugInUpdates,
            InstallingAppUpdates,
            InstallingPlugInUpdates,
            Complete
        }

        /// <summary>
        /// Formatted by GetDownloadSize into the progress text shown when a plug-in-only download
        /// begins.
        /// </summary>
        long pendingPlugInDownloadSize;
        /// <summary>
        /// Read when a download completes: while true, the download handler does not start the
        /// install step. StartDownload clears it at the start of each run.
        /// </summary>
        public bool PauseInstall;
        /// <summary>
        /// Set by the first reported download or install failure. While it is set, completion
        /// events are ignored and the guarded error branches report nothing more. RetryUpdate and
        /// BeginCheckForUpdates clear it.
        /// </summary>
        private bool ErrorOccured;
        /// <summary>
        /// Set when the application download fails. A combined run that still gets a plug-in
        /// download completion then shows Error_Install_Updates instead of installing.
        /// </summary>
        private bool AppDownloadErrorOccured;
        public bool CheckForUpdatesInProgress;
        /// <summary>
        /// Set by the first CancelCheckForUpdates call, so later calls skip the detach.
        /// </summary>
        public bool CheckForUpdatesCanceled;
        /// <summary>
        /// The list handed to InstallPlugInsAsync. It starts as the check's pending plug-in list,
        /// and the handlers replace it with NewPlugins followed by PluginUpdates before a
        /// plug-ins-only or combined plug-in install.
        /// </summary>
        private List<ScannerPlugInVersion> PendingPluginUpdates;
        /// <summary>
        /// The corrupted plug-ins reported by the last install event; until such an event arrives
        /// it is null.
        /// </summary>
        public List<ScannerPlugInVersion> CorruptedPlugInsList { get; set; }
        public bool restartRequired = false;
        /// <summary>
        /// The constructor sets it to No_Updates first and keeps that value when the web update
        /// lists are null.
        /// </summary>
        AvailableUpdateType Update_Type;
        /// <summary>
        /// Created by RetryUpdate for one 1.5-second delay and discarded on its first tick.
        /// </summary>
        DispatcherTimer RetryUpdateTimer = null;
        /// <summary>
        /// Built once in the constructor and reused for every attach and detach with NGEvents. Each
        /// step's handlers are added when the step starts and removed when it ends or fails, and
        /// DetachListners removes all four.
        /// </summary>
        private EventHandler<WebDownloadStatusEventArgs> chkUpdateWebDownloadEventHandler;
        private EventHandler<WebDownloadProgressEventArgs> chkUpdateWebDownloadProgressEventHandler;
        private EventHandler<InstallUpdateEventArgs> chkUpdateInstallEventHandler;
        private EventHandler<InstallUpdatesProgressEventArgs> chkUpdateInstallProgressEventHandler;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the handlers on the first failure and handled by this object itself; the
        /// constructor wires them to show the web-service or install error state.
        /// </summary>
        public event System.EventHandler CheckForUpdatesWebServiceError;
        public event System.EventHandler CheckForUpdatesInstallError;
        /// <summary>
        /// Raised for the owner: RestartUpdateCheck when a new check is wanted, and
        /// ShowRestartDialog when a utility update has been installed. Both are invoked without a
        /// null test, so a handler must be attached before a run reaches those points.
        /// </summary>
        public event System.EventHandler RestartUpdateCheck;
        public event System.EventHandler ShowRestartDialog;
        /// <summary>
        /// Raises PropertyChanged for the given name. Each setter passes its own property name as a
        /// string, which must match the property for bindings to refresh. Nothing is raised when no
        /// handler is attached, as during construction.
        /// </summary>
        public void NotifyPropertyChanges(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
            }
        }

     
        /// <summary>
        /// Idle after construction. ContinueUpdate, DownloadPlugInUpdates, the install methods and
        /// the event handlers move it forward, and it is set to Complete when a run finishes.
        /// </summary>
        private CheckForUpdatesFlowState CurrentState;

        /// <summary>
        /// Does nothing when updateInfo is null: no state is applied and the handler delegates stay
        /// null. Otherwise it resets the run, wires the two internal error events, shows the
        /// checking state and classifies the updates. No download starts until StartDownload is
        /// called.
        /// </summary>
        public CheckForUpdatesBackgroundProcess(CheckForUpdatesInfo updateInfo)
        {
            if (updateInfo != null)
            {
                // Cleared before anything starts; ContinueUpdate and the plug-in branch of
                // StartDownload set it when a download begins, and the completion and error paths
                // clear it again.
                ApplicationManager.GetManager().IsC4URunning = false;
                ErrorOccured = false;
                UpdateInfo = updateInfo;
                CurrentState = CheckForUpdatesFlowState.Idle;
                chkUpdateWebDownloadEventHandler = new EventHandler<WebDownloadStatusEventArgs>(OnWebDownloadEvent);
                chkUpdateWebDownloadProgressEventHandler = new EventHandler<WebDownloadProgressEventArgs>(OnWebDownloadProgressEvent);
                chkUpdateInstallEventHandler = new EventHandler<InstallUpdateEventArgs>(OnInstallUpdateEvent);
                chkUpdateInstallProgressEventHandler = new EventHandler<InstallUpdatesProgressEventArgs>(OnInstallUpdatesProgressEvent);
                this.CheckForUpdatesWebServiceError += new EventHandler(OnCheckForUpdatesWebServiceError);
                this.CheckForUpdatesInstallError += new EventHandler(OnCheckForUpdatesInstallError);
                Update_Type = AvailableUpdateType.No_Updates;
                // Applied while no view can have subscribed yet, so no PropertyChanged is raised
                // here; the stored values are what a binding reads when it attaches.
                SetUpdateStates(UpdateStates.Checking_in_Progress, 0, "");
                System.Threading.Thread.Sleep(10);
                // Used as-is only if InstallPlugInUpdates runs before a download or install
                // handler replaces it with the combined list.
                PendingPluginUpdates = UpdateInfo.AutoDownloadPendingPluginUpdates;
                webUpdates = UpdateInfo.AutoDownloadWebUpdates;
                modifyWebUpdatesWithCorruptedPlugins(ref webUpdates);
                // Null web update lists leave the type at No_Updates and skip classification.
                if (webUpdates != null)
                {
                    // The tests run in order and the first match wins, so plug-ins together with
                    // application updates always count as Utility_And_Plugins, even when corrupted
                    // plug-ins exist. For example, 2 new plug-ins, 0 application updates and 1
                    // corrupted entry give Plugins_Only_Partially, while 0, 0 and 0 give
                    // No_Updates.
                    if (((webUpdates.NewPlugins.Count > 0) ||
                    (webUpdates.PluginUpdates.Count > 0)) &&
                    (webUpdates.ApplicationUpdates.Count > 0))
                    {
                        //Utility and Plugin 
                        Update_Type = AvailableUpdateType.Utility_And_Plugins;
                    }
                    else if (((webUpdates.NewPlugins.Count > 0) || (webUpdates.PluginUpdates.Count > 0)) && (webUpdates.ApplicationUpdates.Count == 0) && (webUpdates.CorruptedPlugins.Count > 0))
                    {
                        // A partial run from the start ends in the partial message on completion,
                        // and also on an install error.
                        Update_Type = AvailableUpdateType.Plugins_Only_Partially;
                    }
                    else if ((webUpdates.NewPlugins.Count > 0 || webUpdates.PluginUpdates.Count > 0) && (webUpdates.ApplicationUpdates.Count == 0))
                    {
                        //Plugin only available
                        Update_Type = AvailableUpdateType.Plugins_Only;
                    }
                    else if ((webUpdates.NewPlugins.Count == 0) && (webUpdates.PluginUpdates.Count == 0) && (webUpdates.ApplicationUpdates.Count > 0))
                    {
                        //Utility only available
                        Update_Type = AvailableUpdateType.Utility_Only;
                    }
                    else if ((webUpdates.NewPlugins.Count == 0) && (webUpdates.PluginUpdates.Count == 0) && (webUpdates.ApplicationUpdates.Count == 0))
                    {
                        //No Updates available
                        Update_Type = AvailableUpdateType.No_Updates;
                    }
                }
            }
        }

        /// <summary>
        /// Reached through CheckForUpdatesWebServiceError when any download other than the
        /// application download fails.
        /// </summary>
        private void OnCheckForUpdatesWebServiceError(object sender, EventArgs e)
        {
            SetUpdateStates(UpdateStates.Error_WebService_Unavailable, 0, "");
        }
        /// <summary>
        /// Reached through CheckForUpdatesInstallError after the first failed install event or
        /// failed install progress report.
        /// </summary>
        private void OnCheckForUpdatesInstallError(object sender, EventArgs e)
        {
            modifyWebUpdatesWithCorruptedPlugins(ref webUpdates);
            // Corrupted plug-ins are removed from NewPlugins and PluginUpdates first, so this test
            // sees only the plug-ins still to install. When some remain and others were corrupted,
            // the run is reported as partially complete instead of as an install error.
            if ((webUpdates.NewPlugins.Count > 0 || webUpdates.PluginUpdates.Count > 0)
               && webUpdates.CorruptedPlugins.Count > 0)
            {
                SetUpdateStates(UpdateStates.Plugins_Only_Complete_partially, 0, "");
            }
            else
            {
                SetUpdateStates(UpdateStates.Error_Install_Updates, 0, "");
            }
        }

        /// <summary>
        /// Starts the plug-in download for NewPlugins followed by PluginUpdates. When both lists
        /// are empty it starts no download and leaves CurrentState unchanged.
        /// </summary>
        public void DownloadPlugInUpdates()
        {
            ApplicationManager ApplicationManager = ApplicationManager.GetManager();
            webUpdates.CurrentType = GlobalEnumerations.WebUpdateFileTypes.PlugInSetupFiles;
            List<ScannerPlugInVersion> CombinedPluginList = new List<ScannerPlugInVersion>();
            CombinedPluginList.AddRange(webUpdates.NewPlugins);
            CombinedPluginList.AddRange(webUpdates.PluginUpdates);

            if (CombinedPluginList.Count > 0)
            {
                CurrentState = CheckForUpdatesFlowState.DownloadingPlugInUpdates;
                // CurrentState is set before the asynchronous call, so a completion event routes
                // to the plug-in branches of OnWebDownloadEvent.
                ApplicationManager.DownloadPlugInsAsync(CombinedPluginList);
            }
        }

        /// <summary>
        /// The entry point for a run. It attaches the download handlers, then starts the
        /// application download for the two utility types or the plug-in download for every other
        /// type. The handlers are attached before any download starts so that no status event is
        /// missed; RetryUpdateTimer_Tick detaches them first, so a retry does not attach them
        /// twice.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                ApplicationManager ApplicationManager = ApplicationManager.GetManager();
                NGEvents.GetManager().WebDownloadEvent += chkUpdateWebDownloadEventHandler;
                NGEvents.GetManager().WebDownloadProgressEvent += chkUpdateWebDownloadProgressEventHandler;
                PauseInstall = false;
                if (Update_Type == AvailableUpdateType.Utility_And_Plugins)
                {
                    ContinueUpdate();
                }
                else if (Update_Type == AvailableUpdateType.Utility_Only)
                {
                    ContinueUpdate();
                }
                else //Plugin only
                {
                    // Reached for Plugins_Only and Plugins_Only_Partially, and also for No_Updates
                    // and the other no-update types. With no plug-ins, DownloadPlugInUpdates
                    // starts nothing, and the download state applied here stays on screen.
                    ApplicationManager.IsC4URunning = true;
                    SetUpdateStates(UpdateStates.Plugins_Only_Download, 0, GetDownloadSize(pendingPlugInDownloadSize));
                    DownloadPlugInUpdates();
                }
            }
            catch (Exception exp)
            {
            }
        }

        /// <summary>
        /// Applies one screen state by assigning the whole group of bound properties; each
        /// assignment raises its own PropertyChanged, even when the value is unchanged. ProgValue
        /// is used by the download, install, checking, retry, pending and preferences states, and
        /// ProgMsg only by the download, checking and retry states; the other states ignore both.
        /// The two utility-complete cases also raise ShowRestartDialog synchronously before
        /// returning.
        /// </summary>
        private void SetUpdateStates(UpdateStates State, int ProgValue, string ProgMsg)
        {
            switch (State)
            {
                // Changes nothing; the screen keeps whatever the previous state set.
                case UpdateStates.Util_Plugin_Download_Available:
                    break;

                case UpdateStates.Error_Disk_Space:

                    // The error states share one layout: progress hidden, the report and retry
                    // buttons shown, and the error icon shown. They differ only in the message
                    // and, for Error_Network, the network button.
                    UpdateStatusMessage = NGCheckForUpdatesRes.ThereIsNotEnoughDisk_Message + " ";
                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Visible;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Visible;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;
                    break;

                case UpdateStates.Error_Install_Updates:

                    UpdateStatusMessage = NGCheckForUpdatesRes.ErrorInstallingUpdat_Message + " ";
                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Visible;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Visible;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    C4UButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Error_Network:

                    UpdateStatusMessage = NGCheckForUpdatesRes.NoInternetConnection_Message + " ";
                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Visible;
                    NetworkReqButton = Visibility.Visible;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;


                    ImError_Visbility = Visibility.Visible;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Error_WebService_Unavailable:

                    UpdateStatusMessage = NGCheckForUpdatesRes.K_123ScanUpdaterWebSe_Message + " ";
                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Visible;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Visible;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;
                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.No_Updates:

                    // The timestamp is taken when this state is applied, not when the check ran,
                    // and uses the current culture's short date and time patterns.
                    UpdateStatusMessage = NGCheckForUpdatesRes.YourUtilityAndPlugI_Message2 + " " + DateTime.Now.ToShortDateString() +
                        ", " + DateTime.Now.ToShortTimeString() + ".";



                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;
                case UpdateStates.No_Plugin_Updates:

                    UpdateStatusMessage = NGCheckForUpdatesRes.YourPluginsUptoDate_Message + " " + DateTime.Now.ToShortDateString() +
                        ", " + DateTime.Now.ToShortTimeString() + ".";

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.No_Utility_Updates:

                    UpdateStatusMessage = NGCheckForUpdatesRes.YourUtilityUptoDate_Message + " " + DateTime.Now.ToShortDateString() +
                        ", " + DateTime.Now.ToShortTimeString() + ".";

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Plugins_Only_Complete:

                    UpdateStatusMessage = NGCheckForUpdatesRes.PlugInSUpdatedSuc_Message + " " + DateTime.Now.ToShortDateString() +
                        ", " + DateTime.Now.ToShortTimeString() + ".";

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Plugins_Only_Complete_partially:

                    // Unlike the other finished states, this message carries no timestamp, and the
                    // supported-models and release-notes buttons stay hidden.
                    UpdateStatusMessage = NGCheckForUpdatesRes.PlugInSUpdatedPartiallySuc_Message;

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;

                    ImageHeader_Tooltip = null;

                    break;

                // The plug-in download layout. ProgMsg starts as the formatted pending size and is
                // replaced by OnWebDownloadProgressEvent as data arrives.
                case UpdateStates.Plugins_Only_Download:

                    UpdateStatusMessage = NGCheckForUpdatesRes.DownloadingPlugIns;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Visible;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;

                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                // The install layouts keep the bar but clear and hide the text line, because
                // install progress handling updates only the percentage.
                case UpdateStates.Plugins_Only_Install:

                    UpdateStatusMessage = NGCheckForUpdatesRes.InstallingPlugIns;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                // Reached from OnInstallUpdateEvent after a utility-only install completes. It
                // sets the header tooltip and keeps C4UButton hidden.
                case UpdateStates.Util_Only_Complete:

                    UpdateStatusMessage = NGCheckForUpdatesRes.UtilityUpdatedSucces_Message + " " + DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ". " +
                        NGCheckForUpdatesRes.Restart123ScanToAct_Message;

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = NGCheckForUpdatesRes.TheUtilityUpdateRequ_Message;

                    // Raised while the state is being applied, before OnInstallUpdateEvent sets
                    // CurrentState to Complete, detaches the install handlers and records the
                    // history, so the owner's handler runs first.
                    ShowRestartDialog(null, new EventArgs());

                    break;

                case UpdateStates.Util_Only_Download:

                    UpdateStatusMessage = NGCheckForUpdatesRes.DownloadingUtilityUp_Message;

                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Visible;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Util_Only_Install:

                    UpdateStatusMessage = NGCheckForUpdatesRes.InstallingUtilityUpd_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                // Reached only when the run is still Utility_And_Plugins after its plug-in
                // install. A run narrowed to Plugins_Only_Partially ends in the partial state
                // instead and raises no restart dialog.
                case UpdateStates.Util_Plugin_Complete:

                    UpdateStatusMessage = NGCheckForUpdatesRes.UtilityAndPlugInS_Message + " " + DateTime.Now.ToShortDateString() + ", " +
                        DateTime.Now.ToShortTimeString() + ". Restart 123Scan to activate update.";

                    ProgressPercentageComplete = 0;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = NGCheckForUpdatesRes.TheUtilityUpdateRequ_Message;

                    ShowRestartDialog(null, new EventArgs());

                    break;

                // Shown in a combined run once the application download finishes and the plug-in
                // download starts; its progress starts again from 0.
                case UpdateStates.Util_Plugin_Download_Plugin:

                    UpdateStatusMessage = NGCheckForUpdatesRes.UtilityDownloadCompl_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Visible;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Util_Plugin_Download_Util:


                    UpdateStatusMessage = NGCheckForUpdatesRes.DownloadingUtilityUp_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;

                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Visible;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;

                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Util_Plugin_Install_Plugin:

                    UpdateStatusMessage = NGCheckForUpdatesRes.UtilityUpdateInstall_Message3;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                case UpdateStates.Util_Plugin_Install_Util:

                    UpdateStatusMessage = NGCheckForUpdatesRes.InstallingUtilityUpd_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Visible;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                // Applied by SetPendingUpdateAvailable: an idle, informational layout with no
                // progress shown.
                case UpdateStates.Pending_Updates_Available:


                    UpdateStatusMessage = NGCheckForUpdatesRes.CheckForUpdatesProce_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;

                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Visible;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;
                // The only state that shows the preferences button; SetAutoC4UDisabled applies it.
                case UpdateStates.Start_Preferences:


                    UpdateStatusMessage = NGCheckForUpdatesRes.AutomatedCheckForUpd_Message + " ";
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = "";
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Visible;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Visible;
                    BusyIcon_Visibility = Visibility.Collapsed;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Visible;
                    C4UButton = Visibility.Visible;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Visible;
                    PreferencesBtn_Visbility = Visibility.Visible;

                    ImageHeader_Tooltip = null;
                    break;

                // Applied by the constructor, by RetryUpdate's restart path and by
                // BeginCheckForUpdates. It shows only the busy icon and the message.
                case UpdateStates.Checking_in_Progress:

                    UpdateStatusMessage = NGCheckForUpdatesRes.CheckingForUpdates_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;

                // Shown by RetryUpdate during the 1.5-second wait before StartDownload runs again.
                case UpdateStates.Retry_Download:

                    UpdateStatusMessage = NGCheckForUpdatesRes.RetryingToDownloadUp_Message;
                    ProgressPercentageComplete = ProgValue;
                    ProgressPercentageCompleteProgMsg = ProgMsg;
                    ProgressBarVisibility = Visibility.Collapsed;
                    ProgressStatusVisibility = Visibility.Collapsed;

                    UpdateReportButton = Visibility.Collapsed;
                    ContinueBtn = Visibility.Collapsed;
                    RestartButton = Visibility.Collapsed;
                    RetryBtn = Visibility.Collapsed;
                    NetworkReqButton = Visibility.Collapsed;

                    Image_Visibility = Visibility.Collapsed;
                    BusyIcon_Visibility = Visibility.Visible;
                    ImError_Visbility = Visibility.Collapsed;
                    ImWarning_Visbility = Visibility.Collapsed;
                    ImInfo_Visbility = Visibility.Collapsed;

                    C4UButton = Visibility.Collapsed;
                    SupportedModelsButton = Visibility.Collapsed;
                    RelNotesButton = Visibility.Collapsed;
                    PreferencesBtn_Visbility = Visibility.Collapsed;
                    ImageHeader_Tooltip = null;

                    break;
            }
        }

        /// <summary>
        /// Starts the application install. The install handlers are attached on every call, so each
        /// call needs one matching detach; the completion and error paths of OnInstallUpdateEvent
        /// and the failure path of OnInstallUpdatesProgressEvent provide it.
        /// </summary>
        public void InstallAppUpdates()
        {
            CurrentState = CheckForUpdatesFlowState.InstallingAppUpdates;
            ApplicationManager ApplicationManager = ApplicationManager.GetManager();
            NGEvents.GetManager().InstallUpdateEvent += chkUpdateInstallEventHandler;
            NGEvents.GetManager().InstallUpdatesProgressEvent += chkUpdateInstallProgressEventHandler;
            ApplicationManager.InstallAppUpdatesAsync(webUpdates.ApplicationUpdates);
        }

        /// <summary>
        /// Starts the install of PendingPluginUpdates, which the handlers in this class set to the
        /// combined plug-in list before calling it. It attaches the same install handlers as
        /// InstallAppUpdates.
        /// </summary>
        public void InstallPlugInUpdates()
        {
            CurrentState = CheckForUpdatesFlowState.InstallingPlugInUpdates;
            ApplicationManager ApplicationManager = ApplicationManager.GetManager();
            NGEvents.GetManager().InstallUpdateEvent += chkUpdateInstallEventHandler;
            NGEvents.GetManager().InstallUpdatesProgressEvent += chkUpdateInstallProgressEventHandler;
            ApplicationManager.InstallPlugInsAsync(PendingPluginUpdates);
        }


        /// <summary>
        /// Handles download status events for both download steps. On completion it uses
        /// Update_Type and CurrentState to start the next download or the install; on failure it
        /// reports once and detaches. Any other state is ignored.
        /// </summary>
        private void OnWebDownloadEvent(object sender, WebDownloadStatusEventArgs e)
        {
            try
            {
                ApplicationManager ApplicationManager = ApplicationManager.GetManager();
                // A completion that arrives after a reported error is ignored until RetryUpdate or
                // BeginCheckForUpdates clears ErrorOccured.
                if (e.State == GlobalEnumerations.WebDownloadStates.DownloadComplete && ErrorOccured == false)
                {
                    if (Update_Type == AvailableUpdateType.Utility_And_Plugins)
                    {
                        // A combined run that has just finished the application download moves
                        // straight on to the plug-in download.
                        if (CurrentState == CheckForUpdatesFlowState.DownloadingAppUpdates)
                        {
                            List<ScannerPlugInVersion> CombinedPluginList = new List<ScannerPlugInVersion>();
                            CombinedPluginList.AddRange(webUpdates.NewPlugins);
                            CombinedPluginList.AddRange(webUpdates.PluginUpdates);
                            if (CombinedPluginList.Count > 0)
                            {
                                SetUpdateStates(UpdateStates.Util_Plugin_Download_Plugin, 0, "");
                                // CurrentState is set before the asynchronous call, so the next
                                // completion is taken as the plug-in download finishing.
                                CurrentState = CheckForUpdatesFlowState.DownloadingPlugInUpdates;
                                ApplicationManager.DownloadPlugInsAsync(CombinedPluginList);
                                // Returning keeps the download handlers attached, because the
                                // plug-in download that just started reports through the same
                                // events. Every other completion path falls through to the detach
                                // below.
                                return;
                            }
                        }
                        else if (CurrentState == CheckForUpdatesFlowState.DownloadingPlugInUpdates &&
                            webUpdates.ApplicationUpdates.Count > 0)
                        {
                            // The plug-in download of a combined run has finished. The application
                            // is installed first, and the plug-ins are installed only after
                            // OnInstallUpdateEvent sees that install complete.
                            if (AppDownloadErrorOccured == false)
                            {
                                // Blocks the thread that raised the event for three seconds before
                                // the install begins.
                                System.Threading.Thread.Sleep(3000);
                                // With PauseInstall set, no install is started from this handler.
                                if (PauseInstall == false)
                                {
                                    SetUpdateStates(UpdateStates.Util_Plugin_Install_Util, 0, "");
                                    InstallAppUpdates();
                                }
                            }
                            else
                            {
                                SetUpdateStates(UpdateStates.Error_Install_Updates, 0, "");
                            }
                        }
                    }
                    else if (Update_Type == AvailableUpdateType.Utility_Only)
                    {
                        // Installs only when there are application updates and the application
                        // download did not fail.
                        if (webUpdates.ApplicationUpdates.Count > 0
                            && AppDownloadErrorOccured == false)
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (PauseInstall == false)
                            {
                                SetUpdateStates(UpdateStates.Util_Only_Install, 0, "");
                                InstallAppUpdates();
                            }
                        }
                    }
                    else if (Update_Type == AvailableUpdateType.Plugins_Only || Update_Type == AvailableUpdateType.Plugins_Only_Partially)
                    {
                        // Rebuilt from the current NewPlugins and PluginUpdates, which no longer
                        // hold any plug-in already reported as corrupted, and kept in
                        // PendingPluginUpdates for InstallPlugInUpdates.
                        List<ScannerPlugInVersion> CombinedPluginList = new List<ScannerPlugInVersion>();
                        CombinedPluginList.AddRange(webUpdates.NewPlugins);
                        CombinedPluginList.AddRange(webUpdates.PluginUpdates);
                        PendingPluginUpdates = CombinedPluginList;
                        if (CombinedPluginList.Count > 0)
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (PauseInstall == false)
                            {
                                SetUpdateStates(UpdateStates.Plugins_Only_Install, 0, "");
                                InstallPlugInUpdates();
                            }
                        }
                    }
                    else if (Update_Type == AvailableUpdateType.No_Plugin_Updates)
                    {
                        SetUpdateStates(UpdateStates.No_Plugin_Updates, 0, "");
                    }
                    else if (Update_Type == AvailableUpdateType.No_Utility_Updates)
                    {
                        SetUpdateStates(UpdateStates.No_Utility_Updates, 0, "");
                    }
                    else
                    {
                        // Every other type, such as No_Updates, lands here.
                        SetUpdateStates(UpdateStates.No_Updates, 0, "");
                    }
                    // Every completion that did not start another download detaches the download
                    // handlers here, including when PauseInstall held the install back.
                    NGEvents.GetManager().WebDownloadEvent -= chkUpdateWebDownloadEventHandler;
                    NGEvents.GetManager().WebDownloadProgressEvent -= chkUpdateWebDownloadProgressEventHandler;
                }
                else if (e.State == GlobalEnumerations.WebDownloadStates.DownloadError)
                {
                    // Any download error clears IsC4URunning first, whichever step failed.
                    ApplicationManager.IsC4URunning = false;
                    // A failed application download shows the install error directly, without the
                    // ErrorOccured guard, and sets AppDownloadErrorOccured; it does not raise
                    // CheckForUpdatesWebServiceError.
                    if (CurrentState == CheckForUpdatesFlowState.DownloadingAppUpdates)
                    {
                        System.Threading.Thread.Sleep(3000);
                        SetUpdateStates(UpdateStates.Error_Install_Updates, 0, "");
                        AppDownloadErrorOccured = true;
                        NGEvents.GetManager().WebDownloadEvent -= chkUpdateWebDownloadEventHandler;
                        NGEvents.GetManager().WebDownloadProgressEvent -= chkUpdateWebDownloadProgressEventHandler;
                    }
                    else if (ErrorOccured == false)
                    {
                        NGEvents.GetManager().WebDownloadEvent -= chkUpdateWebDownloadEventHandler;
                        NGEvents.GetManager().WebDownloadProgressEvent -= chkUpdateWebDownloadProgressEventHandler;
                        ErrorOccured = true;
                        ApplicationManager.IsC4URunning = false;
                        // Handled by OnCheckForUpdatesWebServiceError, which shows
                        // Error_WebService_Unavailable.
                        CheckForUpdatesWebServiceError(null, new EventArgs());
                    }
                }
            }
            catch (Exception exp)
            {
                
            }
        }

        /// <summary>
        /// Formats a byte count for the progress text. MB values get one decimal in the current
        /// culture, KB values are truncated to whole kilobytes, and smaller values are printed as
        /// they are. For example, 1572864 gives 1.5MB, 1048576 gives 1.0MB, 1536 gives 1KB, 1048575
        /// gives 1023KB and 500 gives 500 Bytes.
        /// </summary>
        public static string GetDownloadSize(decimal dlSize)
        {
            string SizeToDown;
            if (dlSize >= MB_LIMIT)
            {
                SizeToDown = (dlSize / MB_LIMIT).ToString("N1") + "MB";
            }
            else if (dlSize >= KB_LIMIT)
            {
                SizeToDown = ((int)(dlSize / KB_LIMIT)) + "KB";
            }
            else if (dlSize >= 2)
            {
                SizeToDown = dlSize + " Bytes";
            }
            else if (Convert.ToInt32(dlSize) == 1)
            {
                SizeToDown = dlSize + " Byte";
            }
            else
            {
                // Zero and negative sizes print as 0 Bytes, while a size of exactly 1 takes the
                // singular branch above.
                SizeToDown = "0" + " Bytes";
            }
            return SizeToDown;
        }

        /// <summary>
        /// Updates the percentage and the text line during a download. The visibilities were
        /// already set by the download state, so only these two properties change.
        /// </summary>
        private void OnWebDownloadProgressEvent(object sender, WebDownloadProgressEventArgs e)
        {
            try
            {
                // The cast applies to SecondsRemaining before the division. For 125 seconds this
                // gives 2 minutes and 5 seconds, passed as 02 and 05 to the MinRemaining format.
                // For 3725 seconds it gives 62 and 05, since minutes are not capped at two digits.
                int mins = (int)e.SecondsRemaining / 60;
                int secs = (int)e.SecondsRemaining % 60;
                string SecRemString = string.Format(NGCheckForUpdatesRes.MinRemaining, mins.ToString("D2"), secs.ToString("D2"));

                string downSize = GetDownloadSize(e.DownloadedSize);
                string totDownSize = GetDownloadSize(e.TotalSize);
                // For example: 1.5MB, the Of resource, 3.0MB, the >> separator, then the remaining
                // time.
                string msgTodisp = downSize + " " + NGCheckForUpdatesRes.Of + " " + totDownSize + " >> " + SecRemString;
                ProgressPercentageComplete = e.PercentComplete;
                ProgressPercentageCompleteProgMsg = msgTodisp;
            }
            catch (Exception exp)
            {
                
            }
        }

        /// <summary>
        /// Treats Completed and FatalReboot reports as normal progress. Any other status ends the
        /// install step: both install handlers are detached, and CheckForUpdatesInstallError is
        /// raised for the first failure only.
        /// </summary>
        private void OnInstallUpdatesProgressEvent(object sender, InstallUpdatesProgressEventArgs e)
        {
            try
            {
                if (e.Status == GlobalEnumerations.IOReturnCodes.Completed || e.Status == GlobalEnumerations.IOReturnCodes.FatalReboot)
                {
                    ProgressPercentageComplete = e.PercentComplete;
                }
                else
                {
                    NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                    NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                    if (ErrorOccured == false)
                    {
                        ErrorOccured = true;
                        CheckForUpdatesInstallError(null, new EventArgs());
                    }
                }
            }
            catch (Exception exp)
            {
                
            }
        }

        /// <summary>
        /// Installs NewPlugins followed by PluginUpdates after a three-second wait, or sets
        /// CurrentState to Complete when both lists are empty.
        /// </summary>
        private void InstallAllPlugIns()
        {
            ApplicationManager ApplicationManager = ApplicationManager.GetManager();
            List<ScannerPlugInVersion> CombinedPluginList = new List<ScannerPlugInVersion>();
            CombinedPluginList.AddRange(webUpdates.NewPlugins);
            CombinedPluginList.AddRange(webUpdates.PluginUpdates);
            if (CombinedPluginList.Count > 0)
            {
                System.Threading.Thread.Sleep(3000);
                ApplicationManager.InstallPlugInsAsync(CombinedPluginList);
            }
            else
            {
                CurrentState = CheckForUpdatesFlowState.Complete;
            }
        }

        /// <summary>
        /// Handles install results for both install steps. It first records any corrupted plug-ins
        /// and may narrow the run type. On completion it moves from the application install to the
        /// plug-in install or to a finished state; on error it reports the failure.
        /// </summary>
        private void OnInstallUpdateEvent(object sender, InstallUpdateEventArgs e)
        {
            try
            {
                // Replaced on every install event, even with an empty list; the removal below runs
                // only when the new list has entries.
                CorruptedPlugInsList = e.corruptedPluginList;
                if (CorruptedPlugInsList.Count > 0)
                {
                    modifyWebUpdatesWithCorruptedPlugins(ref webUpdates);
                }

                // Reclassification happens before the state switch below, but not after the
                // utility install, so that a run opened with corrupted plug-ins still goes on to
                // install its plug-ins. Whenever plug-ins remain alongside corrupted ones, the run
                // finishes as Plugins_Only_Partially, whatever type it started as, including
                // Utility_And_Plugins.
                if (CurrentState != CheckForUpdatesFlowState.InstallingAppUpdates
                   && (webUpdates.NewPlugins.Count > 0 || webUpdates.PluginUpdates.Count > 0)
                   && webUpdates.CorruptedPlugins.Count > 0)
                {
                    // Once narrowed, the completion below takes the partial branch, so a combined
                    // run ends without Util_Plugin_Complete and without raising ShowRestartDialog.
                    Update_Type = AvailableUpdateType.Plugins_Only_Partially;
                }

                ApplicationManager ApplicationManager = ApplicationManager.GetManager();
                if (e.State == GlobalEnumerations.InstallStates.Completed && ErrorOccured == false)
                {
                    if (Update_Type == AvailableUpdateType.Utility_And_Plugins)
                    {
                        // The application install of a combined run has finished; plug-ins are
                        // installed next.
                        if (CurrentState == CheckForUpdatesFlowState.InstallingAppUpdates)
                        {
                            List<ScannerPlugInVersion> CombinedPluginList = new List<ScannerPlugInVersion>();
                            CombinedPluginList.AddRange(webUpdates.NewPlugins);
                            CombinedPluginList.AddRange(webUpdates.PluginUpdates);
                            // Rebuilt after the corrupted entries were removed above, so the
                            // install covers only the remaining plug-ins.
                            PendingPluginUpdates = CombinedPluginList;
                            if (CombinedPluginList.Count > 0)
                            {
                                // Shows the application step at 100 percent for half a second,
                                // then switches the screen to the plug-in install state at 0.
                                SetUpdateStates(UpdateStates.Util_Plugin_Install_Util, 100, "");
                                System.Threading.Thread.Sleep(500);
                                SetUpdateStates(UpdateStates.Util_Plugin_Install_Plugin, 0, "");
                                // InstallPlugInUpdates adds the install handlers again. Removing
                                // them first keeps each attached once, so each plug-in install
                                // event reaches this method once.
                                NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                                NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                                InstallPlugInUpdates();
                            }
                            // When the combined list is empty, nothing is installed and the
                            // handlers stay attached.
                            return;
                        }
                        else if (CurrentState == CheckForUpdatesFlowState.InstallingPlugInUpdates)
                        {
                            // The plug-in install of a combined run has finished. The run is
                            // closed and both install handlers are detached.
                            ApplicationManager.IsC4URunning = false;
                            SetUpdateStates(UpdateStates.Util_Plugin_Complete, 100, "");
                            CurrentState = CheckForUpdatesFlowState.Complete;
                            NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                            NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                            // Receives the lists after corrupted plug-ins were removed, so the
                            // history covers only what was installed in this run.
                            ApplicationManager.UpdateCheckForUpdateHistory(webUpdates);
                        }
                    }
                    else if (Update_Type == AvailableUpdateType.Utility_Only)
                    {
                        // A single-step run finishes on its first completion. The install state is
                        // shown at 100 percent for half a second, then the finished state,
                        // followed by the same close-down as the combined run.
                        SetUpdateStates(UpdateStates.Util_Only_Install, 100, "");
                        System.Threading.Thread.Sleep(500);
                        ApplicationManager.IsC4URunning = false;
                        SetUpdateStates(UpdateStates.Util_Only_Complete, 100, "");
                        CurrentState = CheckForUpdatesFlowState.Complete;
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                        ApplicationManager.UpdateCheckForUpdateHistory(webUpdates);
                    }
                    else if (Update_Type == AvailableUpdateType.Plugins_Only)
                    {
                        SetUpdateStates(UpdateStates.Plugins_Only_Install, 100, "");
                        System.Threading.Thread.Sleep(500);
                        ApplicationManager.IsC4URunning = false;
                        SetUpdateStates(UpdateStates.Plugins_Only_Complete, 100, "");
                        CurrentState = CheckForUpdatesFlowState.Complete;
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                        ApplicationManager.UpdateCheckForUpdateHistory(webUpdates);

                    }
                    else if (Update_Type == AvailableUpdateType.Plugins_Only_Partially)
                    {
                        // The same close-down as Plugins_Only, ending in the partial state.
                        SetUpdateStates(UpdateStates.Plugins_Only_Install, 100, "");
                        System.Threading.Thread.Sleep(500);
                        ApplicationManager.IsC4URunning = false;
                        SetUpdateStates(UpdateStates.Plugins_Only_Complete_partially, 100, "");
                        CurrentState = CheckForUpdatesFlowState.Complete;
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                        ApplicationManager.UpdateCheckForUpdateHistory(webUpdates);

                    }
                    System.Threading.Thread.Sleep(10);
                }
                else if (e.State == GlobalEnumerations.InstallStates.Error)
                {
                    // Any install failure clears IsC4URunning first.
                    ApplicationManager.IsC4URunning = false;
                    // A run already narrowed to Plugins_Only_Partially treats the error as a
                    // partial completion and records the history, without checking ErrorOccured.
                    if (Update_Type == AvailableUpdateType.Plugins_Only_Partially)
                    {
                        SetUpdateStates(UpdateStates.Plugins_Only_Install, 100, "");
                        System.Threading.Thread.Sleep(500);
                        ApplicationManager.IsC4URunning = false;
                        SetUpdateStates(UpdateStates.Plugins_Only_Complete_partially, 100, "");
                        CurrentState = CheckForUpdatesFlowState.Complete;
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                        ApplicationManager.UpdateCheckForUpdateHistory(webUpdates);

                    }
                    else if (CurrentState == CheckForUpdatesFlowState.InstallingAppUpdates)
                    {
                        // A failed application install shows the error directly and detaches,
                        // without setting ErrorOccured.
                        SetUpdateStates(UpdateStates.Error_Install_Updates, 0, "");
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                    }
                    else if (ErrorOccured == false)
                    {
                        NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
                        NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
                        ErrorOccured = true;
                        ApplicationManager.IsC4URunning = false;
                        // Handled by OnCheckForUpdatesInstallError, which can still report a
                        // partial completion when plug-ins remain alongside corrupted ones.
                        CheckForUpdatesInstallError(null, new EventArgs());
                    }
                }
            }
            catch (Exception exp)
            {
                
            }
        }

        /// <summary>
        /// Removes every corrupted entry from NewPlugins and PluginUpdates and records the list as
        /// CorruptedPlugins. It does nothing while CorruptedPlugInsList is null. The parameter
        /// shadows the field of the same name.
        /// </summary>
        private void modifyWebUpdatesWithCorruptedPlugins(ref WebUpdates webUpdates)
        {
            if (CorruptedPlugInsList != null)
            {
                // Both lists are changed in place, so every holder of this WebUpdates object,
                // including UpdateInfo, sees the removals. A second call with the same corrupted
                // list removes nothing more.
                webUpdates.NewPlugins.RemoveAll(isCorruptedPlugin);
                webUpdates.PluginUpdates.RemoveAll(isCorruptedPlugin);
                webUpdates.CorruptedPlugins = CorruptedPlugInsList;
            }
        }

        /// <summary>
        /// Compares the entry with each element of CorruptedPlugInsList using the == operator of
        /// ScannerPlugInVersion, returning at the first match. It is reached only while that list
        /// is not null.
        /// </summary>
        private bool isCorruptedPlugin(ScannerPlugInVersion s)
        {
            foreach (var corruptedPlugin in CorruptedPlugInsList)
            {
                if (s == corruptedPlugin)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes all four handlers from NGEvents, whichever step is running, so no further
        /// download or install event reaches this object.
        /// </summary>
        private void DetachListners()
        {
            NGEvents.GetManager().WebDownloadEvent -= chkUpdateWebDownloadEventHandler;
            NGEvents.GetManager().WebDownloadProgressEvent -= chkUpdateWebDownloadProgressEventHandler;
            NGEvents.GetManager().InstallUpdateEvent -= chkUpdateInstallEventHandler;
            NGEvents.GetManager().InstallUpdatesProgressEvent -= chkUpdateInstallProgressEventHandler;
        }

        /// <summary>
        /// Stops this object from following the run by detaching its handlers, and makes no call to
        /// ApplicationManager. The flag is set before the detach, so repeated calls return at the
        /// test.
        /// </summary>
        public void CancelCheckForUpdates()
        {
            if (CheckForUpdatesCanceled == false)
            {
                CheckForUpdatesCanceled = true;
                DetachListners();
            }
        }

        /// <summary>
        /// Starts the application download for the two utility types and does nothing for any other
        /// type. In a combined run, OnWebDownloadEvent starts the plug-in download once this
        /// download completes.
        /// </summary>
        public void ContinueUpdate()
        {
            ApplicationManager ApplicationManager = ApplicationManager.GetManager();
            if (Update_Type == AvailableUpdateType.Utility_And_Plugins)
            {
                ApplicationManager.IsC4URunning = true;
                SetUpdateStates(UpdateStates.Util_Plugin_Download_Util, 0, "");
                // Set before the asynchronous call, so the completion is taken as the application
                // download finishing.
                CurrentState = CheckForUpdatesFlowState.DownloadingAppUpdates;
                ApplicationManager.DownloadAppUpdatesAsync(webUpdates.ApplicationUpdates);
            }
            else if (Update_Type == AvailableUpdateType.Utility_Only)
            {
                ApplicationManager.IsC4URunning = true;
                SetUpdateStates(UpdateStates.Util_Only_Download, 0, "");
                CurrentState = CheckForUpdatesFlowState.DownloadingAppUpdates;
                ApplicationManager.DownloadAppUpdatesAsync(webUpdates.ApplicationUpdates);
            }
        }


        /// <summary>
        /// Repeats the download when there is something to update: the error flags are cleared, the
        /// retry state is shown, and StartDownload runs after a 1.5-second timer. When the web
        /// update lists are null, or the run is No_Updates, the owner is asked through
        /// RestartUpdateCheck to run the whole check again.
        /// </summary>
        public void RetryUpdate()
        {
            if (webUpdates != null && Update_Type != AvailableUpdateType.No_Updates)
            {
                ErrorOccured = false;
                AppDownloadErrorOccured = false;
                SetUpdateStates(UpdateStates.Retry_Download, 0, "");
                // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the
                // repeated download starts from that thread.
                RetryUpdateTimer = new DispatcherTimer();
                RetryUpdateTimer.Interval = TimeSpan.FromMilliseconds(1500);
                RetryUpdateTimer.Tick += new EventHandler(RetryUpdateTimer_Tick);
                RetryUpdateTimer.Start();
            }
            else
            {
                // Also reached when the constructor got null web update lists.
                ErrorOccured = false;
                AppDownloadErrorOccured = false;
                SetUpdateStates(UpdateStates.Checking_in_Progress, 0, "");
                RestartUpdateCheck(null, new EventArgs());
            }
        }

        /// <summary>
        /// Runs once: the timer is stopped and dropped, then the download handlers are detached, so
        /// the attach in StartDownload does not add a second copy.
        /// </summary>
        private void RetryUpdateTimer_Tick(object sender, EventArgs e)
        {
            RetryUpdateTimer.Stop();
            RetryUpdateTimer = null;
            NGEvents.GetManager().WebDownloadEvent -= chkUpdateWebDownloadEventHandler;
            NGEvents.GetManager().WebDownloadProgressEvent -= chkUpdateWebDownloadProgressEventHandler;
            StartDownload();
        }


        /// <summary>
        /// Clears both error flags, shows the checking state and asks the owner, through
        /// RestartUpdateCheck, to run a new check; it starts no download itself.
        /// </summary>
        public void BeginCheckForUpdates()
        {
            ErrorOccured = false;
            AppDownloadErrorOccured = false;
            SetUpdateStates(UpdateStates.Checking_in_Progress, 0, "");
            RestartUpdateCheck(null, new EventArgs());
        }

        /// <summary>
        /// Passes the shared update lists by reference to the activity report and returns the
        /// report's result; the report can replace the field through the reference.
        /// </summary>
        public bool ViewUpdateReport()
        {
            return ApplicationManager.GetManager().ShowCheckForUpdatesActivityReport(ref webUpdates);
        }

        /// <summary>
        /// Turns an automatic-check outcome into a screen. AccessDenied, WaitingForResponse and
        /// UpdateFileNotFound show the web-service error; FetchUpdateFileComplete and
        /// ReadLastUpdatedDateComplete show the network error; FetchUpdateFileError shows the
        /// disk-space error; any other value shows No_Updates. IsC4URunning is cleared in every
        /// case.
        /// </summary>
        public void SetAutoUpdateCheckError(GlobalEnumerations.AutoUpdateState errorstate)
        {
            ApplicationManager.GetManager().IsC4URunning = false;
            switch (errorstate)
            {
                case GlobalEnumerations.AutoUpdateState.AccessDenied:
                case GlobalEnumerations.AutoUpdateState.WaitingForResponse:
                case GlobalEnumerations.AutoUpdateState.UpdateFileNotFound:
                    SetUpdateStates(UpdateStates.Error_WebService_Unavailable, 0, "");
                    break;
                case GlobalEnumerations.AutoUpdateState.FetchUpdateFileComplete:
                case GlobalEnumerations.AutoUpdateState.ReadLastUpdatedDateComplete:
                    SetUpdateStates(UpdateStates.Error_Network, 0, "");
                    break;
                case GlobalEnumerations.AutoUpdateState.FetchUpdateFileError:
                    SetUpdateStates(UpdateStates.Error_Disk_Space, 0, "");
                    break;
                default:
                    SetUpdateStates(UpdateStates.No_Updates, 0, "");
                    break;
            }
        }

        /// <summary>
        /// Shows the pending-updates screen without starting any download.
        /// </summary>
        public void SetPendingUpdateAvailable()
        {
            SetUpdateStates(UpdateStates.Pending_Updates_Available, 0, "");
        }

        /// <summary>
        /// Shows the preferences screen, the only state in which the preferences button is visible.
        /// </summary>
        public void SetAutoC4UDisabled()
        {
            SetUpdateStates(UpdateStates.Start_Preferences, 0, "");
        }
    }
}
