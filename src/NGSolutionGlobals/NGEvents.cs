using System;
using System.Collections.Generic;

namespace NGSolutionGlobals
{
    public class WebDownloadStatusEventArgs : EventArgs
    {
        public GlobalEnumerations.WebDownloadStates State { get; set; }
    }

    public class WebDownloadProgressEventArgs : EventArgs
    {
        public long DownloadedSize { get; set; }
        public long TotalSize { get; set; }
        public int PercentComplete { get; set; }
        /// <summary>
        /// Fractional; readers drop the fraction.
        /// </summary>
        public double SecondsRemaining { get; set; }
    }

    public class InstallUpdateEventArgs : EventArgs
    {
        public GlobalEnumerations.InstallStates State { get; set; }
        /// <summary>
        /// The very objects that were passed to the install and could not be installed; never null.
        /// </summary>
        public List<ScannerPlugInVersion> corruptedPluginList { get; set; }
    }

    public class InstallUpdatesProgressEventArgs : EventArgs
    {
        public GlobalEnumerations.IOReturnCodes Status { get; set; }
        public int PercentComplete { get; set; }
    }

    /// <summary>
    /// The one event hub of the program. The application manager raises the download and install
    /// events on its worker threads.
    /// </summary>
    public class NGEvents
    {
        private static readonly NGEvents events = new NGEvents();
        public event EventHandler<WebDownloadStatusEventArgs> WebDownloadEvent;
        public event EventHandler<WebDownloadProgressEventArgs> WebDownloadProgressEvent;
        public event EventHandler<InstallUpdateEventArgs> InstallUpdateEvent;
        public event EventHandler<InstallUpdatesProgressEventArgs> InstallUpdatesProgressEvent;

        public static NGEvents GetManager()
        {
            return events;
        }

        public void RaiseWebDownloadEvent(WebDownloadStatusEventArgs e)
        {
            WebDownloadEvent?.Invoke(this, e);
        }

        public void RaiseWebDownloadProgressEvent(WebDownloadProgressEventArgs e)
        {
            WebDownloadProgressEvent?.Invoke(this, e);
        }

        public void RaiseInstallUpdateEvent(InstallUpdateEventArgs e)
        {
            InstallUpdateEvent?.Invoke(this, e);
        }

        public void RaiseInstallUpdatesProgressEvent(InstallUpdatesProgressEventArgs e)
        {
            InstallUpdatesProgressEvent?.Invoke(this, e);
        }
    }
}
