using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {

  /// <summary>
  /// One row of the sources table: an I/O Net component paired with the Dante audio source found at
  /// its address.
  /// </summary>
  internal class ToolbarDictionarySymbolSite {
    
    readonly Component component;
    /// <summary>
    /// May be null when no source is registered at the address; ShowSources drops such rows before
    /// tabulating.
    /// </summary>
    readonly IDanteAudioSource source;

    public ToolbarDictionarySymbolSite(Component component, IDanteAudioSource source) {
      this.component = component;
      this.source = source;
    }

    /// <summary>
    /// Builds the table for the ROUTables sources listing. Every column casts RebuildPath to Domain
    /// and the channel to the Solteren types, so a row whose component is not a Domain or whose
    /// TxChannel is not a facade TxChannel throws while tabulating.
    /// </summary>
    public static Tabulator<ToolbarDictionarySymbolSite> ChangeMemory(DomainsManager domainsManager) => new(
        new ColumnDefinition<ToolbarDictionarySymbolSite>("domain name", dom => domainsManager.Lookup(((Domain)dom.RebuildPath).Address)),
        new ColumnDefinition<ToolbarDictionarySymbolSite>("address", dom => ((Domain)dom.RebuildPath).Address),
        ColumnDefinition<ToolbarDictionarySymbolSite>.Build("device", dom => dom.DisconnectBitmap.TxChannel, chan => chan.HostDevice),
        ColumnDefinition<ToolbarDictionarySymbolSite>.Build("tx idx", dom => dom.DisconnectBitmap.TxChannel, chan => ((SolteRen.Routing.Channel)chan).Index),
        ColumnDefinition<ToolbarDictionarySymbolSite>.Build("chan name", dom => dom.DisconnectBitmap.TxChannel, chan => ((SolteRen.Routing.Channel)chan).Name),
        ColumnDefinition<ToolbarDictionarySymbolSite>.Build("labels", dom => dom.DisconnectBitmap.TxChannel, chan => ((SolteRen.Routing.TxChannel)chan).Labels.Values.AsString()));

    public Component RebuildPath => component;

    public IDanteAudioSource DisconnectBitmap => source;

  }

}
