using System.ComponentModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.SwitchFollowing
{
    /// <summary>
    /// This class is deceptively complex - it builds ViewModels for all the path settings the function must have
    /// </summary>
    public sealed class FollowingSetupViewModel : UIFramework.ViewModel
    {
        #region Constructors

        /// <summary>
        /// Constructor for FollowingSetupViewModel
        /// </summary>
        /// <param name="switchFunctionNames"> Set of Function Names which are switches </param>
        /// <param name="pathTypes"> Path data(PathsSpec, Regularities and PathType) that defines the operating mode for this setup </param>
        public FollowingSetupViewModel(string[] switchFunctionNames, params PathsSpecifier[] pathTypes)
        {
            // required to eagerly provision potentially crazy numbers of reg names
            pathTypes.SelectMany(x => x.Regularities).ToArray();
            // One settings view model per path type, in the order the path types were passed. An
            // empty pathTypes gives an empty list.
            PathTypesSettings = new BindingList<PathTypeSettingsViewModel>(pathTypes.Select(x => new PathTypeSettingsViewModel(x)).ToArray());
            // Every ordered pair of switch names is set, including a name paired with itself and
            // both (a, b) and (b, a). Three names give 9 calls per path type, and duplicate names
            // repeat calls.
            foreach (string s in switchFunctionNames)
            {
                foreach (string swch in switchFunctionNames)
                {
                    foreach (PathTypeSettingsViewModel pathType in PathTypesSettings)
                    {
                        pathType.AddFollowingState(s, swch);
                    }
                }
            }
        }
        #endregion


        #region Properties

        public BindingList<PathTypeSettingsViewModel> PathTypesSettings { get; private set; }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------

        #region Methods

        /// <summary>
        /// Connects the path type settings to the assigner functions.
        /// </summary>
        /// <param name="scope"> AssignerScope for 'locating' the Function Viewer </param>
        /// <param name="functionsLocation"></param>
        public void ConnectToAssignerFunctions(AssignerScope scope, AssignerFunctionLocation functionsLocation)
        {
            // Connects each path type in list order. Items added to the BindingList later are
            // connected only if this is called again.
            foreach (PathTypeSettingsViewModel pathType in PathTypesSettings)
            {
                pathType.AddAssigners(scope, functionsLocation);
            }

        }
        #endregion
    }
}
