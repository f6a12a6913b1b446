/*
 * Gives 47 names the consecutive integer ids 0 to 46.
 */
namespace AudioEngine
{
    /// <summary>
    /// Contains smaller field id values
    /// </summary>
    internal class MenuSite
    {
        /// <summary>
        /// The values run without gaps or duplicates from 0 to 46, so a new name added at the end
        /// would continue at 47. Because these are const fields, their values are compiled into
        /// each caller; changing an existing value takes effect elsewhere only after the callers
        /// are rebuilt.
        /// </summary>
        public const int FormatVector = 0;
        public const int SearchProject = 1;
        public const int OrderActivity = 2;
        public const int ClosePage = 3;
        public const int ViewDialog = 4;
        public const int AddXmlFile = 5;
        public const int IncreaseConnection = 6;
        public const int DetachWindow = 7;
        public const int ChildWindow = 8;
        public const int EditPage = 9;
        public const int LockItem = 10;
        public const int PropStoreTesting = 11;
        public const int DeleteSession = 12;
        public const int PropStoreCheck = 13;
        public const int FormatString = 14;
        public const int PropStoreInsert = 15;
        public const int NodeSender = 16;
        public const int MenuItem = 17;
        public const int RenamePage = 18;
        public const int ParentContainer = 19;
        public const int ReplaceLine = 20;
        public const int BackupGenerators = 21;
        public const int ActivateConfiguration = 22;
        public const int NodeRenamed = 23;
        public const int EditDisplay = 24;
        public const int OutlinePage = 25;
        public const int GenerateToolbar = 26;
        public const int GeneratorExecuted = 27;
        public const int ToolbarExecuted = 28;
        public const int DeploymentScript = 29;
        public const int ColumnResized = 30;
        public const int OpenPage = 31;
        public const int ButtonInitialized = 32;
        public const int ToolbarRenamed = 33;
        public const int OrderSearch = 34;
        /// <summary>
        /// BitmapTable, MenuItemLoader and similar names here are plain integer constants. The code
        /// shows no link between them and the types or members with the same names.
        /// </summary>
        public const int BitmapTable = 35;
        public const int AdjustRequirements = 36;
        public const int GenericData = 37;
        public const int MenuItemLoader = 38;
        public const int ConnectionFactory = 39;
        public const int PageValue = 40;
        public const int ActiveLock = 41;
        public const int ActiveTesting = 42;
        public const int ActiveCheck = 43;
        public const int ActiveInsert = 44;
        public const int ActiveDeleted = 45;
        public const int ActiveRenamed = 46;
    }
}
