/*
 * Provides an abstract classification handler base whose per-index check ignores both arguments
 * and returns true.
 */
#region Using directives

using System;

using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;

#endregion //Using directives

namespace PRIRORA.IODevice.ClientControl
{
    /// <summary>Base handler that accepts every classification.</summary>
    internal abstract class ConnectionInvokerEditorSerializer : ClassificationsHandler
    {
        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected ConnectionInvokerEditorSerializer() { }

        /// <summary>
        /// A null classification or any index, even a negative one, still yields true.
        /// </summary>
        public override Boolean HandleClassificationAtIndex(Classification classification, Int32 index) { return true; }
    } //Class ConnectionInvokerEditorSerializer
} //Namespace IODevice.ClientControl
