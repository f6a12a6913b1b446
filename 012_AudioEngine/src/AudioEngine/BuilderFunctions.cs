/*
 * Declares the small enumerations and the interface that the firmware update code in this
 * namespace relies on. VectorTable names the card to update. Its integer values are cast from a
 * received int list and sent back out in the start-update message, so the order of its members
 * matters. FormEventArgs supplies the indexes used to read that int list.
 */
namespace AudioEngine
{
   using PRIRORA.RalneRen.FineVersion;

   using Helpers;

   using PRIRORA.AudioEngineLib;
   using PRIRORA.AudioEngineLib.Connection;
   using PRIRORA.AssignerLib;
   using PRIRORA.Blacklight;
   using PRIRORA.AssignerLib.NameAttributes;
   using PRIRORA.NetworkTypes;
   using PRIRORA.NetworkUtils;
   using PRIRORA.Options;
   using PRIRORA.TempestUtils;
   using PRIRORA.Utils;

   /// <summary>
   /// Members are numbered from 0 in declaration order. The first ten share names with
   /// FormEventArgs and the first five with VectorTable, but each is a separate type, so values
   /// only carry across through an explicit int cast.
   /// </summary>
   internal enum CommandList
   {
      lockCache,
      lastLog,
      userDataMap,
      parentPath,
      currentTimer,
      pathAvailable,
      userDataHeader,
      previousName,
      managerSet,
      queryCount,
      rootSession,
      firstVersion,
      previousSession,
      nextSyncObject,
      nextValues,
      handlerLength,
      messageInstance,
      lastSession,
      parentCaption,
      activeFont,
      outputEnabled,
      variableCache,
      windowCount,
      filterCollection,
      outputID,
      categoryEnabled,
      windowCollection,
      previousNode,
      colorHandle,
      parentAddress,
      childOutput,
      previousUri,
      generatorSet,
      syncObjectHandle,
      userDataAvailable,
      timerID,
      firstValues,
      sessionDisposed,
      nodeDisposed,
      idMap,
      optionsID,
      parentCancel,
      activeId,
      filterHeader,
      variableCount,
      lockHandle,
      versionMap,
      userDataHandle,
      logID,
      optionsToken,
      valuesInstance,
      valuesCollection,
      nodeInitialized,
      rootReason,
      addressEnabled,
      currentContainer,
      lastWrapper,
      variableMap,
      timerInstance,
      idDisposed,
      keywordsHeader,
      urlInstance,
      logLength,
      generatorPosition,
      variableToken,
      firstNode,
      versionCount,
      fontLength,
      nameLength,
      currentNode,
      syncObjectCollection,
      cancelCache,
      firstReason,
      rootFilter,
      colorID,
      idAvailable,
      optionsPosition,
      cancelSet,
      reasonHandle,
      firstCategory,
      generatorCollection,
      filterSet,
      activeManager,
      uriHandle,
      query,
      rootPath,
      urlAvailable,
      nameHandle,
      timerCache,
      handlerSet,
      values,
      syncObjectDisposed,
      generatorInstance,
      urlInitialized,
      messageHandle,
      pathSet,
      parentUrl
   }

   /// <summary>
   /// The first ten members take 0 to 9 implicitly and rootSession is pinned at 15, so 10 to 14
   /// have no name. BuilderHelper.Input reads only indexes 0 to 3.
   /// </summary>
   internal enum FormEventArgs
   {
      lockCache,
      lastLog,
      userDataMap,
      parentPath,
      currentTimer,
      pathAvailable,
      userDataHeader,
      previousName,
      managerSet,
      queryCount,
      rootSession = 15
   }

   internal interface FunctionLayout
   {
      /// <summary>
      /// Set-only, so implementers must provide a setter and nothing can read the value through
      /// this interface.
      /// </summary>
      bool EditClient { set; }
   }

   /// <summary>
   /// Values run 0 to 4 in declaration order. Reordering them changes both the card number sent to
   /// the DSP and the firmware file chosen for it.
   /// </summary>
   internal enum VectorTable
   {
      lockCache,
      lastLog,
      userDataMap,
      parentPath,
      currentTimer
   }
}
