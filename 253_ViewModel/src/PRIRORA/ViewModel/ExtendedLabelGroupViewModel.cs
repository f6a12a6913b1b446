using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// A row of extended labels, one per strip: label n (from 1) builds its controls under the
    /// name prefix at strip n, where the group builders place each set's "ExtendedLabel..."
    /// controls. It loads itself when its parent loads, in a scope of its own.
    /// </summary>
    public class ExtendedLabelGroupViewModel : ContainerViewModel
    {
        private readonly string namePrefix;

        public ExtendedLabelGroupViewModel(uint numLabels, string namePrefix)
        {
            this.namePrefix = namePrefix;
            AddChildren(Labels = Enumerable.Range(0, (int)numLabels)
                .Select(_ => new ExtendedLabelViewModel()).BuildReadOnlyObservableCollection());
        }

        public ReadOnlyObservableCollection<ExtendedLabelViewModel> Labels { get; }

        public override void Load()
        {
            base.Load();

            for (int regular = 1; regular <= Labels.Count; regular++)
            {
                using (var scope = new AssignerScope { Regularity = AssignerRegularity.PerStrip, Regular = regular, Index = 0 })
                {
                    Labels[regular - 1].LoadInScope(scope.Extend(namePrefix));
                }
            }
        }
    }
}
