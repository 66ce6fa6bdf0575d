/*
 * Runs FileStore end to end inside a throwaway home folder. HOME and XDG_CONFIG_HOME point into a
 * fresh temporary folder, and then the test checks, in turn, plain writes and reads, the cache and
 * backup areas, cache clearing and the MD5 hash. The finally block restores the variables and
 * deletes the folder, whether or not an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ControlSoftware.WPF.Stores.FileIO;
using Xunit;

namespace ControlSoftware.Tests
{
    public class FileStoreTests
    {
        /// <summary>
        /// The user's folders point at a temporary one, so nothing of the user's is touched. Mono
        /// reads HOME once a process, so the README's command starts the tests with HOME at a
        /// temporary folder too, where the backups go.
        /// </summary>
        [Fact]
        public async Task FileStoreWritesReadsCachesBacksUpAndHashes()
        {
            var home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            var oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            try
            {
                var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Stops before any backup is written when the documents folder lies outside the
                // temp path.
                Assert.True(documents.StartsWith(Path.GetTempPath().TrimEnd('/')), "Run the tests with the README's command.");
                var store = new FileStore();
                var path = Path.Combine(home, "file.bin");

                await store.WriteFileAsync(path, new byte[] { 1, 2, 3, 4, 5 });
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, await store.ReadFileAsync(path));
                // With false, the write overwrites from the start without truncating: {7, 8} over
                // {1, 2, 3, 4, 5} leaves {7, 8, 3, 4, 5}. The default call below replaces the
                // whole file.
                await store.WriteFileAsync(path, new byte[] { 7, 8 }, false);
                Assert.Equal(new byte[] { 7, 8, 3, 4, 5 }, await store.ReadFileAsync(path));
                await store.WriteFileAsync(path, new byte[] { 9 });
                Assert.Equal(new byte[] { 9 }, await store.ReadFileAsync(path));

                await store.WriteToCacheAsync("cached.bin", new byte[] { 4, 2 });
                await store.WriteToBackupAsync("backup.bin", new byte[] { 2, 4 });
                Assert.Equal(new byte[] { 4, 2 }, await store.ReadFromCacheAsync("cached.bin"));
                Assert.Equal(new byte[] { 2, 4 }, await store.ReadFromBackupAsync("backup.bin"));
                // Exactly one cache copy must exist anywhere under home, and exactly one backup
                // copy under the documents folder.
                Assert.Single(Directory.GetFiles(home, "cached.bin", SearchOption.AllDirectories));
                Assert.Single(Directory.GetFiles(documents, "backup.bin", SearchOption.AllDirectories));

                await store.ClearCacheAsync();
                Assert.Empty(Directory.GetFiles(home, "cached.bin", SearchOption.AllDirectories));
                // After clearing, reading the entry is expected to fail with some IOException.
                await Assert.ThrowsAnyAsync<IOException>(() => store.ReadFromCacheAsync("cached.bin"));

                var hash = await store.MD5Hash(new MemoryStream(Encoding.ASCII.GetBytes("abc")));
                // The hash bytes are joined as lowercase hex pairs and compared with the
                // well-known MD5 digest of abc.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", string.Concat(hash.Select(b => b.ToString("x2"))));
            }
            finally
            {
                // Setting null back removes a variable that was unset before the test.
                Environment.SetEnvironmentVariable("HOME", oldHome);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Directory.Delete(home, true);
            }
        }
    }
}
