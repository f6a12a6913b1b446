/*
 * Rebuilds the lists of available cards, grouped cards and port pairs from the current model, then
 * renumbers every bulk IO port on the available cards. The constructor only subscribes to changes
 * of the current model, so a caller must invoke FinishInit once to get the first build. Both paths
 * run the same two steps in the same order. The lists are replaced before numbering because
 * numbering reads AvailableCards. Derived classes decide which cards exist and which numbering
 * scheme applies.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.SystemCapabilities;

#endregion

namespace PRIRORA.ViewModel.IO
{
  public abstract class BulkIoConfigurationViewModel : ContainerViewModel
  {
    private BindingList<MadiPortRangeViewModel> availableCards;
    private BindingList<GroupedMadiBufferCardViewModel> availableGroupedCards;
    private BindingList<PortPairViewModel> availablePortPairs;

    // Panel specific classifications for Bulk IO configurations
    // To be used to identify different cfg exchange panels if there happens to be multiple
    // panels designed to convert/display multiple IO configurations
    public abstract string Classification { get; }

    protected BulkIoConfigurationViewModel()
    {
      // Each later change of the current model reruns the full rebuild and renumbering.
      ModelViewModel.Instance.CurrentChanged += RegisterAndAddCommand;
    }

    public BindingList<MadiPortRangeViewModel> AvailableCards
    {
      get { return availableCards; }

      private set
      {
        availableCards = value;
        OnPropertyChanged("AvailableCards");
      }
    }

    public BindingList<GroupedMadiBufferCardViewModel> AvailableGroupedCards
    {
      get { return availableGroupedCards; }

      private set
      {
        availableGroupedCards = value;
        OnPropertyChanged("AvailableGroupedCards");
      }
    }

    public BindingList<PortPairViewModel> AvailablePortPairs
    {
      get { return availablePortPairs; }

      private set
      {
        availablePortPairs = value;
        OnPropertyChanged("AvailablePortPairs");
      }
    }

    protected void FinishInit()
    {
      IncreaseReferenceAndAddCommand();
      ChangeNodeAndAddCommand();
    }

    private void RegisterAndAddCommand(object sender, EventArgs e)
    {
      IncreaseReferenceAndAddCommand();
      ChangeNodeAndAddCommand();
    }

    protected abstract IEnumerable<MadiPortRangeViewModel> GetAvailableCards(Model model);

    /// <summary>
    /// An empty sequence here leaves AvailableGroupedCards as an empty list.
    /// </summary>
    protected virtual IEnumerable<GroupedMadiBufferCardViewModel> GetAvailableGroupedCards(Model model)
    {
      return Enumerable.Empty<GroupedMadiBufferCardViewModel>();
    }

    protected abstract bool IsNumberingPortsContiguously(Model model);

    protected abstract bool IsGroupingCards(Model model);

    private void IncreaseReferenceAndAddCommand()
    {
      // Find all available cards, and build the port pairs from the IO
      Model model = ModelViewModel.Instance.Current;

      // Materialised once so the card list and the port pairs below come from a single
      // enumeration.
      MadiPortRangeViewModel[] cards = GetAvailableCards(model)
         .ToArray();
      // The private setters replace whole lists and raise PropertyChanged, so bound views pick up
      // the new instances.
      AvailableCards = new BindingList<MadiPortRangeViewModel>(cards);

      GroupedMadiBufferCardViewModel[] groupedCards = GetAvailableGroupedCards(model)
         .ToArray();
      AvailableGroupedCards = new BindingList<GroupedMadiBufferCardViewModel>(groupedCards);

      // Pairs come only from the plain cards, in card order; grouped cards add none.
      PortPairViewModel[] pairs = cards
         .SelectMany(card => card.PortPairs)
         .ToArray();
      AvailablePortPairs = new BindingList<PortPairViewModel>(pairs);
    }

    private void ChangeNodeAndAddCommand()
    {
      Model model = ModelViewModel.Instance.Current;

      // Contiguous numbering is checked first and wins if a model also reports grouping; with
      // neither flag, each card is numbered on its own.
      if (IsNumberingPortsContiguously(model))
      {
        TestDialogAndAddCommand();
        return;
      }

      if (IsGroupingCards(model))
      {
        ReduceCommandAndAddCommand();
        return;
      }

      ResolveDriveAndAddCommand();
    }

    private void TestDialogAndAddCommand()
    {
      // The index runs across all cards, so two cards of 64 ports get 1 to 128.
      var ports = 
        AvailableCards
          .SelectMany(card => card.BulkIOPorts)
          .Select((port, index) => new { port, index });
      foreach (var port in ports)
      {
        port.port.PortNumber = (short) (port.index + 1);
      }
    }

    private void ResolveDriveAndAddCommand()
    {
      // The index is taken inside each card, so numbering restarts: two 64-port cards both get 1
      // to 64.
      foreach (var port in AvailableCards.SelectMany(card => card.BulkIOPorts.Select((cardPort, index) => new { port = cardPort, index })))
      {
        port.port.PortNumber = (short) (port.index + 1);
      }
    }

    private void ReduceCommandAndAddCommand()
    {
      // The first two cards aren't grouped, so number ports separately
      foreach (var port in AvailableCards
         .Take(2)
         .SelectMany(card => card.BulkIOPorts.Select((cardPort, index) => new { port = cardPort, index })))
      {
        // The index restarts for each of the first two cards, as in per-card numbering.
        port.port.PortNumber = (short) (port.index + 1);
      }

      // The following cards are grouped in pairs
      foreach (var port in AvailableCards
         .Skip(2)
         .Select((card, cardIndex) => new { card, pair = cardIndex / 2 })
         .GroupBy(entry => entry.pair)
         .SelectMany(group => group
            .SelectMany(entry => entry.card.BulkIOPorts)
            .Select((cardPort, index) => new { port = cardPort, index })))
      {
        // cardIndex counts from the third card, so the third and fourth cards form pair 0 and two
        // 64-port cards there get 1 to 128. An odd last card is numbered alone.
        port.port.PortNumber = (short) (port.index + 1);
      }
   }
  }
}
