/*
 * Wraps a given sequence of view models in an observable collection for display as setup options,
 * and on managed disposal clears that collection through UpdateUI before dropping the reference.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PRIRORA.ViewModel.IO
{
    // ReSharper disable once InconsistentNaming
    public class SetupOptionsViewModel : UIFramework.ViewModel
    {
        private ObservableCollection<UIFramework.ViewModel> _options;

        public SetupOptionsViewModel(IEnumerable<UIFramework.ViewModel> setupOptions)
        {
            // The ObservableCollection constructor copies the items, so later changes to the
            // source sequence do not show up here; a null sequence makes the constructor throw.
            Options = new ObservableCollection<UIFramework.ViewModel>(setupOptions);
        }


        public ObservableCollection<UIFramework.ViewModel> Options
        {
            get { return _options; }
            private set { _options = value; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Reading the property once into a local means the null check and the Clear
                    // call act on the same collection.
                    var o = Options;
                    if (o != null)
                        UpdateUI(o.Clear);
                    Options = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

    }
}
