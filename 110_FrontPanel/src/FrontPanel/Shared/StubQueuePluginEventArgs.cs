/*
 * Text assignable function with the legends "QryS" and "Query State" that starts with the given
 * text. It has no storage and no grouping, so its text is not saved with the showfile. Its
 * hardware update is empty, so value changes drive nothing on this side.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class StubQueuePluginEventArgs : TextGenericFunction
    {
        public StubQueuePluginEventArgs(string name, AssignerRegularity regularity, int regular, int subRegular,
            string initialText) :
            base(new TextValueEventArgs(initialText), false)
        {
            SetFunctions(
                new TextGenericAssignerFunction(name, regularity, regular, subRegular, new[] {"QryS", "Query State"}, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #region GenericFunction methods

        /// <summary>
        /// Left empty, so setting the text only updates the function's own value and its displays.
        /// </summary>
        protected override void UpdateHardware()
        {
        }

        #endregion
    }
}
