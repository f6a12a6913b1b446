namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Told before a parameter takes a new value. A listener may clear WillPushOutToDevice so
    /// that the value is only taken locally and not sent to the device.
    /// </summary>
    public class ParameterValueUpdatedPreviewEventArgs<T> : ParameterValueUpdatedEventArgs<T>
    {
        public ParameterValueUpdatedPreviewEventArgs(T value, T oldValue, bool updatingFromNativeValue)
            : base(value, oldValue, updatingFromNativeValue)
        {
        }

        public bool WillPushOutToDevice { get; set; }
    }
}
