/*
 * Keeps a local copy of one de-noiser's settings and sends each change through the connections
 * passed to the constructor. The settings are the active flag, input route, sample rate, range,
 * threshold, the long attack and long release flags, and six band gains. Each setter stores its
 * value under m_lock and sends one single-parameter message. ResendMessages packs the whole state
 * into one Init message. Check queries each value back over a connection and compares it with the
 * stored copy.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
   public class DeNoiserProcess : MonoProcessBlock, IInOutProcess, ISampleRateAwareProcess
   {
      #region Constants

      public const int NUM_BANDS = 6;
      /// <summary>
      /// Sample rate reported by ResendMessages and Check until the ISampleRateAwareProcess setter
      /// supplies a value.
      /// </summary>
      public const double INIT_SAMPLE_RATE = 99999;

      #endregion

      #region Private fields

      private double m_sampleRate;
      private bool m_inState;
      private int m_Range;
      private double m_Threshold;
      /// <summary>
      /// One gain per band, indexed 0 to NUM_BANDS - 1; Init replaces the array with a new one
      /// filled with 1.
      /// </summary>
      private double[] m_Gain;
      private bool m_longAtt;
      private bool m_longRel;

      #endregion

      #region Construction

      public DeNoiserProcess(ISendsToConnections connections, int deNoiserNum)
         : base(connections, deNoiserNum, (int) DeNoiserControlID.SetInputRoute, FixedRoutes.DENOISER_START_SLOT)
      {
         Init();
      }

      #endregion

      /// <summary>
      /// Restores defaults without taking m_lock and without sending any message, so the engine
      /// learns of the reset only through a later resend.
      /// </summary>
      public override void Init()
      {
         m_inputRoute = FixedRoutes.SILENCE;
         m_sampleRate = INIT_SAMPLE_RATE;
         m_inState = false;
         m_Range = 0;
         m_Threshold = 1;
         m_longAtt = false;
         m_longRel = false;

         m_Gain = new double[NUM_BANDS];
         for (var i = 0; i < NUM_BANDS; i++)
         {
            m_Gain[i] = 1;
         }
      }

      public override void ResendMessages(ISendsToConnections connectionsForResend)
      {
            lock (m_lock)
            {
            // Field order here is the message layout: number, used, active, route, sample rate,
            // range, long attack, long release, threshold, then the six gains.
            var txMessage = TxMessage.Allocate((int) DeNoiserControlID.Init, 128);

            txMessage.AddInt(Num);
               txMessage.AddBool(m_used);
               txMessage.AddBool(m_inState);
               txMessage.AddInt(m_inputRoute);
               txMessage.AddDouble(m_sampleRate);
               txMessage.AddInt(m_Range);
               txMessage.AddBool(m_longAtt);
               txMessage.AddBool(m_longRel);
               txMessage.AddDouble(m_Threshold);

               for (var i = 0; (i < NUM_BANDS); i++)
            {
               txMessage.AddDouble(m_Gain[i]);
            }

               connectionsForResend.SendMessage(txMessage, false);
            }
      }

      #region Public properties

      /// <summary>
      /// The setters in this region are write-only; each stores under m_lock and then sends the
      /// stored value, which is read back only by ResendMessages and Check.
      /// </summary>
      public bool InState
      {
         set
         {
            lock (m_lock)
            {
               m_inState = value;
               SendBoolMessage((int) DeNoiserControlID.SetActive, m_inState);
            }
         }
      }

      /// <summary>
      /// Explicit interface implementation, so the rate can be set only through an
      /// ISampleRateAwareProcess reference.
      /// </summary>
      double ISampleRateAwareProcess.SampleRate
      {
         set
         {
            lock (m_lock)
            {
               m_sampleRate = value;
               SendDoubleMessage((int) DeNoiserControlID.SetSampleRate, m_sampleRate);
            }
         }
      }

      public bool LongAtt
      {
         set
         {
            lock (m_lock)
            {
               m_longAtt = value;
               SendBoolMessage((int)DeNoiserControlID.SetLongAtt, m_longAtt);
            }
         }
      }

      public bool LongRel
      {
         set
         {
            lock (m_lock)
            {
               m_longRel = value;
               SendBoolMessage((int)DeNoiserControlID.SetLongRel, m_longRel);
            }
         }
      }

      public int Range
      {
         set
         {
            lock (m_lock)
            {
               m_Range = value;
               SendIntMessage((int) DeNoiserControlID.SetRange, m_Range);
            }
         }
      }

      public double Threshold
      {
         set
         {
            lock (m_lock)
            {
               m_Threshold = value;
               SendDoubleMessage((int)DeNoiserControlID.SetThreshold, m_Threshold);
            }
         }
      }
      #endregion

      #region Public methods

      public void SetGain(int band, double gain)
      {
         lock (m_lock)
         {
            // A band at or above NUM_BANDS is logged as an error and changes nothing; for example
            // band 6 leaves m_Gain as it was and sends no message.
            if (band < NUM_BANDS)
            {
               m_Gain[band] = gain;
               SendIntDoubleMessage((int) DeNoiserControlID.SetGain, band, m_Gain[band]);
            }
            else
            {
               s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetGain: Invalid band index {0}", band);
            }
         }
      }

      #endregion

      public override bool Check(Connection connection)
      {
         // The checks are chained with &&, so after the first mismatch the remaining queries are
         // skipped and false is returned.
         var returnVal = true;
         returnVal = returnVal && CheckBool(connection, (int) DeNoiserControlID.GetUsed, "de-noiser used", m_used);
         returnVal = returnVal && CheckBool(connection, (int) DeNoiserControlID.GetActive, "de-noiser inState", m_inState);
         returnVal = returnVal && CheckInt(connection, (int) DeNoiserControlID.GetInputRoute, "de-noiser input route", m_inputRoute);
         returnVal = returnVal && CheckDouble(connection, (int) DeNoiserControlID.GetSampleRate, "de-noiser sample rate", m_sampleRate);
         returnVal = returnVal && CheckInt(connection, (int) DeNoiserControlID.GetRange, "de-noiser range", m_Range);
         returnVal = returnVal && CheckBool(connection, (int) DeNoiserControlID.GetLongAtt, "de-noiser long attack", m_longAtt);
         returnVal = returnVal && CheckBool(connection, (int) DeNoiserControlID.GetLongRel, "de-noiser long release", m_longRel);
         returnVal = returnVal && CheckDouble(connection, (int) DeNoiserControlID.GetThreshold, "de-noiser threshold", m_Threshold);

         for (var i = 0; i < NUM_BANDS; i++)
         {
            // The band index fills both int arguments, followed by that band's stored gain.
            returnVal = returnVal && CheckSIntIntDouble(connection, (int) DeNoiserControlID.GetGain, "de-noiser gain", i, i, m_Gain[i]);
         }

         return returnVal;
      }
   }
}
