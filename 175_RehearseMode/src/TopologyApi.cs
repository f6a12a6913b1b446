/*
 * The constructor maps the record paths of every regularity onto rehearsal slots in a single pass.
 * It walks one shared enumerator over SelectionOptionsServerLayout.GenerateDockingPane, and each
 * send/return component pair found under a path consumes the next slot through ExitActivator. A
 * path is turned into a Slot domain through its sub-host address, and OptionsHelperServerLayout
 * pairs that slot's record send and return components by position. Each mapped path is remembered
 * so that QuoteReference can answer membership queries afterwards. If every regularity succeeds,
 * the unused slots are cleared with nulls; if slots run out, the pass stops and the remaining
 * slots are left untouched.
 */
namespace RehearseMode {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.Severity;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;

  //
  // Assigns the record paths of each regularity to the available
  // rehearsal slots.
  //
  sealed class PartitionListServerLayout: IDisposable {
    //
    // Constructor.
    //
    public PartitionListServerLayout(
      EditorTableServerLayout editorTable
    ) {
      this.editorTable = editorTable;
      // A single enumerator is shared across all regularities, so slots are handed out in sequence
      // and never reused.
      slots = SelectionOptionsServerLayout.GenerateDockingPane.GetEnumerator();
      bool failed = false;
      foreach(var regularity in editorTable.RehearsalPathsSpecifier.UncheckMethod) {
        // The break stops at the first regularity that runs out of slots, so later regularities
        // are not configured at all.
        if(!ConfigurePathsOfRegularity(regularity)) {
          failed = true;
          break;
        }
      }
      if(!failed) {
        // Only after a full success is each leftover slot given null, null; after a failure those
        // slots keep whatever they already held.
        while(slots.MoveNext()) {
          slots.Current.ExitActivator(null, null);
        }
      }
      // With the enumerator released, the assignment methods can only run during construction.
      slots = null;
    }

    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // This part deals with the paths of a regularity.
    //
    bool ConfigurePathsOfRegularity(AssignerRegularity regularity) {
      EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
        TraceEventType.Start, 0,
        "ConfigurePathsOfRegularity {0}.",
        regularity
      );
      try {
        SubHost subHost = editorTable.RehearsalPathsSpecifier.DisconnectAspect(regularity);
        if(subHost == null) {
          // The exception passes through the finally block and out of the constructor.
          throw new ArgumentException("No sub-host", "regularity");
        }
        var address = subHost.Address;
        // All short-circuits, so the first path that returns false stops the remaining paths of
        // this regularity.
        return
          editorTable.RehearsalPathsSpecifier.QuoteReference(regularity).Select(
            regular => new ClientInvokerServerLayout {
              Regularity = regularity,
              Regular    = regular,
              Location   = editorTable.AssignerFunctionLocation
            }
          ).All(
            renderableAssigner => AssignPathComponentsToRehearsalSlots(address, renderableAssigner)
          );
      }
      finally {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          TraceEventType.Stop, 0,
          "ConfigurePathsOfRegularity {0}.",
          regularity
        );
      }
    }


    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // This part deals with the IOs of a path.
    //
    bool AssignPathComponentsToRehearsalSlots(Address address, ClientInvokerServerLayout invoker) {
      // Each path's domain sits under the sub-host address, with the path number cast to ushort as
      // the nested index and 0 as the second argument.
      var nested = address.CreateNested(
        (ushort)invoker.Regular,
        0
      );
      var slot = EmulatorHelperServerLayout.UncheckMethod.GetDomain(nested) as Slot;
      if(slot==null) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          TraceEventType.Verbose, 0,
          "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.",
          invoker
        );
        // A path with no Slot domain is skipped without being recorded, and it does not count as a
        // failure.
        return true;
      }
      EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
        TraceEventType.Verbose, 0,
        "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".",
        invoker, slot
      );
      // The path is recorded before its pairs are checked, so a slot that has no record IOs still
      // counts as present.
      AddRecord(invoker);
      var pairs = OptionsHelperServerLayout.UncheckMethod(slot);
      if(pairs==null) {
        return true;
      }
      foreach(var pair in pairs) {
        // Each pair takes one slot; with three pairs and two slots left, the first two are
        // assigned and false is returned, leaving those two assignments in place.
        if(!slots.MoveNext()) {
          EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
            TraceEventType.Information, 0,
            "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.",
            invoker
          );
          return false;
        }
        slots.Current.ExitActivator(invoker, pair);
      }
      return true;
    }


    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // This part accepts queries on the status of the store
    // or the presence of an item that has been queried in it.
    //

    //
    // Add a record to those remembered by this object.
    //
    void AddRecord(ClientInvokerServerLayout record) {
      // A duplicate is detected with the HashSet's equality for ClientInvokerServerLayout, and
      // adding the same path twice throws out of the constructor.
      if(records.Contains(record)) {
        throw new System.InvalidOperationException(
          string.Format(
            "{0} has already been added",
            record
          )
        );
      }
      records.Add(record);
    }


    //
    // Determine whether a record matching the one we're given has
    // already been added.
    //
    public bool QuoteReference(ClientInvokerServerLayout invoker) {
      // The match uses Regularity and Regular only, ignores Location, and scans the records one by
      // one.
      return records.Any(
        record => (
          record.Regularity == invoker.Regularity &&
          record.Regular == invoker.Regular
        )
      );
    }



    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // This part deals with the storage used by this thing.
    //
    #region IDisposable Members
    public void Dispose()
    {
      Dispose(true);
    }

    void Dispose(bool disposing)
    {
      if(disposing) {
        // Only the records are cleared; the instance can still be queried afterwards and will then
        // match nothing.
        records.Clear();
      }
    }
    #endregion

    readonly EditorTableServerLayout editorTable;
    readonly System.Collections.Generic.IEnumerator<SelectionOptionsServerLayout>
      slots;
    readonly System.Collections.Generic.HashSet<ClientInvokerServerLayout>
      records = new System.Collections.Generic.HashSet<ClientInvokerServerLayout>();
  }


  //
  // Finds the record send and return IOs of a path and pairs up
  // their components.
  //
  static class OptionsHelperServerLayout {
    /// <summary>
    /// The tags are matched with ordinal, case-sensitive Contains, so a child named "RecordSend1"
    /// counts as both record and send.
    /// </summary>
    const string RecordTag = "Record";
    const string SendTag = "Send";
    const string ReturnTag = "Return";

    //
    // Return the pairs of send and return components of a path,
    // or null if there are none.
    //
    public static ClientFactoryServerLayout[] UncheckMethod(this Slot slot)
    {
      Io sendIo, returnIo;
      // Null is returned both when the IOs are missing and when either IO has no components, so
      // callers treat every such case the same way.
      if(!GetPathSendAndReturnIO(slot, out sendIo, out returnIo)) {
        return null;
      }
      return MakeComponentPairs(sendIo, returnIo);
    }


    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // Get sub-domains of the given domain.
    //
    static Domain[] GetChildDomains(this Domain domain)
    {
      // Lists the direct sub-domains at the domain's address, with both extra arguments fixed at
      // 0.
      return EmulatorHelperServerLayout.UncheckMethod.GetSubDomains(
        domain.Address, 0, 0
      );
    }


    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // GetPathSendAndReturnIO acquires the record send and record return
    // IO objects of a path by matching on the IO names.
    //
    static bool GetPathSendAndReturnIO(
      Slot slot,
      out Io sendIo,
      out Io returnIo
    ) {
      EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
        TraceEventType.Verbose, 0,
        "GetPathSendAndReturnIO(\"{0}\").",
        slot
      );
      sendIo = returnIo = null;
      var recordDomains = slot.GetChildDomains().Where(
        domain => domain.Name.Contains(RecordTag)
      ).ToArray();
      if(recordDomains.Length == 0) {
        return false;
      }
      // Only the first Record child whose name contains Send is tried; if that child is not an Io,
      // the cast gives null and no later child is considered.
      sendIo = recordDomains.FirstOrDefault(
        domain => domain.Name.Contains(SendTag)
      ) as Io;
      if(sendIo == null) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          TraceEventType.Verbose, 0,
          "GetPathSendAndReturnIO(\"{0}\") path has no record send.",
          slot
        );
        return false;
      }
      // Return is chosen the same way as Send, and a child whose name contains both tags could be
      // picked for both.
      returnIo = recordDomains.FirstOrDefault(
        domain => domain.Name.Contains(ReturnTag)
      ) as Io;
      if(returnIo == null) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          TraceEventType.Verbose, 0,
          "GetPathSendAndReturnIO(\"{0}\") path has no record return.",
          slot
        );
        return false;
      }
      return true;
    }


    // --- --- --- --- --- --- --- --- --- --- --- --- ---
    //
    // Pair up the components of the send and return IO objects.
    //
    static ClientFactoryServerLayout[] MakeComponentPairs(
      Io sendIo,
      Io returnIo
    ) {
      var sends = sendIo.GetChildDomains(
      ).Select(
        domain => domain.Address
      ).ToArray();
      if(sends.Length == 0) {
        return null;
      }
      var returns = returnIo.GetChildDomains().Select(
        domain => domain.Address
      ).ToArray();
      if(returns.Length == 0) {
        return null;
      }
      // Empty sides return null, but unequal non-empty counts throw: two sends against three
      // returns raises the exception, while two against two passes.
      if(sends.Length!=returns.Length) {
        throw new System.InvalidOperationException(
          string.Format(
            "Mismatched component counts: {0} in send whereas {1} in return.",
            sends.Length, returns.Length
          )
        );
      }
      // Pairs are made by position, so sends[0] goes with returns[0], with the send address as
      // Output and the return address as Input.
      return sends.Zip(
        returns, (output, input) => new ClientFactoryServerLayout {Output=output, Input=input}
      ).ToArray();
    }
  }
}
