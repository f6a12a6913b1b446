using PRIRORA.SolraLor;
using PRIRORA.TalbeVik.Platform.FileSystem;

using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.PatchRouting;

namespace PatchRouting
{
    /// <summary>
    /// Describes the interface necessary to communicate with the GUI
    /// </summary>
    internal interface BookmarkTypeMethodTree
    {
        /// <summary>
        /// The Device-Specific Data that needs to be Imported.
        /// The format is simply FileName, Value; CSV Value.
        /// NOTE: DIRECTION WILL NOT ALWAYS BE IN CSV FILE.
        /// </summary>
        string[] DisconnectBitmap { get; }

        /// <summary>
        /// Opens the dialog that allows the user to select Devices that will be affected by the import
        /// </summary>
        MemoryOptionsMethodTree OrderToolbar(Address address, out string message);

        /// <summary>
        /// Opens the dialog that allows the user to select Matrix Tielines for Network Link Changes affected by the import.
        /// </summary>
        Address? CopyConnection(MemoryOptionsMethodTree selection, out string message);
    }

    /// <summary>
    /// This is used to track the status of the progress page.
    /// </summary>
    internal static class PageServiceMethodTree
    {
        /// <summary>
        /// This means we have not finished collecting data from the xml.
        /// </summary>
        public const int CollectingData = 0;

        /// <summary>
        /// This means that we haven't changed anything yet.
        /// </summary>
        public const int NothingChanged = 1;

        /// <summary>
        /// This means that we have finished importing some of the routes.
        /// </summary>
        public const int RoutesImported = 2;

        /// <summary>
        /// This means that we have finished importing some of the inputs, which is the final step.
        /// </summary>
        public const int InputsImported = 3;

        /// <summary>
        /// This means the user cancelled the operation.
        /// </summary>
        public const int Cancelled = 4;

        /// <summary>
        /// This forces the wizard to update the next button.
        /// </summary>
        public const int UpdateNextButton = 5;
    }

    /// <summary>
    /// Picks a selection for an address and maps a selection back to an address, each reporting
    /// text through message.
    /// </summary>
    internal interface ProcessScopeMethodTree
    {
        /// <summary>
        /// Returns the selection for the given address and sets message for the caller to show.
        /// </summary>
        MenuTreeMethodTree CheckDatabase(Address address, out string message);
        /// <summary>
        /// Returns null when no address matches the selection, with message set either way.
        /// </summary>
        Address? SelectDockingPane(MenuTreeMethodTree selection, out string message);
    }
}
