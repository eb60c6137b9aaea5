/*
 * Read-write docked console state (visibility, expansion, and top or bottom alignment), with a
 * dependency on the settings service.
 */
namespace SRDebugger.Services
{
    using SRF;
    using SRF.Service;

    [Service(typeof(IDockConsoleService), true)]
    [RequireService(typeof(IPersistantSettingsService))]
    public interface IDockConsoleService
    {
        bool IsVisible { get; set; }

        bool IsExpanded { get; set; }

        ConsoleAlignment Alignment { get; set; }
    }
}
