/*
 * Holds a per-console ShowMode value, starting at the default, behind an enum assigner function
 * with three legends. It has no storage and an empty UpdateHardware, so changes are neither saved
 * nor sent on to QueryManager.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class QueryShowModeStateFunction : EnumGenericFunction<ShowMode>
    {
        private readonly string[] fontHeader = new[] { "QSMd", "Qry Shw", "Query Show Mode" };

        public QueryShowModeStateFunction(string name, AssignerRegularity regularity, int regular, int index) : base(EnumValueEventArgs<ShowMode>.GetEnumValueEventArgs(default(ShowMode)), null, false)
        {
            SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name, regularity, regular, index,

                    fontHeader
                    , this, DisplayAs.DisplayAsEnum), new NoGenericStorage(this),
                                 new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
