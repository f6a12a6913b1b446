using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Tracks <see cref="Address"/> validation results.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class is used by the Router in the callback
    /// into <see cref="SolutionSetEditorSerializer"/> and <see cref="ConditionEventArgsEditorSerializer"/> to validate and report
    /// validation results found.
    /// </para>
    /// </remarks>
    internal class DeviceHelperEditorSerializer
    {
        private Address address;
        private Result result;

        /// <summary>
        /// Initializes a new <see cref="DeviceHelperEditorSerializer"/>.
        /// </summary>
        public DeviceHelperEditorSerializer()
        {
        }

        /// <summary>
        /// Gets or sets the actual address.
        /// </summary>
        /// <value>An <see cref="Address"/> value that represents the actual address.</value>
        public Address Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Gets or sets the validation <see cref="Result"/>.
        /// </summary>
        /// <value>A <see cref="Result"/> value that represents the validation result for this addresses.</value>
        public Result Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // Produces "address [result]", with a blank address when none was set.
            return builder.Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}
