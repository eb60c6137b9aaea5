/*
 * Declares a dependency on the settings service and exposes whether the trigger is enabled, plus
 * its pin alignment.
 */
namespace SRDebugger.Services
{
    using SRF;
    using SRF.Service;

    [Service(typeof(IDebugTriggerService), true)]
    [RequireService(typeof(IPersistantSettingsService))]
    public interface IDebugTriggerService
    {
        bool IsEnabled { get; set; }

        PinAlignment Position { get; set; }
    }
}
