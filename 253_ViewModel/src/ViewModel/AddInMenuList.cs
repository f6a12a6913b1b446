/*
 * Lazily builds a menu branch of status-message soft key functions, once per instance, and hands
 * the same branch to every later caller. The StatusFunctionsBranch getter takes a private lock and
 * calls ToggleControl if no branch exists yet. The lock is held for the whole build, so a second
 * thread asking at the same moment waits and then receives the finished branch instead of building
 * another. The error status item is always present. Four power supply items are added only when
 * the options report DSP PSU status message support.
 */
namespace ViewModel
{
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.UIFramework;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    internal sealed class AddInMenuList : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Lock object that serializes the first build of parentPath; it guards nothing else.
        /// </summary>
        private readonly object colorLength = new object();

        /// <summary>
        /// Cached branch; null until the first read of StatusFunctionsBranch, then kept for the
        /// life of the instance.
        /// </summary>
        private MenuListNode parentPath;

        public AddInMenuList()
        {
        }

        /// <summary>
        /// Singleton for the status function options
        /// </summary>
        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                lock (colorLength)
                {
                    if (parentPath == null)
                    {
                        ToggleControl();
                    }
                    return parentPath;
                }
            }
        }

        /// <summary>
        /// Fills parentPath with the branch node and its children; callers must hold colorLength,
        /// as the getter does. The option flag is read only on this first build, so a later change
        /// to it does not alter the cached branch.
        /// </summary>
        private void ToggleControl()
        {
            if (parentPath == null)
            {
                parentPath = IncreaseAssembly("Status Messages");
                SoftKeyFunctionMenuItem push = new SoftKeyFunctionMenuItem(
                    "Error Status",
                    "StatusBarListenerOutput",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.AudioServer,
                    false,
                    null,
                    null,
                    "Error Status Bar Message");

                parentPath.AddChild(new FunctionMenuListNode(push));
                // Each of the four items below uses per-console regularity with regular and index
                // 0, and differs only in its labels and function name.
                if (Options.Options.SupportsDspPsuStatusMessages)
                {
                    SoftKeyFunctionMenuItem api = new SoftKeyFunctionMenuItem(
                        "T-Engine 1 - PSU A",
                        "MainDspMainPsuOutput",
                        AssignerRegularity.PerConsole,
                        0,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        null,
                        null,
                        "Tempest Engine 1 - PSU A");

                    parentPath.AddChild(new FunctionMenuListNode(api));
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem(
                        "T-Engine 1 - PSU B",
                        "MainDspBackupPsuOutput",
                        AssignerRegularity.PerConsole,
                        0,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        null,
                        null,
                        "Tempest Engine 1 - PSU B");

                    parentPath.AddChild(new FunctionMenuListNode(item));
                    SoftKeyFunctionMenuItem software = new SoftKeyFunctionMenuItem(
                        "T-Engine 2 - PSU A",
                        "BackupDspMainPsuOutput",
                        AssignerRegularity.PerConsole,
                        0,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        null,
                        null,
                        "Tempest Engine 2 - PSU A");

                    parentPath.AddChild(new FunctionMenuListNode(software));
                    SoftKeyFunctionMenuItem single = new SoftKeyFunctionMenuItem(
                        "T-Engine 2 - PSU B",
                        "BackupDspBackupPsuOutput",
                        AssignerRegularity.PerConsole,
                        0,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        null,
                        null,
                        "Tempest Engine 2 - PSU B");

                    parentPath.AddChild(new FunctionMenuListNode(single));
                }
            }
        }
    }
}
