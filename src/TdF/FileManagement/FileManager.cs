/*
 * Stores downloaded files in the temporary cache directory and records each completed file in a
 * FilesHistory kept in that same directory. FileNeedUpdate checks the name, timestamp, version,
 * size and MD5 against that record to decide whether a file must be fetched again. Awake must run
 * before any other method, since it creates the history object, which loads itself from disk.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;

namespace TdF.FileManagement
{
    public class FileManager : Singleton<FileManager>
    {
        private FilesHistory filesHistoryFile;

        #region Public functions

        public static string FilePath
        {
            // All file names are appended to this directory. Files therefore live in a cache
            // location, and the history treats any file missing from there as needing download.
            get { return Application.temporaryCachePath + Path.DirectorySeparatorChar; }
        }

        // Use this for initialization
        protected void Awake()
        {
            filesHistoryFile = new FilesHistory();
        }

        public void ClearFilesHistory()
        {
            filesHistoryFile.RemoveHistoryFile();
        }

        public void ReloadFilesHistory()
        {
            filesHistoryFile.LoadHistoryFile();
        }

        public bool HasAnyHistory()
        {
            return filesHistoryFile.HasAnyHistory();
        }

        /// <summary>
        /// Overwrites the whole file and then records it. AddFileEntry rewrites the history file on
        /// every call.
        /// </summary>
        public void SaveFile(string fileName, DateTime? fileDate, byte[] bytes, uint fileVersion, bool iCloudBackup = true)
        {
            string currentFilePath = FilePath + fileName;
            File.WriteAllBytes(currentFilePath, bytes);

            FileHistoryEntry fileEntry = new FileHistoryEntry()
            {
                fileName = fileName,
                fileCreationTime = fileDate,
                fileSize = bytes.LongLength,
                version = fileVersion,
            };

            filesHistoryFile.AddFileEntry(fileEntry);
        }

        // Returns saved file length
        public long SaveStreamedFile(string fileName, DateTime? fileDate, List<byte[]> bytesList, long offset, bool isDownloadComplete, uint fileVersion)
        {
            Debug.LogError("Enable Device.SetNoBackupFlag when file is saved! - Apple Rejection 2016-07-01");

            // OpenOrCreate creates the file when absent.
            FileStream fileStream = File.Open(FilePath + fileName, FileMode.OpenOrCreate);

            // A shorter resume offset means stale data beyond it, so the file is truncated to the
            // offset before writing.
            if (offset < fileStream.Length)
            {
                fileStream.SetLength(offset); // if file was longer cut it to the correct length
            }

            // E.g. offset 1000 on a 1500-byte file truncates it to 1000. Chunks of 200 and 300
            // then bring it back to 1500, which is the value returned.
            fileStream.Position = offset;


            if (bytesList != null)
            {
                foreach (byte[] bytes in bytesList)
                {
                    fileStream.Write(bytes, 0, bytes.Length);
                    // Each chunk is appended at the current end of the stream.
                    fileStream.Position = fileStream.Length;
                }
            }
            // This end position is what the caller passes as offset on the next call to resume.
            offset = fileStream.Position;

            fileStream.Close();

            // Only a finished download gets a history entry. Until then, FileNeedUpdate finds no
            // entry and keeps reporting the file as outdated.
            if (isDownloadComplete)
            {
                FileHistoryEntry fileEntry = new FileHistoryEntry()
                {
                    fileName = fileName,
                    fileCreationTime = fileDate,
                    fileSize = offset,
                    version = fileVersion,
                };
                filesHistoryFile.AddFileEntry(fileEntry);
            }

            return offset;
        }

        /// <summary>
        /// Writes one block at offset with no truncation and no history entry. Bytes already past
        /// the written block stay in the file.
        /// </summary>
        public void SaveStreamedFile(string fileName, DateTime? fileDate, byte[] bytes, long offset)
        {
            FileStream fileStream = File.Open(FilePath + fileName, FileMode.OpenOrCreate);

            fileStream.Position = offset;
            fileStream.Write(bytes, 0, bytes.Length);

            fileStream.Close();
        }


        // Loads file
        public byte[] LoadFile(string fileName)
        {
            if (FileExists(fileName))
            {
                byte[] bytes = File.ReadAllBytes(FilePath + fileName);

                return bytes;
            }
            else
            {
                // A missing file is taken to mean the cache was cleared. Loading restarts through
                // Helpers and null is returned, so callers must handle null.
                Debug.LogError("[FileManager] File: " + fileName + " does not exists! - Assuming game cache removed. Restarting loading without skipping cached files.");

                Helpers.RestartLoadingWithoughSkippingCachedFiles();
                return null;
            }
        }

        // Removes file
        public bool DeleteFile(string filename)
        {
            // Returns true only when the file existed and was deleted. The history entry is left
            // in place.
            if (FileExists(filename))
            {
                try
                {
                    File.Delete(FilePath + filename);
                    Debug.Log("File " + filename + " deleted!");
                }
                catch (Exception e)
                {
                    Debug.LogError("[FileManager] Failed to delete file " + FilePath + filename + " with Error = " + e);
                    return false;
                }
                return true;
            }
            else
            {
                Debug.Log("File " + filename + " does not exist!");
                return false;
            }
        }

        // Checks if file exists
        public bool FileExists(string fileName)
        {
            return File.Exists(FilePath + fileName);
        }

        // Check if file is actual
        public bool FileNeedUpdate(string fileName, DateTime? newFileCreationTime, uint newFileVersion, long? newFileSize, string newFileChecksum)
        {
            if (FileExists(fileName))
            {
                FileHistoryEntry fileHistory = filesHistoryFile.GetFileEntry(fileName);

                if (fileHistory != null)
                {
                    // Lifted DateTime? comparison is false when either time is null, so a null
                    // stored or new time always means the file needs an update.
                    if ((fileHistory.fileCreationTime >= newFileCreationTime) && fileHistory.version == newFileVersion)
                    {
                        // check file length
                        try
                        {
                            string filePath = FilePath + fileName;
                            FileInfo fileInfo = new FileInfo(filePath);
                            // A null expected size always counts as a mismatch, even for an empty
                            // file.
                            if (fileInfo.Length != (newFileSize ?? 0) || newFileSize == null)
                            {
                                Debug.LogWarning(String.Format("[FileManager] File {0} has actual version and timestamp but size is different (expected size {2}, file size {1}). File need update", fileName, fileInfo.Length, newFileSize != null ? newFileSize.Value : 0));
                                return true;
                            }

                            // check file checksum
                            using (FileStream fileStream = File.OpenRead(filePath))
                            {
                                using (MD5 md5 = MD5.Create())
                                {
                                    byte[] md5Bytes = md5.ComputeHash(fileStream);
                                    StringBuilder md5StringBuilder = new StringBuilder();
                                    foreach(byte md5Byte in md5Bytes)
                                    {
                                        // Each byte becomes two lowercase hex digits, e.g. 0x0A
                                        // gives "0a", forming a 32-character string. The ordinal
                                        // comparison below means an uppercase checksum never
                                        // matches.
                                        md5StringBuilder.Append(md5Byte.ToString("x2"));
                                    }
                                    string md5String = md5StringBuilder.ToString();

                                    if (!string.Equals(newFileChecksum, md5String))
                                    {
                                        Debug.LogWarning(String.Format("[FileManager] File {0} has actual version and timestamp but checksum is different (expected checksum {2}, file checksum {1}). File need update", fileName, md5String, newFileChecksum));
                                        return true;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any read or hashing error is treated as a stale file rather than
                            // being rethrown.
                            Debug.LogError(String.Format("[FileManager] File {0} validation failed with error: {1}. File need update", fileName, ex));
                            return true;
                        }

                        return false; // file seems ok
                    }
                }
            }
            // Reached when the file is absent, has no history entry, or has an older timestamp or
            // a different version.
            return true; // file does not exist = does not have actual version!
        }
        #endregion
    }
}
