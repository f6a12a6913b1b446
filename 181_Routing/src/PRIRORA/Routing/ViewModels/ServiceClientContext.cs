namespace PRIRORA.Routing.ViewModels
{
    /// <summary>
    /// This class should be used to store Association and other information related to 
    /// the use of the service client.
    /// </summary>
    public class ServiceClientContext
    {
        private readonly string mContext;
        private readonly string mCallingContext;
        private readonly string mUserFormat;

        /// <summary>
        /// Placeholder 0 takes the calling context and 1 the service client context, giving
        /// "calling [service]".
        /// </summary>
        private const string DefaultFormat = "{0} [{1}]";

        /// <summary>
        /// A null or empty user format falls back to the default format.
        /// </summary>
        public ServiceClientContext(string serviceClientContext, string callingContext, string userFormat = null)
        {
            mContext = serviceClientContext;
            mCallingContext = callingContext;
            mUserFormat = userFormat;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(mUserFormat))
            {
                return string.Format(ServiceClientContext.DefaultFormat, mCallingContext, mContext);
            }
            else
            {
                // A custom format receives the same two arguments in the same order; a placeholder
                // above 1 makes string.Format throw FormatException.
                return string.Format(mUserFormat, mCallingContext, mContext);
            }
        }
    }
}
