// Stands in for XNA 4.0's Microsoft.Xna.Framework.Storage: the selector and the container open complete
// at once, and a StorageContainer is the folder SavedGames/<container name> under the user's documents.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        /// <summary>
        /// This never gives null, since the selector always completes with a device. XNA gives null
        /// when the player cancels the selector.
        /// </summary>
        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SavedGames"), displayName);
            Directory.CreateDirectory(path);
            return Complete(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        private static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null)
                callback(result);
            return result;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            internal CompletedResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            internal object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string root;

        internal StorageContainer(string root)
        {
            this.root = root;
        }

        public bool IsDisposed { get; private set; }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(PathOf(file), fileMode);
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(PathOf(file), fileMode, fileAccess);
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(PathOf(directory));
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(PathOf(directory));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        private string PathOf(string name)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("StorageContainer");
            return Path.Combine(root, name);
        }
    }
}
