using System;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The adapter chosen for one role (Lan, DantePrimary, DanteSecondary): its name is the text of
    /// the role's "&lt;role&gt;.SelectedAdapterName" control, which the role's adapter selection
    /// function ("&lt;role&gt; AdapterSelection") displays and takes.
    /// </summary>
    public class NetworkAdapterSelectionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly string adapterRole;

        public NetworkAdapterSelectionViewModel(string adapterRole)
        {
            this.adapterRole = adapterRole;
            AddChildren(SelectedAdapterName = new ValueDisplayStringViewModel());
            SelectedAdapterName.InputTextChanged += SelectedAdapterName_InputTextChanged;
        }

        /// <summary>Raised with the adapter name when the selected adapter changes.</summary>
        public event EventHandler<string> SelectedAdapterChanged;

        public ValueDisplayStringViewModel SelectedAdapterName { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend(adapterRole + ".").BuildAssignerControl(SelectedAdapterName, "SelectedAdapterName");
        }

        private void SelectedAdapterName_InputTextChanged(object sender, EventArgs e)
        {
            SelectedAdapterChanged?.Invoke(this, SelectedAdapterName.InputText);
        }
    }
}
