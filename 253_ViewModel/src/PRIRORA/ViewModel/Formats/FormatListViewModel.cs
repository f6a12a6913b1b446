/*
 * Keeps two display lists in step, the format records and their ids, filled from incoming value
 * events. HandleDisplay accepts only format-info list events and builds both lists from the same
 * records in the same order. Each setter raises a change notification only when the list really
 * differs.
 */
namespace PRIRORA.ViewModel.Formats
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    public class FormatListViewModel : AssignerControlViewModel
    {
        private List<FormatInfo>   _formatListDisplayList;
        private List<FormatId>     _formatIdListDisplayList;

        public FormatListViewModel()
        {
            _formatIdListDisplayList = null;
            _formatListDisplayList = null;
        }

        public List<FormatId> FormatIdListDisplayList
        {
            get
            {
                return _formatIdListDisplayList;
            }

            set
            {
                // Returns without notifying when both are null, the same reference, or non-null
                // with equal elements in order; a change from null to an empty list still
                // notifies.
                if (Object.Equals(value, _formatIdListDisplayList) || (value != null && _formatIdListDisplayList != null && value.SequenceEqual(_formatIdListDisplayList)))
                {
                    return;
                }

                _formatIdListDisplayList = value;
                OnPropertyChanged("FormatIdListDisplayList");
            }
        }

        public List<FormatInfo> FormatListDisplayList
        {
            get
            {
                return _formatListDisplayList;
            }

            set
            {
                if (Object.Equals(value, _formatListDisplayList) || (value != null && _formatListDisplayList != null && value.SequenceEqual(_formatListDisplayList)))
                {
                    return;
                }

                _formatListDisplayList = value;
                OnPropertyChanged("FormatListDisplayList");
            }
        }

        //--------------------------------------------------------------------------
        //
        //  Protected Methods
        //
        //--------------------------------------------------------------------------

        #region Protected Methods

        /// <summary>
        /// Handles an incomming value event for the control.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Any other event type gives null here and is ignored, leaving both lists unchanged.
            FormatInfoListValueEventArgs formatInfoListValueEventArgs = e as FormatInfoListValueEventArgs;

            if (formatInfoListValueEventArgs != null)
            {
                // A fresh list whose contents match the current one is dropped by the setter's
                // content check, so repeated identical events raise no notification.
                this.FormatListDisplayList = formatInfoListValueEventArgs.FormatInfos.ToList();
                // The ids come from the same records in the same order, so index i in both lists
                // refers to the same format.
                this.FormatIdListDisplayList = formatInfoListValueEventArgs.FormatInfos.Select(t => t.FormatId).ToList();
            }
        }

        #endregion
    }
}
