/*
 * Models one layer or bank entry as three child controls: an LED switch, a colour value control
 * and a name label. The constructor builds a category prefix from the collection type and creates
 * the children. LoadInScope later narrows the assigner scope by that prefix and this entry's
 * Regular value, then builds each child under its property name. The switch's LED state event is
 * wired to raise LayerBankNoLongerSelected when the LED turns off.
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
namespace PRIRORA.ViewModel.LayerManager
{
    public class LayerBankBaseViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Enum name plus a dot, e.g. CollectionType.Bank gives "Bank.", appended to the assigner
        /// scope in LoadInScope.
        /// </summary>
        private readonly string categoryName;
        private LedSwitchAssignerControlViewModel selected;
        private LabelDisplayViewModel name;
        private GenericEnumValueNameAssignerControlViewModel colour;
        private int regular;
        public LayerBankBaseViewModel(int regular, LayerManagerUtils.CollectionType collectionType)
        {
            this.categoryName = collectionType + ".";
            Regular = regular;
            // The children must exist before the handler below is attached, since Selected is
            // dereferenced right after.
            AddChildren(Selected = new LedSwitchAssignerControlViewModel(), Colour = new GenericEnumValueNameAssignerControlViewModel(), Name = new LabelDisplayViewModel());

            Selected.BoolLedStateChanged += AllocateImageAndAddCommand;
        }
        public LedSwitchAssignerControlViewModel Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }
        public GenericEnumValueNameAssignerControlViewModel Colour
        {
            get { return colour; }
            set
            {
                colour = value;
                OnPropertyChanged(nameof(Colour));
            }
        }
        public LabelDisplayViewModel Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public int Regular
        {
            get { return regular; }
            private set { regular = value; }
        }
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope carries the category prefix and this entry's Regular value, so
            // the controls below are built for this specific layer or bank.
            var scopeWithBaseItemCategory = assignerScope.Extend(categoryName);
            scopeWithBaseItemCategory.Regular = Regular;
            // Each key is a child control and each value is the name it is built under inside the
            // extended scope.
            scopeWithBaseItemCategory.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Selected, nameof(Selected) },
                { Colour, nameof(Colour) },
                { Name, nameof(Name) }
            });
        }

        public event EventHandler LayerBankNoLongerSelected;
        /// <summary>
        /// Acts only when the LED goes off; turning on does nothing here, and a sender of any other
        /// type is ignored.
        /// </summary>
        private void AllocateImageAndAddCommand(object sender, EventArgs e)
        {
            var ledViewModel = sender as LedSwitchAssignerControlViewModel;
            if (ledViewModel == null)
            {
                return;
            }
            if (!ledViewModel.BoolLedState)
            { OnLayerBankNoLongerSelected(); }
        }
        protected virtual void OnLayerBankNoLongerSelected()
        {
            // The null-conditional call means no subscribers is not an error.
            LayerBankNoLongerSelected?.Invoke(this, EventArgs.Empty);
        }

    }
}
