/*
 * Supplies destination menu nodes for production automation: one shared node named "None" and a
 * factory that makes nodes with a given name, both built with the default regularity and the same
 * fixed values for their other fields.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.ProductionAutomation;

namespace ViewModel
{
    internal abstract class ReferenceTypeServerLayout
    {
        protected ReferenceTypeServerLayout()
        {
        }

        /// <summary>
        /// A single instance shared by all callers, so any change made to it is seen everywhere it
        /// is used.
        /// </summary>
        public static readonly ProductionAutomationDestMenuNode nextPropStore = new ProductionAutomationDestMenuNode(new ProductionAutomationDestMenuItem("None", default(AssignerRegularity), 0, 0, ""));

		/// <summary>
		/// Returns a new node on each call, unlike the shared nextPropStore.
		/// </summary>
		public static ProductionAutomationDestMenuNode QuoteReference(string name)
        {
            var menuItem = new ProductionAutomationDestMenuItem(name, default(AssignerRegularity), 0, 0, "");
            var menuNode = new ProductionAutomationDestMenuNode(menuItem);

            return menuNode;
        }
    }
}
