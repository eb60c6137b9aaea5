/*
 * Pins and unpins options, reports pin changes through an event, and separately toggles whether
 * the profiler is pinned.
 */
namespace SRDebugger.Services
{
    using System;
    using SRF.Service;
    using Internal;

    [RequireService(typeof(IPersistantSettingsService))]
    [Service(typeof(IPinnedUIService), true)]
    public interface IPinnedUIService
    {
        /// <summary>
        /// Carries the affected option and a bool flag.
        /// </summary>
        event Action<OptionDefinition, bool> OptionPinStateChanged;

        bool IsProfilerPinned { get; set; }
        
        /// <summary>
        /// order defaults to -1 when the caller gives no position.
        /// </summary>
        void Pin(OptionDefinition option, int order = -1);

        void Unpin(OptionDefinition option);

        void UnpinAll();

        bool HasPinned(OptionDefinition option);
    }
}
