using SolteRen.Dex;
using SolteRen.Dex.Interop.XMPI;
using SolteRen.Dex.Protocol;

using SolteRen.ConMon;



namespace SolteRen.ConMon
{
	/// <summary>
	/// 
	/// Rx Message class for ConMon meter values.
	/// 
	/// </summary>
	
	public partial class MeteringRxMessage : RxMessage
	{
		/// <summary>
		/// Converts the peak value number into the readable decibel representation.
		/// See specification MRMP: 5.6.2.20 for more info.
		/// </summary>
		/// <param name="peak"> Number in range [0x00-0x00FE] </param>
		/// <returns> Peak value in [dBFS] </returns>
		internal static MeterValue ConvertPeakToDecibels(int peak)
		{
			// See spec for more info
			
			if (peak == 0)
			{
				// Raw peak 0 means overload, reported as 0 dB with the flag set.
				return new MeterValue(0, true);	// Overload
			}	
			// Raw peak 254 is the floor of the scale: -126 dB with no overload.
			if (peak == 254)
			{
				return new MeterValue(-126.0f, false);
			}
			
			// Truncates to the low byte, so an input above 255 is read by its low 8 bits only,
			// e.g. 0x101 becomes 1.
			byte peakByte = (byte)peak;
			float value;
			
			// Each step is half a decibel below full scale: 1 gives 0 dB, 3 gives -1 dB, 253 gives
			// -126 dB.
			if (peakByte >= 1 && peakByte <= 253)
			{
				value = -((float)(peakByte - 1) * 0.5f);
			}
			else
			{
				// A byte of 0, 254 or 255 lands here and reads as 0 dB without the overload flag.
				value = 0;
			}
			
			return new MeterValue(value, false);
		}
		
		public ushort NumTxChannels
		{
			get	{ return m_numTxChannels; }
		}
		public ushort NumRxChannels
		{
			get	{ return m_numRxChannels; }
		}
		
		/// <summary>
		/// Builds one MeterValue per transmit channel from the native peak buffer, so m_txPeaks
		/// must hold at least m_numTxChannels bytes.
		/// </summary>
		public unsafe MeterValue[] GetTxMeterValues()
		{
			return BuildArrayOfValues(m_txPeaks, m_numTxChannels);
		}
		/// <summary>
		/// Same rule for receive channels: m_rxPeaks must cover m_numRxChannels bytes.
		/// </summary>
		public unsafe MeterValue[] GetRxMeterValues()
		{
			return BuildArrayOfValues(m_rxPeaks, m_numRxChannels);
		}
		
		private ushort m_numTxChannels;
		private ushort m_numRxChannels;
		
		unsafe private byte* m_txPeaks;
		unsafe private byte* m_rxPeaks;	
	}
}
