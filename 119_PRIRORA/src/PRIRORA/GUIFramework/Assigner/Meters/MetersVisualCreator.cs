/*
 * Builds meter visuals and timers on a dedicated meters dispatcher: the constructor binds a hosted
 * visual creator to that dispatcher, and every timer and hosted element is then created against
 * it.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using PRIRORA.GUIUtils.DispatcherUtils;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class MetersVisualCreator : Singleton<MetersVisualCreator>
    {
        private readonly HostedVisualCreator hostedVisualCreator;

        public MetersVisualCreator()
        {
            PriroraAssert.Assert(hostedVisualCreator == null);

            hostedVisualCreator = new HostedVisualCreator(LocalDispatchers.Instance.MetersDispatcher);
        }

        public Dispatcher MetersDispatcher => hostedVisualCreator.LocalDispatcher;

        /// <summary>
        /// tickInterval is in milliseconds; the timer runs at Send priority and is already enabled
        /// on return, so any Tick handler is attached to a running timer.
        /// </summary>
        public DispatcherTimer CreateDispatcherTimer(double tickInterval)
        {
            PriroraAssert.Assert(MetersDispatcher != null);

            return new DispatcherTimer(DispatcherPriority.Send, MetersDispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(tickInterval),
                IsEnabled = true,
            };
        }

        /// <summary>
        /// Delegates to the hosted visual creator bound to the meters dispatcher.
        /// </summary>
        public HostVisual CreateHostedFrameworkElement(VisualCreatorDelegate creatingDelegate, VisualWrapper wrapper)
        {
            return hostedVisualCreator.CreateVisualTargetHostedFrameworkElement(creatingDelegate, wrapper);
        }
    }
}
