/*
 * Limits concurrent work without blocking threads. WaitAsync either takes a permit or queues a
 * TaskCompletionSource. Release hands its permit straight to the oldest waiter or, when none is
 * queued, adds it back to the count. A single lock on the queue guards both the count and the
 * queue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// 非同期セマフォ。WaitAsyncは空きがあれば完了済みのTaskを返し、なければReleaseまで待つTaskを返す。
    /// </summary>
    public class AsyncSemaphore
    {
        /// <summary>
        /// One shared completed task is returned for every immediate grant, so that path allocates
        /// nothing.
        /// </summary>
        private readonly static Task s_Completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _Waiters = new Queue<TaskCompletionSource<bool>>();
        private int _CurrentCount;

        public AsyncSemaphore(int initialCount)
        {
            _CurrentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (_Waiters)
            {
                if (_CurrentCount > 0)
                {
                    --_CurrentCount;
                    return s_Completed;
                }
                TaskCompletionSource<bool> waiter = new TaskCompletionSource<bool>();
                // Waiters are first-in first-out, so Release resumes them in the order they called
                // WaitAsync.
                _Waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_Waiters)
            {
                if (_Waiters.Count > 0)
                {
                    toRelease = _Waiters.Dequeue();
                }
                else
                {
                    ++_CurrentCount;
                }
            }
            // Completed outside the lock so continuations do not run while it is held.
            if (toRelease != null)
            {
                toRelease.SetResult(true);
            }
        }
    }
}
