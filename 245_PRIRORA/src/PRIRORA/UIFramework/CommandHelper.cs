using System.Windows.Input;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// Commands shared by the view models.
    /// </summary>
    public static class CommandHelper
    {
        /// <summary>
        /// A command that never runs, for a view model that has nothing to do (e.g. no default
        /// value to set).
        /// </summary>
        public static readonly ICommand DoNothingCommand = new AttachedCommandBehavior.SimpleCommand
        {
            CanExecuteDelegate = parameter => false
        };
    }
}
