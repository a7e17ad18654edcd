/*
 * Runs the check for updates screen end to end against a local update server: helpers write zip
 * packages, corrupted files or setups into the server's folder and build update entries pointing
 * at them, Open builds a screen and counts its restart events, and Run starts a download and polls
 * until the update report button shows. Assertions compare the screen's texts with the resource
 * messages and check the PlugIns folder and history file of the shared application manager. xUnit
 * builds a new instance for each test, so the constructor clears the manager's folders and history
 * first, and Dispose cancels every screen opened and shuts the server down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using NGApplicationManager;
using NGCheckForUpdates.Properties;
using NGSolutionGlobals;
using Xunit;
using UpdateType = NGCheckForUpdates.CheckForUpdatesBackgroundProcess.AvailableUpdateType;

// The application manager and the event hub are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGCheckForUpdates.Tests
{
    public sealed class CheckForUpdatesTests : IDisposable
    {
        /// <summary>
        /// The one shared manager; its folder and file paths are where the screens download,
        /// install and save history, so the tests check those same paths.
        /// </summary>
        private readonly ApplicationManager manager = ApplicationManager.GetManager();
        private readonly UpdateServer server = new UpdateServer();
        /// <summary>
        /// Kept so Dispose can cancel each screen opened in the test.
        /// </summary>
        private readonly List<CheckForUpdatesBackgroundProcess> screens = new List<CheckForUpdatesBackgroundProcess>();
        /// <summary>
        /// Raised by the screens and counted with Interlocked; WaitFor then polls them from the
        /// test thread.
        /// </summary>
        private int restartDialogs;
        private int restartChecks;

        public CheckForUpdatesTests()
        {
            foreach (string folder in new[] { manager.DownloadFolder, manager.PlugInsFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            // File.Delete does nothing when the file is missing, so the first run needs no check
            // here.
            File.Delete(manager.HistoryFile);
        }

        public void Dispose()
        {
            // Cancelling each screen stops it acting on events of later tests, which share the
            // NGEvents hub, as CanceledScreenIgnoresLaterDownloadEvents checks.
            screens.ForEach(screen => screen.CancelCheckForUpdates());
            server.Dispose();
        }

        /// <summary>
        /// With content null no file is written, so the entry's download ends in error; Version is
        /// always 1.0, which the report test looks for.
        /// </summary>
        private T Serve<T>(string name, string file, byte[] content) where T : UpdateVersion, new()
        {
            if (content != null)
            {
                File.WriteAllBytes(Path.Combine(server.Folder, file), content);
            }
            return new T { Name = name, Version = "1.0", DownloadUrl = server.Address + file };
        }

        /// <summary>
        /// Builds a zip holding one stored entry, &lt;name&gt;.dll of size zero bytes, which
        /// IsInstalled later looks for; NoCompression keeps the package a little over size bytes,
        /// which the progress test relies on.
        /// </summary>
        private ScannerPlugInVersion PlugIn(string name, int size = 16)
        {
            using (MemoryStream zip = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
                using (Stream entry = archive.CreateEntry(name + ".dll", CompressionLevel.NoCompression).Open())
                {
                    entry.Write(new byte[size]);
                }
                return Serve<ScannerPlugInVersion>(name, name + ".zip", zip.ToArray());
            }
        }

        private ScannerPlugInVersion CorruptedPlugIn(string name)
        {
            // Bytes that aren't an archive make ZipFile.ExtractToDirectory throw, so the manager
            // reports this plug-in as corrupted.
            return Serve<ScannerPlugInVersion>(name, name + ".zip", Encoding.ASCII.GetBytes("not an archive"));
        }

        private ApplicationVersion Utility(string content = "setup")
        {
            // Every utility is served as setup.msi, so a second call in one test overwrites the
            // first; empty content gives a setup that msiexec fails on.
            return Serve<ApplicationVersion>("Utility", "setup.msi", Encoding.ASCII.GetBytes(content));
        }

        private static WebUpdates Updates(ApplicationVersion utility, params ScannerPlugInVersion[] plugIns)
        {
            WebUpdates updates = new WebUpdates();
            if (utility != null)
            {
                updates.ApplicationUpdates.Add(utility);
            }
            updates.NewPlugins.AddRange(plugIns);
            return updates;
        }

        private CheckForUpdatesBackgroundProcess Open(WebUpdates updates, List<ScannerPlugInVersion> pending = null)
        {
            CheckForUpdatesBackgroundProcess screen = new CheckForUpdatesBackgroundProcess(new CheckForUpdatesInfo
            {
                AutoDownloadWebUpdates = updates,
                AutoDownloadPendingPluginUpdates = pending
            });
            screen.ShowRestartDialog += (sender, e) => Interlocked.Increment(ref restartDialogs);
            screen.RestartUpdateCheck += (sender, e) => Interlocked.Increment(ref restartChecks);
            screens.Add(screen);
            return screen;
        }

        private static UpdateType TypeOf(CheckForUpdatesBackgroundProcess screen)
        {
            // Reads the private field Update_Type by reflection, so renaming that field breaks
            // these tests.
            FieldInfo field = typeof(CheckForUpdatesBackgroundProcess).GetField("Update_Type", BindingFlags.NonPublic | BindingFlags.Instance);
            return (UpdateType)field.GetValue(screen);
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 50 ms and fails the test after 30 seconds instead of hanging.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Every screen that ends a run shows the update report button.
        /// </summary>
        private static void Run(CheckForUpdatesBackgroundProcess screen)
        {
            screen.StartDownload();
            WaitFor(() => screen.UpdateReportButton == Visibility.Visible);
        }

        /// <summary>
        /// Runs start and waits for the download event that follows, raised to a handler that
        /// start may subscribe ahead of this one. The server holds its answers until this handler
        /// is attached, so a quick download can't end before it.
        /// </summary>
        private void WaitForDownloadEvent(Action start, Action beforeServing = null)
        {
            using (ManualResetEventSlim downloaded = new ManualResetEventSlim())
            {
                EventHandler<WebDownloadStatusEventArgs> onDownload = (sender, e) => downloaded.Set();
                // The server holds every answer until Gate is set, so start can send its requests
                // but no download can finish yet.
                server.Gate.Reset();
                start();
                NGEvents.GetManager().WebDownloadEvent += onDownload;
                // beforeServing runs while the download is still held, which is how a screen gets
                // cancelled mid-download.
                beforeServing?.Invoke();
                server.Gate.Set();
                Assert.True(downloaded.Wait(TimeSpan.FromSeconds(30)));
                // Unsubscribed so the handler and its disposed event don't outlive this call on
                // the shared hub.
                NGEvents.GetManager().WebDownloadEvent -= onDownload;
            }
        }

        private bool IsInstalled(string plugIn)
        {
            // Matches the entry PlugIn puts in each package, extracted into PlugIns/<name>.
            return File.Exists(Path.Combine(manager.PlugInsFolder, plugIn, plugIn + ".dll"));
        }

        [Fact]
        public void OpeningPicksTheFlowFromTheUpdates()
        {
            ScannerPlugInVersion plugIn = PlugIn("A");
            WebUpdates partial = Updates(null, plugIn);
            // A corrupted plug-in from an earlier check beside a new plug-in makes the partial
            // flow; with a utility update the utility flow wins.
            partial.CorruptedPlugins.Add(CorruptedPlugIn("B"));
            WebUpdates utilityAndPartial = Updates(Utility(), plugIn);
            utilityAndPartial.CorruptedPlugins.Add(CorruptedPlugIn("B"));

            Assert.Equal(UpdateType.Utility_And_Plugins, TypeOf(Open(Updates(Utility(), plugIn))));
            Assert.Equal(UpdateType.Utility_And_Plugins, TypeOf(Open(utilityAndPartial)));
            Assert.Equal(UpdateType.Plugins_Only, TypeOf(Open(Updates(null, plugIn))));
            Assert.Equal(UpdateType.Plugins_Only_Partially, TypeOf(Open(partial)));
            Assert.Equal(UpdateType.Utility_Only, TypeOf(Open(Updates(Utility()))));
            Assert.Equal(UpdateType.No_Updates, TypeOf(Open(Updates(null))));
            // A null WebUpdates is taken as no updates.
            Assert.Equal(UpdateType.No_Updates, TypeOf(Open(null)));
        }

        [Fact]
        public void PlugInsOnlyAreDownloadedInstalledAndSaved()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, PlugIn("A"), PlugIn("B")));
            Run(screen);

            // StartsWith leaves any text after the resource message unchecked.
            Assert.StartsWith(NGCheckForUpdatesRes.PlugInSUpdatedSuc_Message, screen.UpdateStatusMessage);
            Assert.True(IsInstalled("A") && IsInstalled("B"));
            // The history line is waited for, not read at once; the compact JSON written by
            // UpdateCheckForUpdateHistory has no space after the colon.
            WaitFor(() => File.Exists(manager.HistoryFile) && File.ReadAllText(manager.HistoryFile).Contains("\"Name\":\"B\""));
        }

        [Fact]
        public void UtilityOnlyIsInstalledThroughMsiexecAndAsksForRestart()
        {
            // A wrapper ahead of msiexec on PATH logs the call, then runs the msiexec after it.
            string wrapper = Path.Combine(server.Folder, "msiexec");
            // ${PATH#*:} drops the first PATH entry, the server folder, so exec finds the next
            // msiexec instead of the wrapper; $0.log is the wrapper's path plus .log.
            File.WriteAllText(wrapper, "#!/bin/sh\necho \"$@\" >> \"$0.log\"\nPATH=\"${PATH#*:}\" exec msiexec \"$@\"\n");
            File.SetUnixFileMode(wrapper, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepended so the wrapper is found first; the finally block puts PATH back for later
            // tests.
            Environment.SetEnvironmentVariable("PATH", server.Folder + ":" + path);
            try
            {
                ApplicationVersion utility = Utility();
                CheckForUpdatesBackgroundProcess screen = Open(Updates(utility));
                Run(screen);

                Assert.StartsWith(NGCheckForUpdatesRes.UtilityUpdatedSucces_Message, screen.UpdateStatusMessage);
                WaitFor(() => restartDialogs == 1);
                // echo joins the arguments with single spaces and ends with a newline, so this
                // checks both their order and that each was passed.
                Assert.Equal("/i " + manager.GetDownloadPath(utility) + " /qn\n", File.ReadAllText(wrapper + ".log"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void UtilityAndPlugInsAreBothDownloadedThenInstalled()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(Utility(), PlugIn("A")));
            Run(screen);

            Assert.StartsWith(NGCheckForUpdatesRes.UtilityAndPlugInS_Message, screen.UpdateStatusMessage);
            Assert.True(IsInstalled("A"));
            // A utility install asks for a restart even when plug-ins were installed with it.
            WaitFor(() => restartDialogs == 1);
        }

        [Fact]
        public void CorruptedPlugInBesideAGoodOneEndsPartially()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, PlugIn("Good"), CorruptedPlugIn("Bad")));
            Run(screen);

            Assert.Equal(NGCheckForUpdatesRes.PlugInSUpdatedPartiallySuc_Message, screen.UpdateStatusMessage);
            Assert.True(IsInstalled("Good"));
            // A corrupted package leaves no folder behind.
            Assert.False(Directory.Exists(Path.Combine(manager.PlugInsFolder, "Bad")));

            // The same holds for updates of installed plug-ins.
            WebUpdates plugInUpdates = new WebUpdates();
            plugInUpdates.PluginUpdates.AddRange(new[] { PlugIn("Newer"), CorruptedPlugIn("Broken") });
            CheckForUpdatesBackgroundProcess updating = Open(plugInUpdates);
            Run(updating);
            Assert.Equal(NGCheckForUpdatesRes.PlugInSUpdatedPartiallySuc_Message, updating.UpdateStatusMessage);
        }

        [Fact]
        public void UtilityWithACorruptedPlugInEndsPartiallyOnce()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(Utility(), PlugIn("Good"), CorruptedPlugIn("Bad")));
            Run(screen);
            // A second handling of the install event would show the install screen again, then
            // the partial-success screen and a second history line, within a second.
            Thread.Sleep(1500);

            Assert.Equal(NGCheckForUpdatesRes.PlugInSUpdatedPartiallySuc_Message, screen.UpdateStatusMessage);
            // One history line shows the run was saved once.
            Assert.Single(File.ReadAllLines(manager.HistoryFile));
        }

        [Fact]
        public void RunOpenedWithCorruptedPlugInsInstallsTheOthers()
        {
            WebUpdates updates = Updates(null, PlugIn("Good"));
            // A plug-in already corrupted in an earlier check still makes the run partial, though
            // every package here installs.
            updates.CorruptedPlugins.Add(CorruptedPlugIn("Earlier"));
            CheckForUpdatesBackgroundProcess screen = Open(updates);
            Run(screen);

            Assert.Equal(NGCheckForUpdatesRes.PlugInSUpdatedPartiallySuc_Message, screen.UpdateStatusMessage);
            Assert.True(IsInstalled("Good"));

            // With a utility update, the plug-ins are installed after the utility.
            WebUpdates withUtility = Updates(Utility(), PlugIn("Other"));
            withUtility.CorruptedPlugins.Add(CorruptedPlugIn("Earlier"));
            Run(Open(withUtility));
            Assert.True(IsInstalled("Other"));
        }

        [Fact]
        public void DownloadProgressShowsSizesAndTimeRemaining()
        {
            // The 3000-byte entry plus the zip headers comes to just over 3072 bytes, which
            // GetDownloadSize shows as 3KB.
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, PlugIn("A", 3000)));
            List<string> messages = new List<string>();
            screen.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ProgressPercentageCompleteProgMsg")
                {
                    lock (messages)
                    {
                        messages.Add(screen.ProgressPercentageCompleteProgMsg);
                    }
                }
            };
            Run(screen);

            // At the last chunk the downloaded size equals the total, so the remaining time is 0
            // and both minutes and seconds show as 00.
            string remaining = string.Format(NGCheckForUpdatesRes.MinRemaining, "00", "00");
            Assert.Contains("3KB " + NGCheckForUpdatesRes.Of + " 3KB >> " + remaining, messages);
        }

        [Fact]
        public void ErrorsEndOnTheirScreens()
        {
            // The missing file fails its request before any body is read, so the run ends with the
            // web service message and nothing installs.
            ScannerPlugInVersion missing = Serve<ScannerPlugInVersion>("Missing", "Missing.zip", null);
            CheckForUpdatesBackgroundProcess plugInDownload = Open(Updates(null, PlugIn("A"), missing));
            Run(plugInDownload);
            // The screen adds a space after the resource message on error screens.
            Assert.Equal(NGCheckForUpdatesRes.K_123ScanUpdaterWebSe_Message + " ", plugInDownload.UpdateStatusMessage);

            // A failed utility download ends with the install error message, not the web service
            // one.
            CheckForUpdatesBackgroundProcess utilityDownload = Open(Updates(Serve<ApplicationVersion>("Utility", "missing.msi", null)));
            Run(utilityDownload);
            Assert.Equal(NGCheckForUpdatesRes.ErrorInstallingUpdat_Message + " ", utilityDownload.UpdateStatusMessage);

            // An empty setup downloads but msiexec returns nonzero, which RunSetup passes on as a
            // failure.
            CheckForUpdatesBackgroundProcess utilitySetup = Open(Updates(Utility("")));
            Run(utilitySetup);
            Assert.Equal(NGCheckForUpdatesRes.ErrorInstallingUpdat_Message + " ", utilitySetup.UpdateStatusMessage);

            // With every package corrupted, InstallPlugInsAsync reports Error.
            CheckForUpdatesBackgroundProcess plugInInstall = Open(Updates(null, CorruptedPlugIn("Bad"), CorruptedPlugIn("Worse")));
            Run(plugInInstall);
            Assert.Equal(NGCheckForUpdatesRes.ErrorInstallingUpdat_Message + " ", plugInInstall.UpdateStatusMessage);
            // No error path asks for a restart.
            Assert.Equal(0, restartDialogs);
        }

        [Fact]
        public void RetryDownloadsAgainOrRestartsTheCheck()
        {
            ScannerPlugInVersion later = Serve<ScannerPlugInVersion>("A", "A.zip", null);
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, later));
            Run(screen);
            Assert.Equal(NGCheckForUpdatesRes.K_123ScanUpdaterWebSe_Message + " ", screen.UpdateStatusMessage);

            // Writes A.zip now, so the retried download finds it.
            PlugIn("A");
            screen.RetryUpdate();
            // The retry message is set at once, before the new download ends.
            Assert.Equal(NGCheckForUpdatesRes.RetryingToDownloadUp_Message, screen.UpdateStatusMessage);
            WaitFor(() => screen.UpdateReportButton == Visibility.Visible);
            Assert.StartsWith(NGCheckForUpdatesRes.PlugInSUpdatedSuc_Message, screen.UpdateStatusMessage);
            Assert.True(IsInstalled("A"));

            CheckForUpdatesBackgroundProcess noUpdates = Open(Updates(null));
            noUpdates.RetryUpdate();
            noUpdates.BeginCheckForUpdates();
            // With no updates, RetryUpdate and BeginCheckForUpdates each ask for a new check, one
            // RestartUpdateCheck event apiece.
            Assert.Equal(2, restartChecks);
        }

        [Fact]
        public void CanceledScreenIgnoresLaterDownloadEvents()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, PlugIn("A")));
            // The screen is cancelled while the server holds the download, so the download event
            // arrives only after cancelling.
            WaitForDownloadEvent(screen.StartDownload, screen.CancelCheckForUpdates);

            // Status and progress stay as they were when the download began, and nothing is
            // installed.
            Assert.Equal(NGCheckForUpdatesRes.DownloadingPlugIns, screen.UpdateStatusMessage);
            Assert.Equal(0, screen.ProgressPercentageComplete);
            Assert.False(IsInstalled("A"));
        }

        [Fact]
        public void ReportShowsThisRunOrTheLastSavedOne()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // The manager writes the report to standard output, so it is captured here.
            Console.SetOut(output);
            try
            {
                // With this run's updates the report shows them, dated now.
                Assert.True(Open(Updates(null, PlugIn("Now"))).ViewUpdateReport());
                Assert.Contains("New plug-ins: Now 1.0", output.ToString());

                manager.UpdateCheckForUpdateHistory(Updates(null, PlugIn("First")));
                manager.UpdateCheckForUpdateHistory(Updates(Utility(), PlugIn("Last")));
                // A null run makes the manager read the last history line, which is the second
                // entry.
                Assert.True(Open(null).ViewUpdateReport());
                Assert.Contains("Utility updates: Utility 1.0", output.ToString());
                Assert.Contains("New plug-ins: Last 1.0", output.ToString());
                // Only the last line is read, so the earlier run never shows.
                Assert.DoesNotContain("First", output.ToString());

                File.Delete(manager.HistoryFile);
                // No history file means no report and false.
                Assert.False(Open(null).ViewUpdateReport());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void AutoUpdateStatesSetTheirScreens()
        {
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null));
            screen.SetAutoUpdateCheckError(GlobalEnumerations.AutoUpdateState.AccessDenied);
            Assert.Equal(NGCheckForUpdatesRes.K_123ScanUpdaterWebSe_Message + " ", screen.UpdateStatusMessage);
            // ReadLastUpdatedDateComplete is taken as no internet connection and shows the network
            // button.
            screen.SetAutoUpdateCheckError(GlobalEnumerations.AutoUpdateState.ReadLastUpdatedDateComplete);
            Assert.Equal(NGCheckForUpdatesRes.NoInternetConnection_Message + " ", screen.UpdateStatusMessage);
            Assert.Equal(Visibility.Visible, screen.NetworkReqButton);
            // FetchUpdateFileError shows the disk space message.
            screen.SetAutoUpdateCheckError(GlobalEnumerations.AutoUpdateState.FetchUpdateFileError);
            Assert.Equal(NGCheckForUpdatesRes.ThereIsNotEnoughDisk_Message + " ", screen.UpdateStatusMessage);
            // A value outside the enum falls to the default message.
            screen.SetAutoUpdateCheckError((GlobalEnumerations.AutoUpdateState)99);
            Assert.StartsWith(NGCheckForUpdatesRes.YourUtilityAndPlugI_Message2, screen.UpdateStatusMessage);

            // Setting a pending update or disabled automatic checks replaces the error text.
            screen.SetPendingUpdateAvailable();
            Assert.Equal(NGCheckForUpdatesRes.CheckForUpdatesProce_Message, screen.UpdateStatusMessage);
            screen.SetAutoC4UDisabled();
            Assert.Equal(NGCheckForUpdatesRes.AutomatedCheckForUpd_Message + " ", screen.UpdateStatusMessage);
            Assert.Equal(Visibility.Visible, screen.PreferencesBtn_Visbility);
        }

        [Fact]
        public void PendingPlugInsFromAnAutomaticDownloadAreInstalled()
        {
            List<ScannerPlugInVersion> pending = new List<ScannerPlugInVersion> { PlugIn("A") };
            // The pending plug-in is first downloaded into Downloads directly through the manager,
            // as an automatic check would.
            WaitForDownloadEvent(() => manager.DownloadPlugInsAsync(pending));
            CheckForUpdatesBackgroundProcess screen = Open(Updates(null, pending.ToArray()), pending);
            screen.SetPendingUpdateAvailable();
            // The manager installs from the path GetDownloadPath gives, where the download above
            // left the package.
            screen.InstallPlugInUpdates();

            WaitFor(() => screen.UpdateStatusMessage.StartsWith(NGCheckForUpdatesRes.PlugInSUpdatedSuc_Message));
            Assert.True(IsInstalled("A"));
        }

        [Fact]
        public void DownloadSizeRules()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Invariant culture fixes the decimal point, so 1.5MB doesn't become 1,5MB under
            // another culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Under 1024 the count is exact, singular only at 1.
                Assert.Equal("0 Bytes", CheckForUpdatesBackgroundProcess.GetDownloadSize(0));
                Assert.Equal("1 Byte", CheckForUpdatesBackgroundProcess.GetDownloadSize(1));
                Assert.Equal("1023 Bytes", CheckForUpdatesBackgroundProcess.GetDownloadSize(1023));
                // Kilobytes are truncated, so 2047 bytes is still 1KB, up to 1048575 bytes, just
                // under a megabyte.
                Assert.Equal("1KB", CheckForUpdatesBackgroundProcess.GetDownloadSize(1024));
                Assert.Equal("1KB", CheckForUpdatesBackgroundProcess.GetDownloadSize(2047));
                Assert.Equal("1023KB", CheckForUpdatesBackgroundProcess.GetDownloadSize(1048575));
                // From 1048576 bytes on, megabytes show one decimal; 1572864 is 1.5 × 1048576.
                Assert.Equal("1.0MB", CheckForUpdatesBackgroundProcess.GetDownloadSize(1048576));
                Assert.Equal("1.5MB", CheckForUpdatesBackgroundProcess.GetDownloadSize(1572864));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
