// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame does not have.
// A working replacement on the local disk: the device selector completes on its own with a connected device,
// a container is a folder named after it under the user's local application data folder, and its files are real files.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback lCallback, object lState)
        {
            return StubAsyncResult<StorageDevice>.Run(() => new StorageDevice(), lCallback, lState);
        }

        public static StorageDevice EndShowSelector(IAsyncResult lResult)
        {
            return StubAsyncResult<StorageDevice>.End(lResult);
        }

        public IAsyncResult BeginOpenContainer(string lDisplayName, AsyncCallback lCallback, object lState)
        {
            return StubAsyncResult<StorageContainer>.Run(() => new StorageContainer(lDisplayName), lCallback, lState);
        }

        public StorageContainer EndOpenContainer(IAsyncResult lResult)
        {
            return StubAsyncResult<StorageContainer>.End(lResult);
        }
    }

    public class StorageContainer : IDisposable
    {
        private string mPath;

        public StorageContainer(string lDisplayName)
        {
            mPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), lDisplayName);
            Directory.CreateDirectory(mPath);
        }

        public bool FileExists(string lFile)
        {
            return File.Exists(Path.Combine(mPath, lFile));
        }

        public Stream OpenFile(string lFile, FileMode lMode)
        {
            return File.Open(Path.Combine(mPath, lFile), lMode);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An operation that runs by itself on the thread pool, then calls its callback.
    /// </summary>
    internal class StubAsyncResult<T> : IAsyncResult
    {
        private ManualResetEvent mDone = new ManualResetEvent(false);
        private T mResult;

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle
        {
            get { return mDone; }
        }
        public bool CompletedSynchronously
        {
            get { return false; }
        }
        public bool IsCompleted { get; private set; }

        public static IAsyncResult Run(Func<T> lWork, AsyncCallback lCallback, object lState)
        {
            StubAsyncResult<T> lResult = new StubAsyncResult<T>();
            lResult.AsyncState = lState;
            ThreadPool.QueueUserWorkItem(o =>
            {
                lResult.mResult = lWork();
                lResult.IsCompleted = true;
                lResult.mDone.Set();
                if (lCallback != null)
                    lCallback(lResult);
            });
            return lResult;
        }

        public static T End(IAsyncResult lResult)
        {
            StubAsyncResult<T> lStubResult = (StubAsyncResult<T>)lResult;
            if (!lStubResult.IsCompleted)
                lStubResult.mDone.WaitOne();
            return lStubResult.mResult;
        }
    }
}
