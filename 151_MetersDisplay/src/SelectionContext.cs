/*
 * A ConnectedAssigner subclass whose static handler passes message arguments to
 * StatusBar.VectorEditorAspectToken.UncheckAction.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace MetersDisplay
{
    public class SelectionContext : ConnectedAssigner
    {
        private static void SplitProject(object queryID, MsgEventArgs activeFont)
        {
            StatusBar.VectorEditorAspectToken.UncheckAction(activeFont);
        }
    }
}
