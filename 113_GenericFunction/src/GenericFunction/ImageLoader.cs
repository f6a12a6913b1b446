/*
 * Defines a cloneable item contract marked for protobuf serialization, which QueueLayout adds,
 * removes and processes in batches. Several members take another ImageLoader, and FreeNode returns
 * one, so implementations work with peers of the same contract; VisitorId is the only settable
 * property.
 */
using System;
using ProtoBuf;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// ProtoContract attribute for serialization.
    /// </summary>
    [ProtoContract]
    public interface ImageLoader : ICloneable
    {
        void ChangeMethod();
        void FindDockingPane();
        void CleanTextFile();
        void UnregisterProcess(bool flag);
        void Exit(int index, PRIRORA.NetworkTypes.AssignerRegularity regularity);
        void ToggleConnection(QueueLayout queue, int index, ContextInvoker context,
                                    System.Collections.Generic.List<NodeProvider> nodes);
        void UncheckAddin();
        void IncreasePane();
        void DisconnectBookmark(QueueLayout queue, WindowStream window,
                                    ToolbarStream toolbar);
        bool ExtractToolbar(ImageLoader other, bool flag);
        /// <summary>
        /// An omitted name argument arrives as null, so implementations must accept a null name.
        /// </summary>
        bool OrderTreeNode(ImageLoader other, string name = null);
        int VisitorId { get; set; }
        void DisableBookmark(ImageLoader other, WindowStream window,
                                RegistryContext registry, bool flag);
        ImageLoader FreeNode(QueueLayout queue, WindowStream window, RegistryContext registry, bool flag);
        bool FormatIcon(WindowStream window, RegistryContext registry);
        void ChangeNetwork(string name);
        void CleanTeltanex();
        void CleanReference(ImageLoader other);
        void NavigateActivator();
        int HideMemory();
        int ExtractPartition();
        bool SearchPath();
        /// <summary>
        /// As with OrderTreeNode, an omitted name arrives as null.
        /// </summary>
        void ShowDockingPane(ImageLoader other, string name = null);
    }
}
