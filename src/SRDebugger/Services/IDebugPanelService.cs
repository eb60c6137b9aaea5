namespace SRDebugger.Services
{
    using SRF;
    using SRF.Service;
    using UnityEngine;

    /// <summary>
    /// Service responsible for interactions with debug panel.
    /// </summary>
    [RequireService(typeof(IPersistantSettingsService))]
    [Service(typeof(IDebugPanelService), true)]
    [RequireScriptableObject("SRDebugger/Resources/Settings/SRSettings")]
    public interface IDebugPanelService
    {
        /// <summary>
        /// Gets if the service is loaded.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Gets or sets a value indicating if the debug panel is visible.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Null when no tab is open.
        /// </summary>
        DefaultTabs? ActiveTab { get; }
        
        /// <summary>
        /// Passes the panel and its new visibility.
        /// </summary>
        event System.Action<IDebugPanelService, bool> VisibilityChanged;

        /// <summary>
        /// Unloads the debug panel, and all other SRDebugger contents
        /// </summary>
        void Unload();

        /// <summary>
        /// Opens a specific tab.
        /// </summary>
        /// <param name="tab">Tab.</param>
        void OpenTab(DefaultTabs tab);
    }
}
