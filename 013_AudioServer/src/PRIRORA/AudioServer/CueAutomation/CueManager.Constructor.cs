using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// The cue manager's constructor, which no file of this version holds: written from its callers (the start's
    /// "Automation" step makes the singleton) and the other version's copy (068's CueManager.cs), on the pieces'
    /// own members: the diagnostics, the filters, the project items, the front panel functions, the new cue list,
    /// the frame rate handler, the snapshot upgrade handlers, the preview items and the project callbacks.
    /// </summary>
    public partial class CueManager
    {
        private CueManager()
        {
            UpdatePackage();
            // The filters come before the project items: the changes snapshot item takes parentSession.
            DisposeTextFile();

            var client = Singleton<Project>.Instance.Client;
            client.AddProjectItem(this, MementoSerializationScheme.ProtocolBuffers, false);
            client.AddProtoBufSerialization(this, DisableNode());
            client.AddDataContractLz4Serialization(this, new List<Type> { typeof(CueManagerMemento) });
            client.RegisterItemSerializationSchemeCallback(this, EditPackage);

            FilterSummary = new global::AudioServer.FormOptions(parentSession);
            client.AddProjectItem(FilterSummary, MementoSerializationScheme.ProtocolBuffers, false);
            client.AddProtoBufSerialization(FilterSummary, FilterSummary.DisableNode());
            client.RegisterItemSerializationSchemeCallback(FilterSummary, FilterSummary.EditPackage);

            Notes = new global::AudioServer.ActionSettings();
            client.AddProjectItem(Notes, MementoSerializationScheme.ProtocolBuffers, false);
            client.AddProtoBufSerialization(Notes, Notes.DisableNode());
            client.RegisterItemSerializationSchemeCallback(Notes, Notes.EditPackage);

            // The cues' parent item, which the pieces name twice; its children are the cues.
            childData = _cueDataChanged = new global::AudioServer.ResourceSettings();
            client.AddProjectItem(childData, MementoSerializationScheme.ProtocolBuffers, false);
            client.AddProtoBufSerialization(childData, childData.DisableNode());
            client.SetIndexedItemDefaultSerializationScheme(childData, MementoSerializationScheme.ProtocolBuffers);
            client.RegisterItemSerializationSchemeCallback(childData, childData.EditPackage);
            client.AddIndexedItemProtoBufSerialization(childData, global::AudioServer.MemorySettings.DisableNode());

            AttachDatabase();
            // Displays are held off while the first cue list is made.
            ClearReference();
            QuotePath(false);

            // Each snapshot upgrade is opened and closed on the functions' registered upgraders.
            Snapshots.Snapshot.SnapshotUpgradeStart += (sender, e) => SnapshotStorageGenericStorage.UpgradeStarts(e.Snapshot);
            Snapshots.Snapshot.SnapshotUpgradeComplete += (sender, e) => SnapshotStorageGenericStorage.UpgradeEnds(e.Snapshot, e.AutomationVersion, e.UpgradeDowngradeMetadata);

            SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.ValueChanged += CloneBitmap;
            uri = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate();

            ExitDatabase();
            EditBuilder(false);

            var callbacks = Singleton<Project>.Instance.Server.Callbacks;
            callbacks.AddCallback(CallbackOpType.LoadStart, this);
            callbacks.AddCallback(CallbackOpType.SaveStart, this);
            callbacks.AddCallback(CallbackOpType.ClearStart, this);
            callbacks.AddCallback(CallbackOpType.LoadEnd, this);
            callbacks.AddCallback(CallbackOpType.SaveEnd, this);
            callbacks.AddCallback(CallbackOpType.ClearEnd, this);
        }
    }
}
