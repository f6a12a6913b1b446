/*
 * Builds, on first request, a "KVM Functions" menu branch with one sub-branch for each of three
 * users. Each sub-branch holds routing functions between that user's PCs, the aux input and the
 * left and right outputs. KvmFunctionsBranch creates the branch under syncRoot and returns the
 * same instance on later calls.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Layout;

namespace ViewModel
{
   internal sealed class MemoryLoaderReferenceToken : ConditionEditorReferenceToken
   {
      private MenuListNode kvmFunctions;

      private readonly object syncRoot = new object();

      public MenuListNode KvmFunctionsBranch
      {
         get
         {
            lock (syncRoot) { if (kvmFunctions == null) { BuildKvmFunctions(); }; return kvmFunctions; }
         }
      }

      private FunctionMenuListNode CreateRouteNode(AssignerRegularity regularity, int regular,
         string source, string destination, string displayName)
      {
         // The function name is built from the endpoints: source UserPc1 and destination Left give
         // CallUserPc1ToLeft. displayName is used both as the item text and as the last argument.
         return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(displayName,
            "Call" + source + "To" + destination,
            regularity, regular, 0, AssignerFunctionLocation.Miscellaneous, false, null, null, displayName));
      }
      private MenuListNode CreateUserNode(string userName, AssignerRegularity regularity, int regular)
      {
         MenuListNode result = SaveIcon(userName);

         result.AddChild(CreateRouteNode(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
         result.AddChild(CreateRouteNode(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));

         result.AddChild(CreateRouteNode(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
         result.AddChild(CreateRouteNode(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));

         result.AddChild(CreateRouteNode(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
         result.AddChild(CreateRouteNode(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));

         result.AddChild(CreateRouteNode(regularity, regular, "KeyboardAndMouse", "UserPc1",userName + ": Ext KB & M to PC1"));

         return result;
      }

      private void BuildKvmFunctions() 
      {
         // kvmFunctions must be set before the lines below read KvmFunctionsBranch. The getter
         // re-enters syncRoot on the same thread, finds the field non-null and returns it instead
         // of building again.
         kvmFunctions = SaveIcon("KVM Functions");
         KvmFunctionsBranch.AddChild(CreateUserNode("User 1", AssignerRegularity.Keyboards, 1));
         KvmFunctionsBranch.AddChild(CreateUserNode("User 2", AssignerRegularity.Keyboards, 2));
         KvmFunctionsBranch.AddChild(CreateUserNode("User 3", AssignerRegularity.Keyboards, 3));
      }
   }
}
