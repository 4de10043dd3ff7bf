/*
 * Defers creating a task until first use and then shares that one task. Awaiting an instance runs
 * its factory at most once and yields the same result every time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core
{
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy(Func<T> valueFactory) :
            base(() => Task.Factory.StartNew(valueFactory))
        { }
        /// <summary>
        /// Unwrap flattens the nested Task&lt;Task&lt;T&gt;&gt; returned by StartNew, so the task
        /// completes with the inner task's result.
        /// </summary>
        public AsyncLazy(Func<Task<T>> taskFactory) :
            base(() => Task.Factory.StartNew(() => taskFactory()).Unwrap())
        { }

        public TaskAwaiter<T> GetAwaiter() { return Value.GetAwaiter(); }
    }
}
