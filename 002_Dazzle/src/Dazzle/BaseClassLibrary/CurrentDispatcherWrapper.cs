using System;
using System.Threading;
using System.Windows.Threading;
using Dazzle.Model;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The dispatcher of the thread that first asks for <see cref="Instance"/>, the UI thread.
    /// </summary>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        public static CurrentDispatcherWrapper Instance { get; } = new CurrentDispatcherWrapper();

        public Dispatcher DispatcherObject { get; } = Dispatcher.CurrentDispatcher;

        public Thread Thread => DispatcherObject.Thread;

        public bool CheckAccess()
        {
            return DispatcherObject.CheckAccess();
        }

        public void Invoke(Action action)
        {
            DispatcherObject.Invoke(action);
        }

        public T Invoke<T>(Func<T> func)
        {
            return DispatcherObject.Invoke(func);
        }
    }
}
