/*
 * Exception subclasses here serve as severity tags for log entries. ErrorHandling stores each
 * entry as a LogItem in one shared static Log collection and also writes it to
 * System.Diagnostics.Trace. LogError additionally shows a blocking message box and rewrites
 * crash.log in the data directory with the whole log as JSON. The three handlers for unhandled,
 * dispatcher and unobserved-task exceptions all pass through LogError. The dispatcher handler also
 * disables the plugins blamed for the fault.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace ODIF
{
    public class Warning : Exception
    {
        public Warning(string message) : base(message) { }
    }
    public class Info : Exception
    {
        public Info(string message) : base(message) { }
    }
    public class Trace : Exception
    {
        public Trace(string message) : base(message) { }
    }
    public class Error : Exception
    {
        public Error(string message) : base(message) { }
        /// <summary>
        /// The wrapped exception is kept as InnerException, and its full ToString, stack trace
        /// included, becomes this message.
        /// </summary>
        public Error(Exception message) : base(message.ToString(), message) { }
    }

    public class LogItem
    {
        public Exception Details { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// When the log is serialized, as for crash.log, Sender is written through this converter
        /// instead of as a full object graph.
        /// </summary>
        [JsonConverter(typeof(ODIF.Extensions.toString))]
        public object Sender { get; set; }
        public LogItem(object sender, Exception exception)
        {
            this.Sender = sender;
            this.Details = exception;
            // UTC is used here, so the Timestamp shown by ToString is not local time.
            this.Timestamp = DateTime.UtcNow;
        }

        public override string ToString()
        {
            return "[" + Timestamp + "] " + Sender + ": " + Details;
        }
    }





    public static class ErrorHandling
    {
        public static AsyncObservableCollection<LogItem> Log = new AsyncObservableCollection<LogItem>();



        /// <summary>
        /// Unhandled exceptions handler
        /// </summary>
        public static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast throws InvalidCastException if the runtime reports an object that is not an
            // Exception.
            ErrorHandling.LogError(sender, (Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Handles dispatcher exceptions by disabling the plugin(s) they came from
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorHandling.LogError(sender, e.Exception);

            // Setting Handled only in the branches that disable a plugin keeps the application
            // running. Any other dispatcher exception keeps the default unhandled behaviour.
            if (sender is PluginContainer)      //dedicate this Task to the faulted plugin
            {
                (sender as PluginContainer).Instance.Dispose();
                (sender as PluginContainer).isActive = false;
                //then log it and keep the application running.
                e.Handled = true;
                ErrorHandling.LogInfo(sender, new Info("Plugin disabled due to exception within."));

            }
            else                                //dedicate this Task to all the plugins that use this assembly
            {
                // Blame is assigned by assembly: every loaded plugin whose assembly is the
                // sender's type's assembly is disposed and deactivated, not just one.
                PluginContainer[] faultedPlugins = Global.Plugins.Where(p => p.Assembily == sender.GetType().Assembly).ToArray();

                if (faultedPlugins.Count() > 0)
                {
                    foreach (PluginContainer p in faultedPlugins)
                    {
                        p.Instance.Dispose();
                        p.isActive = false;
                    }
                    e.Handled = true;
                    ErrorHandling.LogInfo(sender, new Info("Plugin disabled due to exception within."));
                }
            }
        }

        /// <summary>
        /// Handles application unobserved task exceptions
        /// </summary>
        public static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // e.Exception is an AggregateException, so the inner task failures appear nested in
            // the logged Error.
            ErrorHandling.LogError(sender, e.Exception);
        }

        public static void LogWarning(object sender, Warning warning)
        {
            System.Diagnostics.Trace.TraceWarning(sender.ToString() + " : " + warning.ToString());
            Log.Add(new LogItem(sender, warning));
        }

        public static void LogError(object sender, Exception error)
        {
            System.Diagnostics.Trace.TraceError(sender.ToString() + " : " + error.ToString());
            // Even an Error is wrapped again, so Details always has type Error and the original
            // exception is its InnerException.
            Log.Add(new LogItem(sender, new Error(error)));
            // MessageBox.Show blocks the calling thread until the user closes the dialog, and
            // crash.log is written only after that.
            MessageBox.Show(error.Message, "Input Mapper encountered a critical error in " + sender.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);

            // The entire Log is serialized, not just this error. Reference loops are written out
            // instead of raising a serialization error or being skipped.
            string json = JsonConvert.SerializeObject(
                                            Log,
                                            Formatting.Indented,
                                            new JsonSerializerSettings
                                            {
                                                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
                                            }
                                            );

            // WriteAllText needs the data directory to exist, so it is created on first start.
            if (!Directory.Exists(Global.DataDirectory))
                Directory.CreateDirectory(Global.DataDirectory);
            // WriteAllText replaces the file, so crash.log always holds the log as of the most
            // recent error only.
            File.WriteAllText(Path.Combine(Global.DataDirectory, "crash.log"), json);

        }
        public static void LogInfo(object sender, Info info)
        {
            System.Diagnostics.Trace.TraceInformation(sender.ToString() + " : " + info.ToString());
            Log.Add(new LogItem(sender, info));
        }

        public static void LogTrace(object sender, Trace trace)
        {
            System.Diagnostics.Trace.WriteLine(sender.ToString() + " : " + trace.ToString());
            // Trace.WriteLine has no level, unlike the TraceWarning, TraceError and
            // TraceInformation calls used by the other Log methods.
            Log.Add(new LogItem(sender, trace));
        }


    }

}
