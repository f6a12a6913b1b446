using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Parameters;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class ParameterValueTests
    {
        private sealed class EnableableSetter : Parameter<bool>.ISetsValue, PRIRORA.SolraLor.Parameters.IHasEnabledState
        {
            private bool isEnabled = true;

            public bool FormattedValue { get; private set; }

            public bool RequestSet(bool value)
            {
                var args = new ParameterValueUpdatedEventArgs<bool>(value, FormattedValue, false);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
                return true;
            }

            public void ReportFromDevice(bool value)
            {
                var args = new ParameterValueUpdatedEventArgs<bool>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public bool IsEnabled
            {
                get { return isEnabled; }
                set
                {
                    isEnabled = value;
                    IsEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public event EventHandler IsEnabledChanged;

            public event EventHandler<ParameterValueUpdatedEventArgs<bool>> ValueUpdated;

            public bool HasValueUpdatedListeners => ValueUpdated != null;
        }

        [Fact]
        public void ValueUpdatedFiresWithTheParameterAsSenderOnARequestAndOnADeviceReport()
        {
            var setter = new EnableableSetter();
            var parameter = new BoolParameter("pad", setter);
            var seen = new List<Tuple<object, bool, bool>>();
            parameter.ValueUpdated += (sender, e) => seen.Add(Tuple.Create(sender, e.Value, e.UpdatingFromNativeValue));

            parameter.RequestSetValue(true);
            setter.ReportFromDevice(false);

            Assert.Equal(new[] { Tuple.Create((object)parameter, true, false), Tuple.Create((object)parameter, false, true) }, seen);
        }

        [Fact]
        public void RemovingTheLastValueUpdatedHandlerLetsGoOfTheSetter()
        {
            var setter = new EnableableSetter();
            var parameter = new BoolParameter("pad", setter);
            EventHandler<ParameterValueUpdatedEventArgs<bool>> handler = (sender, e) => { };

            parameter.ValueUpdated += handler;
            Assert.True(setter.HasValueUpdatedListeners);
            parameter.ValueUpdated -= handler;

            Assert.False(setter.HasValueUpdatedListeners);
        }

        [Fact]
        public void GetValueFailsWhileTheSetterIsDisabledAndIsEnabledChangedTellsWhenItComesBack()
        {
            var setter = new EnableableSetter();
            var parameter = new BoolParameter("auto pad", setter);
            setter.RequestSet(true);
            object enabledSender = null;
            parameter.IsEnabledChanged += (sender, e) => enabledSender = sender;

            setter.IsEnabled = false;
            Assert.False(parameter.GetValue(out bool whileDisabled));
            Assert.False(whileDisabled);

            setter.IsEnabled = true;
            Assert.True(parameter.GetValue(out bool value));
            Assert.True(value);
            Assert.Same(parameter, enabledSender);
        }

        [Fact]
        public void GetValueFailsWithoutAValueSetter()
        {
            Assert.False(new BoolParameter("pad", null).GetValue(out bool _));
        }
    }
}
