// Stand-in for Windows Management Instrumentation (System.Management), which does not run off
// Windows. It holds only what ODIF's GlobalStore and Global use. There is no WMI here, so a
// started watcher never raises EventArrived.
namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        public event EventArrivedEventHandler EventArrived;

        public WqlEventQuery Query { get; set; }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void Dispose()
        {
            Stop();
            EventArrived = null;
        }
    }
}
