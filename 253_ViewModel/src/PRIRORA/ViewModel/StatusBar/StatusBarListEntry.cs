/*
 * Represents one status-bar list entry: timestamped text, its colour and whether it is persistent.
 * Persistent entries start in the persistent colour; acknowledging one switches it to its message
 * type's colour and clears the flag, which raises the static IsPersistentChanged event so
 * listeners can refresh what they show.
 */
using System;
using System.Windows.Media;
using UIFramework;

namespace PRIRORA.ViewModel.StatusBar
{
    public class StatusBarListEntry : UIFramework.ViewModel
    {
        private readonly string _text;
        public string Text { get { return _text; } }

        /// <summary>
        /// Static so a single subscription hears acknowledgements from every entry; a subscriber
        /// stays referenced until it unsubscribes, as the status bar does on Dispose.
        /// </summary>
        public static event EventHandler IsPersistentChanged;

        private readonly Type _messageType;
        private Brush _entryBrush;
        private bool _isPersistent;

        public Brush EntryBrush 
        {
            get { return _entryBrush; } 
            set 
            { 
                _entryBrush = value;
                OnPropertyChanged("EntryBrush");
            }
        }

        public bool IsPersistent
        {
            get { return _isPersistent; }
            set
            {
                // The field is set before the event fires, so handlers already see the new value;
                // every set raises the event, even when the value does not change.
                _isPersistent = value;
                OnPropertyChanged("IsPersistent");
                OnIsPersistentChanged();
            }
        }

        public StatusBarListEntry(string text, Type messageType, bool isPersistent = false)
        {
            // The time is stamped once at construction, so Text shows when the entry was created,
            // not when it is displayed.
            _text = DateTime.Now.ToLongTimeString() + " - " + text;
            _messageType = messageType;
            _isPersistent = isPersistent;

            if (isPersistent)
            {
                _entryBrush = MsgColour.PersistentMessageColour;
            }
            else
            {
                MsgColour.GetMsgBrush(messageType, ref _entryBrush);
            }
        }

        private void OnIsPersistentChanged()
        {
            var handler = IsPersistentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void AcknowledgeEntry()
        {
            // Only persistent entries change, so a second call does nothing; the brush is set
            // before the flag so the colour is already updated when the event fires.
            if (_isPersistent)
            {
                var brush = MsgColour.DefaultBrushColour;
                MsgColour.GetMsgBrush(_messageType, ref brush);
                EntryBrush = brush;
                IsPersistent = false;
            }
        }
    }
}
