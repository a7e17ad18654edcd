/*
 * Groups the enumerations that the download, install and screen code pass between them: download
 * and install outcomes, install progress status, the update file kind, and automatic check
 * results.
 */
namespace NGSolutionGlobals
{
    public static class GlobalEnumerations
    {
        public enum WebUpdateFileTypes
        {
            PlugInSetupFiles
        }

        public enum WebDownloadStates
        {
            DownloadComplete,
            DownloadError
        }

        public enum InstallStates
        {
            Completed,
            Error
        }

        public enum IOReturnCodes
        {
            Completed,
            FatalReboot
        }

        public enum AutoUpdateState
        {
            AccessDenied,
            WaitingForResponse,
            UpdateFileNotFound,
            FetchUpdateFileComplete,
            ReadLastUpdatedDateComplete,
            FetchUpdateFileError
        }
    }
}
