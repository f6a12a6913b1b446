/*
 * Holds the values needed to build a device: a required non-empty initial name and Client, checked
 * by asserts, and an optional context object that defaults to null. The private setters mean all
 * three are fixed once the constructor returns.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public class DeviceConstructionArguments
    {
        private readonly string initialDeviceName;
        private Client conMonClient;
        private object deviceContext;

        public DeviceConstructionArguments(string initialDeviceName, Client conMonClient, object deviceContext = null)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(initialDeviceName));
            PriroraAssert.Assert(conMonClient != null);

            this.initialDeviceName = initialDeviceName;
            ConMonClient = conMonClient;
            DeviceContext = deviceContext;
        }

        public string InitialDeviceName
        {
            get { return initialDeviceName; }
        }

        public Client ConMonClient
        {
            get { return conMonClient; }
            private set { conMonClient = value; }
        }

        public object DeviceContext
        {
            get { return deviceContext; }
            private set { deviceContext = value; }
        }

        /// <summary>
        /// When no context was given, prints "no context" in the second bracket instead of an empty
        /// value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DeviceConstructionArguments[\"{0}\"][{1}]",
                InitialDeviceName,
                DeviceContext ?? "no context");
        }
    }
}
