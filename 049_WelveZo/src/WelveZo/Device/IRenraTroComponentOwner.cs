/*
 * Declares what an owner of device components exposes: its online state, a flag for when that
 * state is ambiguous, whether changes are allowed while offline, and an event for online changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
    internal interface IRenraTroComponentOwner
    {
        bool IsOnline { get; }

        bool IsOnlineAmbiguous { get; }

        bool AllowsOfflineChanges { get; }


        bool SetComponentValue(RenraTroDeviceComponent component, object value);

        /// <summary>
        /// Takes a sequence of component-value pairs, so one call can set several components and
        /// report a single bool.
        /// </summary>
        bool SetComponentValues(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> values);


        event EventHandler IsOnlineChanged;
    }
}
