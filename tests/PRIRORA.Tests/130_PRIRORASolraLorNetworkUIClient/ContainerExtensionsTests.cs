using System.Collections.Generic;
using PRIRORA.SolraLor.NetworkUIClient;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SolraLor.NetworkUIClient
{
    public class ContainerExtensionsTests
    {
        [Fact]
        public void AComponentIsBuiltAtOnceFromWhatIsRegisteredBeforeIt()
        {
            var container = new Container()
                .Register(new List<string> { "tag" })
                .RegisterComponent(c => new Queue<string>(c.Get<List<string>>()));

            Assert.Equal("tag", container.Get<Queue<string>>().Peek());
        }
    }
}
