using System.Diagnostics.CodeAnalysis;
using System.Windows;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
    /// <summary>
    /// One leg of the multi-leg graph: its label, visibility, rotation and a select button.
    /// </summary>
    public class LegSelectVm
        : AssignerControlViewModel,
          ILoadsInAssignerScope
    {
        private string _legLabel;
        private int _legNumber;
        private bool _isToBeRendered;
        private double _transformAngle;
        private double _buttonTransformAngle;
        private LedSwitchAssignerControlViewModel _legButton;

        public LegSelectVm() : base()
        {
            LegButton = new LedSwitchAssignerControlViewModel();
            AddChildren(LegButton);
        }

        #region Properties
        /// <summary>
        /// Gets or sets the leg switch
        /// </summary>
        public LedSwitchAssignerControlViewModel LegButton
        {
            get => _legButton;
            set => _legButton = value;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The control name carries the leg number, e.g. leg 3 becomes "LegSelectButton3", so
            // LegNumber must be set before loading.
            assignerScope.BuildAssignerControl(LegButton, "LegSelectButton" + LegNumber );
        }


        /// <summary>
        /// Gets or sets the correct leg number
        /// </summary>
        public int LegNumber
        {
            get => _legNumber;
            set => _legNumber = value;
        }

        /// <summary>
        /// Gets or sets the leg label
        /// </summary>
        public string LegLabel
        {
            get => _legLabel;
            set
            {
                _legLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the IsToBeRendered
        /// </summary>
        public bool IsToBeRendered
        {
            get => _isToBeRendered;
            set
            {
                _isToBeRendered = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the TransformAngle which will move the content of the
        /// viewbox to the correct angle according the number of legs that are
        /// actually visible...
        /// </summary>
        public double TransformAngle
        {
            get => _transformAngle;
            set
            {
                // The stored angle is the negated input, so reading the property back returns the
                // negative of what was set.
                _transformAngle = -value;
                // Counter-rotates the button so it stays upright. For an input of 45,
                // TransformAngle holds -45 and ButtonTransformAngle is -(360 - 45) = -315, the
                // same turn as +45.
                ButtonTransformAngle = -(360 - value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the value which will rotate the Legs back to its original position
        /// </summary>
        public double ButtonTransformAngle
        {
            get => _buttonTransformAngle;
            set
            {
                _buttonTransformAngle = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
