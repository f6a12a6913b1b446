using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter whose value is of type T. Requests to set it go to its value setter (the
    /// device side); its value is what the setter holds.
    /// </summary>
    public class Parameter<T> : Parameter
    {
        /// <summary>
        /// The side that holds and sets the value, e.g. a device parameter.
        /// </summary>
        public interface ISetsValue
        {
            T FormattedValue { get; }

            bool RequestSet(T value);

            /// <summary>
            /// Raised after the value is updated, whether by a request or by the device.
            /// </summary>
            event EventHandler<ParameterValueUpdatedEventArgs<T>> ValueUpdated;
        }

        private readonly ISetsValue m_valueSetter;
        private readonly object m_eventLock = new object();
        private EventHandler<ParameterValueUpdatedEventArgs<T>> m_valueUpdated;
        private EventHandler m_isEnabledChanged;

        public Parameter(string name, ISetsValue valueSetter)
            : base(name)
        {
            m_valueSetter = valueSetter;
        }

        /// <summary>
        /// A copy of the other parameter, with its name, value setter, family and display, not
        /// associated with a domain.
        /// </summary>
        public Parameter(Parameter<T> other)
            : base(other.Name)
        {
            m_valueSetter = other.m_valueSetter;
            Family = other.Family;
            DisplayAs = other.DisplayAs;
        }

        /// <summary>
        /// An independent copy of this parameter.
        /// </summary>
        public virtual object DeepClone()
        {
            return new Parameter<T>(this);
        }

        public override object Value
        {
            get { return TypedValue; }
        }

        public T TypedValue
        {
            get { return m_valueSetter == null ? default(T) : m_valueSetter.FormattedValue; }
        }

        /// <summary>
        /// The value, when it can be read: false (and the default) when there is no value setter
        /// or the setter is disabled.
        /// </summary>
        public bool GetValue(out T value)
        {
            IHasEnabledState enabledState = m_valueSetter as IHasEnabledState;
            if (m_valueSetter == null || (enabledState != null && !enabledState.IsEnabled))
            {
                value = default(T);
                return false;
            }

            value = m_valueSetter.FormattedValue;
            return true;
        }

        /// <summary>
        /// Raised, with this parameter as sender, each time the value setter reports an update of
        /// the value (from a request or from the device).
        /// </summary>
        public event EventHandler<ParameterValueUpdatedEventArgs<T>> ValueUpdated
        {
            add
            {
                lock (m_eventLock)
                {
                    if (m_valueUpdated == null && m_valueSetter != null)
                    {
                        m_valueSetter.ValueUpdated += OnSetterValueUpdated;
                    }

                    m_valueUpdated += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_valueUpdated -= value;
                    if (m_valueUpdated == null && m_valueSetter != null)
                    {
                        m_valueSetter.ValueUpdated -= OnSetterValueUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Raised, with this parameter as sender, when the value setter is enabled or disabled
        /// (a setter without an enabled state never raises it).
        /// </summary>
        public event EventHandler IsEnabledChanged
        {
            add
            {
                lock (m_eventLock)
                {
                    IHasEnabledState enabledState = m_valueSetter as IHasEnabledState;
                    if (m_isEnabledChanged == null && enabledState != null)
                    {
                        enabledState.IsEnabledChanged += OnSetterIsEnabledChanged;
                    }

                    m_isEnabledChanged += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_isEnabledChanged -= value;
                    IHasEnabledState enabledState = m_valueSetter as IHasEnabledState;
                    if (m_isEnabledChanged == null && enabledState != null)
                    {
                        enabledState.IsEnabledChanged -= OnSetterIsEnabledChanged;
                    }
                }
            }
        }

        private void OnSetterValueUpdated(object sender, ParameterValueUpdatedEventArgs<T> e)
        {
            EventHandler<ParameterValueUpdatedEventArgs<T>> handler;
            lock (m_eventLock)
            {
                handler = m_valueUpdated;
            }

            handler?.Invoke(this, e);
        }

        private void OnSetterIsEnabledChanged(object sender, EventArgs e)
        {
            EventHandler handler;
            lock (m_eventLock)
            {
                handler = m_isEnabledChanged;
            }

            handler?.Invoke(this, e);
        }

        public bool RequestSet(T value)
        {
            return m_valueSetter != null && m_valueSetter.RequestSet(value);
        }

        public override bool RequestSetValue(object value)
        {
            return value is T && RequestSet((T)value);
        }
    }
}
