/*
 * Decodes a Card041 memory image into the router card, its hosted I/O cards and its analogue
 * cards, alongside small classes that supply fixed card settings. ExitXmlFile runs the stages in a
 * fixed order: rack registers, the two hosted I/O cards, then the first and second analogue banks.
 * Each stage continues from the offset the previous one left in CurrentMemoryOffset, and the whole
 * parse stops once the memory window runs out. The window and offset fields are set only for the
 * duration of one ExitXmlFile call.
 */
using System;
using System.Diagnostics;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using IOCard;

using PRIRORA.Severity;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace RouterCard
{
	internal sealed class FunctionEditorAspectToken : ActivityStackAspectToken
	{
		public FunctionEditorAspectToken(VectorResolver queryID)
			: base(queryID)
		{
		}



		public override Signals ReplaceToolbar
		{
			get { return Signals.CurveData; }
		}



		public override ushort SortVector
		{
			get { return 1; }
		}



		public override UInt32 session
		{
			// The base class's UncheckRegistry assigns this value to the ActivatorSet's session.
			get { return UInt32.MaxValue; }
		}



		/// <summary>
		/// PublishClient maps to family code 5 and ReduceSelection to 6. Unknown and any other
		/// style throw, so UncheckRegistry fails for those profiles.
		/// </summary>
		protected override Int32 ClearPlugin(RoutingAssignerArgs.IoStyle queryID)
		{
			switch (queryID)
			{
				case RoutingAssignerArgs.IoStyle.Unknown:
					throw new InvalidOperationException();

				case RoutingAssignerArgs.IoStyle.PublishClient:
					return 5;

				case RoutingAssignerArgs.IoStyle.ReduceSelection:
					return 6;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}



	internal sealed class ImageScopeAspectToken : IDisposable
	{
		private enum ParseState
		{
			Continue,
			EndOfData,
		}



		/// <summary>
		/// These offsets are compared against CurrentMemoryOffset cast to Int32. The rack header
		/// lies below 5, the GPI registers at 5 and 6, the status registers below 13, and the names
		/// from 20 to 30. Analogue banks of 10-register cards start at 190 and at 510 and end at
		/// 830.
		/// </summary>
		private const Int32 RackHeaderEnd			= 5;
		private const Int32 GpiRegistersEnd			= 7;
		private const Int32 StatusRegistersEnd		= 13;
		private const Int32 NameRegistersStart		= 20;
		private const Int32 NameRegistersEnd		= 30;
		private const Int32 AnalogueRegisterSize	= 10;
		private const Int32 FirstAnalogueBankStart	= 190;
		private const Int32 SecondAnalogueBankStart	= 510;
		private const Int32 SecondAnalogueBankEnd	= 830;



		public ImageScopeAspectToken(Card041 queryID)
		{
			this.RouterCard	= queryID;
		}



		public Card041 RouterCard
		{
			get { return routerCard; }
			set { routerCard = value; }
		}



		private PageLoader MemoryWindow
		{
			get { return memoryWindow; }
			set { memoryWindow = value; }
		}



		private ActivatorInfoAspectToken CurrentMemoryOffset
		{
			get { return currentMemoryOffset; }
			set { currentMemoryOffset = value; }
		}



		/// <summary>
		/// Returns null rather than throwing when the card array is shorter than index + 1. For
		/// example, index 1 with a single hosted card gives null.
		/// </summary>
		private FileType GetHostedCard(Int32 index)
		{
			FileType[]	wCards = RouterCard.HostedIOCards;

			if (wCards.Length < (index + 1))
			{
				return null;
			}

			return wCards[index];
		}



		private Boolean IsProcessing
		{
			get { return isProcessing; }
			set { isProcessing = value; }
		}



		/// <summary>
		/// Returns false only when the card is not joined and SplitDevice rejects the window. Every
		/// other path returns true, including running out of data part-way. activeFont is the
		/// register offset at which reading in queryID begins.
		/// </summary>
		public Boolean ExitXmlFile(PageLoader queryID, ActivatorInfoAspectToken activeFont)
		{
			try
			{
				CurrentMemoryOffset	= activeFont;
				MemoryWindow		= queryID;
				IsProcessing		= true;



				if (!RouterCard.JoinComponent)
				{
					if (!RouterCard.SplitDevice(MemoryWindow))
					{
						return false;
					}

					// For an unjoined card, the block returned by SaveStub is wrapped in a new
					// PageLoader spanning its whole length, and parsing restarts at offset
					// queryID.
					UInt32[]	wMemoryBlock	= MemoryWindow.SaveStub();
					MemoryWindow				= new PageLoader(wMemoryBlock, 0, (UInt32)(wMemoryBlock.Length));
					CurrentMemoryOffset			= ActivatorInfoAspectToken.queryID;
				}



				// The order of these stages matters because each reader expects the offset to have
				// reached its region. An early EndOfData still ends the parse with true, keeping
				// whatever was decoded so far.
				if (ReadRackRegisters() == ParseState.EndOfData)
				{
					return true;
				}

				if (ReadIOCardRegisters(0, ActivatorInfoAspectToken.namesDisposed, ActivatorInfoAspectToken.nameHandle) == ParseState.EndOfData)
				{
					return true;
				}

				if (ReadIOCardRegisters(1, ActivatorInfoAspectToken.propStoreLength, ActivatorInfoAspectToken.firstHandler) == ParseState.EndOfData)
				{
					return true;
				}

				if (ReadFirstAnalogueBank() == ParseState.EndOfData)
				{
					return true;
				}

				if (ReadSecondAnalogueBank() == ParseState.EndOfData)
				{
					return true;
				}

				return true;
			}
			finally
			{
				// These fields are reset in finally so no window or offset outlives the call, even
				// when a reader throws on an unexpected offset.
				IsProcessing		= false;
				MemoryWindow		= null;
				CurrentMemoryOffset	= ActivatorInfoAspectToken.queryID;
			}
		}



		private ParseState ReadRackRegisters()
		{
			// An offset already past the name registers means the rack section is not in this
			// image, so nothing here is read.
			if ((Int32)CurrentMemoryOffset >= NameRegistersEnd)
			{
				return ParseState.Continue;
			}


			// Each header offset below RackHeaderEnd must be one of the five listed members, or
			// the parse throws. Two of them are decoded into RackType and RackId, and the rest are
			// skipped.
			while ((Int32)CurrentMemoryOffset < RackHeaderEnd)
			{
				switch (CurrentMemoryOffset)
				{
					case ActivatorInfoAspectToken.queryID:
						RouterCard.RackType = MemoryWindow.UncheckRegistry().PublishClient();
						break;

					case ActivatorInfoAspectToken.activeFont:
						RouterCard.RackId = MemoryWindow.UncheckRegistry().PublishClient();
						break;

					case ActivatorInfoAspectToken.sessionCache:
					case ActivatorInfoAspectToken.uriHandle:
					case ActivatorInfoAspectToken.pathCache:
						break;

					default:
						throw new ApplicationException("Unexpected memory offset");
				}

				if (!Skip(1))
				{
					return ParseState.EndOfData;
				}
			}


			// Neither GPI case moves the offset itself. ReadGpiRegister advances it by exactly one
			// whenever it returns Continue, which lets this loop end.
			while ((Int32)CurrentMemoryOffset < GpiRegistersEnd)
			{
				switch (CurrentMemoryOffset)
				{
					case ActivatorInfoAspectToken.uriCache:
						if (ReadGpiRegister(GetFirstGpiRegister) != ParseState.Continue)
						{
							return ParseState.EndOfData;
						}
						break;

					case ActivatorInfoAspectToken.previousHandler:
						if (ReadGpiRegister(GetSecondGpiRegister) != ParseState.Continue)
						{
							return ParseState.EndOfData;
						}
						break;

					default:
						throw new ApplicationException("Unexpected memory offset");
				}
			}



			// The status block is read only while the offset is still before the name registers.
			// Offsets without a case are passed over by Skip(1) without being decoded.
			if ((Int32)CurrentMemoryOffset < NameRegistersStart)
			{
				while ((Int32)CurrentMemoryOffset < StatusRegistersEnd)
				{
					switch (CurrentMemoryOffset)
					{
						case ActivatorInfoAspectToken.activePropStore:
							UInt16	wStatus = MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, (Int32)0, "Got card return status {0}", wStatus);
							break;

						case ActivatorInfoAspectToken.session:
							UInt16	wId	= MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, (Int32)0, "Got rack firmware Id {0}", wId);
							RouterCard.FirmwareVersion	= wId;
							break;

						case ActivatorInfoAspectToken.cancelList:
							UInt16	wIO1Status	= MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, (Int32)0, "Got I/O card 0 status {0}", wIO1Status);
							FileType	wIO1		= GetHostedCard(0);
							if (wIO1 != null)
							{
								// A status of 0 sets ToggleNetwork to false and any other value
								// sets it to true. If no card is hosted at that index, the value
								// read is discarded.
								wIO1.ToggleNetwork = (Boolean)(!(wIO1Status == 0U));
							}
							break;

						case ActivatorInfoAspectToken.syncObjectDisposed:
							UInt16	wIO1ID	= MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", wIO1ID);
							FileType	wCard	= GetHostedCard(0);
							if (wCard != null)
							{
								wCard.FirmwareVersion	= (Int32)(wIO1ID);
							}
							break;

						case ActivatorInfoAspectToken.queryLength:
							UInt16	wIO2Status	= MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", wIO2Status);
							FileType	wIO2 = GetHostedCard(1);
							if (wIO2 != null)
							{
								wIO2.ToggleNetwork = (Boolean)(!(wIO2Status == 0U));
							}
							break;

						case ActivatorInfoAspectToken.cancelCount:
							UInt16	wIO2ID	= MemoryWindow.UncheckRegistry().PublishClient();
							RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", wIO2ID);
							FileType	wCard2		= GetHostedCard(1);
							if (wCard2 != null)
							{
								wCard2.FirmwareVersion	= (Int32)(wIO2ID);
							}
							break;
					}
					if (!Skip(1))
					{
						return ParseState.EndOfData;
					}
				}
				// The gap up to NameRegistersStart is skipped in one step; from offset 13 that is
				// 20 − 13 = 7 positions.
				if (!Skip(NameRegistersStart - (Int32)CurrentMemoryOffset))
				{
					return ParseState.EndOfData;
				}
			}


			if ((Int32)CurrentMemoryOffset >= NameRegistersStart)
			{
				// The name decoder returns how many offsets it consumed, and that count is added
				// to the offset. A window left with UncheckAction 0 is treated as end of data.
				UInt16	wIncrement	= this.RouterCard.NameInMemory.EditClient(MemoryWindow, (UInt32)(CurrentMemoryOffset));
				
				if (MemoryWindow.UncheckAction == 0U)
				{
					return ParseState.EndOfData;
				}

				CurrentMemoryOffset	+= wIncrement;
			}

			return ParseState.Continue;
		}



		/// <summary>
		/// The selector chooses which of the driver's two registers to decode. With no driver or no
		/// register the position is skipped instead, so the offset advances by one in every
		/// Continue case.
		/// </summary>
		private ParseState ReadGpiRegister(Func<GpiIODriver, SymbolToken> selector)
		{
			GpiIODriver		wGpi	= RouterCard.GpiIODriver;
			if (wGpi != null)
			{
				SymbolToken	wToken	= selector(wGpi);

				if (wToken != null)
				{
					wToken.EditClient(MemoryWindow, (UInt32)(CurrentMemoryOffset));
					if (MemoryWindow.UncheckAction == 0U)
					{
						return ParseState.EndOfData;
					}

					CurrentMemoryOffset++;
					return ParseState.Continue;
				}
			}

			if (!Skip(1))
			{
				return ParseState.EndOfData;
			}

			return ParseState.Continue;
		}



		private ParseState ReadIOCardRegisters(Int32 index, ActivatorInfoAspectToken lastOffset, ActivatorInfoAspectToken endOffset)
		{
			FileType[]		wTopFoes	= RouterCard.HostedIOCards;
			FileType			wTopFoe	= wTopFoes.Length > index ? wTopFoes[index] : null;
			SymbolToken	wToken;

			if (wTopFoe == null)
			{
				// With no hosted card at this index, the range up to endOffset is skipped in one
				// step. If the offset is already at or past endOffset, nothing is skipped.
				if (CurrentMemoryOffset < endOffset && !Skip(endOffset - CurrentMemoryOffset))
				{
					return ParseState.EndOfData;
				}
				return ParseState.Continue;
			}

			// lastOffset is inclusive. An offset with no registered token is stepped over by
			// advancing the window one position, while the loop increment keeps
			// CurrentMemoryOffset in step.
			for (; CurrentMemoryOffset <= lastOffset; CurrentMemoryOffset++)
			{
				if (wTopFoe.DeployEditor.TryGetValue((UInt32)CurrentMemoryOffset, out wToken))
				{
					wToken.EditClient(MemoryWindow, (UInt32)(CurrentMemoryOffset));
				}
				else
				{
					MemoryWindow.SearchComponent(1);
				}
				if (MemoryWindow.UncheckAction == 0U)
				{
					return ParseState.EndOfData;
				}
			}
			return ParseState.Continue;
		}



		private ParseState ReadFirstAnalogueBank()
		{
			while ((Int32)CurrentMemoryOffset < SecondAnalogueBankStart)
			{
				// Each analogue card spans AnalogueRegisterSize offsets, so the card index is the
				// distance from the bank start divided by 10. For example, offset 210 gives (210 −
				// 190) / 10 = 2.
				UInt32	wIndex		= (UInt32)((Int32)CurrentMemoryOffset - FirstAnalogueBankStart) / AnalogueRegisterSize;
				GroupTable	wAnalogExpander	= RouterCard.AnalogueIO;
				NodeResolver	wAnalogCard		= (wAnalogExpander != null) ? wAnalogExpander.UncheckAction(wIndex) : null;

				// The first missing card ends this bank: everything up to SecondAnalogueBankStart
				// is skipped, so the second bank begins at its fixed offset.
				if (wAnalogCard == null)
				{
					Int32	wSkip	= SecondAnalogueBankStart - (Int32)CurrentMemoryOffset;

					if (MemoryWindow.SearchComponent(wSkip) != wSkip)
					{
						return ParseState.EndOfData;
					}

					CurrentMemoryOffset	+= wSkip;
					continue;
				}

				UInt16	wIncrement	= wAnalogCard.EditClient(MemoryWindow, (UInt32)(CurrentMemoryOffset));
				if (MemoryWindow.UncheckAction == 0U)
				{
					return ParseState.EndOfData;
				}

				CurrentMemoryOffset	+= wIncrement;
			}
			return ParseState.Continue;
		}



		private ParseState ReadSecondAnalogueBank()
		{
			while ((Int32)CurrentMemoryOffset < SecondAnalogueBankEnd)
			{
				UInt32	wIndex			= (UInt32)((Int32)CurrentMemoryOffset - SecondAnalogueBankStart) / AnalogueRegisterSize;
				GroupTable	wAnalogExpander	= RouterCard.AnalogueIO;
				// Unlike the first bank, a missing card here stops the parse with EndOfData.
				// Offset 530 selects card (530 − 510) / 10 = 2 through a separate lookup on the
				// expander.
				NodeResolver	wAnalogCard		= (wAnalogExpander != null) ? wAnalogExpander.ExitXmlFile(wIndex) : null;

				if (wAnalogCard == null)
				{
					return ParseState.EndOfData;
				}

				UInt16		wIncrement	= wAnalogCard.EditClient(MemoryWindow, (UInt32)(CurrentMemoryOffset));
				if (MemoryWindow.UncheckAction == 0U)
				{
					return ParseState.EndOfData;
				}

				CurrentMemoryOffset			+= wIncrement;
			}
			return ParseState.Continue;
		}



		/// <summary>
		/// The offset moves only when the window reports exactly count positions passed, which
		/// keeps the offset and the window in step. A shorter result means the data has run out.
		/// </summary>
		private Boolean Skip(Int32 count)
		{
			if (MemoryWindow.SearchComponent(count) != count)
			{
				return false;
			}

			CurrentMemoryOffset += count;
			return true;
		}



		~ImageScopeAspectToken()
		{
			Dispose(false);
		}



		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}



		/// <summary>
		/// The finalizer path does nothing; references are cleared only when Dispose() is called
		/// directly.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				RouterCard		= null;
				MemoryWindow	= null;
			}
		}


		private static SymbolToken GetFirstGpiRegister(GpiIODriver driver)
		{
			return driver.UncheckAction;
		}


		private static SymbolToken GetSecondGpiRegister(GpiIODriver driver)
		{
			return driver.SortPlugin;
		}


		private Card041			routerCard;
		private PageLoader	memoryWindow;
		private ActivatorInfoAspectToken		currentMemoryOffset;
		private Boolean				isProcessing;
	}



	/// <summary>
	/// Implements IHostsRouterCard with only the router card available. Subclasses supply
	/// RouterCard, and the other three members throw NotSupportedException.
	/// </summary>
	internal abstract class NetworkStackAspectToken
		:
		IHostsRouterCard
	{
		protected NetworkStackAspectToken()
		{
			return;
		}



		public abstract Card041 RouterCard
		{
			get;
		}



		public DomainStack ReaderWriter
		{
			get
			{
				throw new NotSupportedException();
			}
		}



		public IRealValueSetting OperatingLevelSetting
		{
			get
			{
				throw new NotSupportedException();
			}
		}



		public SeverityTraceSource Trace
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}



	internal sealed class AssemblyInvokerAspectToken : ActivityStackAspectToken
	{
		public AssemblyInvokerAspectToken(VectorResolver queryID)
			: base(queryID)
		{
		}



		public override Signals ReplaceToolbar
		{
			get { return Signals.ChartList; }
		}



		public override ushort SortVector
		{
			get { return 1; }
		}



		public override UInt32 session
		{
			get { return UInt32.MaxValue; }
		}



		/// <summary>
		/// Returns family code 1 for every I/O style, including Unknown, whereas
		/// FunctionEditorAspectToken throws for Unknown.
		/// </summary>
		protected override Int32 ClearPlugin(RoutingAssignerArgs.IoStyle queryID)
		{
			return 1;
		}
	}
}
