using System;
using System.Windows;
using Serilog;

namespace Ralleza.Windows.Core
{
    /// <summary>
    /// Runs the callback synchronously on the UI thread, blocking the caller until it finishes. A
    /// null callback, application or dispatcher only logs a warning, and the callback never runs.
    /// </summary>
    internal static class RallezaAppDispatcher
    {
        /// <summary>
        /// Invokes a specified delegate synchronously on a main UI thread
        /// </summary>
        /// <param name="callback"> a delegate to invoke </param>
        public static void Invoke(Action callback)
        {
            if (callback == null)
            {
                Log.Warning("Invoke dispatcher action but callback is null");
                return;
            }

            if (Application.Current == null)
            {
                Log.Warning("Invoke dispatcher action but current application is null");
                return;
            }

            if (Application.Current.Dispatcher == null)
            {
                Log.Warning("Invoke dispatcher action but dispatcher is null");
                return;
            }

            Application.Current.Dispatcher.Invoke(callback);
        }
    }
}
