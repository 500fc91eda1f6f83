/*
 * Provides a mutual-exclusion lock built on a semaphore with a count of one. Each acquisition
 * hands back a Releaser, and disposing it lets the next waiter in.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    public class AsyncLock
    {
        private readonly AsyncSemaphore _Semaphore;
        /// <summary>
        /// This releaser is reused when the semaphore is granted at once, so no continuation has to
        /// be created.
        /// </summary>
        private readonly Task<Releaser> _Releaser;

        public AsyncLock()
        {
            _Semaphore = new AsyncSemaphore(1);
            _Releaser = Task.Factory.StartNew(() => new Releaser(this));
        }

        public Releaser LockAsync()
        {
            Task wait = _Semaphore.WaitAsync();
            if (wait.IsCompleted)
            {
                return _Releaser.Result;
            }

            // Otherwise this waits on Result until the semaphore is granted, so the call returns
            // only once the lock is held.
            return wait.ContinueWith(
                    (_) => new Releaser(this),
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default
                ).Result;
        }

        public AsyncSemaphore GetSemaphore()
        {
            return _Semaphore;
        }
    }

    public struct Releaser : System.IDisposable
    {
        private readonly AsyncLock _ToRelease;

        public Releaser(AsyncLock toRelase)
        {
            App.InitThread();

            _ToRelease = toRelase;
        }

        public void Dispose()
        {
            // A default Releaser has no lock to release, so disposing it does nothing.
            if (_ToRelease != null)
            {
                _ToRelease.GetSemaphore().Release();
            }
        }
    }
}
