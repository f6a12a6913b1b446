/*
 * Builds a device I/O collection for the sub host through a GPI builder, then takes only the first
 * input and the first output DeviceIO from it. For each one found, it lays a one-bit-per-parameter
 * memory word over the memory context and hands that word's boolean parameters to a router card
 * GPIO object. Six parameters are used for the input and five for the output. Call
 * RegisterRoutableIO after construction to publish those GPIO objects to the environment's
 * GpiIoRegistry. Each word and GPIO object is left null when its side of the collection is empty.
 */
using System.Linq;
using RouterCard;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard
{
    /// <summary>
    /// GpiIODriver, created during creation of a Router Card, handles
    /// the setup of a routable source and dest.
    /// </summary>
    public sealed class GpiIODriver
    {
        private readonly RouterCardGpioInput gpiSource;
        private readonly RouterCardGpioOutput gpiDest;

        /// <summary>
        /// Passed as the default bit state to both memory words.
        /// </summary>
        public const bool DefaultGpiState = false;
        private readonly DeviceIOCollection deviceIOCollection;

        public DeviceIOCollection DeviceIOCollection
        {
            get
            {
                return deviceIOCollection;
            }
        }

        /// <summary>
        /// Stays null when the collection has no input DeviceIO.
        /// </summary>
        private readonly WordInMemory inputsWord;
        internal WordInMemory InputsWord
        {
            get
            {
                return inputsWord;
            }
        }

        /// <summary>
        /// Stays null when the collection has no output DeviceIO.
        /// </summary>
        private readonly WordInMemory outputsWord;
        internal WordInMemory OutputsWord
        {
            get
            {
                return outputsWord;
            }
        }

        internal GpiIODriver(BlockOfMemory.IContext memoryContext, SubHost subHost, IEnvironment environment)
        {
            PriroraAssert.Assert(memoryContext != null, "memoryContext != null");
            PriroraAssert.Assert(subHost != null, "subHost != null");
            PriroraAssert.Assert(environment != null, "environment != null");

            this.deviceIOCollection = new DeviceIOCollection(subHost, new GpiDeviceIOBuilder(environment));
            // Any inputs after the first get no memory word and are never registered.
            var inputDeviceIO =
                DeviceIOCollection.Inputs.FirstOrDefault();
            if (inputDeviceIO != null)
            {
                // The count of 6 must match the Take(6) below, or the GPIO source receives fewer
                // parameters than the word holds.
                inputsWord = new OneBitPerParameterWord(memoryContext,
                    6u, "Input", DefaultGpiState, true);
                // Every parameter must really be a DeviceParameter<bool>; otherwise the cast
                // throws InvalidCastException when ToArray runs.
                var inputs =
                    from input in InputsWord.DeviceParameters.Take(6)
                    select (DeviceParameter<bool>)input;
                this.gpiSource = new RouterCardGpioInput(inputDeviceIO, inputs.ToArray());
            }

            var outputDeviceIO = DeviceIOCollection.Outputs.FirstOrDefault();
            if (outputDeviceIO != null)
            {
                // The count of 5 pairs with Take(5) below, just as the input word pairs with
                // Take(6).
                outputsWord = new OneBitPerParameterWord(memoryContext,
                    5u, "Output", DefaultGpiState, false);
                var outputs =
                    from output in OutputsWord.DeviceParameters.Take(5)
                    select (DeviceParameter<bool>)output;
                this.gpiDest = new RouterCardGpioOutput(outputDeviceIO, outputs.ToArray());
            }
        }

        public void RegisterRoutableIO(IEnvironment environment)
        {
            PriroraAssert.Assert(environment != null, "environment != null");
            var ioRegistry = environment.Services.Get<GpiIoRegistry>();
            // If the collection had no input or no output, gpiSource or gpiDest is still null here
            // and that side is not registered.
            if (gpiSource != null)
            {
                // NetIO must be a Domain, because its domain is the key the source is registered
                // under; any other type throws InvalidCastException.
                ioRegistry.Sources.Register(gpiSource, (Domain)gpiSource.NavigateFunction.NetIO);
            }
            if (gpiDest != null)
            {
                ioRegistry.Dests.Register(gpiDest, (Domain)gpiDest.NavigateFunction.NetIO);
            }
        }
    }
}
