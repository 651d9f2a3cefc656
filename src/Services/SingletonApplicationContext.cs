using System;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Runs code on the UI thread of the program's main window.
    /// </summary>
    public sealed class SingletonApplicationContext
    {
        private SingletonApplicationContext()
        {
        }

        /// <summary>
        /// Runs the delegate on the UI thread and waits for it.
        /// </summary>
        public static void Invoke(Delegate method)
        {
            Invoke(method, true);
        }

        /// <summary>
        /// Runs the delegate with these arguments on the UI thread of the main window (the first
        /// open form), waiting for it when asked; with no such window, or on that thread already,
        /// runs it at once on the calling thread.
        /// </summary>
        public static void Invoke(Delegate method, bool wait, params object[] args)
        {
            Form window = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (window != null && window.InvokeRequired)
            {
                if (wait)
                    window.Invoke(method, args);
                else
                    window.BeginInvoke(method, args);
            }
            else
            {
                method.DynamicInvoke(args);
            }
        }
    }
}
