using System;
using System.Collections.Generic;
using System.Threading;

namespace Valvovio.Threading
{
    /// <summary>
    /// Hands items to one worker thread, which works them in the order they came; an exception
    /// from the work goes to the exception action with its item.
    /// </summary>
    public sealed class WorkQueue<T> : IDisposable
    {
        private readonly Action<T> work;
        private readonly Action<T, Exception> onException;
        private readonly Queue<T> items = new Queue<T>();
        private readonly Thread worker;
        private bool disposed;

        public WorkQueue(Action<T> work, Action<T, Exception> onException)
        {
            if (work == null)
                throw new ArgumentNullException("work");
            if (onException == null)
                throw new ArgumentNullException("onException");

            this.work = work;
            this.onException = onException;
            this.worker = new Thread(Run) { IsBackground = true, Name = "WorkQueue" };
            this.worker.Start();
        }

        public void Enqueue(T item)
        {
            lock (items)
            {
                if (disposed)
                    throw new ObjectDisposedException("WorkQueue");
                items.Enqueue(item);
                Monitor.Pulse(items);
            }
        }

        private void Run()
        {
            while (true)
            {
                T item;
                lock (items)
                {
                    while (items.Count == 0 && !disposed)
                        Monitor.Wait(items);
                    if (disposed)
                        return;
                    item = items.Dequeue();
                }

                try
                {
                    work(item);
                }
                catch (Exception ex)
                {
                    onException(item, ex);
                }
            }
        }

        /// <summary>
        /// Drops the items not yet taken and waits for the item being worked.
        /// </summary>
        public void Dispose()
        {
            lock (items)
            {
                if (disposed)
                    return;
                disposed = true;
                items.Clear();
                Monitor.Pulse(items);
            }
            if (Thread.CurrentThread != worker)
                worker.Join();
        }
    }
}
