/*
 * Timing values for one frame, stored as doubles: frame, other, render and update time.
 */
namespace SRDebugger.Services
{
    public struct ProfilerFrame
    {
        public double FrameTime;
        public double OtherTime;
        public double RenderTime;
        public double UpdateTime;
    }
}
