/*
 * Exposes one input pair on a card as a settings object with two bool fields, SrcEnabled and
 * LockStatus. DisconnectImage first creates two memory entries on the card with TestDrive and
 * hands them to ToggleGroup. It then builds one instance per context, giving each its position and
 * a per-index parameter dictionary from EditorAttributeServerLayout.EnablePane. Every instance
 * subscribes to both parameters and forwards each change through UnregisterActivity as a settings
 * object carrying only the changed field. BuildContext applies only SrcEnabled; a LockStatus value
 * in incoming settings is ignored.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ServerInfoServerLayout : MethodScopeServerLayout<RensaviaInputPairSettings>
    {
        /// <summary>
        /// The parameters keyed by field; the same values are also passed to the base as an array.
        /// </summary>
        private readonly Dictionary<DatabaseSetServerLayout, GroupEventArgsServerLayout> managerDisposed;

        private ServerInfoServerLayout(int nextPropStore, MenuContextServerLayout syncObjectCache, Dictionary<DatabaseSetServerLayout, GroupEventArgsServerLayout> activeManager) : base(nextPropStore, syncObjectCache, activeManager.Values.ToArray<GroupEventArgsServerLayout>())
        {
            this.managerDisposed = activeManager;
            // Subscribing must follow storing the dictionary, because the handlers are attached
            // through properties that read it.
            this.DisposeRegistry();
        }

        internal XmlFileTypeServerLayout<bool> ProcessTeltanex
        {
            get
            {
                // The indexer throws if the key is absent; the as cast gives null if the stored
                // parameter has another type.
                return this.managerDisposed[DatabaseSetServerLayout.SrcEnable] as XmlFileTypeServerLayout<bool>;
            }
        }

        internal XmlFileTypeServerLayout<bool> ListConnection
        {
            get
            {
                return this.managerDisposed[DatabaseSetServerLayout.LockStatus] as XmlFileTypeServerLayout<bool>;
            }
        }

        public override RensaviaInputPairSettings OrderToolbar
        {
            get
            {
                // Once disposed, this returns null instead of reading the parameters.
                if (base.Disposed)
                {
                    return null;
                }
                return new RensaviaInputPairSettings { SrcEnabled = this.ProcessTeltanex.FormattedValue, LockStatus = this.ListConnection.FormattedValue };
            }
        }

        private void DisposeRegistry()
        {
            this.ProcessTeltanex.ValueUpdated += new EventHandler<ParameterValueEventArgs<bool>>(this.ProcessDirectory);
            this.ListConnection.ValueUpdated += new EventHandler<ParameterValueEventArgs<bool>>(this.LoadVector);
        }

        public override bool BuildContext(RensaviaInputPairSettings nextPropStore)
        {
            if (base.Disposed)
            {
                return false;
            }
            // Null input is rejected like a disposed instance; any other input returns true, even
            // when no field is set.
            if (nextPropStore == null)
            {
                return false;
            }
            if (nextPropStore.FieldIsSet(RensaviaInputPairSettings.Fields.Enabled))
            {
                this.ProcessTeltanex.RequestSet(nextPropStore.SrcEnabled);
            }
            return true;
        }

        private static Dictionary<DatabaseSetServerLayout, DirectoryCollectionServerLayout> ProcessView(TextFileTokenServerLayout nextPropStore)
        {
            Dictionary<DatabaseSetServerLayout, DirectoryCollectionServerLayout> memoryManagers = new Dictionary<DatabaseSetServerLayout, DirectoryCollectionServerLayout>();
            // The memory entries are created once per card and shared by all pairs; the two
            // trailing flags differ between the entries.
            memoryManagers.Add(DatabaseSetServerLayout.SrcEnable, nextPropStore.TestDrive(DatabaseSetServerLayout.SrcEnable.ToString(), ToolboxServerLayout.handlerDisposed, true, false));
            memoryManagers.Add(DatabaseSetServerLayout.LockStatus, nextPropStore.TestDrive(DatabaseSetServerLayout.LockStatus.ToString(), ToolboxServerLayout.nextLock, false, true));
            return memoryManagers;
        }

        internal static ServerInfoServerLayout[] DisconnectImage(TextFileTokenServerLayout nextPropStore, MenuContextServerLayout[] syncObjectCache)
        {
            DiskServerLayout factory = new DiskServerLayout();
            factory.nextPropStore = ProcessView(nextPropStore);
            nextPropStore.ToggleGroup(factory.nextPropStore.Values);
            // This Select overload passes each context's position, so the third context gets index
            // 2.
            return syncObjectCache.Select<MenuContextServerLayout, ServerInfoServerLayout>(new Func<MenuContextServerLayout, int, ServerInfoServerLayout>(factory.LoadPage)).ToArray<ServerInfoServerLayout>();
        }

        private void ProcessDirectory(object nextPropStore, ParameterValueEventArgs<bool> syncObjectCache)
        {
            // Only SrcEnabled is filled in, so the settings describe just the changed field.
            this.UnregisterActivity(new RensaviaInputPairSettings { SrcEnabled = syncObjectCache.Value });
        }

        private void LoadVector(object nextPropStore, ParameterValueEventArgs<bool> syncObjectCache)
        {
            this.UnregisterActivity(new RensaviaInputPairSettings { LockStatus = syncObjectCache.Value });
        }

        private sealed class DiskServerLayout
        {
            public Dictionary<ServerInfoServerLayout.DatabaseSetServerLayout, DirectoryCollectionServerLayout> nextPropStore;

            public ServerInfoServerLayout LoadPage(MenuContextServerLayout nextPropStore, int syncObjectCache)
            {
                return new ServerInfoServerLayout(syncObjectCache, nextPropStore, EditorAttributeServerLayout.EnablePane<ServerInfoServerLayout.DatabaseSetServerLayout>(this.nextPropStore, syncObjectCache));
            }
        }

        /// <summary>
        /// Keys of the per-instance parameter dictionary.
        /// </summary>
        private enum DatabaseSetServerLayout
        {
            SrcEnable,
            LockStatus
        }
    }
}
