using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using TdF.FileManagement;

namespace FenvaLin.ResourcesManagement.Handlers {
    /// <summary>
    /// A file on the server together with the request for its content and the copy saved on the
    /// device. The label is the local file name and may be renamed before saving.
    /// </summary>
    public class FileHandlerWithLocalContent {
        private readonly FileHandler handler;
        private readonly IBinaryDownloadRequest contentRequest;
        private bool fragmentsTaken = false;

        /// <summary>
        /// Where the next streamed fragments are written in the local file.
        /// </summary>
        public long offset;

        public FileHandlerWithLocalContent(FileHandler handler, IBinaryDownloadRequest contentRequest) {
            this.handler = handler;
            this.contentRequest = contentRequest;
            Label = handler.Label;
        }

        public string Label { get; set; }

        public string FileName {
            get { return Label; }
        }

        public DateTime? Created {
            get { return handler.Created; }
        }

        public DateTime? Updated {
            get { return handler.Updated; }
        }

        public uint Version {
            get { return handler.Version; }
        }

        public string Checksum {
            get { return handler.Checksum; }
        }

        public long? Size {
            get { return handler.Size; }
        }

        public bool UseStreaming { get; set; }

        /// <summary>
        /// The downloaded content; null until DownloadContent has succeeded.
        /// </summary>
        public byte[] Content { get; private set; }

        public bool HasContent {
            get { return Content != null; }
        }

        public Exception Error {
            get { return contentRequest.Error; }
        }

        /// <summary>
        /// The copy saved on the device, or null when there is none.
        /// </summary>
        public byte[] LocalContent {
            get { return Singleton<FileManager>.Instance.FileExists(FileName) ? Singleton<FileManager>.Instance.LoadFile(FileName) : null; }
        }

        /// <summary>
        /// The stream ends when the whole content has arrived.
        /// </summary>
        public bool IsStreamingFinished {
            get { return HasContent; }
        }

        public IEnumerator DownloadContent() {
            yield return contentRequest.Send();
            if (contentRequest.IsSuccessful) {
                Content = contentRequest.Result;
            }
        }

        /// <summary>
        /// The fragments arrived since the last call: the content comes in one piece, handed out
        /// once; null when there is nothing new.
        /// </summary>
        public List<byte[]> GetStreamedFragments() {
            if (!HasContent || fragmentsTaken) {
                return null;
            }
            fragmentsTaken = true;
            return new List<byte[]> { Content };
        }
    }
}
