/*
 * Defines an assigner function that passes its four constructor arguments to the base class with
 * fixed settings: integer humidex display, one-state input and output, count units and no LED
 * colour.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    class ConnectionTokenServerLayout : AssignerFunction
    {
        public ConnectionTokenServerLayout(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, DisplayAs.TempHumidexInt, null, InputValidity.OneState, OutputValidity.OneState, DisplayUnits.Count, LedColourType.None, true)
        {
        }
    }
}
