using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
	/// <summary>
	/// Auto gain block with 16 channels of per-channel input route, input mute, channel mute and
	/// pre gain, plus shared in-state, sample rate, used channel count and post gain.
	/// </summary>
	public class AutoGainProcess : MeteredProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		/// <summary>
		/// Placeholder sample rate held until a real one arrives; Init resets to it, so a
		/// reset block reports this value until the rate is set again.
		/// </summary>
		public const double colorDisposed = 99999.0;

		public const int lastPath = 16;

		readonly int variableCollection;
		readonly int userDataCollection;
		int lineLength;
		bool containerCollection;
		double timerInitialized;
		int[] userDataInitialized;
		bool[] previousPath;
		bool[] uriList;
		float[] pathCount;
		float firstNode;
		float attackMs;
		float releaseMs;

		public AutoGainProcess(ISendsToConnections urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, DetachStore(cancelInitialized))
		{
			// The same constant ID for every instance; SetInputRoute sends route changes under it
			// with the channel index as the second argument.
			variableCollection = 4208;	// PropIDs.Instrument_CompressorSimp
			userDataCollection = FixedRoutes.AUTO_GAIN_START_SLOT;
			userDataInitialized = new int[lastPath];
			previousPath = new bool[lastPath];
			uriList = new bool[lastPath];
			pathCount = new float[lastPath];

			Init();
		}

		static List<MeterID> DetachStore(int urlList)
		{
			List<MeterID> e = new List<MeterID>();
			// Each instance takes its own block of 16 consecutive indices, so instance 2 uses 32
			// through 47 and instances never overlap.
			int o = urlList * lastPath;
			for(int p = 0; p < lastPath; p++) { e.Add(new MeterID(14, o + p)); }
			return e;
		}

		public override void Init()
		{
			// After a reset all 16 channels count as used.
			lineLength = lastPath;
			containerCollection = false;

			timerInitialized = colorDisposed;

			for(int e = 0; e < userDataInitialized.Length; e++) { userDataInitialized[e] = FixedRoutes.SILENCE; }
			for(int o = 0; o < previousPath.Length; o++) { previousPath[o] = false; }
			for(int p = 0; p < uriList.Length; p++) { uriList[p] = false; }
			for(int q = 0; q < pathCount.Length; q++) { pathCount[q] = 0.0f; }

			firstNode = 0.0f;
		}

		public override void ResendMessages(ISendsToConnections urlList)
		{
			lock(m_lock)
			{
				// Size is 14 fixed bytes plus the arrays at their element widths plus 8: 14 + 64 +
				// 16 + 16 + 64 + 8 = 182 for 16 channels.
				TxMessage e = TxMessage.Allocate(4200, 14 + userDataInitialized.Length * 4 + previousPath.Length + uriList.Length + pathCount.Length * 4 + 8);

				// The write order here is the message layout; reordering these calls or the loops
				// below changes what the device reads.
				e.AddInt(Num);
				e.AddBool(m_used);
				e.AddBool(containerCollection);

				e.AddDouble(timerInitialized);

				for(int o = 0; o < userDataInitialized.Length; o++) { e.AddInt(userDataInitialized[o]); }
				for(int p = 0; p < previousPath.Length; p++) { e.AddBool(previousPath[p]); }
				for(int q = 0; q < uriList.Length; q++) { e.AddBool(uriList[q]); }
				for(int r = 0; r < pathCount.Length; r++) { e.AddFloat(pathCount[r]); }

				e.AddFloat(firstNode);
				// The used channel count comes last in the message even though it comes second in
				// Check.
				e.AddInt(lineLength);

				urlList.SendMessage(e, false);
			}
		}

		public override int NumInputs { get { return lastPath; } }

		public override int NumOutputs { get { return lastPath; } }

		/// <summary>
		/// The channel index is not range checked; any value outside 0 to 15 makes the array access
		/// throw inside the lock.
		/// </summary>
		public override void SetInputRoute(int urlList, int cancelInitialized)
		{
			lock(m_lock)
			{
				userDataInitialized[urlList] = cancelInitialized;

				SendIntIntMessage(variableCollection, urlList, userDataInitialized[urlList]);
			}
		}

		/// <summary>
		/// Reads under the same lock as the setters so a route is never read while a write is in
		/// progress.
		/// </summary>
		public override int GetInputRoute(int urlList)
		{
			int e;
			lock(m_lock)
			{
				e = userDataInitialized[urlList];
			}
			return e;
		}

		/// <summary>
		/// Channel slots are laid out per instance: base + 16 * instance + channel.
		/// </summary>
		public override int GetOutputSlot(int urlList) { return userDataCollection + NumOutputs * Num + urlList; }

		public bool InState
		{
			set
			{
				lock(m_lock)
				{
					containerCollection = value;
					SendBoolMessage(4206 /*PropIDs.Instrument_GainSimp_InState*/, containerCollection);
				}
			}
		}

		double ISampleRateAwareProcess.SampleRate
		{
			set
			{
				lock(m_lock)
				{
					timerInitialized = value;
					SendDoubleMessage(4214 /*PropIDs.Instrument_GainSimp_SampleRate*/, timerInitialized);
				}
			}
		}

		public int NumUsedChans
		{
			set
			{
				lock(m_lock)
				{
					lineLength = value;
					SendIntMessage(4204 /*PropIDs.Instrument_GainSimp_NumUsedChans*/, lineLength);
				}
			}
		}

		/// <summary>
		/// Input mute per channel; the stored value is sent, so the device and the model always
		/// agree after the call.
		/// </summary>
		public void SetChannelInState(int urlList, bool cancelInitialized)
		{
			lock(m_lock)
			{
				previousPath[urlList] = cancelInitialized;

				SendIntBoolMessage(4210 /*PropIDs.Instrument_GainSimp_ChanInMutes*/, urlList, previousPath[urlList]);
			}
		}

		public void SetChannelMute(int urlList, bool cancelInitialized)
		{
			lock(m_lock)
			{
				uriList[urlList] = cancelInitialized;

				SendIntBoolMessage(4212 /*PropIDs.Instrument_GainSimp_ChanMutes*/, urlList, uriList[urlList]);
			}
		}

		/// <summary>
		/// Pre gain per channel; like the other per-channel setters it takes an index 0 to 15.
		/// </summary>
		public void SetPreGain(int urlList, float cancelInitialized)
		{
			lock(m_lock)
			{
				pathCount[urlList] = cancelInitialized;

				SendIntFloatMessage(4216, urlList, pathCount[urlList]);
			}
		}

		public float PostGain
		{
			set
			{
				lock(m_lock)
				{
					firstNode = value;
					SendFloatMessage(4218 /*PropIDs.Instrument_GainSimp_PostGain*/, firstNode);
				}
			}
		}

		/// <summary>
		/// Attack and release, in milliseconds, take the two set codes of the command table's auto gain
		/// run (4200 to 4223, StoreSerializer.cs) that no member above uses, in the block's order.
		/// </summary>
		public float AttackMs
		{
			set
			{
				lock(m_lock)
				{
					attackMs = value;
					SendFloatMessage(4220, attackMs);
				}
			}
		}

		public float ReleaseMs
		{
			set
			{
				lock(m_lock)
				{
					releaseMs = value;
					SendFloatMessage(4222, releaseMs);
				}
			}
		}

		/// <summary>
		/// The &amp;&amp; chain stops checking at the first failure, and the result reports
		/// whether every value matched.
		/// </summary>
		public override bool Check(Connection urlList)
		{
			bool e = true;
			// Read-back IDs are the set IDs plus one.
			e = e && CheckBool(urlList, 4203 /*PropIDs.Instrument_GainSimp_Used*/, "Auto Gain used", m_used);
			e = e && CheckInt(urlList, 4205 /*PropIDs.Instrument_GainSimp_NumUsedChans*/, "Auto Gain numUsedChans", lineLength);
			e = e && CheckBool(urlList, 4207 /*PropIDs.Instrument_GainSimp_InState*/, "Auto Gain inState", containerCollection);
			e = e && CheckDouble(urlList, 4215 /*PropIDs.Instrument_GainSimp_SampleRate*/, "Auto Gain sample rate", timerInitialized);

			// Each channel is written with its index twice, once as the slot and once as the
			// channel.
			for(int o = 0; o < userDataInitialized.Length; o++) { e = e && CheckSIntIntInt(urlList, 4209 /*PropIDs.Instrument_GainSimp_InputRoute*/, "Auto Gain input route", o, o, userDataInitialized[o]); }
			for(int p = 0; p < previousPath.Length; p++) { e = e && CheckSIntIntBool(urlList, 4211 /*PropIDs.Instrument_GainSimp_ChanInMutes*/, "Auto Gain channel inState", p, p, previousPath[p]); }
			for(int q = 0; q < uriList.Length; q++) { e = e && CheckSIntIntBool(urlList, 4213 /*PropIDs.Instrument_GainSimp_ChanMutes*/, "Auto Gain channel mute", q, q, uriList[q]); }
			for(int r = 0; r < pathCount.Length; r++) { e = e && CheckSIntIntFloat(urlList, 4217 /*PropIDs.Instrument_GainSimp_PreGain*/, "Auto Gain pre gain", r, r, pathCount[r]); }

			e = e && CheckFloat(urlList, 4219 /*PropIDs.Instrument_GainSimp_PostGain*/, "Auto Gain post gain", firstNode);
			return e;
		}
	}
}
