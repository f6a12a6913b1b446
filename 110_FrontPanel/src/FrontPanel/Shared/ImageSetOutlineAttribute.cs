/*
 * Defines a text front-panel function labelled "QryS" / "Query State" that starts with the given
 * initialText. It uses no storage, so the text is not saved as a preference, and no grouping. Its
 * UpdateHardware is empty, so nothing else is notified when the text changes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{

    #region ImageSetOutlineAttribute
    internal class ImageSetOutlineAttribute : TextGenericFunction
    {
        #region Constructor

        public ImageSetOutlineAttribute(string abbreviation, 
            AssignerRegularity regularity, int regular, int pathOrder, string initialText)
            : base(new TextValueEventArgs(initialText), false)
        {
            SetFunctions(new TextGenericAssignerFunction(abbreviation, regularity, regular, pathOrder, new[] { "QryS", "Query State" }, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        #endregion //Constructor

        protected override void UpdateHardware()
        {
        }
    }
    #endregion //ImageSetOutlineAttribute
}
