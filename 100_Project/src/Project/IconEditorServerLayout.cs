/*
 * Command whose ClearMenu builds its work elements: a path element from two proxies, an
 * error-recovery element that clears the target proxies, and a cancel element labelled as dummy
 * work.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public class IconEditorServerLayout : DialogManagerServerLayout
    {
        private readonly WindowDictionaryServerLayout queryInstance;
        private readonly WindowDictionaryServerLayout userDataToken;

        private void ClearMenu()
        {
            // Call ChangeGroup only after these assignments.
            MainWorkElement = new PathServerLayout(JobId, Description, queryInstance, userDataToken);
            ErrorRecoveryWorkElement = new ReferenceSiteServerLayout(JobId, "Clear after copy error", TargetProxies);
            CancelRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy cancel work");    // No cancellation for editor.
        }
    }
}
