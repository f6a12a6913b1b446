using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// A group of MADI buffer cards that the grouping models show as one card (MadiBufferCardViewModel.AllGrouped:
    /// group 1 holds cards 1 and 2, group 2 cards 3 and 4); its children are the group's cards.
    /// </summary>
    public sealed class GroupedMadiBufferCardViewModel : ContainerViewModel
    {
        public GroupedMadiBufferCardViewModel(int number, IEnumerable<MadiBufferCardViewModel> cards)
        {
            Number = number;
            Cards = cards.ToArray();
            AddChildren(Cards.Cast<UIFramework.ViewModel>().ToArray());
        }

        public int Number { get; }

        public MadiBufferCardViewModel[] Cards { get; }
    }
}
