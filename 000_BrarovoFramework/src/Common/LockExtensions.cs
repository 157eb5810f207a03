/*
 * Pairs each enter call on a ReaderWriterLockSlim with a disposable whose Dispose runs the
 * matching exit method, so a using block releases the lock even when its body throws.
 */
using System;
using System.Threading;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Enters a ReaderWriterLockSlim mode for the span of a using block; disposing the result exits it.
    /// </summary>
    public static class LockExtensions
    {
        public static IDisposable GetReadLock(this ReaderWriterLockSlim rwLock)
        {
            // The lock is entered before the disposable is created, so if entering throws there is
            // nothing to dispose and no exit runs.
            rwLock.EnterReadLock();
            return new LockExit(rwLock.ExitReadLock);
        }

        public static IDisposable GetWriteLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterWriteLock();
            return new LockExit(rwLock.ExitWriteLock);
        }

        public static IDisposable GetUpgradeableReadLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterUpgradeableReadLock();
            return new LockExit(rwLock.ExitUpgradeableReadLock);
        }

        private sealed class LockExit : IDisposable
        {
            private readonly Action exit;

            public LockExit(Action exit)
            {
                this.exit = exit;
            }

            /// <summary>
            /// Each call exits the lock once more, so disposing twice asks ReaderWriterLockSlim to
            /// exit a lock that is no longer held, and it throws.
            /// </summary>
            public void Dispose()
            {
                exit();
            }
        }
    }
}
