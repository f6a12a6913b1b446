using System.Linq;
using System.Text;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Metadata and data pertaining to a parameter instance.
    /// </summary>
    public class ParameterData
    {
        /// <summary>
        /// The result code, which is set to <see cref="WelveZo.ResultCode.Ok"/> by default.
        /// </summary>
        public const ResultCode DefaultResultCode = ResultCode.Ok;

        /// <summary>
        /// Both fields are immutable; the result code is OK unless the second constructor is given
        /// another value.
        /// </summary>
        private readonly object state;
        private readonly ResultCode resultCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterData"/> class.
        /// </summary>
        /// <param name="state">User object.</param>
        public ParameterData(object state)
            : this(ResultCode.Ok, state)
        {
            // These assignments repeat what the chained constructor has already set, so the values
            // do not change.
            this.state = state;
            resultCode = DefaultResultCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterData"/> class.
        /// </summary>
        /// <param name="resultCode">Result code.</param>
        /// <param name="state">User object.</param>
        public ParameterData(ResultCode resultCode, object state)
        {
            // This constructor sets the result code, typically a failure reported by the device
            // for this parameter.
            this.resultCode = resultCode;
            this.state = state;
        }

        /// <summary>
        /// Gets the user state.
        /// </summary>
        public object State { get { return state; } }

        /// <summary>
        /// Gets the result of the get request.
        /// </summary>
        public ResultCode ResultCode { get { return resultCode; } }

        /// <summary>
        /// Creates the component ID.
        /// </summary>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The <see cref="ComponentId"/>.</returns>
        public virtual ComponentId BuildComponentId(ParameterId parameterId)
        {
            // The base identity uses only the parameter ID; subclasses add a channel or a domain
            // to it.
            return new ComponentId(parameterId);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // A leading space is added so the text can follow a subclass's prefix when that is
            // appended before it.
            if (State != null) sb.Append(" [").Append(State).Append("]");
            if (ResultCode != ResultCode.Ok) sb.Append("[Result: ").Append(ResultCode).Append("]");
            return sb.ToString();
        }
    }
}
