// Stand-in for the outside base control library: the event data of a property change
// (the old and the new value), as the rich text box's ViewModeChanged hands it on.
using System;

namespace C1.WPF
{
    /// <summary>The old and the new value of a changed property.</summary>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
