/*
 * For each key in messageNumber, the constructor builds an AssemblySettings that holds one
 * DirectoryManager pair per processor_instance entry and stores it in a dictionary. It then picks
 * a storage object from fireWall and passes it, with a ControlConverter and a DeploymentScope, to
 * the base ReduceDatabase. Last, it registers the instance with IconService. UpdateHardware later
 * looks up the current LoadProcess.EnumValue in that dictionary.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AssignerGroups.GenericFunction
{
    public enum ProcessSet
    {
        nextPropStore,
        syncObjectCache,
        activeManager
    }
    public class DialogContext<T> : FormHelper<T>
        where T : struct
    {
        /// <summary>
        /// Keyed by the messageNumber values; it is filled only in the constructor and read in
        /// UpdateHardware.
        /// </summary>
        System.Collections.Generic.Dictionary<T, AssemblySettings> _activity;
        public DialogContext(
            string global_created_at,
            AssignerRegularity global_in_group,
            int active_manager,
            int active_previewer,
            string[] event_dispose,
            T currentpage,
            string MAX_overlay_mx,
            string currentpage0,
            AspectSite[] processor_instance,
            T[] messageNumber,
            string[] activeTransition,
            AspectSite[] MATERIAL_COEFF_CNAME_McNo,
            ProcessSet fireWall = ProcessSet.nextPropStore,
            AutoSection socket = default(AutoSection))
            : base(new EnumValueEventArgs<T>(currentpage), null)
        {
            _activity = new System.Collections.Generic.Dictionary<T, AssemblySettings>();
            int messageNumberLength = messageNumber.Count();
            // messageNumber sets the loop count, but activeTransition and
            // MATERIAL_COEFF_CNAME_McNo are indexed by the same i, so each must be at least as
            // long or an IndexOutOfRangeException is thrown. For example, two keys and three
            // processor_instance entries give two dictionary entries with three pairs each.
            for (int i = 0; i < messageNumberLength; i++)
            {
                var MATERIAL_COEFF_CNAME_McNoItem = MATERIAL_COEFF_CNAME_McNo[i];
                var activeTransitionItem = activeTransition[i];
                var aspects = new System.Collections.Generic.List<AssemblySettings.DirectoryManager>();
                foreach (var processor_instanceItem in processor_instance)
                {
                    // A null MATERIAL_COEFF_CNAME_McNo entry falls back to the processor instance
                    // itself for the second DeployIcon call.
                    aspects.Add(new AssemblySettings.DirectoryManager(processor_instanceItem.DeployIcon(MAX_overlay_mx), (MATERIAL_COEFF_CNAME_McNoItem ?? processor_instanceItem).DeployIcon(activeTransitionItem)));
                }
                var aspect = new AssemblySettings();
                aspect.DisconnectAspect(currentpage0, aspects);
                // Dictionary.Add throws ArgumentException if messageNumber repeats a key.
                _activity.Add(messageNumber[i], aspect);
            }
            global::GenericFunction.NodeSet storage = null;
            // Any value other than the two named cases, including the default nextPropStore,
            // selects StubStack.
            switch (fireWall)
            {
                case ProcessSet.syncObjectCache:
                    storage = new SnapshotStorageGenericStorage(this, socket);
                    break;
                case ProcessSet.activeManager:
                    storage = new global::GenericFunction.BitmapLayout(this, default(GenericStorageProjectItemType));
                    break;
                default:
                    storage = new global::GenericFunction.StubStack(this);
                    break;
            }

            base.ReduceDatabase(new global::GenericFunction.ControlConverter<T>(global_created_at, global_in_group, active_manager, active_previewer, event_dispose, this, DisplayAs.new_EventLookup), storage, new DeploymentScope(this));

            // Registration runs after the dictionary and the base setup are done.
            IconService.SearchPartition(this);
        }

        protected override void UpdateHardware()
        {
            AssemblySettings aspectHost;
            // If the current value has no entry, nothing is printed.
            if (_activity.TryGetValue(LoadProcess.EnumValue, out aspectHost))
            {
                aspectHost.PrintStub();
            }
        }
    }
}
