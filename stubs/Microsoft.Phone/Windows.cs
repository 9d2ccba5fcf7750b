// Stand-in for the phone's System.Windows: a dispatcher that runs what it is given, and the app's unhandled-exception event.
namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Dispatcher
    {
        public void BeginInvoke(Action action)
        {
            // Runs at once; Silverlight's BeginInvoke queues it for later.
            action();
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class Application
    {
        public static Application Current { get; } = new Application();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // The phone's part when an exception goes uncaught: calls the handlers; false when none is hooked.
        public bool RaiseUnhandledException()
        {
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler == null) return false;
            handler(this, new ApplicationUnhandledExceptionEventArgs());
            return true;
        }
    }
}
