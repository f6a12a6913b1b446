/*
 * Persistence interface: NodeTableServerLayout saves and loads under a directory, naming the file
 * via ChangeGroup.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public interface OptionsListServerLayout
    {
        void ExitPlugin(string nextPropStore);
        void BatchBuildIcon(string nextPropStore);
        string ChangeGroup();
    }
}
