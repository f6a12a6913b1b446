namespace MeterDataServices
{
    public class Constants
    {
        // How long do endpoint subscriptions last before timing out on the meter data distributor and forwarder
        public const int EndpointSubscriptionTimeoutMilliseconds = 60000;
    }
}
