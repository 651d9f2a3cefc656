using System;
using System.Diagnostics;
using System.Threading;

namespace Torrimex.Obdatra.Logging
{
    /// <summary>
    /// Writes a part's log lines to System.Diagnostics.Trace under the part's name.
    /// </summary>
    public class TraceLogFilter
    {
        private string _name;

        public TraceLogFilter(string name)
        {
            this._name = name;
        }

        public void WriteLine(TraceLevel level, string format, params object[] args)
        {
            Trace.WriteLine(level + " " + string.Format(format, args), this._name);
        }
    }
}

namespace Torrimex.Toolkit.ExceptionManagement
{
    /// <summary>
    /// Records handled exceptions in System.Diagnostics.Trace.
    /// </summary>
    public sealed class ExceptionManager
    {
        private ExceptionManager()
        {
        }

        public static void Publish(Exception exception)
        {
            Trace.WriteLine(exception.ToString(), "Exception");
        }
    }
}

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Records in System.Diagnostics.Trace which thread runs a piece of work.
    /// </summary>
    public sealed class ThreadMonitor
    {
        private ThreadMonitor()
        {
        }

        public static void LogThreadID(Thread thread)
        {
            Trace.WriteLine("Thread " + thread.ManagedThreadId + " " + thread.Name, "ThreadMonitor");
        }
    }
}

namespace Torrimex.Obdatra.Common.DateTimeProvider
{
    /// <summary>
    /// The source of the current time.
    /// </summary>
    public sealed class NSDateTime
    {
        private static readonly NSDateTime _instance = new NSDateTime();

        private NSDateTime()
        {
        }

        public static NSDateTime Instance
        {
            get { return _instance; }
        }

        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
