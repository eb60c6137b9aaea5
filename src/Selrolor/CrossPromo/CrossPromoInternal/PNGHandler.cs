using System.IO;
using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    /// <summary>
    /// Turns the promo images saved on disk into textures and sprites.
    /// </summary>
    public static class PNGHandler
    {
        /// <summary>
        /// Null when no file is at _filePath.
        /// </summary>
        public static Texture2D LoadPNG(string _filePath)
        {
            if (!File.Exists(_filePath))
            {
                return null;
            }

            // 2x2 only until LoadImage resizes it to the image's own size.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(_filePath));
            return tex;
        }

        /// <summary>
        /// A sprite over the whole texture, pivot at its centre; null for a null texture.
        /// </summary>
        public static Sprite SpriteFromTex2d(Texture2D _tex)
        {
            if (_tex == null)
            {
                return null;
            }

            return Sprite.Create(_tex, new Rect(0, 0, _tex.width, _tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
