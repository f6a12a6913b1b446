/*
 * Connects a router card's memory and I/O to the IODevice and GpiIO models. ActionResolverPaneSite
 * builds the file tables for an I/O family. For a slot on another host, it also attaches one
 * origin or terminal stream to each component; its two sealed subclasses fix the signal, docking
 * value and card-type mapping. ContextOptionsPaneSite reads one memory window in a fixed order:
 * status, I/O card 0, I/O card 1, analogue values, then analogue settings. Every reader moves a
 * shared offset forward, and the pass stops as soon as the window runs out. DiskDesignerPaneSite
 * and XmlFileStreamPaneSite link arrays of boolean selection stacks to GPIO collections: the first
 * pushes the inputs out whenever one changes, and the second applies requested output states.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.Streams;
using Memory = IODevice.Memory;

namespace RouterCard
{
	#region ActionResolverPaneSite

	/// <summary>
	/// Subclasses supply the signal, docking value, names list and card-type mapping. This base
	/// class turns them into file tables and, for remote slots, streams.
	/// </summary>
	abstract class ActionResolverPaneSite : IODevice.ContextTable
	{
		/// <summary>
		/// Needed by IsLocalSlot to resolve the network service. It is cleared by
		/// DisableNode(true), so AttachContext must not run after that.
		/// </summary>
		IODevice.ResourceHelper resourceHelper;

		protected ActionResolverPaneSite(IODevice.ResourceHelper resourceHelper)
		{
			this.resourceHelper = resourceHelper;
		}

		public abstract Signals ChangeMethod { get; }
		public abstract ushort FindDockingPane { get; }
		public abstract uint namesList { get; }

		/// <summary>
		/// Maps an I/O style to a card-type number. AttachContext narrows the result to ushort with
		/// an unchecked cast, so values above 65535 would wrap.
		/// </summary>
		protected abstract int CleanTextFile(RoutingAssignerArgs.IoStyle ioStyle);

		/// <summary>
		/// Converts the profile's I/O style to a card type, builds an XmlFileList from the subclass
		/// values, and lets it produce the file tables for the profile. Streams are attached only
		/// when the slot's host is not this machine; tables for a local slot are returned without
		/// streams.
		/// </summary>
		public override IODevice.FileTable[] AttachContext(IoFamilyProfile profile)
		{
			var ioCardType = (ushort) CleanTextFile(profile.IoStyle);

			var xmlFileList = new IODevice.XmlFileList(FindDockingPane,
			                                           ChangeMethod,
			                                           ioCardType) {namesList = namesList};

			IODevice.FileTable[] fileTables = xmlFileList.AttachContext(profile);

			if (!IsLocalSlot(profile))
			{
				foreach (IODevice.FileTable fileTable in fileTables)
					RegisterStreams(fileTable);
			}

			return fileTables;
		}

		/// <summary>
		/// True when the LocalID from the IManagesNetwork service equals the host ID in the slot's
		/// address.
		/// </summary>
		bool IsLocalSlot(IoFamilyProfile profile)
		{
			return (resourceHelper.Services.RebuildStore<IManagesNetwork>().LocalID ==
			        profile.Slot.Address.HostID);
		}


		/// <summary>
		/// Picks a stream factory from the table's I/O style. Origin builds OriginStream with 1 as
		/// the fifth argument, and Terminal builds TerminalStream with 0; both pass the table's
		/// host ID twice. Unspecified throws InvalidOperationException, and any other value throws
		/// ArgumentOutOfRangeException, before any stream is made.
		/// </summary>
		void RegisterStreams(IODevice.FileTable fileTable)
		{
			Func<Component, Stream> makeStream;
			switch (fileTable.ChangeCondition.IOStyle)
			{
				case RoutingAssignerArgs.IoStyle.Unspecified:
					throw new InvalidOperationException();

				case RoutingAssignerArgs.IoStyle.Origin:
					makeStream = component => new OriginStream(fileTable.ChangeCondition.Address.HostID,
					                                           fileTable.ChangeCondition.Address.HostID,
					                                           ChangeMethod, component.Address,
					                                           (short) 1,
					                                           (short) component.Index);
					break;

				case RoutingAssignerArgs.IoStyle.Terminal:
					makeStream = component => new TerminalStream(fileTable.ChangeCondition.Address.HostID,
					                                             fileTable.ChangeCondition.Address.HostID,
					                                             ChangeMethod, component.Address,
					                                             (short) 0,
					                                             (short) component.Index);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// ToArray forces the lazy Select, so one stream exists for each component in
			// FormatAction before the array is handed to OrderDisk.
			Stream[] streams = fileTable.FormatAction.Select(makeStream).ToArray();

			fileTable.HideStore.OrderDisk(streams);
		}

		/// <summary>
		/// The finally block makes sure the base cleanup runs after the helper reference is
		/// dropped.
		/// </summary>
		protected override void DisableNode(bool disposing)
		{
			try
			{
				if (disposing)
				{
					resourceHelper = null;
				}
			}
			finally
			{
				base.DisableNode(disposing);
			}
		}
	}

	#endregion

	#region ContextOptionsPaneSite

	/// <summary>
	///   <para>
	///     Reads the blocks of memory received from the router card into the card,
	///     its I/O cards, its GPIO driver and its analogue I/O.
	///   </para>
	/// </summary>
	sealed class ContextOptionsPaneSite : IDisposable
	{
		/// <summary>
		/// Offset boundaries in the BookmarkEditorPaneSite offset space. The rack header is below
		/// 5, the GPI words are 5 and 6, card status is 7 to 12, padding runs up to 20, then the
		/// name block. Analogue values fill 190 to 509 and settings fill 510 to 829, in groups of
		/// 10.
		/// </summary>
		const int RackHeaderEnd = 5;
		const int GpiBlockEnd = 7;
		const int CardStatusEnd = 13;
		const int StatusBlockEnd = 20;
		const int NameBlockEnd = 30;
		const int AnalogueValuesStart = 190;
		const int AnalogueValuesEnd = 510;
		const int AnalogueSettingsEnd = 830;
		const uint AnalogueGroupSize = 10;

		Card041 routerCard;

		/// <summary>
		/// Set only while DisconnectServer runs and reset to null in its finally block.
		/// </summary>
		Memory.DriveContext memoryWindow;

		/// <summary>
		/// Shared cursor that every reader advances. It is reset to childHandler after each pass.
		/// </summary>
		BookmarkEditorPaneSite currentMemoryOffset;

		bool isProcessing;

		/// <summary>
		/// Selector delegates are created on first use and cached, so later passes reuse the same
		/// instances.
		/// </summary>
		static Func<GpiIODriver, Memory.MenuSerializer> attachAssistantSelector;
		static Func<GpiIODriver, Memory.MenuSerializer> rebuildStoreSelector;

		/// <summary>
		///   <para>Initializes the reader for the given router card.</para>
		/// </summary>
		/// <param name = "routerCard">Router to which the memory refers</param>
		public ContextOptionsPaneSite(Card041 routerCard)
		{
			RouterCard = routerCard;
		}

		/// <summary>
		///   <para>
		///     Gets or sets the router card the memory is read into.
		///   </para>
		/// </summary>
		public Card041 RouterCard
		{
			get { return routerCard; }

			set { routerCard = value; }
		}

		Memory.DriveContext MemoryWindow
		{
			get { return memoryWindow; }

			set { memoryWindow = value; }
		}

		BookmarkEditorPaneSite CurrentMemoryOffset
		{
			get { return currentMemoryOffset; }

			set { currentMemoryOffset = value; }
		}

		/// <summary>
		/// Returns null when the router hosts fewer cards than index plus one, so callers can treat
		/// a missing card as absent.
		/// </summary>
		IOCard.DeploymentLoader GetIOCard(int index)
		{
			IOCard.DeploymentLoader[] ioCards = RouterCard.HostedIOCards;

			return (ioCards.Length <= index) ? null : ioCards[index];
		}

		bool IsProcessing
		{
			get { return isProcessing; }

			set { isProcessing = value; }
		}

		/// <summary>
		/// Returns false only when ExitProject rejects the window; a pass that stops early on a
		/// short window still returns true. Without ChangeComponent, the window is swapped for a
		/// new DriveContext over the full array from ChangeMethod, starting at 0, and the offset
		/// restarts at childHandler.
		/// </summary>
		public bool DisconnectServer(Memory.DriveContext window, BookmarkEditorPaneSite startOffset)
		{
			try
			{
				CurrentMemoryOffset = startOffset;
				MemoryWindow = window;

				IsProcessing = true;

				if (!RouterCard.ChangeComponent)
				{
					if (!RouterCard.ExitProject(MemoryWindow))
					{
						return false;
					}
					uint[] toggleCommand = MemoryWindow.ChangeMethod();
					MemoryWindow = new Memory.DriveContext(toggleCommand, 0, (uint) toggleCommand.Length);
					CurrentMemoryOffset = BookmarkEditorPaneSite.childHandler;
				}

				// The order matters: each reader assumes the offset sits where the previous block
				// ended. The first Stop ends the pass.
				if (ReadStatus() == ReadResult.Stop)
					return true;

				// I/O card 0 reads up to activeOptions when the card is absent; card 1 uses
				// handlerSet and reasonPosition in the same way.
				if (ReadIOCard(0, BookmarkEditorPaneSite.parentWindow, BookmarkEditorPaneSite.activeOptions) ==
				    ReadResult.Stop)
					return true;

				if (ReadIOCard(1, BookmarkEditorPaneSite.handlerSet, BookmarkEditorPaneSite.reasonPosition) ==
				    ReadResult.Stop)
					return true;

				if (ReadAnalogueValues() == ReadResult.Stop)
					return true;

				if (ReadAnalogueSettings() == ReadResult.Stop)
					return true;

				return true;
			}
			finally
			{
				// Clears the per-pass state so the window is not kept and the next call starts at
				// the beginning.
				IsProcessing = false;
				MemoryWindow = null;
				CurrentMemoryOffset = BookmarkEditorPaneSite.childHandler;
			}
		}

		/// <summary>
		/// Returns Continue at once when the offset is already past the name block. Otherwise it
		/// resumes from the current offset through the header, GPI, status and name sections.
		/// </summary>
		ReadResult ReadStatus()
		{
			if ((int) CurrentMemoryOffset >= NameBlockEnd)
			{
				return ReadResult.Continue;
			}

			while ((int) CurrentMemoryOffset < RackHeaderEnd)
			{
				switch (CurrentMemoryOffset)
				{
					case BookmarkEditorPaneSite.childHandler:
						// After the rack type or rack ID is read, the goto shares the Skip(1) of
						// the plain header words, so each header word moves the offset forward by
						// exactly one.
						RouterCard.RackType = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
						goto case BookmarkEditorPaneSite.idInstance;

					case BookmarkEditorPaneSite.sessionPosition:
						RouterCard.RackId = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
						goto case BookmarkEditorPaneSite.idInstance;

					case BookmarkEditorPaneSite.idInstance:
					case BookmarkEditorPaneSite.userDataAvailable:
					case BookmarkEditorPaneSite.containerInstance:
						if (!Skip(1))
						{
							return ReadResult.Stop;
						}
						break;

					default:
						// Offsets below a section end must match a listed case; any other value
						// means the cursor is out of step and throws.
						throw new ApplicationException("Unexpected memory offset");
				}
			}

			// The GPI words go to two different serializers of the GPIO driver: nameHandle uses
			// AttachAssistant and firstVersion uses RebuildStore.
			while ((int) CurrentMemoryOffset < GpiBlockEnd)
			{
				switch (CurrentMemoryOffset)
				{
					case BookmarkEditorPaneSite.nameHandle:
						if (attachAssistantSelector == null)
						{
							attachAssistantSelector = driver => driver.AttachAssistant;
						}
						if (ReadGpiSerializer(attachAssistantSelector) != ReadResult.Continue)
						{
							return ReadResult.Stop;
						}
						break;

					case BookmarkEditorPaneSite.firstVersion:
						if (rebuildStoreSelector == null)
						{
							rebuildStoreSelector = driver => driver.RebuildStore;
						}
						if (ReadGpiSerializer(rebuildStoreSelector) != ReadResult.Continue)
						{
							return ReadResult.Stop;
						}
						break;

					default:
						throw new ApplicationException("Unexpected memory offset");
				}
			}

			// Each status word from 7 to 12 is read, traced and applied, and then Skip(1) runs
			// even for offsets with no case. The remaining gap is then skipped in one step, for
			// example 7 words from 13 to 20. When resuming between 13 and 20, only that gap is
			// skipped.
			if ((int) CurrentMemoryOffset < StatusBlockEnd)
			{
				while ((int) CurrentMemoryOffset < CardStatusEnd)
				{
					switch (CurrentMemoryOffset)
					{
						case BookmarkEditorPaneSite.nameLength:
							ushort cardStatus = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got card return status {0}",
							                            cardStatus);
							break;

						case BookmarkEditorPaneSite.namesList:
							ushort cardFirmwareVersion = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got rack firmware Id {0}",
							                            cardFirmwareVersion);
							RouterCard.FirmwareVersion = cardFirmwareVersion;
							break;

						case BookmarkEditorPaneSite.firstOptions:
							ushort io0Status = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got I/O card 0 status {0}",
							                            io0Status);

							IOCard.DeploymentLoader io0Card = GetIOCard(0);
							if (io0Card != null)
							{
								// Any non-zero status word sets ViewResource to true; a status of
								// zero sets it to false.
								io0Card.ViewResource = (io0Status != 0);
							}
							break;

						case BookmarkEditorPaneSite.activeCancel:
							ushort io0FirmwareVersion = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got I/O card 0 firmware Id {0}",
							                            io0FirmwareVersion);

							IOCard.DeploymentLoader io0Card2 = GetIOCard(0);
							if (io0Card2 != null)
							{
								io0Card2.FirmwareVersion = io0FirmwareVersion;
							}
							break;

						case BookmarkEditorPaneSite.idMap:
							ushort io1Status = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got I/O card 1 status {0}",
							                            io1Status);

							IOCard.DeploymentLoader io1Card = GetIOCard(1);
							if (io1Card != null)
							{
								io1Card.ViewResource = (io1Status != 0);
							}
							break;

						case BookmarkEditorPaneSite.dataMap:
							ushort io1FirmwareVersion = Memory.ControlHelper.SearchServer(MemoryWindow.CloseConfig());
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose,
							                            0,
							                            "Got I/O card 1 firmware Id {0}",
							                            io1FirmwareVersion);

							IOCard.DeploymentLoader io1Card2 = GetIOCard(1);
							if (io1Card2 != null)
							{
								io1Card2.FirmwareVersion = io1FirmwareVersion;
							}
							break;
					}

					if (!Skip(1))
					{
						return ReadResult.Stop;
					}
				}

				if (!Skip(StatusBlockEnd - (int) CurrentMemoryOffset))
				{
					return ReadResult.Stop;
				}
			}

			// The name serializer returns how many words it covers, and the offset jumps by that
			// amount; for example, offset 20 with a total of 10 gives 30. An AttachAssistant of 0
			// means the window is exhausted, so the read stops.
			if ((int) CurrentMemoryOffset >= StatusBlockEnd)
			{
				ushort total = RouterCard.NameInMemory.RegisterConfig(MemoryWindow, (uint) CurrentMemoryOffset);
				if (MemoryWindow.AttachAssistant == 0)
				{
					return ReadResult.Stop;
				}
				CurrentMemoryOffset = (BookmarkEditorPaneSite) (total + (int) CurrentMemoryOffset);
			}

			return ReadResult.Continue;
		}

		/// <summary>
		/// When the driver and its selected serializer both exist, the serializer consumes the
		/// word. Otherwise one word is skipped, so the offset stays aligned even without a GPIO
		/// driver.
		/// </summary>
		ReadResult ReadGpiSerializer(Func<GpiIODriver, Memory.MenuSerializer> selector)
		{
			GpiIODriver gpiIoServer = RouterCard.GpiIODriver;
			if (gpiIoServer != null)
			{
				Memory.MenuSerializer toggle = selector(gpiIoServer);
				if (toggle != null)
				{
					toggle.RegisterConfig(MemoryWindow, (uint) CurrentMemoryOffset);
					if (MemoryWindow.AttachAssistant == 0)
					{
						return ReadResult.Stop;
					}

					CurrentMemoryOffset = CurrentMemoryOffset + 1;
					return ReadResult.Continue;
				}
			}

			return Skip(1) ? ReadResult.Continue : ReadResult.Stop;
		}

		/// <summary>
		/// With the card present, every offset up to and including lastOffset goes to the matching
		/// serializer in ReduceDirectory, or is discarded with AttachContext(1). With no card, the
		/// window is skipped up to endOffset.
		/// </summary>
		ReadResult ReadIOCard(int index,
		                      BookmarkEditorPaneSite lastOffset,
		                      BookmarkEditorPaneSite endOffset)
		{
			IOCard.DeploymentLoader[] ioCards = RouterCard.HostedIOCards;
			IOCard.DeploymentLoader ioCard = ioCards.Length > index ? ioCards[index] : null;

			if (ioCard != null)
			{
				while (CurrentMemoryOffset <= lastOffset)
				{
					Memory.MenuSerializer toggle;
					if (ioCard.ReduceDirectory.TryGetValue((uint) CurrentMemoryOffset, out toggle))
					{
						toggle.RegisterConfig(MemoryWindow, (uint) CurrentMemoryOffset);
					}
					else
					{
						MemoryWindow.AttachContext(1);
					}

					// An AttachAssistant of 0 means the window ran dry, so the read stops and the
					// offset stays on the word that was not fully read.
					if (MemoryWindow.AttachAssistant == 0)
					{
						return ReadResult.Stop;
					}

					CurrentMemoryOffset = CurrentMemoryOffset + 1;
				}
			}
			else if (CurrentMemoryOffset < endOffset && !Skip(endOffset - CurrentMemoryOffset))
			{
				return ReadResult.Stop;
			}

			return ReadResult.Continue;
		}

		/// <summary>
		/// For each group of analogue values, asks AnalogueIO for its serializer. If there is no
		/// AnalogueIO or no serializer, all values up to AnalogueValuesEnd are skipped in one read;
		/// for example, offset 190 skips 320 words.
		/// </summary>
		ReadResult ReadAnalogueValues()
		{
			while ((int) CurrentMemoryOffset < AnalogueValuesEnd)
			{
				// The group number is the distance from the start divided by 10; for example,
				// offset 213 gives (213 - 190) / 10 = 2.
				uint num = (uint) ((int) CurrentMemoryOffset - AnalogueValuesStart)/AnalogueGroupSize;

				Memory.IconContext valueInfo = RouterCard.AnalogueIO != null
				                               	? RouterCard.AnalogueIO.AttachAssistant(num)
				                               	: null;

				if (valueInfo == null)
				{
					int valueCount = AnalogueValuesEnd - (int) CurrentMemoryOffset;
					if (MemoryWindow.AttachContext(valueCount) != valueCount)
						return ReadResult.Stop;

					CurrentMemoryOffset = CurrentMemoryOffset + valueCount;
					continue;
				}

				ushort total = valueInfo.RegisterConfig(MemoryWindow, (uint) CurrentMemoryOffset);
				if (MemoryWindow.AttachAssistant == 0)
				{
					return ReadResult.Stop;
				}

				CurrentMemoryOffset = (BookmarkEditorPaneSite) (total + (int) CurrentMemoryOffset);
			}

			return ReadResult.Continue;
		}

		/// <summary>
		/// Settings groups are counted from AnalogueValuesEnd; for example, offset 545 gives group
		/// 3. Unlike the values, a missing group stops the pass instead of being skipped.
		/// </summary>
		ReadResult ReadAnalogueSettings()
		{
			while ((int) CurrentMemoryOffset < AnalogueSettingsEnd)
			{
				uint groupId = (uint) ((int) CurrentMemoryOffset - AnalogueValuesEnd)/AnalogueGroupSize;

				Memory.IconContext valueInfo = RouterCard.AnalogueIO != null
				                               	? RouterCard.AnalogueIO.DisconnectServer(groupId)
				                               	: null;
				if (valueInfo == null)
				{
					return ReadResult.Stop;
				}

				ushort total = valueInfo.RegisterConfig(MemoryWindow, (uint) CurrentMemoryOffset);
				if (MemoryWindow.AttachAssistant == 0)
				{
					return ReadResult.Stop;
				}
				CurrentMemoryOffset = (BookmarkEditorPaneSite) (total + (int) CurrentMemoryOffset);
			}

			return ReadResult.Continue;
		}

		/// <summary>
		/// Moves the offset forward only when the window delivers exactly count words. On a short
		/// read it returns false and leaves the offset unchanged.
		/// </summary>
		bool Skip(int count)
		{
			if (MemoryWindow.AttachContext(count) != count)
			{
				return false;
			}

			CurrentMemoryOffset = CurrentMemoryOffset + count;
			return true;
		}


		//  Enumerations

		#region Nested type: ReadResult

		enum ReadResult
		{
			Continue,
			Stop
		}

		#endregion

		/// <summary>
		///   <para>Finalize called from the garbage collector</para>
		/// </summary>
		~ContextOptionsPaneSite()
		{
			Dispose(false);
		}

		#region IDisposable Members

		/// <summary>
		///   <para>
		///     Releases the references to the router card and the memory window.
		///   </para>
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path, with disposing false, does nothing, because the class only clears
		/// managed references.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				RouterCard = null;

				MemoryWindow = null;
			}
		}

		#endregion
	}

	#endregion

	#region BookmarkServicePaneSite

	/// <summary>
	/// Uses signal Ioo, the Origin docking value and a names list of uint.MaxValue. It maps every
	/// I/O style to card type 1, so Unspecified does not throw here, but RegisterStreams still
	/// throws for it on remote slots.
	/// </summary>
	sealed class BookmarkServicePaneSite : ActionResolverPaneSite
	{
		public BookmarkServicePaneSite(IODevice.ResourceHelper resourceHelper) : base(resourceHelper)
		{
		}

		public override Signals ChangeMethod
		{
			get { return Signals.Ioo; }
		}

		public override ushort FindDockingPane
		{
			get { return (ushort) RoutingAssignerArgs.IoStyle.Origin; }
		}

		public override uint namesList
		{
			get { return uint.MaxValue; }
		}

		protected override int CleanTextFile(RoutingAssignerArgs.IoStyle ioStyle)
		{
			return 1;
		}
	}

	#endregion

	#region ContextQueuePaneSite

	/// <summary>
	/// Uses signal Oh and the Origin docking value. It maps Origin to card type 6 and Terminal to
	/// card type 5, and rejects Unspecified and unknown styles.
	/// </summary>
	sealed class ContextQueuePaneSite : ActionResolverPaneSite
	{
		public ContextQueuePaneSite(IODevice.ResourceHelper resourceHelper) : base(resourceHelper)
		{
		}

		public override Signals ChangeMethod
		{
			get { return Signals.Oh; }
		}

		public override ushort FindDockingPane
		{
			get { return (ushort) RoutingAssignerArgs.IoStyle.Origin; }
		}

		public override uint namesList
		{
			get { return uint.MaxValue; }
		}

		protected override int CleanTextFile(RoutingAssignerArgs.IoStyle ioStyle)
		{
			switch (ioStyle)
			{
				case RoutingAssignerArgs.IoStyle.Unspecified:
					throw new InvalidOperationException();

				case RoutingAssignerArgs.IoStyle.Origin:
					return 6;

				case RoutingAssignerArgs.IoStyle.Terminal:
					return 5;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	#endregion

	#region DiskDesignerPaneSite

	/// <summary>
	/// Registers the input stacks with the file table and subscribes to ValueUpdated on each one.
	/// Any single change rebuilds the whole collection and passes it to ViewSolution.
	/// </summary>
	sealed class DiskDesignerPaneSite : PRIRORA.GpiIO.PageService
	{
		readonly IODevice.FileTable fileTable;
		readonly IODevice.SelectionStack<bool>[] gpis;
		static Func<IODevice.SelectionStack<bool>, Gpio.State> stateSelector;

		static Func<Gpio.State, int, Gpio> gpioSelector;

		public DiskDesignerPaneSite(IODevice.FileTable fileTable, IODevice.SelectionStack<bool>[] gpis) : base(gpis.Length)
		{
			this.fileTable = fileTable;
			this.gpis = gpis;

			fileTable.SplitDialog(gpis.Cast<IODevice.DeploymentManager>().ToArray());

			//  Register for change notifications on each gpi
			foreach (IODevice.SelectionStack<bool> item in this.gpis)
				item.ValueUpdated += OnValueUpdated;
		}

		public IODevice.FileTable BatchBuildDomain
		{
			get { return fileTable; }
		}

		/// <summary>
		/// Returns the index of the file table's change condition.
		/// </summary>
		public override int AttachPackage
		{
			get { return BatchBuildDomain.ChangeCondition.Index; }
		}

		void OnValueUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			ViewSolution(BuildGpioCollection());
		}

		/// <summary>
		/// Uses the indexed Select overload, so GPIO numbers are 1-based positions; for example,
		/// stacks [true, false] become Gpio(1, High) and Gpio(2, Low).
		/// </summary>
		GpioCollection BuildGpioCollection()
		{
			IODevice.SelectionStack<bool>[] toggles = gpis;
			if (stateSelector == null)
				stateSelector = ToState;
			IEnumerable<Gpio.State> gpioStates = toggles.Select(stateSelector);
			if (gpioSelector == null)
				gpioSelector = ToGpio;

			var gpioCollection = new GpioCollection(gpioStates.Select(gpioSelector).ToList());
			return gpioCollection;
		}

		static Gpio.State ToState(IODevice.SelectionStack<bool> gpi)
		{
			return gpi.FormattedValue ? Gpio.State.High : Gpio.State.Low;
		}

		static Gpio ToGpio(Gpio.State state, int index)
		{
			return new Gpio(index + 1, state);
		}
	}

	#endregion

	#region XmlFileStreamPaneSite

	/// <summary>
	/// Registers the output stacks with the file table and applies requested GPIO states to them.
	/// </summary>
	sealed class XmlFileStreamPaneSite : PRIRORA.GpiIO.MemoryProvider
	{
		readonly IODevice.FileTable fileTable;
		readonly IODevice.SelectionStack<bool>[] gpos;

		public XmlFileStreamPaneSite(IODevice.FileTable fileTable, IODevice.SelectionStack<bool>[] gpos) : base(gpos.Length)
		{
			this.fileTable = fileTable;
			this.gpos = gpos;

			fileTable.SplitDialog(gpos.Cast<IODevice.DeploymentManager>().ToArray());
		}

		public IODevice.FileTable BatchBuildDomain
		{
			get { return fileTable; }
		}

		public override int AttachPackage
		{
			get { return BatchBuildDomain.ChangeCondition.Index; }
		}

		protected override void CopyCommand()
		{
			// Converts each 1-based GPIO number back to an array index and skips numbers outside
			// the array; for example, Gpio 3 with two outputs is skipped. High requests true and
			// any other state requests false.
			foreach (Gpio gpio in Utils.PaneTokenPaneSite.RebuildNode(States.GpioList))
			{
				int index = gpio.Number - 1;
				if (index >= 0 && index < gpos.Length)
					gpos[index].RequestSet(gpio.Status == Gpio.State.High);
			}
		}
	}

	#endregion

	#region MenuItemScopePaneSite

	/// <summary>
	/// Passes the file table's condition index and the trace source to the LineManager base, and
	/// exposes the table.
	/// </summary>
	sealed class MenuItemScopePaneSite : MidiIO.LineManager
	{
		readonly IODevice.FileTable fileTable;

		public MenuItemScopePaneSite(IODevice.FileTable fileTable, PRIRORA.Severity.SeverityTraceSource trace)
			: base(fileTable.ChangeCondition.Index, trace)
		{
			this.fileTable = fileTable;
		}

		public IODevice.FileTable BatchBuildDomain
		{
			get { return fileTable; }
		}
	}

	#endregion

	/// <summary>
	/// Only RouterCard is implemented by subclasses; the other three IHostsRouterCard members throw
	/// NotSupportedException, so callers may use RouterCard alone.
	/// </summary>
	abstract class DatabaseQueuePaneSite : IHostsRouterCard
	{
		#region IHostsRouterCard Members

		/// <summary>
		/// Returns a routing-style card object.
		/// </summary>
		public abstract Card041 RouterCard { get; }

		public IODevice.Memory.PluginSerializer ReaderWriter
		{
			get { throw new NotSupportedException(); }
		}

		public PRIRORA.RalneRen.SettingsViewer.IRealValueSetting OperatingLevelSetting
		{
			get { throw new NotSupportedException(); }
		}

		public PRIRORA.Severity.SeverityTraceSource Trace
		{
			get { throw new NotSupportedException(); }
		}

		#endregion
	}
}
