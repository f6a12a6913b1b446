/*
 * Base for component lookups whose subclasses supply only the validated contract version and the
 * composition flag, while both lookup members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    abstract class ComponentLookupStub : ILooksUpComponents
    {
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById => throw new NotSupportedException ();

        /// <summary>
        /// Explicit implementation, so it is reachable only through an ILooksUpComponents
        /// reference.
        /// </summary>
        RenraTroDeviceComponent ILooksUpComponents.GetComponent (ComponentId id)
        {
            throw new NotSupportedException ();
        }

        public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion { get; }

        public abstract bool IsComposed { get; }
    }
}
