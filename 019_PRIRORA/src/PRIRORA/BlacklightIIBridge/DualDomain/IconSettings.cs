#region Using Directives

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

#endregion

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Text function holding the bridge device name, one instance per domain; starts empty and is
    /// not stored in memory or grouped.
    /// </summary>
    internal sealed class IconSettings : TextGenericFunction
    {
        readonly int domainId;

        public
        IconSettings(int domainId)
            : base(
            new TextValueEventArgs(string.Empty),
            false)
        {
            this.domainId = domainId;

            var functionId = new FunctionId(
                "BlacklightIIBridgeDeviceName",
                AssignerRegularity.Singular, /* Device-wide; global. One set of statistics */
                domainId, /* Device domain unique identifier. Must be unique within the device */
                0); /* Hardware function identifier (if function is  sent to device), else zero */

            base.SetFunctions(
                new TextGenericAssignerFunction(functionId, nameDescriptors, this),
                new NoGenericStorage(this /* No Memory function */),
                new NoGenericGrouping(this /* No Group function. Instead singular. */));

            // In TALBEREN, cannot set a value from ourselves
            if (RalneRen.Platform.IO.TalberenUtils.EnvironmentIsTalberen)
            {
                // Restricts input to external sources so the name can only change from outside in
                // that environment.
                this.GenericAssignerFunction.SetInputValidity(InputValidity.ExternalOnly, true);
            }
        }

        static readonly string[] nameDescriptors = new[] { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        protected override void
        UpdateHardware()
        {
            // Any hardware update only raises the name event; subscribers receive the domain id,
            // not the text.
            RaiseNameUpdate();
        }

        public
        event EventHandler<IntValueEventArgs>?
        nodeHeaderAndcurrentKeywords;

        void
        RaiseNameUpdate()
        {
            // Null-conditional so an update with no subscribers does nothing.
            nodeHeaderAndcurrentKeywords?.Invoke(
                this,
                new IntValueEventArgs(this.domainId));
        }
    }
}
