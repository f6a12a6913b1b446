/*
 * Shows the history of one meter slot, selected by an index control. The buffers view model is
 * shared per meter type through a static map, so every instance of the same type reads the same
 * buffers. Only the first instance for a type adds that view model as a child, so only that
 * instance loads it when LoadAllScopedChildren runs. Index events from the MeterIndex control set
 * CurrentBuffer, and bound views are notified of the change.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
    public class LoudnessMeterHistoryViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// There is one buffers view model per type for the lifetime of the process, shared by
        /// every instance of that type.
        /// </summary>
        private static readonly Dictionary<LoudnessMeterHistoryBuffersViewModel.Type, LoudnessMeterHistoryBuffersViewModel> TypeToViewModelMap = new Dictionary<LoudnessMeterHistoryBuffersViewModel.Type, LoudnessMeterHistoryBuffersViewModel>();

        private readonly LoudnessMeterHistoryBuffersViewModel.Type _type;
        private readonly LoudnessMeterHistoryBuffersViewModel _buffersViewModel;

        private EventAssignerControl _meterIndex;
        private LoudnessMeterHistoryBuffer _currentBuffer;

        public LoudnessMeterHistoryViewModel(LoudnessMeterHistoryBuffersViewModel.Type type)
        {
            _type = type;
            // Later instances reuse the existing view model without adding it as a child, so it is
            // not loaded into their scope again.
            if (!TypeToViewModelMap.TryGetValue(_type, out _buffersViewModel))
            {
                _buffersViewModel = new LoudnessMeterHistoryBuffersViewModel(_type);
                TypeToViewModelMap.Add(_type, _buffersViewModel);
                AddChildren(_buffersViewModel);
            }
        }

        public LoudnessMeterHistoryBuffersViewModel Buffers
        {
            get { return _buffersViewModel; }
        }

        /// <summary>
        /// Setting the buffer that is already current does nothing and raises no notification.
        /// </summary>
        public LoudnessMeterHistoryBuffer CurrentBuffer
        {
            get { return _currentBuffer; }
            set
            {
                if (_currentBuffer == value)
                {
                    return;
                }
                _currentBuffer = value;
                OnPropertyChanged("CurrentBuffer");
            }
        }

        void _meterIndex_DisplayChanged(object sender, ValueEventArgs e)
        {
            var messageEvent = e as IntValueEventArgs;
            if (messageEvent == null)
            {
                return;
            }
            var newMeter = messageEvent.IntValue;
            // An index outside 0 to 63 is ignored, and the previous buffer stays selected.
            if (newMeter < 0 || newMeter >= LoudnessMeterHistoryBuffersViewModel.MaxMeters || _buffersViewModel == null)
            {
                return;
            }
            CurrentBuffer = _buffersViewModel.Buffers[newMeter];
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Children are loaded under the type's History prefix before the MeterIndex control is
            // created under the same prefix. The child scope is disposed when the using block
            // ends.
            using (AssignerScope childScope = assignerScope.Extend(_type.ToDescription() + "History."))
            {
                this.LoadAllScopedChildren(childScope);
                _meterIndex = new EventAssignerControl(childScope.NamePrefix + "MeterIndex", childScope.Regularity, childScope.Regular, childScope.Index);
                _meterIndex.DisplayChanged += _meterIndex_DisplayChanged;
            }
        }
    }
}
