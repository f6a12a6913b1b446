namespace PRIRORA.WelveZo.Implementation.Operations {
    using System.Collections.Generic;
    using System.Linq;
    using WelveZo.Implementation;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The arguments passed to an <see cref="Operation"/>.
    /// </summary>
    public class Arguments {

        /// <summary>
        /// The result of this operation.
        /// </summary>
        public readonly WelveZo.Implementation.Operations.Result Result;

        private readonly WelveZo.Implementation.ParameterStateCollection[] m_parameterStates;

        private CommsContract m_commsContract;

        private ResultCode m_resultCode;
        
        /// <summary>
        /// Creates a new <see cref="Arguments"/> instance for use with the
        /// specified result and parameter ID.
        /// </summary>
        public Arguments(WelveZo.Implementation.Operations.Result result, ParameterId parameterId) {
            this.Result = result;
            // A single parameter with null state, which fits Get, where no data is carried.
            m_parameterStates = new ParameterStateCollection[] {
                        new ParameterStateCollection(parameterId, null)};
        }

        /// <summary>
        /// Creates a new <see cref="Arguments"/> instance for use with the
        /// specified result, parameter ID and state.
        /// </summary>
        public Arguments(WelveZo.Implementation.Operations.Result result, ParameterId parameterId, object state) {
            // Null state is rejected because Set and Update require every data entry to be
            // non-null.
            PriroraAssert.Assert((state != null));
            this.Result = result;
            m_parameterStates = new ParameterStateCollection[] {
                        new ParameterStateCollection(parameterId, new ParameterData[] {
                                        new ParameterData(state)})};
        }

        /// <summary>
        /// Creates a new <see cref="Arguments"/> instance for the specified
        /// result, and supplies the parameters this operation was
        /// requested on.
        /// </summary>
        public Arguments(Result result, IEnumerable<ParameterStateCollection> parameterStates = null) {
            // Validation runs before any field is set. It throws for Get, Set or Update with no
            // states, and for Set or Update containing null data.
            global::PRIRORA.WelveZo.Implementation.ResultExtensions.ValidateParameterStates(result, parameterStates);
            this.Result = result;
            // When no states are passed, m_parameterStates stays null and ParameterStates returns
            // null.
            if ((parameterStates != null)) {
                // The array is copied once, so later changes to the caller's sequence do not reach
                // this instance.
                m_parameterStates = parameterStates.ToArray();
            }
        }

        /// <summary>
        /// The CommsContract in the response parcels.
        /// </summary>
        public CommsContract CommsContract {
            get {
                return m_commsContract;
            }
            set {
                m_commsContract = value;
            }
        }
        
        /// <summary>
        /// The ResultCode in the response parcels.
        /// </summary>
        public ResultCode ResultCode {
            get {
                return m_resultCode;
            }
            set {
                m_resultCode = value;
            }
        }

        /// <summary>
        /// Gets the parameter(s).  Note that this must be cloned to protect
        /// against the array itself being mutated.
        /// </summary>
        public  ParameterStateCollection[] ParameterStates {
            get {
                if ((m_parameterStates == null)) {
                    return null;
                }
                // Only a shallow copy is made. The collections it holds are shared with this
                // instance.
                return ((ParameterStateCollection[])(m_parameterStates.Clone()));
            }
        }
        
        public override string ToString() {
            switch (this.Result) {
                case Result.None:
                    return "No arguments";
                case WelveZo.Implementation.Operations.Result.Get:
                case WelveZo.Implementation.Operations.Result.Set:
                case WelveZo.Implementation.Operations.Result.Update:
                    // Validation ensures Get, Set and Update always have states here, so this call
                    // never sees a null array.
                    return string.Format("{0} {1}", this.Result, m_parameterStates.AsString(true));
                case WelveZo.Implementation.Operations.Result.BadChecksum:
                    return "Bad checksum.";
                case WelveZo.Implementation.Operations.Result.DataAssumedCorrupt:
                    return "Data assumed corrupt";
                case WelveZo.Implementation.Operations.Result.UnhandledResultCode:
                    // Only this case shows ResultCode. The other results ignore it.
                    return string.Format("Unhandled result code: {0}.", this.ResultCode);
            }
            return string.Format("Unknown result: {0}.", this.Result);
        }
    }
}
