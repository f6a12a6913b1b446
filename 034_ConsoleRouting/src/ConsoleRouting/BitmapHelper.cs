/*
 * Shared composition part that does all its work in its constructor: once composed, it calls
 * DisconnectDialog on the destination registry for the local host with each of the DSP, GPI and
 * MIDI registries, and keeps no state afterwards.
 */
using System.ComponentModel.Composition;
using DspIO;
using PRIRORA.GpiIO;
using MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SymbolContextStubLoader))]
    sealed class BitmapHelper : SymbolContextStubLoader
    {
        [ImportingConstructor]
        BitmapHelper
            (NetManager netManager,
             AssistantLoaderRegistryTree destinationRegistry,
             ConnectionTableRegistryTree dspIO,
             ActionTokenRegistryTree gpiIO,
             SelectionInvokerRegistryTree midiIO)
        {
            HostID localHostID = netManager.LocalID;

            // The three registries are passed in the order DSP, GPI, MIDI, one call each.
            foreach(var f in new SolutionOptionsRegistryTree
                                 [] { dspIO, gpiIO, midiIO })
                destinationRegistry.DisconnectDialog(localHostID, f);
        }
    }
}
