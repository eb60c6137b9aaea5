namespace SRDebugger
{
    /// <summary>
    /// Raised with the new visibility of the debug panel.
    /// </summary>
    public delegate void VisibilityChangedDelegate(bool isVisible);
    public delegate void ActionCompleteCallback(bool success);
    
    /// <summary>
    /// Default Debug panel tabs available in <see cref="ISRDebug.OpenTab"/>
    /// </summary>
    public enum DefaultTabs
    {
        /// <summary>
        /// Order matches the tabs opened through OpenTab.
        /// </summary>
        SystemInformation, Options, Console, Profiler, BugReporter
    }

    public static class VersionInfo
    {
        public const string Version = "1.7.1";
    }
}
