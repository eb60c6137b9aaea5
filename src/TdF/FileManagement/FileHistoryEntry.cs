/*
 * Record of one stored file: its name, optional creation time, version and byte size. FilesHistory
 * persists these records.
 */
using System;

namespace TdF.FileManagement
{
    [Serializable]
    public class FileHistoryEntry
    {
        public DateTime? fileCreationTime;
        public uint version;
        public string fileName;
        public long fileSize;
    }
}
