using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace VeltaLio.WPF.CustomControls.Utils
{
    /// <summary>
    /// Base of the client's models: property values are kept by property name, and a change raises
    /// PropertyChanged on the synchronization context given at construction (the UI thread's), or
    /// on the calling thread when none was given.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly SynchronizationContext synchronizationContext;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ModelBase() : this(null)
        {
        }

        protected ModelBase(SynchronizationContext synchronizationContext)
        {
            this.synchronizationContext = synchronizationContext;
        }

        /// <summary>
        /// A property never set gives default(T).
        /// </summary>
        protected T GetValue<T>(string propertyName)
        {
            lock (values)
            {
                return values.TryGetValue(propertyName, out var value) && value is T typed ? typed : default(T);
            }
        }

        /// <summary>
        /// Setting the value a property already holds raises no notification.
        /// </summary>
        protected void SetValue(string propertyName, object value)
        {
            lock (values)
            {
                if (values.TryGetValue(propertyName, out var current) && Equals(current, value))
                {
                    return;
                }
                values[propertyName] = value;
            }
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            var args = new PropertyChangedEventArgs(propertyName);
            if (synchronizationContext != null && SynchronizationContext.Current != synchronizationContext)
            {
                synchronizationContext.Post(_ => handler(this, args), null);
            }
            else
            {
                handler(this, args);
            }
        }
    }
}
