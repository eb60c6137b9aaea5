/*
 * Pairs a Playlive file's metadata with its raw bytes; the logo loader matches atlases on the
 * handler's label and properties and decodes Content as image data.
 */
using Selrolor.Playlive.Entities;
using System;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class PlayliveImageResource 
    {
        public PlayliveImageResource(FileHandler handler, byte[] content)
        {
            this.FileHandler = handler;
            this.Content = content;
        }

        public byte[] Content { get; private set; }

        public FileHandler FileHandler { get; private set; }
    }
}
