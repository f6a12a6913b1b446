/*
 * Builds a project attribute named by funcName and gives it a LineFactory for
 * "SelectedSSFavoriteView", a FunctionService and a ControlScope, each bound to this instance.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class DomainStream : ProjectAttribute
    {
        public DomainStream(string funcName, AssignerRegularity regularity, int regular, int strip)
            : base(new TextValueEventArgs(funcName))
        {
            HidePlugin(new LineFactory("SelectedSSFavoriteView", regularity, regular, strip, "SSFV", this),
                new FunctionService(this), new ControlScope(this));
        }
        /// <summary>
        /// Overrides UpdateHardware with no action.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
