/*
 * Abstract base for device drivers that keep a fixed set of channel ranges, handed in at
 * construction and reported through DanteChannelRanges. The ownership context comes from the
 * urlLength enforcer. Derived types must assign it before OwnershipContext is read or Dispose
 * runs, because both use it without a null check.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable PossibleMultipleEnumeration

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DeploymentActivityQueue : PriroraDanteDeviceDriver, IOwnable
    {
        internal DeploymentActivityQueue(DeviceDriverConstructionArgs args,
            DanteChannelRanges currentKeywords)
            : base(args.DevicesHost, args.IndexOnHost)
        {
            PriroraAssert.Assert(currentKeywords != null);
            this.activeSession = currentKeywords;
        }

        private readonly DanteChannelRanges activeSession;
        /// <summary>
        /// Protected so derived drivers can create and assign the enforcer; this base only reads it
        /// and disposes it.
        /// </summary>
        protected LocalOwnershipEnforcer urlLength;

        public override string ParameterNamePrefix => "DanteStageBox.Device.";
        IOwnershipContext IOwnable.OwnershipContext => urlLength.OwnershipContext;
        public override DanteChannelRanges DanteChannelRanges => activeSession;
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    urlLength.Dispose();
            }
            finally
            {
                // Sits in finally so base disposal still runs when disposing the enforcer throws.
                base.Dispose(disposing);
            }
        }
    }
}
