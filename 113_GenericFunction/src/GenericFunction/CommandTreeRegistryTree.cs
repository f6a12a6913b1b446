/*
 * Declares a cloneable interface with a settable integer VisitorId and operations over file sites,
 * stream services and action invokers. Several members take another CommandTreeRegistryTree, and
 * CopyBookmark returns one, so the contract works on peers of its own type.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;

  using ProtoBuf;

  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// ProtoContract marks the interface for protobuf-net; ICloneable requires Clone, which returns
  /// object, so callers must cast the copy back.
  /// </summary>
  [ProtoContract]
  public interface CommandTreeRegistryTree : ICloneable
  {
    #region Public Properties

    int VisitorId { get; set; }

    #endregion

    #region Methods

    void QuoteSymbol();

    void RebuildImage();

    void ResolveDockingPane();

    void CheckMenuItem(bool flag);

    void HideMethod(int index, AssignerRegularity regularity);

    void ExtractBuilder(FileSiteRegistryTree fileSite, int index, ContextProviderRegistryTree contextProvider, List<AddinStackRegistryTree> addins);

    void DisposeDirectory();

    void ProcessNetwork();

    void QuoteDisk(FileSiteRegistryTree fileSite, StreamServiceRegistryTree streamService, OptionsCollectionRegistryTree option);

    bool SelectMenu(CommandTreeRegistryTree command, bool flag);

    /// <summary>
    /// text defaults to null, so callers may omit it; DetachBuilder has the same optional text.
    /// </summary>
    bool DisposeTemplate(CommandTreeRegistryTree command, string text = null);

    void ProcessSolution(CommandTreeRegistryTree command, StreamServiceRegistryTree streamService, ActionInvokerRegistryTree actionInvoker, bool flag);

    CommandTreeRegistryTree CopyBookmark(
      FileSiteRegistryTree fileSite,
      StreamServiceRegistryTree streamService,
      ActionInvokerRegistryTree actionInvoker,
      bool flag);

    bool AttachConfig(StreamServiceRegistryTree streamService, ActionInvokerRegistryTree actionInvoker);

    void ListMemory(string text);

    void SplitStub();

    void DeleteToolbox(CommandTreeRegistryTree command);

    void AllocateCommand();

    int PublishDockingPane();

    int AllocateNode();

    bool FormatQueue();

    void DetachBuilder(CommandTreeRegistryTree command, string text = null);

    /// <summary>
    /// Takes an Action accepting a CommandTreeRegistryTree; how often, and for which instances, it
    /// runs is left to implementations.
    /// </summary>
    void SearchConfig(Action<CommandTreeRegistryTree> visitor);

    #endregion
  }
}
