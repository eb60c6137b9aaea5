// Stand-in for UnityEngine.UI.RawImage: a graphic showing a texture; only its colour is used.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
    }
}
