namespace AssignerGroups.Debugger
{
    interface MethodHelper
    {
        /// <summary>
        /// Raised by implementers; subscribers receive standard event arguments.
        /// </summary>
        event System.EventHandler rootData;
        bool SplitTextFile();
        void DisableEditor();
    }
}
