using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// This delegate decides, for a function, whether a condition holds given the selected state.
    /// </summary>
    public delegate bool ConditionHelper(ImageEditor function, bool selected);

    /// <summary>
    /// Represents a handler for drive emulators.
    /// </summary>
    /// <param name="index1">Index of channel being moved.</param>
    /// <param name="index2">The position of moving window.</param>
    public delegate void DatabaseContext(int index1, int index2);

    /// <summary>
    /// This delegate maps an input and an output number to a network function id.
    /// </summary>
    public delegate NetworkFunctionId DeploymentAttribute(int regularIn, int regularOut);

    /// <summary>
    /// Emulator queue visitor.
    /// </summary>
    public interface FileEventArgs
    {
        /// <summary>
        /// Gets the master and selected path.
        /// </summary>
        /// <param name="masterPath">Updated master path.</param>
        /// <param name="position">The position of emulator module.</param>
        /// <param name="regularity">Updated selected path.</param>
        /// <returns>True if the master path is assigned; otherwise false.</returns>
        bool HideMemory(int masterPath, out int position, out AssignerRegularity regularity);

        /// <summary>
        /// Gets the position of emulator module.
        /// </summary>
        /// <returns>Position of emulator module.</returns>
        int ExtractPartition();

        /// <summary>
        /// Get master path.
        /// </summary>
        /// <param name="masterPath">Updated master path.</param>
        /// <param name="regularity">Updated the type of selected path.</param>
        /// <returns>True if master path is assigned; otherwise false.</returns>
        bool SearchPath(out int masterPath, out AssignerRegularity regularity);

        /// <summary>
        /// Requests to handlers of the event consolidate drive this panel.
        /// </summary>
        /// <param name="channelIndex">Index of channel being moved.</param>
        /// <param name="position">The position of moving window in the panel.</param>
        /// <param name="regularity">The master or slave type of moving selected path.</param>
        /// <returns>
        /// Index of the event-consuming channel, or -1 if the event is not closed on the panel this channel.
        /// </returns>
        int ShowDockingPane(int channelIndex, int position, AssignerRegularity regularity);

        /// <summary>
        /// Gets the position of this panel.
        /// </summary>
        /// <returns>The position of the panel.</returns>
        int ClearTextFile();

        /// <summary>
        /// Raised with a channel index and a position when a path moves. EmulatorContext uses this
        /// event to reset its selection.
        /// </summary>
        event DatabaseContext previousUserData;

        event QueueFactory ResolveConfig;

        event FileInvoker ShowStub;
    }

    
    /// <summary>
    /// This handler takes an index and a page size.
    /// </summary>
    public delegate void FileInvoker(int index, int pageSize);

    /// <summary>
    /// This interface covers editing configuration and rebinding an indexed slot to a network
    /// function id. The default argument, update = true, requests an update.
    /// </summary>
    public interface FunctionDictionary
    {
        void EditConfig();

        bool RebuildMethod(int index, NetworkFunctionId functionId, bool update = true);
    }

    /// <summary>
    /// Represents a handler for operate to the incoming paths on selected equipment.
    /// </summary>
    public delegate void IconOptions();

    /// <summary>
    /// Interface for all selectors that uses a background channel for the query
    /// so the UI is maintained.
    /// </summary>
    public interface MethodScope
    {
        /// <summary>
        /// Start the query.
        /// </summary>
        /// <param name="source">Object Source.</param>
        void GenerateStream(ReferenceSite source);

        /// <summary>
        /// Gets the selector name.
        /// </summary>
        /// <returns>The selector name.</returns>
        string RegisterSelection();
    }

    /// <summary>
    /// Represents a handler for additional operate to the incoming paths on selected equipment.
    /// </summary>
    /// <param name="queryResult">Description of a new path.</param>
    public delegate void NodeDictionary(IconSerializer queryResult);

    /// <summary>
    /// Interface for all selectors that can cancel a background thread query.
    /// </summary>
    public interface PageSerializer
    {
        /// <summary>
        /// Refreshes the query.
        /// </summary>
        void RefreshQueryLayer();

        /// <summary>
        /// Cancels the query.
        /// </summary>
        void Unquery();
    }

    /// <summary>
    /// Represents a handler for a request to the requests to the panel to consolidate space.
    /// </summary>
    /// <param name="queryInfo">The panel requested.</param>
    public delegate void PartitionFactory(ResourceSettings queryInfo);

    /// <summary>
    /// Represents a handler for retrieving the content to be displayed on a slot.
    /// </summary>
    /// <param name="content">Slot content to be displayed.</param>
    /// <param name="slave">Is the slot the slave or master partner in a pair?</param>
    public delegate void PathSite(EffectsRackSlotContentValueEventArgs content, int slave);

    /// <summary>
    /// Represents a handler for event query manager.
    /// </summary>
    public delegate void QueueFactory();

    /// <summary>
    /// Interface for all selectors.
    /// </summary>
    public interface SelectionOptions
    {
        /// <summary>
        /// Gets the value associated with Select Switch.
        /// </summary>
        ImageAttribute EnableState { get; }

        /// <summary>
        /// Occurs when the user input changes the value.
        /// </summary>
        event EventHandler userDataAvailable;
    }

    /// <summary>
    /// These events cover the query lifecycle: the request, the result, and the cancellation.
    /// </summary>
    public interface ToolbarSet
    {
        event PartitionFactory OnQueryEvent;

        event NodeDictionary OnQueryResultEvent;

        event IconOptions OnUnQueryEvent;
    }

    /// <summary>
    /// Represents a handler for a query on a serialized data.
    /// </summary>
    /// <param name="name">Assignment name.</param>
    /// <param name="value">Value to be set to assignment.</param>
    /// <typeparam name="TValue">The type of origin.</typeparam>
    public delegate void XmlFileQueue<TValue>(string name, TValue value);
}
