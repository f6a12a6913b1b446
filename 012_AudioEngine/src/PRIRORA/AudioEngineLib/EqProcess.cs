/*
 * Mirrors one mono equaliser block of four biquad stages and keeps the engine in step through
 * messages. SetBiquadCoeffs only stores coefficients locally. They go out together with the
 * combined E value, either when CombinedCoeffsE is set or in ResendMessages, so callers set every
 * stage first and then E. Check reads back the route, the in state and then all coefficients,
 * stopping at the first mismatch.
 */
using AudioEngine;
using System;
using System.Collections.Generic;
using Activator = AudioEngine.Activator;

namespace PRIRORA.AudioEngineLib
{
	public sealed class EqProcess : MonoProcessBlock, IBiquadProcess, IInOutProcess
	{
		private bool inState;
		private double combinedCoeffsE;
		/// <summary>
		/// The constructor adds one Activator per biquad, giving four entries whose list order is
		/// also their order in the messages.
		/// </summary>
		private readonly List<Activator> biquadCoeffs = new List<Activator>();

		public EqProcess(ISendsToConnections connections, int eqNum)
			: base(connections, eqNum, 602, FixedRoutes.EQ_START_SLOT)
		{
			for (int i = 0; i < NumBiquads; ++i)
			{
				biquadCoeffs.Add(new Activator());
			}
			Init();
		}

		public override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE;
			inState = false;
			foreach (Activator eqCoeffs in biquadCoeffs)
			{
				eqCoeffs.Reset();
			}
			combinedCoeffsE = 1.0;
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage tx = TxMessage.Allocate(600, 145);
				tx.AddInt(Num);
				tx.AddInt(m_inputRoute);
				tx.AddBool(inState);
				foreach (Activator coeffs in biquadCoeffs)
				{
					tx.AddDouble(coeffs.A);
					tx.AddDouble(coeffs.B);
					tx.AddDouble(coeffs.C);
					tx.AddDouble(coeffs.D);
				}
				tx.AddDouble(combinedCoeffsE);
				connectionsForResend.SendMessage(tx, false);
			}
		}

		// setters
		public bool InState
		{
			set
			{
				lock (m_lock)
				{
					inState = value;
					SendBoolMessage(604, inState);
				}
			}
		}

		/// <summary>
		/// Only stores A to D under the lock and sends nothing. biquad must be 0 to 3, or the list
		/// indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public void SetBiquadCoeffs(int biquad, double a, double b, double c, double d, double e)
		{
			lock (m_lock)
			{
				biquadCoeffs[biquad].A = a;
				biquadCoeffs[biquad].B = b;
				biquadCoeffs[biquad].C = c;
				biquadCoeffs[biquad].D = d;
			}
		}

		public double CombinedCoeffsE
		{
			set
			{
				lock (m_lock)
				{
					combinedCoeffsE = value;
					SendCoeffs();
				}
			}
		}

		/// <summary>
		/// Reads the coefficients without locking, so callers hold m_lock first, as the
		/// CombinedCoeffsE setter does.
		/// </summary>
		private void SendCoeffs()
		{
			TxMessage tx = TxMessage.Allocate(606, 35 * 4);
			tx.AddInt(Num);
			foreach (Activator coeffs in biquadCoeffs)
			{
				tx.AddDouble(coeffs.A);
				tx.AddDouble(coeffs.B);
				tx.AddDouble(coeffs.C);
				tx.AddDouble(coeffs.D);
			}
			tx.AddDouble(combinedCoeffsE);
			m_connections.SendMessage(tx, false);
		}

		/// <summary>
		/// Sends code 607 with Num, waits for a reply, and compares each returned value exactly
		/// with the stored one using double.Equals. A null reply, a wrong number or a mismatched
		/// stage returns false. A mismatched E is only logged and still returns true. Every path
		/// after a reply passes rx to ConnectionConverter.HideTreeNode.
		/// </summary>
		internal bool AddDialog(Connection connection)
		{
			TxMessage tx = TxMessage.Allocate(607, 32 * 4);
			tx.AddInt(Num);
			ConnectionConverter rx = connection.SendMessageWaitReply(tx, false);
			if (rx == null)
			{
				return false;
			}

			int recNum = rx.BatchBuildGroup();
			if (recNum != Num)
			{
				Console.WriteLine("FAIL: check eq coeffs: Num=" + Num + ", recNum=" + recNum);
				ConnectionConverter.HideTreeNode(rx);
				return false;
			}

			for (int i = 0; i < biquadCoeffs.Count; i++)
			{
				double a = rx.DisableIcon();
				double b = rx.DisableIcon();
				double c = rx.DisableIcon();
				double d = rx.DisableIcon();
				if (!a.Equals(biquadCoeffs[i].A) 
					|| !b.Equals(biquadCoeffs[i].B) 
					|| !c.Equals(biquadCoeffs[i].C) 
					|| !d.Equals(biquadCoeffs[i].D))
				{
					Console.WriteLine("FAIL: check eq coeffs: Num=" + Num + " BiquadNum=" + i
						+ ", A=" + biquadCoeffs[i].A + ", recA=" + a
						+ ", B=" + biquadCoeffs[i].B + ", recB=" + b
						+ ", C=" + biquadCoeffs[i].C + ", recC=" + c
						+ ", D=" + biquadCoeffs[i].D + ", recD=" + d);
					ConnectionConverter.HideTreeNode(rx);
					return false;
				}
			}

			double e = rx.DisableIcon();
			if (!e.Equals(combinedCoeffsE))
			{
				Console.WriteLine("FAIL: check eq coeffs: Num=" + Num 
					+ ", combinedE=" + combinedCoeffsE + ", recCombinedE=" + e);
			}

			ConnectionConverter.HideTreeNode(rx);
			return true;
		}

		public override bool Check(Connection connection)
		{
			// && stops at the first failing check, so a wrong route skips the coefficient
			// read-back.
			return CheckInt(connection, 603, "EQ input route", m_inputRoute) &&
				   CheckBool(connection, 605, "EQ inState", inState) &&
				   AddDialog(connection);
		}

		public int NumBiquads
		{
			get { return 4; }
		}	
	}
}
