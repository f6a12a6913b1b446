/*
 * Declares three contracts. VectorContext has an index-and-snapshot method and an index, queue and
 * node-list rebuild. ViewSettings has two methods taking a regularity, an index, a section and a
 * transition style, one also a ToolboxProvider and the other a double. WindowStream raises two
 * Action events and answers bool queries keyed by AutoSection.
 */
using PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;
using PRIRORA.Severity;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public interface VectorContext
    {
        void LoadMenuItem(int index, SnapshotGenericStorageMemento memento);
        void RebuildNode(int index, QueueLayout queue, List<NodeProvider> nodes);
    }

    public interface ViewSettings
    {
        void OrderDisk(PRIRORA.NetworkTypes.AssignerRegularity regularity, int index,
                        PRIRORA.NetworkTypes.AutoSection section, ToolboxProvider toolbox,
                        PRIRORA.GenericFunctionLib.TransitionStyle transition);

        void RebuildStore(PRIRORA.NetworkTypes.AssignerRegularity regularity, int index,
                            PRIRORA.NetworkTypes.AutoSection section, PRIRORA.GenericFunctionLib.TransitionStyle transition, 
                            double value);
    }

    /// <summary>
    /// ImageLoader, QueueLayout and ToolboxProvider methods take WindowStream as a parameter.
    /// </summary>
    public interface WindowStream
    {
        /// <summary>
        /// Events typed System.Action carry no arguments, so handlers receive no sender or event
        /// data.
        /// </summary>
        event System.Action containerInstance;
        event System.Action nameHandle;

        bool SearchPath(int index, PRIRORA.NetworkTypes.AssignerRegularity regularity,
                        PRIRORA.NetworkTypes.AutoSection section);

        bool ShowDockingPane(int index, PRIRORA.NetworkTypes.AssignerRegularity regularity,
                            PRIRORA.NetworkTypes.AutoSection section);

        bool ClearTextFile(PRIRORA.NetworkTypes.AssignerRegularity regularity,
                    PRIRORA.NetworkTypes.AutoSection section);

        bool ResolveConfig(PRIRORA.NetworkTypes.AutoSection section);
        /// <summary>
        /// The nullable bool lets callers pass null as a third state besides true and false;
        /// DeployMenuItem, ExtractFunction and SortContext take the same kind of argument.
        /// </summary>
        void ShowStub(PRIRORA.NetworkTypes.AutoSection section, bool? flag);
        void DeployMenuItem(PRIRORA.NetworkTypes.AutoSection section, bool? flag);
        void ExtractFunction(PRIRORA.NetworkTypes.AssignerRegularity regularity,
                PRIRORA.NetworkTypes.AutoSection section, bool? flag);

        void SortContext(PRIRORA.NetworkTypes.AssignerRegularity regularity, PRIRORA.NetworkTypes.AutoSection section,
                            bool? flag);

        void ChangeGroup();
    }
}
