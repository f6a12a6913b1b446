using System;
using System.Windows;
using PRIRORA.UtilsLib;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A button that tells a press held down from a short one: released after being held for the
    /// press-and-hold duration of the mouse/touch settings it raises HoldReleased in place of
    /// Click; a shorter press raises PressReleased and clicks as any button.
    /// </summary>
    public class HoldButton : PriroraButton
    {
        public static readonly RoutedEvent HoldReleasedEvent =
            EventManager.RegisterRoutedEvent(nameof(HoldReleased), RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(HoldButton));

        public static readonly RoutedEvent PressReleasedEvent =
            EventManager.RegisterRoutedEvent(nameof(PressReleased), RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(HoldButton));

        private DateTime m_pressedAt;

        public event RoutedEventHandler HoldReleased
        {
            add { AddHandler(HoldReleasedEvent, value); }
            remove { RemoveHandler(HoldReleasedEvent, value); }
        }

        public event RoutedEventHandler PressReleased
        {
            add { AddHandler(PressReleasedEvent, value); }
            remove { RemoveHandler(PressReleasedEvent, value); }
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            if (IsPressed)
            {
                m_pressedAt = DateTime.UtcNow;
            }
        }

        protected override void OnClick()
        {
            if ((DateTime.UtcNow - m_pressedAt).TotalMilliseconds >= MouseTouchSettings.PressHoldDuration)
            {
                RaiseEvent(new RoutedEventArgs(HoldReleasedEvent, this));
                return;
            }

            RaiseEvent(new RoutedEventArgs(PressReleasedEvent, this));
            base.OnClick();
        }
    }
}
