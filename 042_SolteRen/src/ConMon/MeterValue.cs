/*
 * Immutable pair of a meter reading in decibels and an overload flag, exposed through read-only
 * properties.
 */
using SolteRen.Dex;
using SolteRen.Dex.Protocol;

using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
	public struct MeterValue
	{
		/// <summary>
		/// The bool is marshalled as a single byte (U1) for interop.
		/// </summary>
		public MeterValue(float valueDecibels, [MarshalAs(UnmanagedType.U1)] bool overloadFlag)
		{
			m_valueDecibels = valueDecibels;
			m_overloadFlag = overloadFlag;
		}

		public float ValueDecibels { get { return m_valueDecibels; } }
		public bool OverloadFlag { [return: MarshalAs(UnmanagedType.U1)] get { return m_overloadFlag; } }

		private float m_valueDecibels;
		private bool m_overloadFlag;
	}
}
