/*
 * Adds VCA paging inputs and a max-paths control to the VCA list, built after the base entries
 * have loaded.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class PagedVcasViewModel : VcasViewModel, ILoadsInAssignerScope
    {
        public const int VcasPerPage = 36;

        /// <summary>
        /// pageCount is forwarded to the base as the number of VCA entries to create.
        /// </summary>
        public PagedVcasViewModel(int pageCount)
            : base(pageCount)
        {
            AddChildren(VcaPagesInput = new InputViewModel(),
                        VcaPaging = new InputViewModel(),
                        VcaMaxPaths = new IntAssignerControlViewModel()
                );
        }

        public InputViewModel VcaPagesInput { get; private set; }

        public InputViewModel VcaPaging { get; private set; }

        public IntAssignerControlViewModel VcaMaxPaths { get; private set; }

        /// <summary>
        /// Hides the base method with new; since this class lists ILoadsInAssignerScope again,
        /// interface calls on it reach this version, but calls through a VcasViewModel reference
        /// reach only the base.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        {VcaPagesInput, "VcaBayPagesInput"}
                        , {VcaPaging, "VcaBayPaging"}
                        , {VcaMaxPaths, "VcaMaxPaths"}
                    });
        }
    }
}
