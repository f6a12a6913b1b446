using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The DSP contracts of the console models, as the shipped DspContracts.cfg gives them (the L500 and the L550).
    /// </summary>
    public class ConsoleDspContractsTests
    {
        static ConsoleDspContractsTests()
        {
            // The contracts file is looked for in the platform's config folder first.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void AModelsContractIsTheFilesAndAModelTheFileLacksHasNone()
        {
            var contract = ConsoleDspContracts.GetDspContract(Model.L500);

            Assert.Equal(512, contract.FixedProcessing.GetNum(DspContract.FixedProcessingType.Adder, SampleRate.Rate48000));
            Assert.Null(ConsoleDspContracts.GetDspContract(Model.L100));
        }

        [Fact]
        public void TheMaxNumbersContractGivesTheLargestPoolAtEveryRateAndNoCost()
        {
            var rateTheFileLacks = Enum.GetValues(typeof(SampleRate)).Cast<SampleRate>()
                .First(rate => rate != SampleRate.Rate48000 && rate != SampleRate.Rate96000);

            var max = ConsoleDspContracts.MaxNumbersDspContract;

            Assert.Equal(1024, max.FixedProcessing.GetNum(DspContract.FixedProcessingType.SampleMeter, rateTheFileLacks));
            Assert.Empty(max.HardwareVariants);
            Assert.True(double.IsNaN(max.Effects.GetCost(EffectsRackType.Reverb, SampleRate.Rate48000)));
        }

        [Fact]
        public void AModelIsCompatibleOnlyWithTheDspHardwareItsContractLists()
        {
            Assert.True(ConsoleDspContracts.ModelIsCompatibleWithDsp(Model.L500, DspHardwareVariant.SingleIntelXeonE51650));
            Assert.False(ConsoleDspContracts.ModelIsCompatibleWithDsp(Model.L500, DspHardwareVariant.DualIntelXeonE52680V2));
            Assert.False(ConsoleDspContracts.ModelIsCompatibleWithDsp(Model.L100, DspHardwareVariant.SingleIntelXeonE51650));
        }

        [Fact]
        public void TheEffectsBudgetIsTheContractsTotalAndNoneForAModelWithoutOne()
        {
            Assert.Equal(20.0, ConsoleDspContracts.GetTotalEffectsResourceCost(Model.L500, SampleRate.Rate48000));
            Assert.Equal(0.0, ConsoleDspContracts.GetTotalEffectsResourceCost(Model.L100, SampleRate.Rate48000));
        }
    }
}
