// Stand-in for TMPro.TextAlignmentOptions: the text alignments used (values combine a horizontal and a vertical flag).
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Left = 0x401,
        Center = 0x402,
        Right = 0x404,
        Midline = 0x2020,
        CenterGeoAligned = 0x422,
    }
}
