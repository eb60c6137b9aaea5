/*
 * In-memory map from file name to FileHistoryEntry, mirrored to a binary file in
 * FileManager.FilePath. The file holds an Int32 count followed by one record per entry: a name, a
 * has-time flag, an optional Int64 time, a UInt32 version and an Int64 size. LoadHistoryFile and
 * SaveHistoryFile must read and write these fields in the same order. Every AddFileEntry call
 * rewrites the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace TdF.FileManagement
{
    public class FilesHistory
    {
        #region Variables
        const string historyFileName = "FilesHistory.dat";
        Dictionary<string, FileHistoryEntry> history;
        #endregion

        #region Public functions
        // Constructor
        public FilesHistory()
        {
            LoadHistoryFile();
        }

        // Loads history
        public void LoadHistoryFile()
        {
            // Clears the dictionary a caller may still hold before the field is replaced with a
            // new one.
            if (history != null)
            {
                history.Clear();
            }
            if (File.Exists(FileManager.FilePath + historyFileName))
            {
                history = new Dictionary<string, FileHistoryEntry>();
                try
                {
                    using (BinaryReader reader = new BinaryReader(File.Open(FileManager.FilePath + historyFileName, FileMode.Open)))
                    {
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            FileHistoryEntry entry = new FileHistoryEntry();
                            entry.fileName = reader.ReadString();
                            // The time is read only when the flag is true, matching the optional
                            // write in SaveHistoryFile. ToBinary/FromBinary keeps the DateTime
                            // Kind.
                            entry.fileCreationTime = reader.ReadBoolean() ? DateTime.FromBinary(reader.ReadInt64()) : null;
                            entry.version = reader.ReadUInt32();
                            entry.fileSize = reader.ReadInt64();
                            // A duplicated name keeps the last record read.
                            history[entry.fileName] = entry;
                        }
                    }
                }
                catch (Exception)
                {
                    // unreadable history: files will be treated as outdated
                    history.Clear();
                }
            }
            else
            {
                history = new Dictionary<string, FileHistoryEntry>();
            }
        }

        public bool HasAnyHistory()
        {
            // Checks only whether the file exists. It returns true for an empty or unreadable file
            // and false when entries exist only in memory.
            return File.Exists(FileManager.FilePath + historyFileName);
        }

        // Saves history
        public void SaveHistoryFile()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FileManager.FilePath + historyFileName)))
            {
                writer.Write(history.Count);
                foreach (FileHistoryEntry entry in history.Values)
                {
                    writer.Write(entry.fileName);
                    writer.Write(entry.fileCreationTime.HasValue);
                    if (entry.fileCreationTime.HasValue)
                    {
                        writer.Write(entry.fileCreationTime.Value.ToBinary());
                    }
                    writer.Write(entry.version);
                    writer.Write(entry.fileSize);
                }
            }
        }

        public void RemoveHistoryFile()
        {
            // Leaves the in-memory entries intact. The next AddFileEntry writes them all back to a
            // new file, together with the added entry.
            File.Delete(FileManager.FilePath + historyFileName);
        }

        public void AddFileEntry(FileHistoryEntry fileHistory)
        {
            // Replaces any earlier entry with the same name.
            history[fileHistory.fileName] = fileHistory;
            SaveHistoryFile();
        }

        public FileHistoryEntry GetFileEntry(string fileName)
        {
            // Returns null for unknown names, which FileNeedUpdate treats as needing an update.
            if (history.ContainsKey(fileName))
            {
                return history[fileName];
            }
            return null;
        }

        #endregion
    }
}
