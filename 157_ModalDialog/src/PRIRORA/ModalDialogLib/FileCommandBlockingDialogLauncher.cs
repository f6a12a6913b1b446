using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// This class wraps the BlockingDialogLauncher class. That class provides the underlying functionaly
    /// listed here for launching a blocking modal dialog and tracking the state of blocking dialog.  This
    /// class adds the extra aspect of making the blocking dialog only block when actual file transfers are
    /// taking place.
    /// </summary>
    public class FileCommandBlockingDialogLauncher : BlockingDialogLauncher
    {
        public FileCommandBlockingDialogLauncher()
        {
        }

        /// <summary>
        /// All the File commands are setup to check internally before do anything, do we need to
        /// display a blocking window? The answer is only when the the actual commands will get/send files.
        /// The underlying blocking dialog launcher guarantees that the blocking window is only displayed once.
        /// Therefore when the File Command infrastructure sees a command that is going to get or send files,
        /// it calls this method.  Any other command (like query) has no effect.  When the command is done,
        /// this method is called with null and that tells it to close the blocking window.
        /// </summary>
        /// <param name="cmd">The command in progress, or null when no command is in progress</param>
        public void SetCommandInProgress(FileCommand? cmd)
        {
            // A null command means the command finished; any non-null command other than Copy or
            // Move leaves the current dialog state alone.
            if (cmd != null)
            {
                // only open a blocking window on these commands
                if (cmd == FileCommand.Copy || cmd == FileCommand.Move)
                {
                    // Repeated Copy or Move calls while a window is open do nothing, because the
                    // base class opens only when no token is held.
                    TryOpenBlockingDialog($"File {cmd} operation in progress");
                }
            } else
            {
                // Closes regardless of which command opened the window, and does nothing if none
                // is open.
                CloseAnyBlockingDialog();
            }
        }

    }
}
