using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
  /// <summary>
  /// One row of the diagnostic table, pairing a domain with the destination behind it.
  /// </summary>
  internal class DomainDestRow
  {
    private readonly Component domain;
    private readonly IDanteAudioDest audioDest;

    public DomainDestRow(Component domain, IDanteAudioDest audioDest)
    {
      this.domain = domain;
      this.audioDest = audioDest;
    }

    /// <summary>
    /// Every column casts the stored objects, so Domain must be an SolraLor Domain and the channel
    /// must be a facade RxChannel. A row of any other kind fails when its cell is printed. The
    /// domain name column looks up by address in the given manager.
    /// </summary>
    public static Tabulator<DomainDestRow> CreateTabulator(DomainsManager domains)
    {
      return new Tabulator<DomainDestRow>(new ColumnDefinition<DomainDestRow>[]
      {
        new ColumnDefinition<DomainDestRow>("domain name",
          row => domains.Lookup(((Domain) row.Domain).Address)),
        new ColumnDefinition<DomainDestRow>("address",
          row => ((Domain) row.Domain).Address),
        ColumnDefinition<DomainDestRow>.Build<RxChannel>("device",
          row => row.AudioDest.RxChannel,
          channel => channel.HostDevice,
          null),
        ColumnDefinition<DomainDestRow>.Build<RxChannel>("rx idx",
          row => row.AudioDest.RxChannel,
          channel => ((SolteRen.Routing.Channel) channel).Index,
          null),
        ColumnDefinition<DomainDestRow>.Build<RxChannel>("chan name",
          row => row.AudioDest.RxChannel,
          channel => ((SolteRen.Routing.Channel) channel).Name,
          null),
        ColumnDefinition<DomainDestRow>.Build<RxChannel>("sub",
          row => row.AudioDest.RxChannel,
          channel => ((SolteRen.Routing.RxChannel) channel).SubscriptionName,
          null)
      });
    }

    public Component Domain => this.domain;
    public IDanteAudioDest AudioDest => this.audioDest;
  }
}
