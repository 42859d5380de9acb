using System;
using System.Threading;
using System.Windows.Threading;
using Dazzle.Model;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The dispatcher of the thread that first asks for Instance (the UI thread).
    /// </summary>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        static CurrentDispatcherWrapper s_instance;

        public static CurrentDispatcherWrapper Instance
        {
            get { return s_instance ?? (s_instance = new CurrentDispatcherWrapper(Dispatcher.CurrentDispatcher)); }
        }

        readonly Dispatcher _dispatcher;

        CurrentDispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Thread Thread { get { return _dispatcher.Thread; } }
        public Dispatcher DispatcherObject { get { return _dispatcher; } }
        public bool CheckAccess() { return _dispatcher.CheckAccess(); }
        public void Invoke(Action action) { _dispatcher.Invoke(action); }
        public T Invoke<T>(Func<T> func) { return _dispatcher.Invoke(func); }
    }
}
