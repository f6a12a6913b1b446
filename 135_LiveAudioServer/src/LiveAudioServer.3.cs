/*
 * Two types live here: a sealed generic pair of read-only values with value equality, hashing and
 * text formatting, and a connected assigner for the local audio server. The assigner's constructor
 * reads both dictionary sizes from the ini file and attaches a latency manager only on a real or
 * pretended console. It then sends assigner status messages to the status bar, registers obsolete
 * snapshot memento names and deprecates old function names. ExtractVector is not called by the
 * constructor; it installs the connectivity functions and sets up the network adapters when a
 * caller invokes it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using System;
using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal sealed class ResourceEditorSerializer<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 parentUri;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelAvailable;

        [DebuggerHidden]
        public ResourceEditorSerializer(T0 parentUri, T1 cancelAvailable)
        {
            this.parentUri = parentUri;
            this.cancelAvailable = cancelAvailable;
        }

        public T0 domain => parentUri;

        public T1 number => cancelAvailable;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or any other type, so both cases return
            // false; the class is sealed, so a match means the exact same generic type.
            ResourceEditorSerializer<T0, T1> o = value as ResourceEditorSerializer<T0, T1>;
            return o != null && EqualityComparer<T0>.Default.Equals(parentUri, o.parentUri) && EqualityComparer<T1>.Default.Equals(cancelAvailable, o.cancelAvailable);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes a seed and a multiplier with the first field's hash, multiplies again and adds
            // the second field's hash, so swapping the two values usually changes the result.
            return (unchecked(1567473047 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(parentUri)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(cancelAvailable);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print as literal braces, giving text like "{ domain = a, number =
            // 1 }"; a null field prints as empty because ?. passes null to the formatter.
            return string.Format(null, "{{ domain = {0}, number = {1} }}", parentUri?.ToString(), cancelAvailable?.ToString());
        }
    }

    public class OptionsAttributeEditorSerializer : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        readonly AssignerDictionarySizeManager nextFilter;

        private AudioServerConnectivityFunctions userDataHandle;

        /// <summary>
        /// The latency manager argument is null unless the process runs on a console or pretends
        /// to, so latency handling is off elsewhere.
        /// </summary>
        public OptionsAttributeEditorSerializer(ComponentType parentUri) : base(ServerLocation.Local, parentUri, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.AudioServer) : null, true, true, true, null)
        {
            // Created after the base constructor because it is handed this fully constructed
            // assigner.
            nextFilter = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Every status event from the assigner goes to the static handler, which forwards it
            // unchanged to the status bar.
            AssignerStatusEvent += SearchBuilder;

            // Registration and deprecation run during construction, so they are in place before
            // any caller can use the instance.
            AllocateContext();
            ReduceQueue();
        }

        public void ExtractVector()
        {
            MasterConnectivity = new AudioServerConnectivityFunctions();
            // The setup object is not stored; only the work done by its constructor for the three
            // listed adapters matters here.
            new NetworkSetup(new List<NetAdapterId> { NetAdapterId.PrimaryLanController, NetAdapterId.PrimaryWanController, NetAdapterId.SecondaryWanController });
            // Subnet validation covers only the two WAN adapters, and only when the hardware has
            // embedded networking.
            if (ProcessUtil.HasEmbeddedNetworkHardware)
            {
                new IpSubnetValidationSetup(NetAdapterId.PrimaryWanController);
                new IpSubnetValidationSetup(NetAdapterId.SecondaryWanController);
            }
        }

        void AllocateContext()
        {
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp");

            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3");

            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On");

            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive");
        }
        void ReduceQueue()
        {
            Assigner.TheAssigner.DeprecateFunctionName("MicGain");
            Assigner.TheAssigner.DeprecateFunctionName("LineGain");
            Assigner.TheAssigner.DeprecateFunctionName("AnalogueInputMode");
        }

        /// <summary>
        /// Backed by userDataHandle, which stays null until ExtractVector or another caller assigns
        /// it.
        /// </summary>
        public AudioServerConnectivityFunctions MasterConnectivity
        {
            get
            {
                return userDataHandle;
            }
            set
            {
                userDataHandle = value;
            }
        }
        static void SearchBuilder(object parentUri, MsgEventArgs cancelAvailable)
        {
            StatusBar.SendMessage(cancelAvailable);
        }

        /// <summary>
        /// Both explicit interface methods simply forward to the inherited dictionary size methods
        /// of the same name.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return GetControlDictionarySize();
        }
        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
    }
}
