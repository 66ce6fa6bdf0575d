/*
 * Reads and writes whole files as byte arrays, either at a caller's path or under two fixed
 * folders: a cache in the roaming application data folder and a backup folder in the user's
 * documents folder. The cache and backup methods join the relative path onto their folder,
 * creating it first, and hand off to ReadFileAsync or WriteFileAsync. It also hashes streams with
 * MD5 and can delete the whole cache.
 */
using ControlSoftware.Core.Stores.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ControlSoftware.WPF.Stores.FileIO
{
    public class FileStore : IFileStore
    {
        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream OpenFileRead(string filename)
        {
            return File.OpenRead(filename);
        }
        public async Task<byte[]> ReadFileAsync(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    // The buffer is sized from the file length when it is opened, so the file is
                    // read into one array.
                    byte[] data = new byte[fs.Length];

                    await fs.ReadAsync(data, 0, data.Length);
                    return data;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task WriteFileAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true)
        {
            try
            {
                // OpenWrite creates a missing file but does not truncate an existing one, so with
                // clearIfExists false the new bytes overwrite from the start: writing 4 bytes over
                // a 10-byte file leaves it 10 bytes long.
                using (FileStream fs = File.OpenWrite(path))
                {
                    if (clearIfExists)
                        fs.SetLength(0);
                    await fs.WriteAsync(contents.ToArray(), 0, contents.Count());
                    await fs.FlushAsync();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Task<byte[]> MD5Hash(Stream stream)
        {
            return Task.Run(() =>
            {

                // Hashes from the stream's current position to its end on a pool thread and leaves
                // the stream open.
                using (MD5 md5 = MD5.Create())
                {
                    return md5.ComputeHash(stream);
                }
            });
        }

        public Task<byte[]> ReadFromCacheAsync(string path)
        {
            string fullPath = Path.Combine(GetCachePath(), path);
            return ReadFileAsync(fullPath);
        }

        public Task WriteToCacheAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true)
        {
            string fullPath = Path.Combine(GetCachePath(), path);
            return WriteFileAsync(fullPath, contents, clearIfExists);
        }
        public Task ClearCacheAsync()
        {
            return Task.Run(() =>
            {
                // GetCachePath creates the folder before the recursive delete, so a missing cache
                // does not throw; the next cache access creates it again.
                string fullPath = Path.Combine(GetCachePath());
                Directory.Delete(fullPath, true);
            });
        }

        private static string GetCachePath()
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var cachePath = Path.Combine(basePath, "CORIOcontrol\\cache");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(cachePath);
            return cachePath;
        }

        public Task<byte[]> ReadFromBackupAsync(string path)
        {
            string fullPath = Path.Combine(GetBackupPath(), path);
            return ReadFileAsync(fullPath);
        }

        public Task WriteToBackupAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true)
        {
            string fullPath = Path.Combine(GetBackupPath(), path);
            return WriteFileAsync(fullPath, contents, clearIfExists);
        }

        private static string GetBackupPath()
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var backupPath = Path.Combine(basePath, "CORIOcontrol\\Backups");
            Directory.CreateDirectory(backupPath);
            return backupPath;
        }
    }
}
