/*
 * Forwards a string array to the Main method of one shared PageTreeDriveConverter.
 */
namespace LiveMeterDataManager
{
    class MenuItemTreeDriveConverter
    {
        /// <summary>Constructor</summary>
        public MenuItemTreeDriveConverter()
        {
		}

        /// <summary>
        /// Created once when the type initializes, so every AddCommand call reuses the same
        /// instance.
        /// </summary>
        static private readonly PageTreeDriveConverter app = new PageTreeDriveConverter();

        private static void AddCommand( string[] nameToken )
        {
            app.Main( nameToken );
        }
    }
}
