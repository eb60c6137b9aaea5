/*
 * Read-only flag telling callers whether a service has finished loading.
 */
namespace SRF.Service
{
    public interface IAsyncService
    {
        bool IsLoaded { get; }
    }
}
