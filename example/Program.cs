/*
 * Turns each command-line address into an update entry, passes them to the check for updates
 * screen as if an automatic check had found them, and prints the screen's status and progress
 * texts as they change. Main blocks on an event that the PropertyChanged handler sets once the
 * update report button shows, then prints the activity report.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using NGSolutionGlobals;

namespace NGCheckForUpdates.Example
{
    /// <summary>
    /// Does the host program's part for the check for updates screen, from the command line: each
    /// argument is a download address, one ending in .msi a utility update, any other a new
    /// plug-in (a zip package).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no address there is nothing to download, so usage goes to standard error with
            // exit code 2.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- ADDRESS...");
                Console.Error.WriteLine("An address ending in .msi is a utility update, any other a new plug-in (a zip package).");
                return 2;
            }
            WebUpdates updates = new WebUpdates();
            foreach (string address in args)
            {
                string name = Path.GetFileNameWithoutExtension(new Uri(address).LocalPath);
                if (address.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                {
                    updates.ApplicationUpdates.Add(new ApplicationVersion { Name = name, DownloadUrl = address });
                }
                else
                {
                    updates.NewPlugins.Add(new ScannerPlugInVersion { Name = name, DownloadUrl = address });
                }
            }

            CheckForUpdatesBackgroundProcess screen = new CheckForUpdatesBackgroundProcess(new CheckForUpdatesInfo { AutoDownloadWebUpdates = updates });
            ManualResetEventSlim ended = new ManualResetEventSlim();
            string status = null;
            string progress = null;
            screen.PropertyChanged += (sender, e) =>
            {
                // A text is printed only when it differs from the last one printed, so a repeated
                // notification prints nothing.
                if (e.PropertyName == "UpdateStatusMessage" && screen.UpdateStatusMessage != status)
                {
                    status = screen.UpdateStatusMessage;
                    Console.WriteLine(status);
                }
                else if (e.PropertyName == "ProgressPercentageCompleteProgMsg" && screen.ProgressPercentageCompleteProgMsg != progress)
                {
                    progress = screen.ProgressPercentageCompleteProgMsg;
                    if (progress.Length > 0)
                    {
                        Console.WriteLine("  " + progress);
                    }
                }
                else if (e.PropertyName == "UpdateReportButton" && screen.UpdateReportButton == Visibility.Visible)
                {
                    // Every screen that ends a run shows the update report button.
                    ended.Set();
                }
            };
            screen.ShowRestartDialog += (sender, e) => Console.WriteLine("Restart the utility to finish the update.");
            screen.RestartUpdateCheck += (sender, e) => Console.WriteLine("A new check for updates is asked for.");

            screen.StartDownload();
            ended.Wait();
            screen.ViewUpdateReport();
            // Returns 0 whether the run succeeded or failed; only the printed status tells them
            // apart.
            return 0;
        }
    }
}
