using Blacklight;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using NetworkTypes;
using Sound;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	/// <summary>
	/// Amp and cabinet simulation block with one input route, seven tone values, post gain,
	/// in-state and sample rate.
	/// </summary>
	public sealed class BookmarkToken : NodeService, MenuItemAttribute, NetworkTable
	{
		/// <summary>
		/// Placeholder sample rate kept until a real rate is set, matching the auto gain block.
		/// </summary>
		const double lockCache = 99999.0;

		bool containerCollection;

		float syncObject, versionCollection, activeFont, firstData, previousData, dataHeader, reasonMap, firstNode;

		double timerInitialized;

		public BookmarkToken(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, 4906 /* PropIDs.Instrument_AmpSimp */, MemoryCollection.previousTimer)
		{
			DisposeSymbol();
		}

		public override void DisposeSymbol()
		{
			// The route stays at the default until set from the configuration file, so a reset
			// leaves it unassigned.
			userDataInitialized = MemoryCollection.cancelInitialized; // this value is invalid until it's updated from the CONFIGTOOL file
			containerCollection = false;

			// Pre amp and post gain reset to 1 and the five tone values to 0.
			syncObject = 1.0f;
			versionCollection = 0.0f;
			activeFont = 0.0f;
			firstData = 0.0f;
			previousData = 0.0f;
			dataHeader = 0.0f;
			reasonMap = 0.0f;

			firstNode = 1.0f;

			timerInitialized = lockCache;
		}

		public override void HideNetwork(BuilderOptions urlList)
		{
			lock(categoryID)
			{
				// A fixed 128-byte message; the fields written below take well under that, so new
				// fields fit without changing the size.
				ConfigQueue e = ConfigQueue.UnregisterEditor(4900, 128);

				// Field order is the message layout the device reads; changing it shifts every
				// later field.
				e.DisconnectDialog(SaveDialog);
				e.QuoteOptions(userDataID);
				e.QuoteOptions(containerCollection);

				e.DisconnectDialog(userDataInitialized);

				e.CheckMenuItem(syncObject);
				e.CheckMenuItem(versionCollection);
				e.CheckMenuItem(activeFont);
				e.CheckMenuItem(firstData);
				e.CheckMenuItem(previousData);
				e.CheckMenuItem(dataHeader);
				e.CheckMenuItem(reasonMap);

				e.CheckMenuItem(firstNode);

				// Sample rate goes last in the message here but first in the auto gain message.
				e.ExtractBuilder(timerInitialized);

				urlList.DeleteToolbox(e, false);
			}
		}

		public bool FindToolbar
		{
			set
			{
				lock(categoryID)
				{
					containerCollection = value;
					DisposeToolbar(4904 /* PropIDs.Instrument_AmpSimp_InState */, containerCollection);
				}
			}
		}

		double NetworkTable.QuoteConnection
		{
			set
			{
				lock(categoryID)
				{
					timerInitialized = value;
					BuildComponent(4924 /* PropIDs.Instrument_AmpSimp_SampleRate */, timerInitialized);
				}
			}
		}

		/// <summary>
		/// Pre amp; each tone setter below stores the value and sends it right away under the lock
		/// so the model and the device stay in step.
		/// </summary>
		public float DeleteMemory
		{
			set
			{
				lock(categoryID)
				{
					syncObject = value;
					ReplaceRegistry(4908 /* PropIDs.Instrument_AmpSimp_PreAmp */, syncObject);
				}
			}
		}

		public float FreeFunction
		{
			set
			{
				lock(categoryID)
				{
					versionCollection = value;
					ReplaceRegistry(4910 /* PropIDs.Instrument_AmpSimp_Buzz */, versionCollection);
				}
			}
		}

		public float ListAssistant
		{
			set
			{
				lock(categoryID)
				{
					activeFont = value;
					ReplaceRegistry(4912 /* PropIDs.Instrument_AmpSimp_Punch */, activeFont);
				}
			}
		}

		public float ProcessAddin
		{
			set
			{
				lock(categoryID)
				{
					firstData = value;
					ReplaceRegistry(4914 /* PropIDs.Instrument_AmpSimp_Crunch */, firstData);
				}
			}
		}

		public float ChangeStore
		{
			set
			{
				lock(categoryID)
				{
					previousData = value;
					ReplaceRegistry(4916 /* PropIDs.Instrument_AmpSimp_Drive */, previousData);
				}
			}
		}

		public float OpenServer
		{
			set
			{
				lock(categoryID)
				{
					dataHeader = value;
					ReplaceRegistry(4918 /* PropIDs.Instrument_AmpSimp_Low */, dataHeader);
				}
			}
		}

		public float CloneMemory
		{
			set
			{
				lock(categoryID)
				{
					reasonMap = value;
					ReplaceRegistry(4920 /* PropIDs.Instrument_AmpSimp_High */, reasonMap);
				}
			}
		}

		// gain
		public float IncreaseCondition
		{
			set
			{
				lock(categoryID)
				{
					firstNode = value;
					ReplaceRegistry(4922 /* PropIDs.Instrument_AmpSimp_PostGain */, firstNode);
				}
			}
		}

		/// <summary>
		/// Unlike the auto gain export, the first call starts the chain directly and later calls
		/// are skipped once one fails.
		/// </summary>
		public override bool AddView(EditorConverter urlList)
		{
			bool e = DisableAddin(urlList, 4903 /* PropIDs.Instrument_AmpSimp_Used */, "Amp Cab used", userDataID);
			e = e && DisableAddin(urlList, 4905 /* PropIDs.Instrument_AmpSimp_InState */, "Amp Cab in state", containerCollection);
			e = e && CopyFunction(urlList, 4907 /* PropIDs.Instrument_AmpSimp_InputRoute */, "Amp Cab input route", userDataInitialized);

			e = e && QuoteStub(urlList, 4909 /* PropIDs.Instrument_AmpSimp_PreAmp */, "Amp Cab pre amp", syncObject);
			e = e && QuoteStub(urlList, 4911 /* PropIDs.Instrument_AmpSimp_Buzz */, "Amp Cab buzz", versionCollection);
			e = e && QuoteStub(urlList, 4913 /* PropIDs.Instrument_AmpSimp_Punch */, "Amp Cab punch", activeFont);
			e = e && QuoteStub(urlList, 4915 /* PropIDs.Instrument_AmpSimp_Crunch */, "Amp Cab crunch", firstData);
			e = e && QuoteStub(urlList, 4917 /* PropIDs.Instrument_AmpSimp_Drive */, "Amp Cab drive", previousData);
			e = e && QuoteStub(urlList, 4919 /* PropIDs.Instrument_AmpSimp_Low */, "Amp Cab low", dataHeader);
			e = e && QuoteStub(urlList, 4921 /* PropIDs.Instrument_AmpSimp_High */, "Amp Cab high", reasonMap);

			e = e && QuoteStub(urlList, 4923 /* PropIDs.Instrument_AmpSimp_PostGain */, "Amp Cab post gain", firstNode);

			// The sample rate is exported last, after all gain and tone values.
			e = e && AddAssistant(urlList, 4925 /* PropIDs.Instrument_AmpSimp_SampleRate */, "Amp Cab sample rate", timerInitialized);

			return e;
		}
	}
}
