using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    #region ActionQueue
    /// <summary>
    /// Common functionality for all action queue controls
    /// </summary>
    internal abstract class ActionQueue : ProcessTable
    {
        #region Disposable

        /// <summary>
        /// Receives the long name on every update, or the empty string when output is invalid or no
        /// name value is held, so implementations must accept an empty name.
        /// </summary>
        protected abstract void DisposeEditor(string nameToken);

        #endregion

        #region Constructors

        /// <summary>
        /// Simple constructor
        /// </summary>
        /// <param name="nameToken">name of control</param>
        protected ActionQueue(ControlId nameToken) : base(nameToken, false)
        {
        }

        #endregion

        #region Control

        /// <summary>
        /// After a ValueChanged event is received then this routine is called to update
        /// this control's internal state.  This allows the local
        /// class to be as close as possible to the actual network property value.
        /// </summary>
        /// <remarks>
        /// Expectation is that this update method is called every time a related RPC value
        /// is set as well.
        /// </remarks>
        public override void UpdateDeployment() => DisposeEditor(DisableSymbol());

        #endregion

        #region Accessors

        /// <summary>
        /// Long name of the name display value when output is valid.
        /// If output is invalid then return the empty string.
        /// </summary>
        public string DisableSymbol()
        {
            var display = LastValue as NameDisplayValueEventArgs;
            // Only a value of another type is logged; a null LastValue is silent, and both yield
            // the empty string.
            if (null == display && null != LastValue)
            {
                idInitialized.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"{0} LastValue unsupported type {1}",
                    this, LastValue.GetType());
            }

            // Output validity gates the result, so a held name is not passed on while output is
            // invalid.
            return OutputValid && null != display
                ? display.LongName
                : string.Empty;
        }

        #endregion
    }
    #endregion
}
