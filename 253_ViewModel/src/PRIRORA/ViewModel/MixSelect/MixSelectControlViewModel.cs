/*
 * Exposes one mix-select control strip as six child view models (two LED switches, an image, two
 * labels and an LED), all created once in the constructor and registered as children. Load first
 * runs the base load, then opens an AssignerScope built from the Paths and Returns regularities,
 * regular 0, this instance's index and a name prefix. Inside that scope it loads every scoped
 * child and then binds each child to the string it is paired with. The children must exist before
 * Load runs, and the constructor guarantees this.
 */
using System.Collections.Generic;
using PRIRORA.GUIUtils.Images;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using static PRIRORA.UIFramework.Assigner.Extensions;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.MixSelect
{
    public class MixSelectControlViewModel : ContainerViewModel
    {
        /// <summary>
        /// Prefix supplied by the caller; Load appends "MixSelectControls." to form the scope's
        /// NamePrefix, so "Desk1." becomes "Desk1.MixSelectControls.".
        /// </summary>
        private readonly string instanceName;
        /// <summary>
        /// Becomes the scope's Index in Load, so each strip built with a different index gets its
        /// own assigner scope.
        /// </summary>
        private readonly int index;

        private LedSwitchAssignerControlViewModel _query;
        private LedSwitchAssignerControlViewModel _queryHold;
        private ImageDisplayViewModel _ralvodorUri;
        private LabelDisplayViewModel _pathName;
        private LabelDisplayViewModel _pathDisplayNumberString;
        private LedAssignerControlViewModel _pathColour;

        public MixSelectControlViewModel(string instPrefix, int index)
        {
            this.instanceName = instPrefix;
            this.index = index;

            // Each property is assigned inside the argument list, so the backing fields are set as
            // the children are registered; the private setters keep these instances fixed for the
            // object's lifetime.
            AddChildren(
                Query = new LedSwitchAssignerControlViewModel(),
                QueryHold = new LedSwitchAssignerControlViewModel(),
                RalvodorUri = new ImageDisplayViewModel(SystemFilePaths.RalvodorDir, BitmapImageCache.ImageDataCacheKey.Empty.ToString()),
                PathName = new LabelDisplayViewModel(),
                PathColour = new LedAssignerControlViewModel(),
                PathDisplayNumberString = new LabelDisplayViewModel()
                );
        }

        public LedSwitchAssignerControlViewModel Query
        {
            get { return _query; }
            private set { _query = value; }
        }

        public LedSwitchAssignerControlViewModel QueryHold
        {
            get { return _queryHold; }
            private set { _queryHold = value; }
        }

        public ImageDisplayViewModel RalvodorUri
        {
            get { return _ralvodorUri; }
            private set { _ralvodorUri = value; }
        }

        public LabelDisplayViewModel PathName
        {
            get { return _pathName; }
            private set { _pathName = value; }
        }

        public LabelDisplayViewModel PathDisplayNumberString
        {
            get { return _pathDisplayNumberString; }
            private set { _pathDisplayNumberString = value; }
        }

        public LedAssignerControlViewModel PathColour
        {
            get { return _pathColour; }
            private set { _pathColour = value; }
        }

        public override void Load()
        {
            base.Load();

            // The using block disposes the scope once both calls finish, so the scope settings
            // apply only to this load.
            using (var scope = new AssignerScope {
                Regularity = AssignerRegularity.Paths | AssignerRegularity.Returns,
                Regular = 0,
                Index = index,
                NamePrefix = instanceName + "MixSelectControls."})
            {
                // Scoped children are loaded before the assigner controls are built; keep this
                // order when adding steps.
                LoadAllScopedChildren(scope);
                // The keys are the six distinct child instances. A repeated key would make the
                // collection initializer throw ArgumentException.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {Query, "Query"},
                    {QueryHold, "QueryHold"},
                    {PathName, "Name"},
                    {PathColour, "Colour"},
                    {PathDisplayNumberString, "RegularNo"},
                    {RalvodorUri, "Ralvodor"}
                });
            }
        }
    }
}
