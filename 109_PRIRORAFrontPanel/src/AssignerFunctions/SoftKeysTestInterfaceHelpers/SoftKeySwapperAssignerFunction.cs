/*
 * Turns a soft-key swap request that arrives as assigner input into a call that replaces one
 * function in a soft-key group. The function is shown as a yellow LED with the legends below, and
 * its input and output are always allowed. Input passes the request's group, index and new
 * function straight to the group manager.
 */
using NetworkTypes.GeneratedConstants;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.SoftKeysAssignerArgs;

namespace PRIRORA.FrontPanel.AssignerFunctions.SoftKeysTestInterfaceHelpers
{
    /// <summary>
    /// Used by the relay client soft key assignment interface. Is used to send requests to swap softkeys.
    /// </summary>
    internal class SoftKeySwapperAssignerFunction : DisableableAssignerFunction
    {
        #region Construction

        public SoftKeySwapperAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.LED, null, InputValidity.AlwaysAllowed, OutputValidity.AlwaysAllowed,
                DisplayUnits.Small, LedColourType.YellowOnly)
        {
            AddLegends(s_legends);
        }
        #endregion Construction

        #region Protected methods

        protected override void Input(ValueEventArgs e)
        {
            var args = e as SoftKeyRequestSwapEventArgs;

            // Any other event argument type is dropped silently, so nothing is replaced.
            if (args == null)
                return;

            var group = args.Group;
            var index = args.Index;
            var newFn = args.NewFunction;

            SoftKeyFunctionGroupManager.TheInstance.ReplaceFunction(group, index, newFn, true);
        }
        #endregion Protected methods

        #region Private fields

        private static readonly string[] s_legends = { "Psky", "Push Soft Key" };

        #endregion Private fields
    }
}
