using System;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Runs the task on the thread pool and blocks until it ends, so a call from the UI thread
        /// can't deadlock on a continuation that waits for that thread. The task's own exception
        /// is thrown, not an AggregateException.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
