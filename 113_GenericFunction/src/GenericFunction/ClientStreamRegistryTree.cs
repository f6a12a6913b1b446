/*
 * Links an owner node to a storage object chosen by item type and registers itself there in one of
 * three modes fixed at construction: read-only, legacy load-only or normal. ShowMenuItem sends
 * values to storage only in normal mode and throws in legacy load-only mode. ChangeOutline writes
 * a value back into the owner, with Loading set around the call. ControlStackRegistryTree is the
 * read-only variant.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.GenericFunctionLib
{
    public class ClientStreamRegistryTree : AssemblySerializerRegistryTree
    {
        readonly WindowStreamRegistryTree storage;
        readonly bool isReadOnly;
        readonly bool isLegacyLoadOnly;

        public ClientStreamRegistryTree(DeploymentTokenRegistryTree owner, GenericStorageProjectItemType itemType) : this(owner, itemType, false, false)
        {
        }

        protected ClientStreamRegistryTree(DeploymentTokenRegistryTree owner, GenericStorageProjectItemType itemType, bool readOnly, bool legacyLoadOnly) : base(owner)
        {
            isReadOnly = (readOnly);
            isLegacyLoadOnly = (legacyLoadOnly);
            storage = AssemblyStreamRegistryTree.DetachBookmark.JoinAspect(itemType);
            // Read-only comes first: if both flags are true, only ExtractPageAndTestStream runs.
            if (isReadOnly)
            {
                storage.ExtractPageAndTestStream(this);
            }
            else if (legacyLoadOnly)
            {
                storage.QuoteDeploymentAndTestStream(this);
            }
            else
            {
                storage.ProcessPaneAndTestStream(this);
            }
        }
        public override void ShowMenuItem(ValueEventArgs value)
        {
            // Checked before read-only, so an item with both flags throws rather than doing
            // nothing.
            if (isLegacyLoadOnly)
            {
                throw new InvalidOperationException("Calling StoreEvent on a legacy load only item is not allowed.");
            }
            if (!isReadOnly)
            {
                storage.AllocateSymbolAndTestStream(EnableCondition, value);
            }
        }

        public void ChangeOutline(ValueEventArgs value)
        {
            // Skips the write when the owner's ungrouped value already equals value; if
            // DeployStore throws, Loading stays true.
            if (!EnableCondition.CurrentUngroupedValue.Equals(value))
            {
                Loading = true;
                EnableCondition.DeployStore(value, false);
                Loading = false;
            }
        }
    }
    public class ControlStackRegistryTree : ClientStreamRegistryTree
    {
        public ControlStackRegistryTree(DeploymentTokenRegistryTree owner, GenericStorageProjectItemType itemType) : base(owner, itemType, true, false)
        {

        }
    }
}
