/*
 * Lazily builds a "Status Messages" menu branch holding one "Error Status" function item bound to
 * StatusBarListenerOutput. StatusFunctionsBranch builds it once under syncRoot and returns the
 * same node on later calls.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
   internal sealed class PageProviderReferenceToken : ConditionEditorReferenceToken
   {
      private MenuListNode statusMessages;
      private readonly object syncRoot = new object();

      public PageProviderReferenceToken()
      {

      }

      public MenuListNode StatusFunctionsBranch
      {
         get
         {
            lock (syncRoot)
            {
               if (statusMessages == null)
               {
                  BuildStatusMessages();
               }
               return statusMessages;
            }
         }
      }

      private void BuildStatusMessages()
      {
         // The getter already checks for null under the lock; this second check means a repeated
         // call leaves the existing branch in place.
         if (statusMessages == null)
         {
            statusMessages = SaveIcon("Status Messages");

            SoftKeyFunctionMenuItem keyFunction = new SoftKeyFunctionMenuItem(
               "Error Status", "StatusBarListenerOutput", AssignerRegularity.PerformanceSetup,
               0, 0, AssignerFunctionLocation.Miscellaneous, false, null, null, "Error Status Bar Message");
            statusMessages.AddChild(new FunctionMenuListNode(keyFunction));
         }
      }
   }
}
