/*
 * Service contract that exposes a single Unity camera for the debugger.
 */
namespace SRDebugger.Services
{
    using SRF.Service;
    using UnityEngine;

    [Service(typeof(IDebugCameraService), true)]
    public interface IDebugCameraService
    {
        Camera Camera { get; }
    }
}
