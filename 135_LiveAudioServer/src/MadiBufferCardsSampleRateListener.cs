/*
 * Forwards two events of the imported GlobalMadiBufferCardsController to its base. A sample rate
 * change passes the event's TestStream to JoinAspectAndTestStream, and a snapshot clear calls
 * CloneMenuAndTestStream. The same controller is also handed to the base constructor.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (SymbolContextStubLoader))]
    internal sealed class MadiBufferCardsSampleRateListener : ActivatorInfoRegistryTree, SymbolContextStubLoader
    {
        [ImportingConstructor]
        private MadiBufferCardsSampleRateListener ([Import] GlobalMadiBufferCardsController cardsController) : base(cardsController)
        {
            // Subscribing in the constructor means events raised before composition builds this
            // part are not seen.
            cardsController.SampleRateChanged += OnSampleRateChanged;
            cardsController.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private void OnSampleRateChanged (object sender, IODevice.SelectionSiteRegistryTree e)
        {
            JoinAspectAndTestStream (e.TestStream);
        }

        private void OnClearedSnapshotData(object sender, EventArgs e)
        {
            CloneMenuAndTestStream();
        }
    }
}
