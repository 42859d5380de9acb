using System;
using System.Threading;
using System.Windows.Threading;
using Dazzle.Model;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The dispatcher of the thread that first asks for Instance (the UI thread). Work from other threads goes to
    /// that thread through its synchronization context (the WinForms loop's, installed by the program before the
    /// controller loads), which also runs where the WPF dispatcher is not pumped (Mono).
    /// </summary>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        static CurrentDispatcherWrapper s_instance;

        public static CurrentDispatcherWrapper Instance
        {
            get { return s_instance ?? (s_instance = new CurrentDispatcherWrapper(Dispatcher.CurrentDispatcher)); }
        }

        readonly Dispatcher _dispatcher;
        readonly SynchronizationContext _context = SynchronizationContext.Current;

        CurrentDispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Thread Thread { get { return _dispatcher.Thread; } }
        public Dispatcher DispatcherObject { get { return _dispatcher; } }
        public bool CheckAccess() { return _dispatcher.CheckAccess(); }
        public void Invoke(Action action)
        {
            if (CheckAccess())
                action();
            else if (_context == null)
                _dispatcher.Invoke(DispatcherPriority.Normal, action);
            else
                _context.Send(_ => action(), null);
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }
    }
}
