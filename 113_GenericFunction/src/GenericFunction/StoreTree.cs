/*
 * Item linked to an EmulatorProvider resolved from the ServerLayout singleton by project item
 * type. Two constructor flags choose how it registers with that provider and also decide what
 * BatchBuildView does. DeployPackage pushes a value into EditDatabase only when it differs from
 * the current one. FormEventArgs is the variant built with the first flag set.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public class StoreTree : ConfigAttribute
    {
        private readonly EmulatorProvider activeMessage;
        private readonly bool options;
        private readonly bool messageID;

        public StoreTree(DialogCollection childHandler, GenericStorageProjectItemType sessionPosition)
            : this(childHandler, sessionPosition, false, false)
        {
        }

        protected StoreTree(DialogCollection childHandler, GenericStorageProjectItemType sessionPosition, bool idInstance, bool userDataAvailable)
            : base(childHandler)
        {
            options = idInstance;
            messageID = userDataAvailable;
            activeMessage = Singleton<ServerLayout>.Instance.ResolveBitmap(sessionPosition);

            // The first flag wins if both flags are true, so CleanComponent runs only when the
            // first flag is false.
            if (options)
            {
                activeMessage.ResolveDeployment(this);
            }
            else if (userDataAvailable)
            {
                activeMessage.CleanComponent(this);
            }
            else
            {
                activeMessage.PublishSelection(this);
            }
        }

        public override void BatchBuildView(ValueEventArgs childHandler)
        {
            // The second flag makes this method always throw; with the first flag set, the call
            // does nothing.
            if (messageID)
            {
                throw new InvalidOperationException("Calling StoreEvent on a legacy load only item is not allowed.");
            }

            if (!options)
            {
                activeMessage.List(EditDatabase, childHandler);
            }
        }

        public void DeployPackage(ValueEventArgs childHandler)
        {
            // Loading is true only around UnregisterXmlFile, and an equal value causes no call at
            // all.
            if (!EditDatabase.CurrentUngroupedValue.Equals(childHandler))
            {
                Loading = true;
                EditDatabase.UnregisterXmlFile(childHandler, false);
                Loading = false;
            }
        }
    }

    public class FormEventArgs : StoreTree
    {
        /// <summary>
        /// Setting the first flag registers the item through ResolveDeployment and makes
        /// BatchBuildView a no-op.
        /// </summary>
        public FormEventArgs(DialogCollection childHandler, GenericStorageProjectItemType sessionPosition)
            : base(childHandler, sessionPosition, true, false)
        {
        }
    }
}
