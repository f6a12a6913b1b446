/*
 * A single shared MEF export that hands the MADI controller to its base and subscribes to two of
 * its events: a sample-rate change forwards the event's LoadPage to TestCondition, and cleared
 * snapshot data calls EnableMethod.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.Madi.GenericControl;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    [ PartCreationPolicy( CreationPolicy.Shared )]
    [ Export( typeof ( FileListServerLayout ))]
    sealed class BuilderDictionaryServerLayout : TeltanexFactoryServerLayout, FileListServerLayout
    {
        /// <summary>
        /// Private, so instances come only from MEF, which supplies the imported controller.
        /// </summary>
        [ ImportingConstructor ]
        private BuilderDictionaryServerLayout( [ Import ] GlobalMadiBufferCardsController madiController ) : base( madiController )
        {
            madiController.SampleRateChanged += OnSampleRateChanged;
            madiController.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private void OnSampleRateChanged( object sender, FunctionStreamServerLayout e )
        {
            TestCondition( e.LoadPage );
        }

        private void OnClearedSnapshotData( object sender, EventArgs e )
        {
            EnableMethod();
        }
    }
}
