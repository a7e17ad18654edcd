using System.Collections.Generic;

namespace NGSolutionGlobals
{
    /// <summary>
    /// One update file: its name, version and download address (http or https).
    /// </summary>
    public class UpdateVersion
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
    }

    public class ScannerPlugInVersion : UpdateVersion
    {
    }

    /// <summary>
    /// A utility update, installed by its Windows Installer setup.
    /// </summary>
    public class ApplicationVersion : UpdateVersion
    {
    }

    /// <summary>
    /// The updates of one check. The lists start empty, since their counts are read without null
    /// checks.
    /// </summary>
    public class WebUpdates
    {
        public List<ApplicationVersion> ApplicationUpdates { get; set; } = new List<ApplicationVersion>();
        public List<ScannerPlugInVersion> NewPlugins { get; set; } = new List<ScannerPlugInVersion>();
        public List<ScannerPlugInVersion> PluginUpdates { get; set; } = new List<ScannerPlugInVersion>();
        public List<ScannerPlugInVersion> CorruptedPlugins { get; set; } = new List<ScannerPlugInVersion>();
        public GlobalEnumerations.WebUpdateFileTypes CurrentType { get; set; }
    }
}
