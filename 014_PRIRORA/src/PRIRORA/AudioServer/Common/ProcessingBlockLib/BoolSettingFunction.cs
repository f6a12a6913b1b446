/*
 * Turns a boolean generic function's hardware update into a SettingChanged event, so subscribers
 * are told each time the base would update hardware; no hardware is touched here.
 */
using System;
using System.Threading;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Extentds <see cref="BoolGenericFunction"/> to provide an event which can be broadcast to indirect clients
    /// </summary>
    public abstract class BoolSettingFunction : IntercancellingBoolGenericFunction
    {
        private EventHandler settingChanged;

        protected BoolSettingFunction(BoolValueEventArgs initValue, IntercancelSet intercancelSet = null) : base(intercancelSet, initValue)
        {
        }

        public event EventHandler SettingChanged
        {
            add
            {
                EventHandler handler = settingChanged;
                EventHandler comparand;
                // Lock-free subscribe: combine into a snapshot and swap it in only if the field
                // still holds that snapshot, otherwise retry with the newer value, so concurrent
                // subscribers never lose each other.
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref settingChanged, value2, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = settingChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref settingChanged, value2, comparand);
                } while (handler != comparand);
            }
        }

        private void RaiseSettingChanged()
        {
            // The field is read once, so a handler removed on another thread after this read may
            // still run one more time.
            settingChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void UpdateHardware()
        {
            RaiseSettingChanged();
        }
    }
}
