/*
 * Holds the inputs a device is built from: an initial name, a ConMon client, a set of supported
 * contract versions and an optional context object. The constructor sets them once and read-only
 * properties return them. The version set is copied on every read, so changes to a returned set do
 * not reach the held one. Disposing with managed cleanup drops the client and context references
 * before base disposal runs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.WelveZo.Device
{
    public sealed class DeviceConstructionArguments
        : DisposableObject
    {
        private readonly string initialDeviceName;
        private Client conMonClient;
        private object deviceContext;
        private readonly HashSet<Version> supportedDeviceContractVersions;
        public DeviceConstructionArguments ( string initialDeviceName , Client conMonClient , HashSet<Version> supportedDeviceContractVersions , object deviceContext = null )
           {
            this.initialDeviceName = initialDeviceName;
            this.conMonClient = conMonClient;
            this.supportedDeviceContractVersions = supportedDeviceContractVersions;
            this.deviceContext = deviceContext;
        }
        public string InitialDeviceName
           {
            get { return initialDeviceName; } }
        public Client ConMonClient { get {
                return conMonClient; } }
        public object DeviceContext {
            get {
                return deviceContext; } }

        public HashSet < Version > SupportedDeviceContractVersions
        {
            get
            {
                // Builds a new set on every read, so repeated reads allocate; a null stored set
                // makes this copy constructor throw.
                return new HashSet < Version > ( supportedDeviceContractVersions ); }
        }
        public override string ToString ( )
        {
             // Example: name "Mixer" with no context gives DeviceConstructionArguments["Mixer"][no
             // context]; a context shows through its own ToString.
             return $"{nameof(DeviceConstructionArguments) }[\"{ InitialDeviceName}\"][{ DeviceContext ?? "no context" }]"; }
        protected override void Dispose ( bool canDisposeManagedResources ) {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only the client and context are cleared; the name and version set are
                    // readonly and keep their values.
                    conMonClient = null; this.deviceContext = null; }
            }
            finally
            { base.Dispose ( canDisposeManagedResources ) ; } } } }
