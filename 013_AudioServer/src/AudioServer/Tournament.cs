using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Automation;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using DiskConverter = AudioServer.MixPass;
using DockingPaneProvider = AudioServer.AutoPacket;

namespace AudioServer {
	/// <summary>
	/// Stores information about the automated entities taking part and runs a
	/// tournament sort to work out which of them plays its next value first.
	/// </summary>
	internal class Tournament {
		/// <summary>
		/// A constant representing the tournament index of an entity that isn't in a Tournament
		/// </summary>
		public const int NoTournamentIndex = -1;

		/// <summary>
		/// Start frame count given to the default AutoPackets created before any recorded data
		/// </summary>
		public const int InitialStartFrame = -1073741824;
		
		// Locks sorting, matches, winningDataStack & playHeads
		private readonly object syncRoot = new object();
		// the Automation object that holds us
		private readonly AutomationSystem automationSystem;
		/// <summary>
		/// Null until SetTournamentMixPass assigns a pass; Clear sets it back to null.
		/// </summary>
		private DiskConverter currentMixPass;

		private static readonly SeverityTraceSource traceSource =
				new SeverityTraceSource("Tournament", SourceLevels.Warning);
		// the entities we're sorting
		private readonly List<TournamentElement> elements;
		// the phases of runoffs
		private readonly List<List<TournamentElement>> phases;

		/// <summary>
		/// Constructor
		/// </summary>
		public Tournament(AutomationSystem automationSystem, CmdLevel parentLevel) {
			this.automationSystem = automationSystem;
			elements = new List<TournamentElement>();
			// Phase 0 is the elements list itself, not a copy, so adding to or clearing elements
			// changes the first round of the tournament too.
			phases = new List<List<TournamentElement>> { elements };
			AddDiagnosticCommands(parentLevel);
		}

		/// <summary>
		/// Returns the current mix pass for this Tournament (if set) to allow the
		/// caller to compare to an entity in the Tournament (or winner of it)
		/// </summary>
		internal DiskConverter CurrentMixPass {
			get { return currentMixPass; }
			private set { currentMixPass = value; }
		}

		/// <summary>
		/// Version of the Count property for places where you know you have at
		/// least one TournamentElement (so the value returned is -1 rather than 0
		/// when there are no elements)
		/// </summary>
		public int MaxIndex {
			// For an empty Tournament this is -1, so loops running "0..MaxIndex" do nothing.
			get { lock (syncRoot) { return elements.Count - 1; } }
		}

		/// <summary>
		/// Returns the number of elements in this Tournament (e.g. the number of
		/// functions taking part). For a Tournament with no elements it returns 0.
		/// </summary>
		public int Count {
			get { lock (syncRoot) { return elements.Count; } }
		}

		/// <summary>
		/// Adds the entities passed to the Tournament. Warns about entities already in the Tournament.
		/// </summary>
		public void AddElements(IList<AutomatedEntity> entities, out int duplicates) {
			lock (syncRoot) {
				// New elements are numbered on from the current count. With 4 elements and 3 new
				// entities, the new indices are 4, 5 and 6.
				int n = elements.Count;
				int partialCount = entities.Count;
				var newEntities = new TournamentElement[partialCount];
				duplicates = 0;
				// We may be given duplicate entities. This is most likely to happen with MixPass autoglide,
				// particularly when autoglide is on and the mixpass choice is changed in a 2nd client.
				// We call RemoveElements which will remove the discarded TournamentElements.
				// But it is possible to pass in a list with duplicate entities in, and as of writing this
				// (with a small preference for rare correctness over rare efficiency) we take the hit of
				// a search to remove duplicates at this stage (rather than either nothing or searching
				// for entities already in the Tournament, which is unlikely to happen at all).
				for (int i = 0; i < entities.Count; i++) {
					AutomatedEntity autoEntity = entities[i];
					// An index other than -1 means the entity is already in a Tournament, either
					// earlier in this list or from an earlier call, so it is counted and skipped.
					if (autoEntity.TournamentIndex != -1) {
						duplicates++;
						// Ignore, we'll resize the array in a mo.
						continue;
					}
					// Subtracting the duplicates seen so far packs the kept entities at the front
					// of the array. With entities A, dup, B, B lands at slot 1 and gets index n +
					// 1.
					int ofs = i - duplicates;
					newEntities[ofs] = new TournamentElement(n + ofs, autoEntity);
				}

				// Some duplicates
				if (duplicates > 0) {
					traceSource.TraceEvent(TraceEventType.Warning, 0, "AddElements found {0} duplicates - resizing array", duplicates);
					// Only the first partialCount - duplicates slots were filled, so copying that
					// prefix drops the trailing null slots.
					var newEntities2 = new TournamentElement[partialCount - duplicates];
					for (int i = 0; i < newEntities2.Length; i++) {
						newEntities2[i] = newEntities[i];
					}
					newEntities = newEntities2;
				}

				elements.AddRange(newEntities);
				// Extends the upper phases to fit the new count. The phases are not filled until
				// ResortTournament runs.
				ResortList();
			}
		}

		/// <summary>
		/// Discards the element at the given index.
		/// </summary>
		public void DiscardElement(int elementIndex) {
			lock (syncRoot) {
				if (elementIndex < 0 || elementIndex >= elements.Count) {
					traceSource.TraceEvent(TraceEventType.Error, 0, "DiscardElement called with invalid element index {0}.",
					                    elementIndex);
					return;
				}
				// The element stays in the list so that later indices do not shift. It only stops
				// taking part once its playhead is cleared.
				elements[elementIndex].Discard();
			}
		}

		/// <summary>
		/// Creates the phases of the tournament that we'll fill in later
		/// </summary>
		private void ResortList() {
			lock (syncRoot) {
				// base case: we have no games.
				if (elements.Count <= 1) {
					return;
				}
				int i = 1;
				// Each round halves the field, rounding up, because an unpaired player goes
				// through on a bye. For 5 elements the rounds have 3, 2 and 1 slots.
				int par = elements.Count;
				TournamentElement p2 = par > 0 ? elements[0] : null;
				while (par > 1) {
					int nm = (par + 1) / 2;
					// Phases left from an earlier, larger or smaller build are reused and only
					// grown, never shrunk.
					if (i < phases.Count) {
						List<TournamentElement> nl = phases[i];
						// Extend list if required
						if (nl.Count < nm) {
							var additionalElements = new TournamentElement[nm - nl.Count];
							nl.AddRange(additionalElements);
						}
						// Seeds a newly created phase with the first slot of the phase below it,
						// as a placeholder until the tournament is replayed.
						p2 = nl[0];
					} else {
						var l = new List<TournamentElement>(nm);
						for (int j = 0; j < nm; j++) {
							l.Add(j == 0 ? p2 : null);
						}
						phases.Add(l);
					}
					par = nm;
					i = i + 1;
				}
			}
		}

		/// <summary>
		/// Removes all tournament element info - all tournament elements are discarded.
		/// </summary>
		public void Clear() {
			lock (syncRoot) {
				CurrentMixPass = null;
				foreach (TournamentElement te in elements) {
					if (te.Discarded == false) {
						// Discarded elements already reset their entity's index in Discard, so
						// only live ones need it here.
						te.AutomatedEntity.SetTournamentIndex(-1);
					}
				}
				elements.Clear();
				elements.TrimExcess();
				// Retain just lower ResortList() levels, so that adding elements after clearing will work.
				phases.RemoveRange(1, phases.Count - 1);
			}
		}

		internal void SetTournamentMixPass(SymbolSettings settings) {
			lock (syncRoot) {
				// ReSharper disable once ExceptionNotDocumented - Tournament assigned to element, so MixPass (same as tournament must be) is assigned!
				DiskConverter nextPass = settings.MixPassToApply;
				// A pass with more packet lists than elements cannot be mapped by index, so no
				// pass is used instead.
				if (nextPass.MixData.Count > Count) {
					traceSource.TraceEvent(TraceEventType.Error, 0,
					                    "SetTournamentMixPass: attempt to load MixPass {0} with {1} elements but Tournament only has {2} elements.",
					                    nextPass.MixPassName, nextPass.MixData.Count, Count);
					nextPass = null;
					PriroraAssert.Assert(false, "Tournament.SetTournamentMixPass: specified MixPass is larger than Tournament");
				}
				CurrentMixPass = nextPass;
			}
			// Runs outside the lock and receives null when the pass was rejected.
			automationSystem.MixPassStore.CloseReference(CurrentMixPass, settings.RequestOrigin);
		}

		/// <summary>
		/// Moves all playheads of the current mix pass to the given time and resorts the Tournament.
		/// </summary>
		internal void SeekTournament(int frameCount) {
			lock (syncRoot) {
				// Playheads must be placed before the resort, because the matches compare playhead
				// times.
				SetPlayHeads(CurrentMixPass, frameCount);
				ResortTournament();
			}
		}

		/// <summary>
		/// Returns the entity of the element at the given index and whether it has been discarded.
		/// </summary>
		internal AutomatedEntity GetElement(int elementIndex, out bool discarded) {
			lock (syncRoot) {
				// Negative indices are not checked here and would throw from the list indexer.
				if (elementIndex >= elements.Count) {
					discarded = false;
					return null;
				}
				TournamentElement element = elements[elementIndex];
				discarded = element.Discarded;
				return element.AutomatedEntity;
			}
		}

		/// <summary>
		/// Remaps all of the tournament elements to a given mix pass and time
		/// (for current state, just pass in the mix pass being looked at and
		/// -1 for the time).
		/// If the mix pass is null, initialises all playheads to the earliest info possible
		/// - to be used at the end of a tournament.
		/// </summary>
		private void SetPlayHeads(DiskConverter mixPass, int frameCount) {
			lock (syncRoot) {
			    // A null pass gives an empty list, so every live element falls back to the default
			    // packet below.
			    IReadOnlyList<DockingPaneProvider> packets = mixPass?.MixData ?? new DockingPaneProvider[0];
				int maxN = packets.Count;
				for (int i = 0; i < elements.Count; i++) {
					TournamentElement element = elements[i];
					if (element.Discarded) {
						// no point in having a playhead for a discarded TournamentElement
						element.PlayHead = null;
						continue;
					}

					DockingPaneProvider packet = i < maxN ? packets[i] : null;
					// If packet is null, or is after the current time, pretend this function doesn't exist
					if (packet == null || packet.StartFrameCount > frameCount) {
						// The default packet starts at InitialStartFrame, so it sorts before any
						// recorded data. The element still plays its default value.
						var defaultPacket = new DockingPaneProvider(InitialStartFrame, element.AutomatedEntity.GetDefaultValue());
						// Links the real first packet, which may be null, behind the default, so
						// playback can move on into recorded data.
						defaultPacket.SetNextPacket(packet);
						packet = defaultPacket;
					} else {
						// find latest packet before or equal to the time specified.
						for (DockingPaneProvider nextLink = packet.NextPacket;
						     nextLink != null && nextLink.StartFrameCount <= frameCount;
						     nextLink = nextLink.NextPacket) {
							packet = nextLink;
						}
					}
					element.PlayHead = packet;
				}
			}
		}

		/// <summary>
		/// Returns the current AutoPacket being played by the specified TournamentElement
		/// </summary>
		private DockingPaneProvider AdvancePlayHead(TournamentElement element) {
			DockingPaneProvider ret = element.PlayHead;
			if (ret != null) {
				// A discarded element gets no further packets, but the packet it already held is
				// still returned.
				element.PlayHead = element.Discarded ? null : ret.NextPacket;
			}
			return ret;
		}

		/// <summary>
		/// Resort so that everything is in the right order after some playheads have advanced/altered.
		/// </summary>
		private void ResortTournament() {
			traceSource.TraceEvent(TraceEventType.Information, 0, "ResortTournament starting.");
			lock (syncRoot) {
				for (int i = 1; i < phases.Count; i++) {
					List<TournamentElement> edges = phases[i - 1];
					List<TournamentElement> edges2 = phases[i];
					// numPairs is e.g. 3 for case of n = 5/6, and we remember the 5th player separately below...
					int numPairs = edges.Count / 2;
					if (edges2.Count < numPairs) {
						PriroraAssert.Assert(false, "ResortTournament: results array too small.");
						continue;
					}
					for (int j = 0; j < numPairs; j++) {
						TournamentElement pl1 = edges[j * 2];
						TournamentElement pl2 = edges[j * 2 + 1];
						edges2[j] = PlayMatch(pl1, pl2);
					}
					// An even count has no leftover player.
					if (edges.Count <= numPairs * 2) {
						continue;
					}
					if (edges2.Count < numPairs + 1) {
						PriroraAssert.Assert(false, "ResortTournament: results array too small for extra player.");
						continue;
					}
					// Copying the bye forward keeps the next round's slots dense.
					edges2[numPairs] = edges[numPairs * 2];
				}
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "ResortTournament finished.");
		}

		/// <summary>
		/// Resorts hierarchy causing by playhead moving on a TournamentElement
		/// </summary>
		private void ResortElement(TournamentElement element) {
			if (element == null) {
				PriroraAssert.Assert(false, "Tournament.ResortElement() given null");
				return;
			}
			lock (syncRoot) {
				// After a discard this is still the element's own index. Only the entity's index
				// is reset to -1, so a discarded element still gets replayed up the tree.
				int i = element.TournamentIndex;
				if (i == -1) {
					traceSource.TraceEvent(TraceEventType.Error, 0,
					                    "Requested to ResortElement for TournamentElement that isn't in Tournament...");
					return;
				}
				List<TournamentElement> edges = phases[0];
				int j = i;
				// start at 1 - the original is 0
				for (int r = 1; r < phases.Count; r++) {
					List<TournamentElement> edges2 = phases[r];
					// Replays only the path from this leaf to the root, so the cost is one match
					// per round. Index 5 meets index 4 and the winner goes to slot 2, then slot 1,
					// then slot 0.
					int pairStart = j / 2 * 2;
					int pairEnd = pairStart + 1;
					int winner = j / 2;
					TournamentElement p2;
					// A player with no partner in this round advances unopposed, as in
					// ResortTournament.
					if (pairEnd >= edges.Count) {
						// x was not given a partner
						p2 = edges[pairStart];
					} else {
						p2 = PlayMatch(edges[pairStart], edges[pairEnd]);
					}
					edges2[winner] = p2;
					edges = edges2;
					j = winner;
				}
			}
		}

		// Compares two TournamentElements and returns the earlier of them (in terms of it's playhead's ActualTime).
		// If either has no playhead returns the other; a null player is an error and returns null.
		private TournamentElement PlayMatch(TournamentElement player1, TournamentElement player2) {
			if (player1 == null || player2 == null) {
				traceSource.TraceEvent(TraceEventType.Error, 0, "PlayMatch given null player.");
				// too dangerous for the calling code to continue - implies corrupted data/logic
				return null;
			}
			int time2;
			// if either has no playhead then for the correct result we need to return the other one
			if (!player2.GetPlayHeadTime(out time2)) {
				return player1;
			}
			int time1;
			if (!player1.GetPlayHeadTime(out time1)) {
				return player2;
			}
			// if here then both TournamentElements have an AutoPacket to play
			return time1 < time2 ? player1 : player2;
		}

		/// <summary>
		/// Gets the top level of the tournament.
		/// </summary>
		/// <param name="winner">The winner (not valid if nextPacket returned is null)</param>
		/// <param name="nextPacket">The next packet from the winner</param>
		/// <param name="index">The index of the winner</param>
		internal bool TakeTournamentWinner(out AutomatedEntity winner, out DockingPaneProvider nextPacket, out int index) {
			lock (syncRoot) {
				// The last phase has a single slot holding the overall winner, provided there is
				// more than one element. With a single element, that phase is elements itself.
				List<TournamentElement> r = phases.Last();
				if (r.Count == 0) {
					winner = null;
					nextPacket = null;
					index = -1;
					return false;
				}
				TournamentElement site = r[0];
				if (site == null) {
					traceSource.TraceEvent(TraceEventType.Error, 0,
					                    "TakeTournamentWinner found null entry for winner.");
					winner = null;
					nextPacket = null;
					index = -1;
					return false;
				}
				winner = site.AutomatedEntity;
				// Hands out the winner's current packet and moves its head on, so the next call
				// sees its following packet.
				nextPacket = AdvancePlayHead(site);
				// There may be no more data - the TournamentElement is finished.
				if (nextPacket == null) {
					// No resort is done here, so the finished element stays at the top until a
					// full resort or seek.
					index = site.TournamentIndex;
					return false;
				}
				// Move along the elements so that next time is correct...
				ResortElement(site);
				index = site.TournamentIndex;
			}
			return true;
		}

		private void AddDiagnosticCommands(CmdLevel parentLevel) {
			var tournament = new CmdLevel(@"Tournament", @"Tournament sorting/value store diagnostics");
			tournament.AddCmd(new Cmd(@"ShowTournamentElements", @"[firstElement] [lastElement] Shows info for the specified 0-based TournamentElements.",
				ShowTournamentElements));
			tournament.AddCmd(new Cmd(@"ShowMixPassInfo", @"Shows summary information about the current mix pass",
				ShowMixPassInfo));
			tournament.AddCmd(new Cmd(@"ShowMixPassContents", @"<tournamentIndex> <fromPacket> <toPacket> [numValues] Shows AutoPackets for current mix pass and, optionally, first n values", ShowMixPassContents));
			parentLevel.AddCmd(tournament);
		}

		private void ShowTournamentElements() {
			if (Singleton<Interp>.Instance.EndOfLine()) {
				int idx;
				DiskConverter mixPass;
				lock (syncRoot) {
					// The count is read under the lock, but the mix pass is read after it, so the
					// two may come from different moments.
					idx = elements.Count - 1;
				}
				mixPass = CurrentMixPass;
				Console.WriteLine(@"Tournament contains elements 0..{0}. Current Tournament MixPass: {1}.", idx,
				                  mixPass == null ? @"None" : @"""" + mixPass.MixPassName + @"""");
				return;
			}
			int partialStart = Singleton<Interp>.Instance.GetInt();
			// With one argument, a single element is shown.
			int limit = Singleton<Interp>.Instance.EndOfLine() ? partialStart : Singleton<Interp>.Instance.GetInt();
			lock (syncRoot) {
				bool ok = true;
				if (partialStart < 0 || partialStart >= elements.Count) {
					Console.WriteLine(@"Specified first Tournament index {0} isn't valid (valid range is 0..{1})", partialStart,
					                  elements.Count - 1);
					ok = false;
				}

				if (limit < 0 || limit >= elements.Count) {
					Console.WriteLine(@"Specified last Tournament index {0} isn't valid (valid range is 0..{1})", limit,
					                  elements.Count - 1);
					ok = false;
				}

				if (ok) {
					for (int x = partialStart; x <= limit; x++) {
						TournamentElement te = elements[x];
						Console.WriteLine(@"Element {0} {1} {2}", x,
						                  te.Discarded ? @"** DISCARDED ** was" : @"is",
						                  te.AutomatedEntity.GetFunctionId());
					}
				}
			}
		}

		private void ShowMixPassInfo() {
			DiskConverter curMixPass = CurrentMixPass;
			if (curMixPass != null) {
				curMixPass.PrintSummary();
			} else {
				Console.WriteLine(@"No current mix pass to display");
			}
		}

		private void ShowMixPassContents() {
			int tournamentIndex = Singleton<Interp>.Instance.GetInt();
			int leftPos = Singleton<Interp>.Instance.GetInt();
			int rightPos = Singleton<Interp>.Instance.GetInt();
			// OK if not filled by user.
			int partialCount = 0;
			if (!Singleton<Interp>.Instance.EndOfLine()) {
				partialCount = Singleton<Interp>.Instance.GetInt();
			}
			DiskConverter curMixPass = CurrentMixPass;
			if (curMixPass != null) {
				lock (syncRoot) {
					if (tournamentIndex < 0 || tournamentIndex >= elements.Count) {
						Console.WriteLine(@"Invalid Tournament Index {0} specified. Valid range is 0..{1}.", tournamentIndex,
						                  elements.Count - 1);
					} else {
						TournamentElement element = elements[tournamentIndex];
						AutomatedEntity ent = element.AutomatedEntity;
						Console.WriteLine(@"Showing {0}info for Function {1} within MixPass ""{2}"":", element.Discarded ? @"discarded " : string.Empty,
						                  ent.GetFunctionId(), curMixPass.MixPassName);
						if (ent.Autogliding) {
							Console.WriteLine(@"(Function Autoglide currently active)");
						}
					}
				}
				// Runs even when the index was rejected above.
				curMixPass.PrintPackets(tournamentIndex, leftPos, rightPos, partialCount);
			} else {
				Console.WriteLine(@"No current mix pass to display");
			}
		}

		/// <summary>
		/// An element in the Tournament. Can discard itself.
		/// </summary>
		private class TournamentElement {
			// the index of the element in the Tournament element array
			private readonly int tournamentIndex;

			/// <summary>
			/// The wrapper around the Function that it represents the values of
			/// </summary>
			public AutomatedEntity AutomatedEntity {
				get { return automatedEntity; }
			}

			// the tournament entry
			private readonly AutomatedEntity automatedEntity;

			/// <summary>
			/// Constructor
			/// </summary>
			public TournamentElement(int tournamentIndex, AutomatedEntity automatedEntity) {
				this.tournamentIndex = tournamentIndex;
				// The entity learns its index here. AddElements relies on this value to detect
				// duplicates.
				automatedEntity.SetTournamentIndex(tournamentIndex);
				this.automatedEntity = automatedEntity;
			}

			// the next AutoPacket to be played.
			// always valid unless this element has been discarded.
			private DockingPaneProvider playHead;
			// true if this element has been discarded.
			private bool discarded;
			/// <summary>
			/// Returns the index of this element in the Output array
			/// </summary>
			/// <remarks>
			/// Is required as the place where the Output of sorting this element will go </remarks>
			public int TournamentIndex {
				get { return tournamentIndex; }
			}

			/// <summary>
			/// Returns the object that "plays" the values held in the function wrapped by this TournamentElement
			/// </summary>
			/// <remarks>
			/// It returns the currently playing back DockingPaneProvider, which sets the value in it on
			/// the CurrentActionStart frame as the ActionValue and sets the next up DockingPaneProvider as the current
			/// playback device
			/// </remarks>
			public DockingPaneProvider PlayHead {
				get { return playHead; }
				set { playHead = value; }
			}

			/// <summary>
			/// Returns true if this TournamentElement has been discarded.
			/// </summary>
			/// <remarks>
			/// Used to remove it from contention when this Tournament is being sorted.
			/// Won't change from initial value until the Tournament is cleared.
			/// </remarks>
			public bool Discarded {
				get { return discarded; }
				private set { discarded = value; }
			}

			/// <summary>
			/// Helper function that returns the ActionStart of the PlayHead or <see cref="int.MaxValue" />
			/// if PlayHead is null - useful internally
			/// </summary>
			public bool GetPlayHeadTime(out int startFrameCount) {
				DockingPaneProvider head = PlayHead;

				// if no AutoPacket queued, use the winning max value to ensure that it doesn't ever make it through
				if (head == null) {
					// int.MaxValue combined with false lets callers treat an empty playhead as
					// "later than anything".
					startFrameCount = int.MaxValue;
					return false;
				}
				startFrameCount = head.StartFrameCount;

				// otherwise use the currently queued AutoPacket's value
				return true;
			}

			/// <summary>
			/// Discards this TournamentElement
			/// </summary>
			/// <remarks>
			/// Once discarded, this Tournament element will not influence the sorting.
			/// </remarks>
			public void Discard() {
				// Repeated discards are reported and ignored, so the entity's index is reset only
				// once.
				if (Discarded) {
					traceSource.TraceEvent(TraceEventType.Error, 0,
					                    "TournamentElement.Discard called but element already discarded.");
					return;
				}
				// Resetting to -1 lets the entity be added again later as a new element.
				AutomatedEntity.SetTournamentIndex(-1);
				Discarded = true;
			}
		}
	}
}
