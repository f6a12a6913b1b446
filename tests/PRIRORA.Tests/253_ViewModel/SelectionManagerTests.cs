using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's managed strip selection on the selection interfaces: configuring a manager hands it to
    /// every strip of every bank, so a strip's selection goes through it (the selection itself reads
    /// WPF's keyboard modifiers and is not run here).
    /// </summary>
    public class SelectionManagerTests
    {
        private sealed class Strip : ISelectionStrip
        {
            public ISelectionManager SelectionManager { get; set; }
            public LedSwitchAssignerControlViewModel SelectSwitch { get; } = new LedSwitchAssignerControlViewModel();
            public bool HasTouches => false;
        }

        private sealed class Bank : ISelectionBank
        {
            public readonly List<Strip> List = new List<Strip> { new Strip(), new Strip() };
            public IEnumerable<ISelectionStrip> Strips => List;
        }

        private sealed class Manager : ISelectionManager
        {
            public readonly List<Bank> List = new List<Bank> { new Bank(), new Bank() };
            public IEnumerable<ISelectionBank> Banks => List;
            public ISelectionStrip LastSelectedStrip { get; set; }
        }

        [Fact]
        public void ConfiguringAManagerHandsItToTheStripsOfEveryBank()
        {
            var manager = new Manager();

            manager.ConfigureManagedStrips();

            Assert.All(manager.List.SelectMany(b => b.List), strip => Assert.Same(manager, strip.SelectionManager));
        }
    }
}
