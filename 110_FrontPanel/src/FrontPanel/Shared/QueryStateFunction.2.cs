/*
 * A text function seeded with the given text and exposed through a text assigner function with the
 * QryS/Query State legends. It uses NoGenericStorage, so unlike the mode functions its text is not
 * kept in the showfile.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class QueryStateFunction : TextGenericFunction
    {
        public QueryStateFunction(string name, AssignerRegularity regularity, int group, int index, string initialText)
            : base(new TextValueEventArgs(initialText), false)
        {
            SetFunctions(new TextGenericAssignerFunction(name, regularity, group,
                                                             index, new[]{"QryS", "Query State"},
                                                             this),
                         new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// The body is empty, so setting the text has no hardware effect.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
