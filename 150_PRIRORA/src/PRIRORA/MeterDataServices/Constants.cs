namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// These are meant to represent constants for all of the clients of meter data services
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// How often (in milliseconds) services clients need to ensure they renew their meter data subscription with their service. This constant is used just to keep services from
        /// calling back clients which no longer exist (because the client's application crashed without telling us).
        /// </summary>
        public const int EndpointSubscriptionTimeoutMilliseconds = 60000;
    }
}
