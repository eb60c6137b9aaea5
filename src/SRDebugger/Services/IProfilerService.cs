/*
 * Read-only frame timing: average and last frame times, plus a circular buffer of per-frame
 * breakdowns.
 */
namespace SRDebugger.Services
{
    public interface IProfilerService
    {
        float AverageFrameTime { get; }

        float LastFrameTime { get; }

        CircularBuffer<ProfilerFrame> FrameBuffer { get; }
    }
}
