using System;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class EffectCategoryFilterTests
    {
        [Fact]
        public void TheMenuOpensByCategoryAndTheRackKeepsTheSlotsOfTheChosenType()
        {
            var root = ChannelModes.Stereo.GetChildContainers();
            var delay = root.OfType<EffectCategoryMenuItemContainer>().First();
            Assert.Equal(EffectCategory.Delay, delay.Category);
            Assert.Equal("Delay", delay.Category.DisplayName());

            var echo = delay.Category.GetChildContainers(0).OfType<EffectCategoryMenuItemContainer>().First();
            Assert.Equal(EffectCategory.EchoDelay, echo.Category);
            Assert.Equal(new[] { EffectsRackType.PingPongDelay, EffectsRackType.ShortSimpleDelay },
                         echo.Category.GetChildContainers(1).OfType<EffectTypeMenuItemContainer>().Select(c => c.Type).ToArray());
            Assert.Empty(EffectCategory.EchoDelay.GetChildContainers(0));

            var rack = new[]
            {
                Tuple.Create(EffectsRackType.ReverbPlate, EffectStatus.Available, 3),
                Tuple.Create(EffectsRackType.BusComp, EffectStatus.NotAvailable, 4),
                Tuple.Create(EffectsRackType.ReverbPlate, EffectStatus.NotAvailable, 7)
            };
            var plates = rack.GetEffectTypeData(EffectsRackType.ReverbPlate).ToList();
            Assert.Equal(new[] { 3, 7 }, plates.Select(p => p.Item2).ToArray());
            Assert.Equal(EffectStatus.NotAvailable, plates[1].Item1);
            Assert.Single(rack.FilterByType(EffectsRackType.BusComp));
        }
    }
}
