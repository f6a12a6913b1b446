/*
 * Declares a contract with one event, a toggle method that returns a boolean and a parameterless
 * method.
 */
namespace AssignerGroups.Debugger
{
    interface BookmarkSettings
    {
        event System.EventHandler nameInstance;
        bool ToggleDirectory();
        void AddTemplate();
    }
}
