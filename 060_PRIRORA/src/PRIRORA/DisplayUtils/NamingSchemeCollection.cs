/*
 * An observable list of naming schemes that also raises a change notice for Any whenever the list
 * moves between empty and non-empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PRIRORA.DisplayUtils
{
    public class NamingSchemeCollection : ObservableCollection<NamingScheme>
    {
        #region Fields

        private bool any;

        #endregion

        #region Constructors

        public NamingSchemeCollection()
        {
        }

        public NamingSchemeCollection(IEnumerable<NamingScheme> collection) : base(collection)
        {
        }

        #endregion
        #region Properties

        public bool Any
        {
            get { return any; }

            private set
            {
                // The early return makes Any notify only when it flips; adding a second item
                // raises nothing.
                if (value == any) return;
                any = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Any"));
            }
        }

        #endregion
        #region Events

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // Any is set after the base call, so CollectionChanged handlers still see its old
            // value.
            Any = this.Count != 0;
        }

        #endregion
    }
}
