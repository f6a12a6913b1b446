/*
 * Abstract base for component kinds: each subclass sets its ComponentType once through the
 * protected constructor and supplies a list of names plus two setup methods taking a ToolbarScope.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    public abstract class TeltanexType
    {
        public abstract List<string> AttachFile { get; }

        private ComponentType theCmptType;
        public abstract void ReduceSelection(ToolbarScope toolbarScope);
        public abstract void PublishClient(ToolbarScope toolbarScope);

        protected TeltanexType(ComponentType type)
        {
            ClientComponentType = type;
        }

        public ComponentType ClientComponentType
        {
            get { return theCmptType; }
            // The private setter keeps the type fixed after construction.
            private set { theCmptType = value; }
        }
    }
}
