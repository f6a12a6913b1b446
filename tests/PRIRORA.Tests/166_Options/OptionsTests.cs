using System.Linq;
using System.Reflection;
using Xunit;

namespace PRIRORA.Tests.Options
{
    public class OptionsTests
    {
        [Fact]
        public void ExactlyTheLiveFamilyIsSelected()
        {
            var families = typeof(global::Options.Options)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.Name.StartsWith("Is") && p.Name.EndsWith("Family"))
                .Where(p => (bool)p.GetValue(null))
                .Select(p => p.Name)
                .ToArray();

            Assert.Equal(new[] { "IsLiveFamily" }, families);
            Assert.True(global::Options.Options.UsesLiveDsp);
            Assert.False(global::Options.Options.UsesBroadcastDsp);
        }
    }
}
