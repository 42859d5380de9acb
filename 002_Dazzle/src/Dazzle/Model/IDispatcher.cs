using System;
using System.Threading;
using System.Windows.Threading;

namespace Dazzle.Model
{
    /// <summary>
    /// The UI thread's dispatcher, as the model sees it.
    /// </summary>
    public interface IDispatcher
    {
        Thread Thread { get; }
        Dispatcher DispatcherObject { get; }
        bool CheckAccess();
        void Invoke(Action action);
        T Invoke<T>(Func<T> func);
    }
}
