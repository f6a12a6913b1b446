/*
 * Declares an abstract view-model base that keeps shared query settings behind protected setters,
 * and a container view model that owns a list of VCA query modes. The container builds a single
 * mode from the given paths specifier, wraps the list in a read-only view and passes that view to
 * AddChildren, so outside code can read and observe the modes but cannot change the list.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.SwitchFollowing;
using System.Collections.ObjectModel;


namespace PRIRORA.ViewModel.Query
{
    public abstract class QuerySharedViewModel : PRIRORA.UIFramework.ViewModel
    {
        private bool disableWhenInputInvalid;
        protected OutputValidity m_outputValidity;
        protected bool m_outputIsValid;
        protected EventAssignerControl m_control;
        private Colour colour;

        protected QuerySharedViewModel() { }

        public bool DisableWhenInputInvalid
        {
            get { return disableWhenInputInvalid; }
            // Only subclasses can change this flag; every other caller can only read it.
            protected set { disableWhenInputInvalid = value; }
        }

        public Colour Colour {
            get { return colour; }
            protected set { colour = value; }
        }
    }

    public class VcaQueryModesViewModel : ContainerViewModel
    {
        /// <summary>
        /// Backing list that can be changed; the read-only wrapper in vcaModes shows any change
        /// made to it.
        /// </summary>
        private readonly ObservableCollection<VcaQueryModeViewModel> vcaModesInternal;
        private readonly ReadOnlyObservableCollection<VcaQueryModeViewModel> vcaModes;

        public VcaQueryModesViewModel(PathsSpecifier pathsSpecifier)
        {
            vcaModesInternal = new ObservableCollection<VcaQueryModeViewModel> { new VcaQueryModeViewModel(pathsSpecifier) };

            AddChildren(vcaModes = new ReadOnlyObservableCollection<VcaQueryModeViewModel>(vcaModesInternal));
        }

        public ReadOnlyObservableCollection<VcaQueryModeViewModel> VcaModes { get { return vcaModes; } }
    }
}
