/*
 * Builds a "Status Messages" menu branch holding a single "Error Status" function item the first
 * time StatusFunctionsBranch is read. Later reads return the same node. The build runs inside a
 * lock, so threads that read at the same moment cannot build two branches.
 */
namespace ViewModel
{
    using Options;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using System.Diagnostics.CodeAnalysis;

    using PRIRORA.ViewModel;

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Cleaned up via OnCleanup()")]
    internal sealed class ProjectStreamToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Stays null until the first read of StatusFunctionsBranch, and after that is never
        /// replaced.
        /// </summary>
        private MenuListNode statusFunctionsBranch;

        private readonly object syncRoot = new object();

        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (this.statusFunctionsBranch == null)
                    {
                        this.BuildStatusFunctionsBranch();
                    }

                    return this.statusFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// The second null test means a repeat call adds no duplicate child; the property getter
        /// calls this while holding syncRoot.
        /// </summary>
        void BuildStatusFunctionsBranch()
        {
            if (this.statusFunctionsBranch == null)
            {
                // UpdateVector supplies the branch root with the given title, and children are
                // added to it below.
                this.statusFunctionsBranch = UpdateVector("Status Messages");

                // The item is placed in the functions menu, and its label and description tie it
                // to error status bar messages.
                MiscAssignerArgs.SoftKeyFunctionMenuItem statusBarListenerOutput = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Error Status",
                    "StatusBarListenerOutput",
                    AssignerRegularity.Menu1Key,
                    0,
                    0,
                    AssignerFunctionLocation.FunctionsMenu,
                    false,
                    null,
                    null,
                    "Error Status Bar Message");
                // The item is wrapped in a function node so the branch can hold it as a child.
                MenuListNode statusBarListener = new FunctionMenuListNode(statusBarListenerOutput);
                this.statusFunctionsBranch.AddChild(statusBarListener);
            }
        }
    }
}
