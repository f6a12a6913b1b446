/*
 * Publishes an array of boolean parameters as a GPIO collection, the reverse of copying GPIO
 * states into parameters. The constructor registers the parameters with the menu context and
 * subscribes to each parameter's ValueUpdated event. Any single change rebuilds the collection
 * from all parameters and passes it to ReplaceDockingPane. The parameter at position i becomes
 * GPIO number i+1, and true maps to On.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class TextFileResolverServerLayout : DiskInfo
    {
        private readonly MenuContextServerLayout menuContext;
        private readonly XmlFileTypeServerLayout<bool>[] parameters;

        public TextFileResolverServerLayout(MenuContextServerLayout context, XmlFileTypeServerLayout<bool>[] parameters) : base(parameters.Length)
        {
            menuContext = context;
            this.parameters = parameters;
            menuContext.NavigateTeltanex(parameters.Cast<GroupEventArgsServerLayout>().ToArray());
            foreach (var parameter in this.parameters)
            {
                // Every parameter shares one handler, so changing any of them sends the complete
                // state, not just the value that changed.
                parameter.ValueUpdated += OnValueUpdated;
            }
        }

        public MenuContextServerLayout SelectCondition
        {
            get { return menuContext; }
        }

        public override int Index
        {
            get { return SelectCondition.Quote.Index; }
        }

        private void OnValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ReplaceDockingPane(BuildGpioCollection());
        }

        private GpioCollection BuildGpioCollection()
        {
            // Select(ToGpio) uses the indexed overload, so LINQ passes each state's position. For
            // example, a true value at parameters[2] becomes Gpio(3, On).
            return new GpioCollection(parameters.Select(ToState)
                .Select(ToGpio)
                .ToList());
        }

        private static Gpio.State ToState(XmlFileTypeServerLayout<bool> parameter)
        {
            if (!parameter.FormattedValue)
            {
                return Gpio.State.Off;
            }
            return Gpio.State.On;
        }

        private static Gpio ToGpio(Gpio.State state, int index)
        {
            // Adding 1 gives GPIO numbers starting at 1, matching the numbering expected when GPIO
            // numbers are mapped back to parameter indexes.
            return new Gpio(index + 1, state);
        }
    }
}
