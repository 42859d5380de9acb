namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Told when the event it subscribed to happens.
    /// </summary>
    public interface IEventListener
    {
        void Update();
    }

    /// <summary>
    /// Keeps the listeners of one event and notifies them.
    /// </summary>
    public interface IEventBroadcaster
    {
        void Subscribe(IEventListener eventListener);
        void UnSubscribe(IEventListener eventListener);
        void UnSubscribeAll();
        void Notify();
    }
}
