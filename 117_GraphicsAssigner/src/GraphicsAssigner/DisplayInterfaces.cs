/*
 * Declares the interfaces, delegates and enums used between the graphics assigners and their
 * displays and connections. CommandSettings names ReplaceDeployment and propStoreSet, the same
 * member names that the overview handler in Assigners.cs uses on its connection. AssemblyType is a
 * bit-flag enum, and ActivatorFactory is the two-value type returned by
 * DirectorySettings.EnableState.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace GraphicsAssigner
{
    /// <summary>
    /// Interface for StatusSkins.
    /// </summary>
    public interface NetworkInfo
    {
        /// <summary>
        /// If this StatusSkin displays the status of a binary AssignmentModifier, toggles its state.
        /// </summary>
        void ToggleMethod();

        /// <summary>
        /// sessionCache defaults to true when a caller omits it.
        /// </summary>
        bool ViewCondition(int queryID, PRIRORA.NetworkTypes.NetworkFunctionId activeFont, bool sessionCache=true);
    }

    public interface PaneFactory
    {
        event ToolbarList OnQueryEvent;
        event ToolbarAttribute OnUnQueryEvent;
        event BookmarkQueue OnQueryResultEvent;
    }

    public interface WindowDictionary
    {
        string ReplaceResource();
        void ConnectQueue(DockingPaneStream queryID);
    }

    public interface DirectorySettings
    {
        ActivatorFactory EnableState { get; }
        event System.EventHandler uriHandle;
    }
    public interface CommandSettings
    {
        int EnableControl();

        /// <summary>
        /// Returns a bool and delivers its results through the out parameters.
        /// </summary>
        bool UpdateServer(int queryID, out int activeFont, out AssignerRegularity sessionCache);
        bool CleanStub(out int queryID, out AssignerRegularity activeFont);
        /// <summary>
        /// The overview handler in Assigners.cs treats a return of -1 as failure and reverts to the
        /// default path.
        /// </summary>
        int ReplaceDeployment(int queryID, int activeFont, AssignerRegularity sessionCache);
        int UncheckEmulator();
        event ProcessHelper propStoreSet;
        event ConditionList ListPane;
        event ConfigEditor Exit;
    }

    /// <summary>
    /// Each member is a distinct bit, so values combine with |, for example queryID | sessionCache
    /// gives 0x05.
    /// </summary>
    [System.Flags]
    public enum AssemblyType
    {
        queryID = 0x01,
        activeFont = 0x02,
        sessionCache = 0x04,
        uriHandle = 0x08,
        pathCache = 0x10,
        uriCache = 0x20,
        previousHandler = 0x40,
    }

    public delegate bool BitmapList(MethodSettings function,bool selected);
    public delegate void AspectLoader(EffectsRackSlotContentValueEventArgs content, int slave);
    /// <summary>
    /// Generic callback that pairs a name with a value of any type T.
    /// </summary>
    public delegate void SolutionType<T>(string name, T value);

    public delegate PRIRORA.NetworkTypes.NetworkFunctionId ServerQueue(int regularIn, int regularOut);

    public enum ActivatorFactory
    {
        queryID,
        activeFont
    }

    public delegate void ToolbarList(StreamLoader queryInfo);
    public delegate void BookmarkQueue(DiskInfo queryResult);
    public delegate void ConfigEditor(int index, int pageSize);
    public delegate void ConditionList();
    public delegate void ToolbarAttribute();
}
