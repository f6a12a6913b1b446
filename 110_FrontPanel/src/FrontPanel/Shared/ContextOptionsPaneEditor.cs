/*
 * A text function offered under the legends "QryS" and "Query State" that starts from the caller's
 * default text, with no storage and no grouping; its hardware update is empty, so changing the
 * text makes no hardware call here.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class ContextOptionsPaneEditor : TextGenericFunction
    {
        public ContextOptionsPaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, string defaultTextValue)
            : base(new TextValueEventArgs(defaultTextValue), false)
        {

            SetFunctions(new TextGenericAssignerFunction(senderName, engineType, regular, preferences, new string[] { "QryS", "Query State" }, this),
            		new NoGenericStorage(this),
            		new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
           
        }
    }
}
