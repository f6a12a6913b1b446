/*
 * Keeps a tournament (winner) tree over automated entities, so callers can repeatedly take
 * whichever entity's next automation packet starts at the earliest frame. ConnectPane appends
 * entities to the bottom layer and ReduceAction sizes the layers above it. IncreaseDeployment
 * attaches a mix pass, and RegisterAssistant seeks every play head to a frame and replays all
 * matches. FormatAssistant then hands out the overall winner's packet, advances that winner's play
 * head and replays only its path to the top. One lock object guards all tree state, and the class
 * also registers console diagnostics commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Automation;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class SelectionStream
  {
    /// <summary>
    /// Marks an entity that belongs to no tournament; it is also reported as the index when
    /// FormatAssistant finds no winner.
    /// </summary>
    public const int parentLock = -1;
    private readonly PRIRORA.AudioServer.Automation.AutomationSystem optionsCache;
    private DirectorySite managerCollection;
    /// <summary>
    /// Guards firstPath, timerDisposed and the mix pass assignment; Monitor locks are re-entrant,
    /// so private helpers can lock again while a public caller already holds the lock.
    /// </summary>
    private readonly object rootCategory = new object();
    /// <summary>
    /// With the switch at Warning, the Information start and finish traces in RebuildPartition are
    /// filtered out unless the switch level is raised.
    /// </summary>
    private static readonly SeverityTraceSource activeSession = new SeverityTraceSource("Tournament", System.Diagnostics.SourceLevels.Warning);
    /// <summary>
    /// Start frame given to the default packets that CloseProject builds; any element whose play
    /// head is such a packet beats an element whose next packet starts at a later frame.
    /// </summary>
    public const int valuesPosition = -1073741824;

    /// <summary>
    /// Bottom layer with one slot per added entity, indexed by TournamentIndex; discarded elements
    /// keep their slot, so the indexes of the other elements never shift until UnregisterXmlFile
    /// clears the list.
    /// </summary>
    private readonly List<NetworkInfo> firstPath;

    /// <summary>
    /// All tree layers from bottom to top; each slot above layer 0 holds the winner of the two
    /// slots below it, and slot 0 of the last layer is the overall winner.
    /// </summary>
    private readonly List<List<NetworkInfo>> timerDisposed;

    public SelectionStream(PRIRORA.AudioServer.Automation.AutomationSystem activeSession, CmdLevel parentLock)
    {
      this.optionsCache = activeSession;
      this.firstPath = new List<NetworkInfo>();
      // Layer 0 is the firstPath list object itself, so elements appended to firstPath are
      // immediately the bottom layer of the tree.
      this.timerDisposed = new List<List<NetworkInfo>> { this.firstPath };
      ChangeBuilder(parentLock);
    }

    /// <summary>
    /// Written only under the lock, but the diagnostics handlers read it without taking the lock.
    /// </summary>
    internal DirectorySite CurrentMixPass
    {
      get { return this.managerCollection; }
      private set { this.managerCollection = value; }
    }

    public int UncheckAssembly
    {
      get
      {
        lock (this.rootCategory)
        {
          // Index of the last element, or -1 when the tournament is empty.
          return this.firstPath.Count - 1;
        }
      }
    }

    public int IncreaseSolution
    {
      get
      {
        lock (this.rootCategory)
        {
          return this.firstPath.Count;
        }
      }
    }

    /// <summary>
    /// Appends entities with consecutive indexes after the current end, skipping any whose
    /// TournamentIndex is already set and reporting the number skipped through the out parameter.
    /// Example: with 10 existing elements and entities A, B (index 3), C, A gets 10, B is skipped,
    /// C gets 11, and the out value is 1.
    /// </summary>
    public void ConnectPane(IList<AutomatedEntity> activeSession, out int parentLock)
    {
      lock (this.rootCategory)
      {
        int startIndex = this.firstPath.Count;
        int count = activeSession.Count;
        NetworkInfo[] elements = new NetworkInfo[count];
        parentLock = 0; // Number of duplicates encountered.
        for (int i = 0; i < activeSession.Count; i++)
        {
          AutomatedEntity entity = activeSession[i];
          // The same entity listed twice is also caught here, because the first occurrence's
          // NetworkInfo constructor has already stamped an index on it.
          if (entity.TournamentIndex == SelectionStream.parentLock)
          {
            int index = i - parentLock; // Index for the element (adjusted to compact array if duplicates were encountered).
            // Subtracting the skips keeps the array packed, so indexes stay consecutive with no
            // gaps.
            elements[index] = new NetworkInfo(startIndex + index, entity);
          }
          else
          {
            parentLock++;
          }
        }

        // If any duplicates were encountered, reduce the size of the array to remove them.
        if (parentLock > 0)
        {
          SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "AddElements found {0} duplicates - resizing array", parentLock);
          // Copies only the packed front of the array; its trailing slots were never filled.
          NetworkInfo[] resized = new NetworkInfo[count - parentLock];
          for (int j = 0; j < resized.Length; j++)
          {
            resized[j] = elements[j];
          }
          elements = resized;
        }

        this.firstPath.AddRange(elements);
        // ReduceAction only sizes the upper layers; the new elements first compete when
        // RebuildPartition runs.
        ReduceAction();
      }
    }

    /// <summary>
    /// Discards by index without removing the slot. The entity's index is reset to -1, so a later
    /// ConnectPane accepts it again as a new element.
    /// </summary>
    public void ProcessDrive(int activeSession)
    {
      lock (this.rootCategory)
      {
        if (activeSession >= 0 && activeSession < this.firstPath.Count)
        {
          this.firstPath[activeSession].DisposeFunction();
        }
        else
        {
          SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DiscardElement called with invalid element index {0}.", activeSession);
        }
      }
    }

    /// <summary>
    /// Update timerDisposed so that it holds as many tournament layers as firstPath.Count elements need.
    /// </summary>
    private void ReduceAction()
    {
      // Example with 5 elements: the layers above have sizes 3, 2 and 1, giving 4 layers in total.
      // With 0 or 1 elements no layer is added, and the top layer is firstPath itself.
      lock (this.rootCategory)
      {
        int elementCount = this.firstPath.Count;

        // Each layer must contain at least ceil(number of entries in the layer below / 2) - unused entries will be 'null' until they are filled.
        int layer = 1;
        int layerSize = elementCount;
        // Seed for slot 0 of any newly created layer. It is tracked upward so that a new top layer
        // starts with a non-null candidate.
        NetworkInfo firstElement = layerSize > 0 ? this.firstPath[0] : null;
        while (layerSize > 1)
        {
          int nextSize = (layerSize + 1) / 2;
          if (layer < this.timerDisposed.Count)
          {
            List<NetworkInfo> existingLayer = this.timerDisposed[layer];
            // Existing layers only grow: padding adds null slots, and nothing here ever shrinks a
            // layer.
            if (existingLayer.Count < nextSize)
            {
              NetworkInfo[] padding = new NetworkInfo[nextSize - existingLayer.Count];
              existingLayer.AddRange(padding);
            }

            firstElement = existingLayer[0];
          }
          else
          {
            List<NetworkInfo> newLayer = new List<NetworkInfo>(nextSize);
            for (int i = 0; i < nextSize; i++)
            {
              // Slots other than 0 stay null until RebuildPartition plays their matches.
              newLayer.Add(i == 0 ? firstElement : null);
            }

            this.timerDisposed.Add(newLayer);
          }

          layerSize = nextSize;
          layer++;
        }
      }
    }

    public void UnregisterXmlFile()
    {
      lock (this.rootCategory)
      {
        this.CurrentMixPass = null;
        foreach (NetworkInfo element in this.firstPath)
        {
          // Discarded entities already had their index reset by DisposeFunction, so only live ones
          // are reset here.
          if (!element.Discarded)
          {
            element.AutomatedEntity.SetTournamentIndex(-1);
          }
        }
        this.firstPath.Clear();
        this.firstPath.TrimExcess();
        // Layer 0 is kept because it is firstPath itself; every layer above it is dropped, so the
        // next ReduceAction rebuilds them.
        this.timerDisposed.RemoveRange(1, this.timerDisposed.Count - 1);
      }
    }

    internal void IncreaseDeployment(OutlineQueue activeSession)
    {
      lock (this.rootCategory)
      {
        DirectorySite mixPass = activeSession.MixPassToApply;
        // The mix pass holds one packet chain per element index, and CloseProject reads chain i
        // for element i. A mix pass with more chains than elements is rejected and replaced by
        // null.
        if (mixPass.ConnectPane.Count > this.IncreaseSolution)
        {
          SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetTournamentMixPass: attempt to load MixPass {0} with {1} elements but Tournament only has {2} elements.", mixPass.MixPassName, mixPass.ConnectPane.Count, this.IncreaseSolution);
          mixPass = null;
          PriroraAssert.Assert(false, "Tournament.SetTournamentMixPass: specified MixPass is larger than Tournament");
        }
        this.CurrentMixPass = mixPass;
      }
      // Runs after the lock is released, and passes on the mix pass that was actually kept, which
      // may be null.
      this.optionsCache.MixPassStore.JoinEditor(this.CurrentMixPass, activeSession.RequestOrigin);
    }

    internal void RegisterAssistant(int activeSession)
    {
      lock (this.rootCategory)
      {
        // The seek must come first, because every match compares the play heads that CloseProject
        // sets; the full replay then refreshes all layers.
        CloseProject(this.CurrentMixPass, activeSession);
        RebuildPartition();
      }
    }

    /// <summary>
    /// An index at or past the element count yields a null entity and false; otherwise the out flag
    /// reports whether the element was discarded.
    /// </summary>
    internal AutomatedEntity CleanProcess(int activeSession, out bool parentLock)
    {
      AutomatedEntity result;
      lock (this.rootCategory)
      {
        if (activeSession < this.firstPath.Count)
        {
          NetworkInfo element = this.firstPath[activeSession];
          result = element.AutomatedEntity;
          parentLock = element.Discarded;
        }
        else
        {
          parentLock = false;
          result = null;
        }
      }
      return result;
    }

    /// <summary>
    /// Set the play head of every element to the packet of the specified mix pass that applies at the specified frame.
    /// Elements without such a packet get a packet holding their default value.
    /// </summary>
    private void CloseProject(DirectorySite activeSession, int parentLock)
    {
      lock (this.rootCategory)
      {
        // With no mix pass, every live element falls back to a default packet.
        IReadOnlyList<TeltanexService> packets = activeSession?.ConnectPane ?? new TeltanexService[0];
        int packetCount = packets.Count;
        for (int i = 0; i < this.firstPath.Count; i++)
        {
          NetworkInfo element = this.firstPath[i];
          TeltanexService playHead;
          if (element.Discarded)
          {
            playHead = null;
          }
          else
          {
            playHead = i < packetCount ? packets[i] : null;
            // Example: frame 100 with a first packet at 120 gives a default packet. With packets
            // at 0, 50 and 150, the loop below stops at 50, the last packet starting at or before
            // frame 100.
            if (playHead == null || playHead.StartFrameCount > parentLock)
            {
              TeltanexService defaultPacket = new TeltanexService(valuesPosition, element.AutomatedEntity.GetDefaultValue());
              // The default packet starts at valuesPosition, which keeps it ahead of
              // later-starting packets in JoinEditor.
              defaultPacket.ConnectNode(playHead);
              playHead = defaultPacket;
            }
            else
            {
              for (TeltanexService next = playHead.NextPacket; next != null && next.StartFrameCount <= parentLock; next = next.NextPacket)
              {
                playHead = next;
              }
            }
          }
          element.PlayHead = playHead;
        }
      }
    }

    /// <summary>
    /// Returns the current play head of the specified element and moves the play head to the next packet,
    /// or to no packet if the element is discarded.
    /// </summary>
    private TeltanexService NavigateDomain(NetworkInfo activeSession)
    {
      TeltanexService packet = activeSession.PlayHead;
      if (packet != null)
      {
        // A discarded element still hands out the packet it holds once, then drops out because its
        // play head becomes null.
        activeSession.PlayHead = activeSession.Discarded ? null : packet.NextPacket;
      }
      return packet;
    }

    /// <summary>
    /// Recalculate the assigner tournament.
    /// </summary>
    private void RebuildPartition()
    {
      // Each layer is filled from the layer below, so the replay has to run from bottom to top.
      activeSession.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ResortTournament starting.");
      lock (this.rootCategory)
      {
        for (int layer = 1; layer < this.timerDisposed.Count; layer++)
        {
          List<NetworkInfo> previous = this.timerDisposed[layer - 1]; // Get a handle to the previous layer's entries.
          List<NetworkInfo> results = this.timerDisposed[layer]; // Get a handle to this layer's entries. We're going to fill it in.
          // Example with 5 elements: layer 1 gets match(0,1), match(2,3) and a bye for element 4.
          // Layer 2 gets one match plus a bye, and layer 3 gets the final match.
          int games = previous.Count / 2; // Number of games for the next layer is half the current layer (ignoring odd element at end getting a bye).
          if (results.Count < games)
          {
            // An undersized layer is skipped, and the layers above it are still replayed from its
            // stale entries.
            PriroraAssert.Assert(false, "ResortTournament: results array too small.");
            continue;
          }
          // Resort the tournament. Only required for the existing entries.
          for (int game = 0; game < games; game++)
          {
            // Find the next element from the elements below indices 2 * game and 2 * game + 1
            NetworkInfo first = previous[game * 2];
            NetworkInfo second = previous[game * 2 + 1];
            results[game] = JoinEditor(first, second);
          }
          if (previous.Count > games * 2)
          {
            // There was an odd number of elements so player at end of list gets a bye and thus an extra entry in the results.
            if (results.Count < games + 1)
            {
              PriroraAssert.Assert(false, "ResortTournament: results array too small for extra player.");
              continue;
            }
            results[games] = previous[games * 2];
          }
        }
      }
      activeSession.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ResortTournament finished.");
    }

    /// <summary>
    /// Re-sort the subtree containing the specified element.
    /// </summary>
    private void BatchBuildComponent(NetworkInfo activeSession)
    {
      if (activeSession == null)
      {
        PriroraAssert.Assert(false, "Tournament.ResortElement() given null");
      }
      else
      {
        lock (this.rootCategory)
        {
          // First, scan up through the layers to find our 'match'.
          int tournamentIndex = activeSession.TournamentIndex;
          if (tournamentIndex == -1)
          {
            SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Requested to ResortElement for TournamentElement that isn't in Tournament...");
            return;
          }

          List<NetworkInfo> previous = this.timerDisposed[0];
          int index = tournamentIndex;
          for (int layer = 1; layer < this.timerDisposed.Count; layer++)
          {
            List<NetworkInfo> results = this.timerDisposed[layer];
            // Example: element 4 of 5 takes a bye into layer-1 slot 2, then a bye into layer-2
            // slot 1, and finally plays layer-2 slot 0 for the top slot.
            int first = index / 2 * 2; // Index of the first player of our match in the layer below.
            int second = first + 1; // Index of the second player of our match in the layer below.
            int winnerIndex = index / 2; // Index we update in this layer.
            NetworkInfo winner;
            if (second >= previous.Count)
            {
              // The last match had one player and that player got a bye to the next layer.
              winner = previous[first];
            }
            else
            {
              winner = JoinEditor(previous[first], previous[second]);
            }
            results[winnerIndex] = winner;
            // Moves one layer up, so the next match starts from the slot just written.
            previous = results;
            index = winnerIndex;
          }
        }
      }
    }

    /// <summary>
    /// Return the element whose next packet starts first. An element with no packet left loses. Returns null if given null.
    /// </summary>
    private NetworkInfo JoinEditor(NetworkInfo activeSession, NetworkInfo parentLock)
    {
      NetworkInfo winner = null;

      if (activeSession != null && parentLock != null)
      {
        int secondFrame, firstFrame;
        // The second player is checked first, so when neither has a packet the first wins. On
        // equal start frames the strict comparison below picks the second player, parentLock.
        if (!parentLock.DisconnectBitmap(out secondFrame)) // secondFrame = start frame of parentLock's next packet.
        {
          winner = activeSession;
        }
        else if (!activeSession.DisconnectBitmap(out firstFrame)) // firstFrame = start frame of activeSession's next packet.
        {
          winner = parentLock;
        }
        else
        {
          // An element with a packet always beats one without, so a winner without a packet means
          // neither player had one.
          winner = firstFrame < secondFrame ? activeSession : parentLock;
        }
      }
      else
      {
        // A null winner is written into the layer above and loses no later match as such; it
        // reaches JoinEditor again as a null player.
        SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PlayMatch given null player.");
      }
      return winner;
    }

    internal bool FormatAssistant(out AutomatedEntity activeSession, out TeltanexService parentLock, out int optionsCache)
    {
      bool result;
      lock (this.rootCategory)
      {
        // With 0 or 1 elements the last layer is firstPath itself; a single element wins without
        // playing any match.
        List<NetworkInfo> topLayer = this.timerDisposed.Last();
        if (topLayer.Count == 0)
        {
          result = false;
          activeSession = null;
          parentLock = null;
          optionsCache = SelectionStream.parentLock;
        }
        else
        {
          NetworkInfo winner = topLayer[0];
          if (winner == null)
          {
            SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TakeTournamentWinner found null entry for winner.");
            result = false;
            activeSession = null;
            parentLock = null;
            optionsCache = SelectionStream.parentLock;
          }
          else
          {
            activeSession = winner.AutomatedEntity;
            // Takes the winner's current packet and advances the winner's play head past it.
            parentLock = this.NavigateDomain(winner);
            if (parentLock == null)
            {
              // The entity and its index are still returned; given JoinEditor's rules, a
              // packet-less winner means its rivals had none either.
              result = false;
            }
            else
            {
              result = true;
              // Only the winner's play head moved, so replaying its path to the top is enough to
              // restore the tree.
              this.BatchBuildComponent(winner);
            }
            // The index is reported whether or not a packet was returned.
            optionsCache = winner.TournamentIndex;
          }
        }
      }
      return result;
    }

    private void ChangeBuilder(CmdLevel activeSession)
    {
      // Adds a Tournament sub-level with three diagnostics commands to the caller's command level.
      CmdLevel level = new CmdLevel("Tournament", "Tournament sorting/value store diagnostics").AddCmd(new Cmd("ShowTournamentElements", "[firstElement] [lastElement] Shows info for the specified 0-based TournamentElements.", this.FindDockingPane)).AddCmd(new Cmd("ShowMixPassInfo", "Shows summary information about the current mix pass", this.UncheckSelection)).AddCmd(new Cmd("ShowMixPassContents", "<tournamentIndex> <fromPacket> <toPacket> [numValues] Shows AutoPackets for current mix pass and, optionally, first n values", this.SortPackage));
      activeSession.AddCmd(level);
    }

    private void FindDockingPane()
    {
      int lastIndex;
      DirectorySite mixPass;
      // Without arguments only the index range and the current mix pass name are printed.
      if (Singleton<Interp>.Instance.EndOfLine())
      {
        lock (this.rootCategory)
        {
          lastIndex = this.firstPath.Count - 1;
        }
        mixPass = this.CurrentMixPass;
        Console.WriteLine("Tournament contains elements 0..{0}. Current Tournament MixPass: {1}.", lastIndex, mixPass == null ? "None" : "\"" + mixPass.MixPassName + "\"");
      }
      else
      {
        int first = Singleton<Interp>.Instance.GetInt();
        // A single argument shows just that one element.
        int last = Singleton<Interp>.Instance.EndOfLine() ? first : Singleton<Interp>.Instance.GetInt();
        lock (this.rootCategory)
        {
          bool valid = true;
          if (first < 0 || first >= this.firstPath.Count)
          {
            Console.WriteLine("Specified first Tournament index {0} isn't valid (valid range is 0..{1})", first, this.firstPath.Count);
            valid = false;
          }
          if (last < 0 || last >= this.firstPath.Count)
          {
            Console.WriteLine("Specified last Tournament index {0} isn't valid (valid range is 0..{1})", last, this.firstPath.Count);
            valid = false;
          }
          if (valid)
          {
            for (int i = first; i <= last; i++)
            {
              NetworkInfo element = this.firstPath[i];
              Console.WriteLine("Element {0} {1} {2}", i, element.Discarded ? "** DISCARDED ** was" : "is", element.AutomatedEntity.GetFunctionId());
            }
          }
        }
      }
    }

    private void UncheckSelection()
    {
      DirectorySite mixPass = this.CurrentMixPass;
      if (mixPass != null)
      {
        mixPass.FormatAssistant();
      }
      else
      {
        Console.WriteLine("No current mix pass to display");
      }
    }

    private void SortPackage()
    {
      // The first three integers are required; a fourth, if present, sets how many values the mix
      // pass listing includes.
      int tournamentIndex = Singleton<Interp>.Instance.GetInt();
      int fromPacket = Singleton<Interp>.Instance.GetInt();
      int toPacket = Singleton<Interp>.Instance.GetInt();
      int numValues = 0;
      if (!Singleton<Interp>.Instance.EndOfLine())
      {
        numValues = Singleton<Interp>.Instance.GetInt();
      }
      DirectorySite mixPass = this.CurrentMixPass;
      if (mixPass != null)
      {
        lock (this.rootCategory)
        {
          if (tournamentIndex < 0 || tournamentIndex >= this.firstPath.Count)
          {
            Console.WriteLine("Invalid Tournament Index {0} specified. Valid range is 0..{1}.", tournamentIndex, this.firstPath.Count);
          }
          else
          {
            NetworkInfo element = this.firstPath[tournamentIndex];
            AutomatedEntity entity = element.AutomatedEntity;
            Console.WriteLine("Showing {0}info for Function {1} within MixPass \"{2}\":", element.Discarded ? "discarded " : string.Empty, entity.GetFunctionId(), mixPass.MixPassName);
            if (entity.Autogliding)
            {
              Console.WriteLine("(Function Autoglide currently active)");
            }
          }
        }
        // The packet listing itself is delegated to the mix pass, after the lock is released.
        mixPass.ChangeBuilder(tournamentIndex, fromPacket, toPacket, numValues);
      }
      else
      {
        Console.WriteLine("No current mix pass to display");
      }
    }

    /// <summary>
    /// Contains information we need for each element added to Tournament.
    /// </summary>
    private class NetworkInfo
    {
      /// <summary>
      /// Tournament index, fixed at creation and also stamped on the entity.
      /// </summary>
      private readonly int activeSession;
      private readonly AutomatedEntity parentLock;
      /// <summary>
      /// Play head into the element's packet chain; null means no packets remain.
      /// </summary>
      private TeltanexService optionsCache;
      /// <summary>
      /// Discarded flag; once set, nothing here clears it.
      /// </summary>
      private bool managerCollection;

      public NetworkInfo(int activeSession, AutomatedEntity parentLock)
      {
        this.activeSession = activeSession;
        // Stamping the index here is what lets ConnectPane recognise an entity that is already in
        // a tournament.
        parentLock.SetTournamentIndex(activeSession);
        this.parentLock = parentLock;
      }

      public int TournamentIndex
      {
        get { return this.activeSession; }
      }

      public AutomatedEntity AutomatedEntity
      {
        get { return this.parentLock; }
      }

      public TeltanexService PlayHead
      {
        get { return this.optionsCache; }
        set { this.optionsCache = value; }
      }

      public bool Discarded
      {
        get { return this.managerCollection; }
        private set { this.managerCollection = value; }
      }

      /// <summary>
      /// Reports the play head's start frame. When no packet remains it reports int.MaxValue and
      /// returns false.
      /// </summary>
      public bool DisconnectBitmap(out int activeSession)
      {
        bool result;
        TeltanexService packet = this.PlayHead;
        if (packet == null)
        {
          // No packets remain for this TournamentElement.
          activeSession = int.MaxValue;
          result = false;
        }
        else
        {
          activeSession = packet.StartFrameCount;
          result = true;
        }
        return result;
      }

      public void DisposeFunction()
      {
        if (this.Discarded)
        {
          SelectionStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TournamentElement.Discard called but element already discarded.");
        }
        else
        {
          // Resets the entity's index so it can join a tournament again; the element itself keeps
          // its slot and its own index.
          this.AutomatedEntity.SetTournamentIndex(SelectionStream.parentLock);
          this.Discarded = true;
        }
      }
    }
  }
}
