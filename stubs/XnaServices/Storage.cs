// Stands in for XNA's Microsoft.Xna.Framework.Storage, in both its 3.1 shape (Guide's selector,
// OpenContainer, Path) and its 4.0 shape (BeginShowSelector, BeginOpenContainer, OpenFile...). There is
// one device: its containers are folders under the save root, the user's local application data folder
// /<game name>, or the folder named by the XNA_SAVE_ROOT environment variable (for tests).
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice()
        {
            root = Environment.GetEnvironmentVariable("XNA_SAVE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Assembly.GetEntryAssembly().GetName().Name);
            Directory.CreateDirectory(root);
        }

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        public long TotalSpace
        {
            get { return new DriveInfo(root).TotalSize; }
        }

        public long FreeSpace
        {
            get { return new DriveInfo(root).AvailableFreeSpace; }
        }

        /// <summary>
        /// There is nothing to choose from: the selector completes at once with the one device.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(callback, state);
            result.Value = new StorageDevice();
            result.IsCompleted = result.CompletedSynchronously = true;
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(root, titleName));
        }

        /// <summary>
        /// Opens the container now; as on the console, the callback runs after this call has
        /// returned (in the next GamerServicesComponent.Update).
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(callback, state);
            Guide.Finish(result, OpenContainer(displayName));
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((GuideResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The container's folder.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The names (without folder) of the container's files that match the pattern.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            string[] names = Directory.GetFiles(Path, searchPattern);
            for (int i = 0; i < names.Length; i++)
                names[i] = System.IO.Path.GetFileName(names[i]);
            return names;
        }

        public bool FileExists(string file)
        {
            return File.Exists(System.IO.Path.Combine(Path, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(System.IO.Path.Combine(Path, file));
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(System.IO.Path.Combine(Path, file), fileMode, fileAccess);
        }

        // Files are written straight to the folder, so there is nothing left to commit.
        public void Dispose()
        {
        }
    }
}
