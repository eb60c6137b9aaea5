/*
 * A two-value setting for where the docked console sits: top or bottom.
 */
namespace SRDebugger
{
    public enum ConsoleAlignment
    {
        Top,
        Bottom
    }
}
