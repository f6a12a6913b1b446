/*
 * Copies the current GPIO states into an array of boolean parameters. The constructor registers
 * those parameters with the menu context. The base type is created with one slot per parameter.
 * OrderXmlFile reads the GPIO list and sets each matching parameter to true when its GPIO is On.
 * Index is taken from the context's Quote.
 */
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;
using System.Linq;

namespace RouterCard
{
    internal sealed class BitmapContextServerLayout : CommandToken
    {
        private readonly MenuContextServerLayout menuContext;
        private readonly XmlFileTypeServerLayout<bool>[] parameters;

        public BitmapContextServerLayout(MenuContextServerLayout context, XmlFileTypeServerLayout<bool>[] parameters) : base(parameters.Length)
        {
            menuContext = context;
            this.parameters = parameters;
            menuContext.NavigateTeltanex(parameters.Cast<GroupEventArgsServerLayout>().ToArray());
        }

        public MenuContextServerLayout SelectCondition
        {
            get { return menuContext; }
        }

        public override int Index
        {
            get { return SelectCondition.Quote.Index; }
        }

        protected override void OrderXmlFile()
        {
            foreach (var gpio in States.GpioList.LoadPage())
            {
                // GPIO numbers start at 1, so GPIO 1 maps to parameters[0] and GPIO 4 to
                // parameters[3].
                var index = gpio.Number - 1;
                // A number outside 1..parameters.Length, such as 0 or Length+1, is skipped rather
                // than causing an index exception.
                if (index < 0 || index >= parameters.Length)
                    continue;
                parameters[index].RequestSet(gpio.Status == Gpio.State.On);
            }
        }
    }
}
