using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;

namespace Dazzle
{
    /// <summary>
    /// Encapsulates a common implementation of INotifyPropertyChanged.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged, IDbDump
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected ObservableBase() { }

        /// <summary>
        /// Sets the property to a new value and notifies listeners if there is a change.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="property">A reference to the property.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">The name of the property.</param>
        protected void SetProperty<T>(ref T property, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // object.Equals treats two nulls as equal and uses value equality, so assigning an
            // equal value raises no notification.
            if (!object.Equals(property, value))
            {
                property = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        protected virtual PropertyChangeBlock New_PropertyChangeBlock()
        {
            return new PropertyChangeBlock();
        }

        protected void ExitPropertyChangeBlock(ref PropertyChangeBlock pending)
        {
            if (pending != null)
            {
                foreach (string name in pending.RaisedEvents)
                {
                    // Queued names are raised only here, in the order they were first queued. This
                    // throws if every handler was removed after the names were queued.
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
                pending.Dispose();
                pending = null;
            }
        }

        protected void NotifyPropertyChanged(string info)
        {
            NotifyPropertyChanged_NoCheck(info);
        }

        protected void NotifyPropertyChanged_NoCheck(string name)
        {
            PropertyChangeBlock pcb = null;
            NotifyPropertyChanged(ref pcb, name);
            ExitPropertyChangeBlock(ref pcb);
        }
        /// <summary>
        /// Notifys of a property changes.  Optionally queue this for batch release in a parent object.
        /// </summary>
        /// <param name="pending">Optionally, a batch pending queue.  If not null this event will optionaly be queued for delivery there.</param>
        protected void NotifyPropertyChanged(ref PropertyChangeBlock pending, string name)
        {
            // With no subscribers, nothing is queued and OnPropertyChanges is not called, so
            // dependent-property logic runs only while someone listens.
            if (PropertyChanged == null) return;
            if (pending != null)
            {
                // Each name is queued at most once per block, so a batch reports each property a
                // single time.
                if (pending.RaisedEvents.Contains(name)) return;
            }
            // Overrides may raise further notifications on the same block before this name is
            // recorded or raised.
            OnPropertyChanges(ref pending, name);
            // Checked again because a handler run from OnPropertyChanges may have unsubscribed the
            // last listener.
            if (PropertyChanged == null) return;
            if (pending != null)
            {
                pending.RaisedEvents.Add(name);
            }
            else
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Compares references, not contents; this is only reliable for interned constant names
        /// such as literals or nameof results.
        /// </summary>
        protected static bool Eq(String constPropertyNameA, String constPropertyNameB)
        {
            return (object)constPropertyNameA == (object)constPropertyNameB;
        }

        protected virtual void OnPropertyChanges(ref PropertyChangeBlock block, string name) { }

        public virtual void DbDumpSelf(XmlElement self, string options)
        {
            if (PropertyChanged != null)
            {
                Delegate[] invocationList = PropertyChanged.GetInvocationList();

                XmlElement listeners = Utils.AppendChild(self, "PropertyChangedListeners");
                listeners.SetAttribute("no", "" + invocationList.Length);

                foreach (Delegate d in invocationList)
                {
                    XmlElement listener = Utils.AppendChild(listeners, "Listener");
                    if (d.Target != null)
                    {
                        listener.SetAttribute("Target", d.Target.ToString());
                    }
                    if (d.Method != null)
                    {
                        listener.SetAttribute("Method", d.Method.Name);
                    }
                }
            }
        }

        public virtual void DbDumpChild(XmlElement parent, string options)
        {
            DbDumpSelf(Utils.AppendChild(parent, "ObservableBase"), options);
        }

        protected class PropertyChangeBlock : IDisposable
        {
            public readonly List<string> RaisedEvents = new List<string>();
            public virtual void Dispose() { RaisedEvents.Clear(); }
        }
    }
}
