/*
 * Publishes a text value under query state legends for displays to show. It is neither stored in
 * the showfile nor grouped.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class VectorListSymbolSite : TextGenericFunction
    {
        public VectorListSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, string initialText)
            : base(new TextValueEventArgs(initialText), false)
        {
            SetFunctions(
                    new TextGenericAssignerFunction(name, regularity, regular, subRegular, new[] { "QryS", "Query State" }, this),
                    new NoGenericStorage(this),
                    new NoGenericGrouping(this));
        }

        /// <summary>
        /// Left empty on purpose: the text drives no hardware and exists only to be displayed.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
