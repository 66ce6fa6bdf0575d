using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ControlSoftware.Core.Stores.FileIO
{
    public interface IFileStore
    {
        Stream OpenFileRead(string filename);

        Task<byte[]> ReadFileAsync(string path);

        Task WriteFileAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true);

        Task<byte[]> MD5Hash(Stream stream);

        Task<byte[]> ReadFromCacheAsync(string path);

        Task WriteToCacheAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true);

        Task ClearCacheAsync();

        Task<byte[]> ReadFromBackupAsync(string path);

        Task WriteToBackupAsync(string path, IEnumerable<byte> contents, bool clearIfExists = true);
    }
}
