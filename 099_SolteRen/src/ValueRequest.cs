using System.Text;

namespace SolteRen
{
    /// <summary>
    /// A base class for requests that send a value
    /// </summary>
    /// <typeparam name="TValue">The type of the parameter</typeparam>
    public class ValueRequest<TValue> : RequestWithCallback<ValueRequest<TValue>>
    {
        /// <summary>
        /// Stored as given, so a reference type is shared with the caller rather than copied.
        /// </summary>
        private TValue m_value;

        /// <summary>
        /// Constructs a value request
        /// </summary>
        /// <param name="value">The value to send</param>
        public ValueRequest(TValue value)
        {
            this.m_value = value;
        }

        /// <summary>
        /// The value that has been sent with this message request.
        /// </summary>
        public TValue Value
        {
            get { return this.m_value; }
        }

        /// <summary>
        /// Formats values of this ValueRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this ValueRequest.</returns>
        public override string ToString()
        {
            StringBuilder debugStringBuilder = new StringBuilder();
            TValue value = this.m_value;
            // For example, a value of 5 gives "...[5]"; a null value prints as "[]".
            debugStringBuilder.Append(base.ToString()).Append("[")
                .Append(value).Append("]");
            return debugStringBuilder.ToString();
        }
    }
}
