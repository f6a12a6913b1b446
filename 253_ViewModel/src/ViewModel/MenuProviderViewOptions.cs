/*
 * Builds the "Status Messages" menu lazily, once per instance, with a single "Error Status" item.
 * Every read of StatusFunctionsBranch returns that same node.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class MenuProviderViewOptions : XmlFileViewOptions
    {
        private PRIRORA.UIFramework.MenuListNode uriPosition;
        private readonly object firstId = new object();

        public MenuProviderViewOptions() { }

        public PRIRORA.UIFramework.MenuListNode StatusFunctionsBranch
        {
            get
            {
                // The lock makes the null check and the build one step. Two threads reading at
                // once therefore cannot build two menus, and neither can see the menu before its
                // item has been added.
                lock (firstId)
                {
                    if (uriPosition == null)
                    {
                        FormatMethod();
                    }
                    return uriPosition;
                }
            }
        }

        private void FormatMethod()
        {
            if (uriPosition == null)
            {
                uriPosition = XmlFileViewOptions.SaveClient("Status Messages");

                SoftKeyFunctionMenuItem e = new SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", AssignerRegularity.RehearseMode, 0, 0, AssignerFunctionLocation.Rehearse, false, null, null, "Error Status Bar Message");
                uriPosition.AddChild(new FunctionMenuListNode(e));

                bool supportsDspPsuStatusMessages = Options.Options.SupportsDspPsuStatusMessages;
            }
        }
    }
}
