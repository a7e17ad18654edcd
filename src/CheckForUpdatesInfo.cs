using System.Collections.Generic;
using NGSolutionGlobals;

namespace NGCheckForUpdates
{
    /// <summary>
    /// What an automatic check found and already downloaded, handed to the check for updates screen.
    /// </summary>
    public class CheckForUpdatesInfo
    {
        public WebUpdates AutoDownloadWebUpdates { get; set; }
        public List<ScannerPlugInVersion> AutoDownloadPendingPluginUpdates { get; set; }
    }
}
