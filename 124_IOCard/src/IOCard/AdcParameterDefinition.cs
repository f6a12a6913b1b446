/*
 * Builds one memory word per ADC parameter. A fixed table pairs each parameter with its command
 * code, and CreateParameterWords passes each pair to CardDriver.CheckCommandAndPublishLine, keyed
 * by parameter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    internal struct AdcParameterDefinition
    {
        readonly AdcCommand command;
        readonly ParameterId parameter;
        /// <summary>
        /// Forwarded unchanged as the third driver argument; every entry in the table sets it to
        /// false.
        /// </summary>
        readonly bool flag;

        AdcParameterDefinition(
            AdcCommand command,
            ParameterId parameter,
            bool flag)
        {
            this.command = command;
            this.parameter = parameter;
            this.flag = flag;
        }

        /// <summary>
        /// ToDictionary throws ArgumentException on a repeated ParameterId, so each parameter may
        /// appear only once here.
        /// </summary>
        static readonly AdcParameterDefinition[] definitions = new[]
        {
            new AdcParameterDefinition(AdcCommand.PhantomPower, ParameterId.PhantomPower, false),
            new AdcParameterDefinition(AdcCommand.Attention, ParameterId.Attention, false),
            new AdcParameterDefinition(AdcCommand.Pad, ParameterId.Pad, false),
            new AdcParameterDefinition(AdcCommand.HpfIn, ParameterId.HpfIn, false),
            new AdcParameterDefinition(AdcCommand.Limiter, ParameterId.Limiter, false)
        };

        public AdcCommand Command => command;
        public ParameterId Parameter => parameter;
        public bool Flag => flag;

        /// <summary>
        /// Driver calls run in table order. Each uses the parameter's ToString name as its line
        /// name and passes false as the last argument.
        /// </summary>
        public static Dictionary<ParameterId, WordInMemory> CreateParameterWords(CardDriver driver) =>
            definitions.ToDictionary(i => i.Parameter,
                i => driver.CheckCommandAndPublishLine(i.Parameter.ToString(), i.Command,
                    i.Flag, false));
    }
}
