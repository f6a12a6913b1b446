/*
 * Sets the manual-routing variant of the menu and routing builder. It supplies
 * Signals.ManualRouting as the routing signal, AttachProcess 1, and uint.MaxValue for the value
 * copied into each menu tree. Router inputs map to file index 6 and router outputs to 5.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RouterCard;

namespace RouterCard
{
    internal sealed class ViewInfoServerLayout : PageSerializerServerLayout
    {
        public ViewInfoServerLayout(StoreTableServerLayout store)
            : base(store)
        {
        }

        public override Signals RegisterWindow
        {
            get { return Signals.ManualRouting; }
        }

        public override ushort AttachProcess
        {
            get { return 1; }
        }

        public override uint activeFontAndsyncObjectCache
        {
            get { return uint.MaxValue; }
        }

        /// <summary>
        /// Undefined and unknown styles throw here. BuildAddin calls this method first, so an
        /// unsupported style stops the build before any menu tree is created.
        /// </summary>
        protected override int SaveReference(IoStyle style)
        {
            switch (style)
            {
                case IoStyle.Undefined:
                    throw new InvalidOperationException();
                case IoStyle.RouterInput:
                    return 6;
                case IoStyle.RouterOutput:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
