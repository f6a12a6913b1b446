namespace PRIRORA.WelveZo.Implementation.Operations {
    using WelveZo.Implementation.Operations;

    /// <summary>
    /// A Parameter Operation.
    /// </summary>
    public abstract class ParameterOperation : Operation {

        /// <summary>
        /// Constructor.
        /// </summary>
        protected ParameterOperation()
        {
        }

        /// <summary>
        /// Gets the default result that this Operation will return,
        /// if not None.
        /// </summary>
        public virtual Result DefaultResult {
            // Result.None marks an operation with no default result.
            get { return Result.None; }
        }

        /// <summary>
        /// Gets whether this operation includes a <see cref="ParameterId"/> and
        /// data field.
        /// </summary>
        public virtual bool ContainsParameterData {
            // Defaults to true. Only RequestParameterOperation overrides this with false.
            get { return true; }
        }

        /// <summary>
        /// Indicates whether the <see cref="ResultCode"/> of the parcels that
        /// make up this parameter operation are relevant, and would include a
        /// ResultCode.
        /// </summary>
        public virtual bool ContainsResultCode {
            get { return false; }
        }
    }

    /// <summary>
    /// A request for an update message from the HAL.
    /// </summary>
    [OpCodeAttribute(2)]
    public sealed class RequestParameterOperation : ParameterOperation {

        public RequestParameterOperation()
        {
        }

        public override Result DefaultResult {
            // A request yields Get. It names a parameter but carries no data, which fits the
            // Arguments constructor that passes null state.
            get { return Result.Get; }
        }

        /// <summary>
        /// Returns false, as the request parameter command does not contain any
        /// parameter data.
        /// </summary>
        public override bool ContainsParameterData
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A request to set a parameter.
    /// </summary>
    [OpCodeAttribute(1)]
    public sealed class SetParameterOperation : ParameterOperation {

        public SetParameterOperation()
        {
        }

        public override Result DefaultResult {
            get { return Result.Set; }
        }
    }

    /// <summary>
    /// A operation for requesting SPI data.
    /// </summary>
    [OpCodeAttribute(6)]
    public sealed class SpiReadOperation : Operation {
    }

    /// <summary>
    /// A operation for writing SPI data.
    /// </summary>
    [OpCodeAttribute(5)]
    public sealed class SpiWriteOperation : Operation {
    }

    /// <summary>
    /// An parameter update message from HAL.
    /// </summary>
    [OpCodeAttribute(3)]
    public sealed class UpdateParameterOperation : ParameterOperation {

        public UpdateParameterOperation()
        {
        }

        public override bool SupportsMultiPartMessaging
        {
            // Only updates may span several parcels. These share ids from
            // GetNewMultiPartMessageId.
            get { return true; }
        }

        public override Result DefaultResult
        {
            get { return Result.Update; }
        }

        /// <summary>
        /// Returns true, as the Update Operations contain a result code for
        /// indicating the state of the parameter.
        /// </summary>
        public override bool ContainsResultCode
        {
            get { return true; }
        }
    }
}
