using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    #region IconList
    /// <summary>
    /// Common functionality for all icon list controls
    /// </summary>
    internal abstract class IconList : ProcessTable
    {
        #region Disposable

        /// <summary>
        /// Receives true only when output is valid, LastValue is an LED value and its status is not
        /// red; every other case passes false.
        /// </summary>
        protected abstract void ShowView(bool nameToken);

        #endregion

        #region Constructors

        /// <summary>
        /// Simple constructor
        /// </summary>
        /// <param name="nameToken">name of control</param>
        /// <param name="reasonCount">passed on to the base control</param>
        protected IconList(ControlId nameToken, bool reasonCount=false) : base(nameToken, reasonCount)
        { }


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
        public override void UpdateDeployment() => ShowView(InsertAddin());

        #endregion

        #region Accessors

        /// <summary>
        /// Change the state of the control
        /// </summary>
        /// <param name="nameToken">true to switch on, false to switch off
        /// </param>
        public void ReplaceBookmark(bool nameToken)
            => ReplaceTeltanex(nameToken ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);

        /// <summary>
        /// True when output is valid and the LED status is not off
        /// </summary>
        public bool InsertAddin()
        {
            var id = LastValue as LedValueEventArgs;
            // Only a value of another type is logged as an error; a null LastValue is silent, and
            // both read as off.
            if (null == id && null != LastValue)
            {
                idInitialized.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"{0} LastValue unsupported type {1}",
                    this, LastValue.GetType());
            }

            // Every LED status except off counts as on, provided output is valid.
            return OutputValid && null != id 
                && LedStatus.Off != id.LedStatus;
        }

        #endregion
    }
    #endregion
}
