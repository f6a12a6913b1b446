/*
 * Keeps an optional sequence number next to a SymbolTree history of file events. OrderStore swaps
 * the number, DetachPane appends timestamped events, and HideActivity compares the latest failed
 * read with the latest successful write.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;
namespace PRIRORA.UtilsLib
{
	public sealed class ControlSet
	{
		private readonly TraceSource traceSource;
		private readonly SymbolTree history;
		private ulong? sequenceNumber;
		public ControlSet(TraceSource traceSource)
		{
			this.traceSource = traceSource;
			history = new SymbolTree();
		}
		/// <summary>
		/// The history is copied list by list, so later events on either instance stay separate,
		/// while the trace source is shared.
		/// </summary>
		public ControlSet(ControlSet other)
		{
			this.traceSource = other.traceSource;
			history = new SymbolTree(other.SearchMenuItem);
			sequenceNumber = other.sequenceNumber;
		}
		public ulong? RegisterPath
		{
			get { return sequenceNumber; }
		}
		/// <summary>
		/// Example: stored 5 and new 5 gives false with a null previous; stored null and new 7
		/// gives true with a null previous, since a null never equals a value.
		/// </summary>
		internal bool OrderStore(ulong newSequenceNumber, out ulong? previousSequenceNumber)
		{
			var current = sequenceNumber;
			var candidate = newSequenceNumber;
			var unchanged = current == candidate;
			if (unchanged)
			{
				previousSequenceNumber = default(ulong?);
				return false;
			}
			this.traceSource.TraceEvent(TraceEventType.Verbose, 0,
				"Replacing sequence number {0} with {1}.",
				sequenceNumber, newSequenceNumber);
			previousSequenceNumber = sequenceNumber;
			sequenceNumber = newSequenceNumber;
			return true;
		}
		public SymbolTree SearchMenuItem
		{
			get { return history; }
		}
		public bool HideActivity
		{
			get
			{
				var noSequence = RegisterPath == null;
				if (noSequence) return false;
				var lastFailedRead = SearchMenuItem.RegisterMenu(FileEvent.FailedRead);
				if (lastFailedRead == null) return false;
				var lastSuccessfulWrite = SearchMenuItem.RegisterMenu(FileEvent.SuccessfulWrite);
				// True when the last failed read has a higher sequence than the last successful
				// write, or no write exists; equal sequences give false.
				return lastSuccessfulWrite == null || lastSuccessfulWrite.OrderStore < lastFailedRead.OrderStore;
			}
		}
		/// <summary>
		/// Returns true whenever it returns; a sequence lower than the newest stored event makes
		/// PrintGroup throw ArgumentException.
		/// </summary>
		public bool DetachPane(uint sequence, FileEvent eventType, string details)
		{
			SearchMenuItem.PrintGroup(new StubAttribute(
				sequence,
				details,
				eventType, DateTime.Now));
			return true;
		}
	}
}
