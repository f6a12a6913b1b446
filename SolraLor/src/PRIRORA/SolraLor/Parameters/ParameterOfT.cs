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
        }

        private readonly ISetsValue m_valueSetter;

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
