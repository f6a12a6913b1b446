/*
 * Wraps an assigner function shown as a string display that sends a list of numbered tile names to
 * its displays on request, and ignores every input it receives.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class RegistrySerializerRegistryTree : AssignerFunction
    {
        public RegistrySerializerRegistryTree(string name)
            : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green)
        {
        }

        public void HideTeltanexAndTestStream(List<Tuple<int, String>> transProjects)
        {
            this.SendToDisplays(new TileNamesValueEventArgs(transProjects));
        }


        /// <summary>
        /// Any input event, switch or otherwise, is dropped, so the shown names change only through
        /// HideTeltanexAndTestStream.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
