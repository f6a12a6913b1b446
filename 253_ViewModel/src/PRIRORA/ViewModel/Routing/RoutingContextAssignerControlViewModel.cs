/*
 * Turns a routing context (regularity, display number, index) plus an I/O routing point into a
 * routing subject and sends it through the view model's event assigner control. A change to either
 * the routing point or the context runs UpdateAssignerControl. That method rebuilds the subject
 * and sends its subject collection, or the default arguments when the subject is not usable.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.ViewModel.Routing
{
    public class RoutingContextAssignerControlViewModel : AssignerControlViewModel
    {
        private RoutingSubject _subject;
        private IoRoutingPoint _ioRoutingPoint = IoRoutingPoint.Invalid;

        /// <summary>
        /// Holds the context given to SetContext; its ArgumentsChanged event drives a resend.
        /// </summary>
        private readonly RegularityDisplayNumberViewModel _subjectContext = new RegularityDisplayNumberViewModel();


        public RoutingContextAssignerControlViewModel()
        {
            _subjectContext.ArgumentsChanged += SubjectContextArgumentsChanged;
        }


        public IoRoutingPoint RoutingPoint
        {
            get => _ioRoutingPoint;
            set
            {
                // Skipping equal values avoids a redundant property change and a resend to the
                // control.
                if (_ioRoutingPoint.Equals(value))
                {
                    return;
                }

                _ioRoutingPoint = value;
                OnPropertyChanged(nameof(RoutingPoint));
                UpdateAssignerControl();
            }
        }

        internal bool Enabled
        {
            get
            {
                // A null subject occurs only before the first update; a default regularity or a
                // display number the context rejects also disables.
                var subject = _subject;
                if (subject == null || subject.Regularity == default(AssignerRegularity) || !_subjectContext.ValidateDisplayNumber(subject.DisplayNumber))
                {
                    return false;
                }

                if (IoRoutingPoint.Invalid.Equals(RoutingPoint))
                {
                    return false;
                }

                return true;
            }
        }


        public void SetContext(RegularityRegularValueEventArgs regularityAndDisplayNumber, int index)
        {
            _subjectContext.SetArguments(regularityAndDisplayNumber.Regularity, regularityAndDisplayNumber.Regular, index);
        }


        private void UpdateAssignerControl()
        {
            // The subject must be rebuilt before Enabled is read, because Enabled checks _subject
            // rather than the context.
            _subject = new RoutingSubject(_subjectContext.Regularity, _subjectContext.DisplayNumber, _subjectContext.Index, RoutingPoint);

            if (Enabled)
            {
                var subjectCollection = new SubjectCollection(_subject, RoutingPoint.IoStyle);
                SendRoutingConfigValueEventArgs(new RoutingConfigValueEventArgs { Subjects = subjectCollection });
            }
            else
            {
                // A disabled state still sends something, RoutingConfigValueEventArgs.Default,
                // instead of sending nothing.
                SendRoutingConfigValueEventArgs(RoutingConfigValueEventArgs.Default);
            }
        }

        private void SendRoutingConfigValueEventArgs(ValueEventArgs args)
        {
            // Nothing is sent while EventAssignerControl is null.
            var eventAssignerControl = EventAssignerControl;
            eventAssignerControl?.Send(args);
        }

        private void SubjectContextArgumentsChanged(object sender, EventArgs args)
        {
            UpdateAssignerControl();
        }
    }
}
