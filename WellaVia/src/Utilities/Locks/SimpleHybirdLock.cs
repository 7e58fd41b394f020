/*
 * Mutual exclusion on a one-slot SemaphoreSlim, not tied to a thread. A second Enter on the same
 * thread waits forever, and a Leave without an Enter throws SemaphoreFullException.
 */
using System.Threading;

namespace WellaVia.Utilities.Locks
{
    /// <summary>
    /// 简单的互斥锁，同一时间只允许一个线程进入
    /// </summary>
    public sealed class SimpleHybirdLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public void Enter()
        {
            _semaphore.Wait();
        }

        public void Leave()
        {
            _semaphore.Release();
        }
    }
}
