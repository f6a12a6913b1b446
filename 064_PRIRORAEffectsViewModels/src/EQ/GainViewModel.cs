/*
 * Holds a gain label, a selectable gain value control and its value display as children, and
 * registers all three in an assigner scope under fixed names.
 */
using System.Collections.Generic;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.EQ
{
    public class GainViewModel : ContainerViewModel, ILoadsInAssignerScope
    {

        #region Construction
        public GainViewModel()
        {
            AddChildren(
                Label = new LabelDisplayViewModel(),
                Value = new SelectableRealAssignerControlData(),
                ValueLabel = new LabelDisplayViewModel()); 
       }
        #endregion // Construction

        #region Model Properties
        public LabelDisplayViewModel Label { get; }
        public SelectableRealAssignerControlData Value { get; }
        public LabelDisplayViewModel ValueLabel { get; }
        #endregion // Model Properties

        /// <summary>
        /// These names carry no number suffix, unlike the per-band names that BandViewModel builds.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Label, "GainLabel" },
                { Value, "GainFader" },
                { ValueLabel, "GainFaderDisplay" }
            });
        }
    }
}
