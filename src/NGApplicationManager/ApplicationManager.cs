/*
 * Downloads update files over HTTP into a Downloads folder under the program's base directory,
 * installs utility setups with msiexec and plug-in zip packages into a PlugIns folder there, and
 * appends each run to a JSON-lines history. Callers share the one instance from GetManager. Each
 * download or install copies the list it gets, runs on a new thread and reports through NGEvents,
 * progress events first and an outcome event last. An install reads each file at the path
 * GetDownloadPath gives, so it must follow a download of the same entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using NGSolutionGlobals;

namespace NGApplicationManager
{
    /// <summary>
    /// Downloads and installs utility and plug-in updates. Each ...Async method does its work on a
    /// thread of its own and reports only through NGEvents.
    /// </summary>
    public class ApplicationManager
    {
        /// <summary>
        /// Built once with the class; GetManager returns this same object every time, so its
        /// properties are shared by every caller.
        /// </summary>
        private static readonly ApplicationManager manager = new ApplicationManager();
        private static readonly HttpClient client = new HttpClient();
        public bool IsC4URunning { get; set; }

        public string DownloadFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Downloads"); }
        }

        public string PlugInsFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "PlugIns"); }
        }

        public string HistoryFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "CheckForUpdatesHistory.json"); }
        }

        public static ApplicationManager GetManager()
        {
            return manager;
        }

        /// <summary>
        /// The list is copied so later changes by the caller don't reach the thread; results come
        /// only as NGEvents events, so handlers must be attached before this call to catch them
        /// all.
        /// </summary>
        public void DownloadAppUpdatesAsync(List<ApplicationVersion> updates)
        {
            List<UpdateVersion> items = new List<UpdateVersion>(updates);
            new Thread(() => Download(items)).Start();
        }

        public void DownloadPlugInsAsync(List<ScannerPlugInVersion> plugIns)
        {
            List<UpdateVersion> items = new List<UpdateVersion>(plugIns);
            new Thread(() => Download(items)).Start();
        }

        /// <summary>
        /// Asks for every file before reading any, so that the total size is known and a file that
        /// can't be had ends the download at once.
        /// </summary>
        private void Download(List<UpdateVersion> items)
        {
            NGEvents events = NGEvents.GetManager();
            List<HttpResponseMessage> responses = new List<HttpResponseMessage>();
            GlobalEnumerations.WebDownloadStates state = GlobalEnumerations.WebDownloadStates.DownloadComplete;
            try
            {
                long totalSize = 0;
                // Every request is sent and checked before any body is read; ResponseHeadersRead
                // returns once the headers are in, so one failing file ends the download before
                // anything is written.
                foreach (UpdateVersion item in items)
                {
                    HttpResponseMessage response = client.GetAsync(item.DownloadUrl, HttpCompletionOption.ResponseHeadersRead).Result;
                    // Added before the status check, so the finally block disposes the response
                    // even when EnsureSuccessStatusCode throws on, say, a 404.
                    responses.Add(response);
                    response.EnsureSuccessStatusCode();
                    // A response with no Content-Length adds 0.
                    totalSize += response.Content.Headers.ContentLength ?? 0;
                }
                Directory.CreateDirectory(DownloadFolder);
                Stopwatch watch = Stopwatch.StartNew();
                byte[] buffer = new byte[81920];
                long downloadedSize = 0;
                int lastPercent = -1;
                for (int i = 0; i < items.Count; i++)
                {
                    using (Stream source = responses[i].Content.ReadAsStream())
                    using (FileStream target = File.Create(GetDownloadPath(items[i])))
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            downloadedSize += read;
                            // Keeps the total at least the bytes read, so the percent never passes
                            // 100 and never divides by zero; with no lengths known, every chunk
                            // reads as 100 percent. Example: files of 1000 and 3000 bytes give
                            // 4000, and 25 percent after the first file.
                            totalSize = Math.Max(totalSize, downloadedSize);
                            int percent = (int)(downloadedSize * 100 / totalSize);
                            // lastPercent starts at -1, so the first chunk raises an event even at
                            // 0 percent; after that, only a change of the whole percent does.
                            if (percent != lastPercent)
                            {
                                lastPercent = percent;
                                // Remaining time assumes the rate so far holds: after 2 seconds at
                                // 1000 of 4000 bytes it is 2 × 3000 / 1000 = 6 seconds.
                                // downloadedSize is above 0 here, since a chunk was just read.
                                events.RaiseWebDownloadProgressEvent(new WebDownloadProgressEventArgs
                                {
                                    DownloadedSize = downloadedSize,
                                    TotalSize = totalSize,
                                    PercentComplete = percent,
                                    SecondsRemaining = watch.Elapsed.TotalSeconds * (totalSize - downloadedSize) / downloadedSize
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, from a bad address to a network or disk error, becomes
                // DownloadError; files already written stay in Downloads.
                state = GlobalEnumerations.WebDownloadStates.DownloadError;
            }
            finally
            {
                responses.ForEach(response => response.Dispose());
            }
            // Raised once per call, after every response is disposed.
            events.RaiseWebDownloadEvent(new WebDownloadStatusEventArgs { State = state });
        }

        /// <summary>
        /// Where the file of an update is downloaded to, and installed from.
        /// </summary>
        public string GetDownloadPath(UpdateVersion update)
        {
            return Path.Combine(DownloadFolder, Path.GetFileName(new Uri(update.DownloadUrl).LocalPath));
        }

        /// <summary>
        /// Runs each downloaded setup silently through Windows Installer and stops at the first that
        /// can't start or fails.
        /// </summary>
        public void InstallAppUpdatesAsync(List<ApplicationVersion> updates)
        {
            List<ApplicationVersion> items = new List<ApplicationVersion>(updates);
            new Thread(() =>
            {
                GlobalEnumerations.InstallStates state = GlobalEnumerations.InstallStates.Completed;
                for (int i = 0; i < items.Count; i++)
                {
                    // A nonzero exit code, or -1 when msiexec can't start, ends the loop with
                    // Error: later setups don't run and no progress is raised for the failed one.
                    // An empty list reports Completed.
                    if (RunSetup(GetDownloadPath(items[i])) != 0)
                    {
                        state = GlobalEnumerations.InstallStates.Error;
                        break;
                    }
                    RaiseInstallProgress(i + 1, items.Count);
                }
                NGEvents.GetManager().RaiseInstallUpdateEvent(new InstallUpdateEventArgs
                {
                    State = state,
                    corruptedPluginList = new List<ScannerPlugInVersion>()
                });
            }).Start();
        }

        private static int RunSetup(string file)
        {
            try
            {
                // /i installs the package and /qn hides its interface; ArgumentList passes each
                // part as one argument, so a path with spaces stays whole.
                ProcessStartInfo setupInfo = new ProcessStartInfo("msiexec");
                setupInfo.ArgumentList.Add("/i");
                setupInfo.ArgumentList.Add(file);
                setupInfo.ArgumentList.Add("/qn");
                using (Process setup = Process.Start(setupInfo))
                {
                    setup.WaitForExit();
                    return setup.ExitCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Extracts each downloaded plug-in package, a zip archive, into a folder named after the
        /// plug-in. A package that can't be read is corrupted: it is skipped and reported.
        /// </summary>
        public void InstallPlugInsAsync(List<ScannerPlugInVersion> plugIns)
        {
            List<ScannerPlugInVersion> items = new List<ScannerPlugInVersion>(plugIns);
            new Thread(() =>
            {
                List<ScannerPlugInVersion> corrupted = new List<ScannerPlugInVersion>();
                for (int i = 0; i < items.Count; i++)
                {
                    try
                    {
                        // Extracts into PlugIns/<Name>, overwriting files already there, so an
                        // update replaces the installed plug-in's files.
                        ZipFile.ExtractToDirectory(GetDownloadPath(items[i]), Path.Combine(PlugInsFolder, items[i].Name), true);
                    }
                    catch (Exception)
                    {
                        // Any failure, such as an unreadable archive or a missing file, marks the
                        // plug-in corrupted and the loop goes on.
                        corrupted.Add(items[i]);
                    }
                    // Corrupted packages count as done, so progress reaches 100 even when some
                    // failed.
                    RaiseInstallProgress(i + 1, items.Count);
                }
                // The state is Completed if at least one package was extracted and Error if none
                // was, so an empty list reports Error.
                NGEvents.GetManager().RaiseInstallUpdateEvent(new InstallUpdateEventArgs
                {
                    State = corrupted.Count < items.Count ? GlobalEnumerations.InstallStates.Completed : GlobalEnumerations.InstallStates.Error,
                    corruptedPluginList = corrupted
                });
            }).Start();
        }

        private static void RaiseInstallProgress(int done, int count)
        {
            // Integer division rounds down: 1 of 3 gives 33, 3 of 3 gives 100. count is never 0,
            // since both callers raise this only inside a loop over count items.
            NGEvents.GetManager().RaiseInstallUpdatesProgressEvent(new InstallUpdatesProgressEventArgs
            {
                Status = GlobalEnumerations.IOReturnCodes.Completed,
                PercentComplete = done * 100 / count
            });
        }

        /// <summary>
        /// One finished run in the history file, which holds a line of JSON for each.
        /// </summary>
        private class CheckForUpdatesRun
        {
            public DateTime Date { get; set; }
            public WebUpdates Updates { get; set; }
        }

        public void UpdateCheckForUpdateHistory(WebUpdates webUpdates)
        {
            CheckForUpdatesRun run = new CheckForUpdatesRun { Date = DateTime.Now, Updates = webUpdates };
            // JsonSerializer writes one unindented line by default, so each run stays one line and
            // the report can read the last line alone.
            File.AppendAllText(HistoryFile, JsonSerializer.Serialize(run) + Environment.NewLine);
        }

        /// <summary>
        /// Reports the given run, or, when it is null, the last saved run, which is handed back.
        /// The report window is not rebuilt here: the report goes to standard output.
        /// </summary>
        public bool ShowCheckForUpdatesActivityReport(ref WebUpdates webUpdates)
        {
            DateTime date = DateTime.Now;
            if (webUpdates == null)
            {
                // A missing file or an empty last line returns false and leaves webUpdates null;
                // otherwise the last run is reported with its saved date and handed back through
                // webUpdates.
                string lastRun = File.Exists(HistoryFile) ? File.ReadLines(HistoryFile).LastOrDefault() : null;
                if (string.IsNullOrEmpty(lastRun))
                {
                    return false;
                }
                CheckForUpdatesRun run = JsonSerializer.Deserialize<CheckForUpdatesRun>(lastRun);
                date = run.Date;
                webUpdates = run.Updates;
            }
            StringBuilder report = new StringBuilder();
            report.AppendLine("Check for updates activity report, " + date.ToShortDateString() + ", " + date.ToShortTimeString());
            report.AppendLine("Utility updates: " + ListVersions(webUpdates.ApplicationUpdates));
            report.AppendLine("New plug-ins: " + ListVersions(webUpdates.NewPlugins));
            report.AppendLine("Plug-in updates: " + ListVersions(webUpdates.PluginUpdates));
            report.AppendLine("Corrupted plug-ins: " + ListVersions(webUpdates.CorruptedPlugins));
            Console.Write(report.ToString());
            return true;
        }

        private static string ListVersions(IEnumerable<UpdateVersion> updates)
        {
            // Trim drops the space left by a missing version: Now with version 1.0 gives Now 1.0,
            // with none just Now; an empty list gives none.
            string list = string.Join(", ", updates.Select(update => (update.Name + " " + update.Version).Trim()));
            return list.Length > 0 ? list : "none";
        }
    }
}
