/*
 * Keeps a local copy of one down-mixer's settings: eight input routes and, for each of two legs,
 * an array of input sum gains and an array of output sum gains. It also works out which fixed
 * output slots and meters belong to the instance. Setters store values under m_lock and send one
 * message each. ResendMessages packs the whole state into a single Init message. Check compares
 * only the per-leg gain arrays against the engine. Output slots come from a fixed base plus four
 * slots per instance: two main legs followed by two solo outputs.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
   public sealed class DownMixerProcess : MeteredProcessBlock
   {
      #region Public constants

      /// <summary>
      /// Sets the length of m_inputRoutes and is reported as both NumInputs and NumOutputs.
      /// </summary>
      public const int NumProcessBlockIORoutes = 8;
      public const int NumDspInputRoutes = 8;
      public const int NumDspSoloOutputs = 2;
      public const int NumLegs = 2;
      public const int NumInputSumGains = 6;
      public const int NumOutputSumGains = 2;

      #endregion

      #region Private constants
      private const int s_numInputSlotsPerDmix = 2;
      /// <summary>
      /// Each instance owns four consecutive output slots: the two main legs at offset 0 and the
      /// two solo outputs at offset 2.
      /// </summary>
      private const int s_numOutputSlotsPerDmix = 4;
      private const int s_outSlotOffset = 0;
      private const int s_soloSlotOffset = 2;
      private const int s_dmixMeterType = 35;

      #endregion

      #region Private fields

      private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DownMixerProcess");

      private readonly int[] m_inputRoutes = new int[NumProcessBlockIORoutes];

      /// <summary>
      /// Jagged per-leg arrays; Init gives each leg NumInputSumGains input entries and
      /// NumOutputSumGains output entries, all zero.
      /// </summary>
      private readonly float[][] m_inputSumGains = new float[NumLegs][];
      private readonly float[][] m_outputSumGains = new float[NumLegs][];

      #endregion

      #region Private static methods

      /// <summary>
      /// Two meter numbers per instance, so instance 3 gets meters 6 and 7, both of meter type
      /// s_dmixMeterType.
      /// </summary>
      private static List<MeterID> MakeMeterIDs(int dmixNum)
      {
         var returnVal = new List<MeterID>();
         var meterNum = dmixNum * NumDspSoloOutputs;
         for (var i = 0; i < NumDspSoloOutputs; i++)
         {
            returnVal.Add(new MeterID(s_dmixMeterType, meterNum + i));
         }
         return returnVal;
      }
      #endregion

      #region Construction

      public DownMixerProcess(ISendsToConnections connections, int dmixNum)
         : base(connections, dmixNum, MakeMeterIDs(dmixNum))
      {
         Init();
      }

      #endregion

      #region IProcess implementation

      /// <summary>
      /// Resets every route to silence and replaces each gain array with a new zero-filled one,
      /// dropping any array that was handed to the gain setters.
      /// </summary>
      public override void Init()
      {
         for (var i = 0; i < m_inputRoutes.Length; i++)
         {
            m_inputRoutes[i] = FixedRoutes.SILENCE;
         }
         for (var i = 0; i < NumLegs; i++)
         {
            m_inputSumGains[i] = new float[NumInputSumGains];
            m_outputSumGains[i] = new float[NumOutputSumGains];
         }
      }

      public override void ResendMessages(ISendsToConnections connectionsForResend)
      {
            lock (m_lock)
            {
            // Layout: number, used, the eight routes, then for each leg its input gains followed
            // by its output gains; the number of gains written follows the stored array lengths.
            var txMessage = TxMessage.Allocate((int)DMixControlID.Init, 128);

            txMessage.AddUInt((uint) Num);
               txMessage.AddBool(m_used);

               foreach (var route in m_inputRoutes)
            {
               txMessage.AddUInt((uint)route);
            }

               for (int i = 0; i < NumLegs; i++)
            {
               foreach (float gain in m_inputSumGains[i])
               {
                  txMessage.AddFloat(gain);
               }
               foreach (float gain in m_outputSumGains[i])
               {
                  txMessage.AddFloat(gain);
               }
            }

               connectionsForResend.SendMessage(txMessage, false);
            }
      }

      public override void SetInputRoute(int input, int route)
      {
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} : SetInputRoute - input {1}, route {2}", Num, input, route);
         lock (m_lock)
         {
            // The input indexes m_inputRoutes directly, so a value outside 0 to 7 throws
            // IndexOutOfRangeException before any message is sent.
            m_inputRoutes[input] = route;
            SendIntIntMessage((int)DMixControlID.SetInputConfig, input, m_inputRoutes[input]);
         }
      }

      public override int GetInputRoute(int input)
      {
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} : GetInputRoute - input {1}", Num, input);
         lock (m_lock)
         {
            return m_inputRoutes[input];
         }
      }

      /// <summary>
      /// Example: with Num 1, main output 0 maps to DOWN_MIXER_START_SLOT + 4 and solo output 1
      /// maps to DOWN_MIXER_START_SLOT + 7.
      /// </summary>
      private int GetOutputStepInSlots(int slotOffset, int output)
      {
        return FixedRoutes.DOWN_MIXER_START_SLOT + s_numOutputSlotsPerDmix * Num + slotOffset + output;
      }

      public override int GetOutputSlot(int output)
      {
         // Only outputs below NumLegs map to main slots; any higher output returns SILENCE.
         int returnVal = output < NumLegs ? GetOutputStepInSlots(s_outSlotOffset, output) : FixedRoutes.SILENCE;
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} : GetOutputSlot - output {1}, slot {2}", Num, output, returnVal);
         return returnVal;
      }

      public int GetSoloOutputSlot(int output)
      {
         return GetOutputStepInSlots(s_soloSlotOffset, output);
      }

      #endregion

      #region Public properties

      public override int NumInputs => NumProcessBlockIORoutes;

      public override int NumOutputs => NumProcessBlockIORoutes;

      #endregion

      public override bool Check(Connection connection)
      {
         var returnVal = true;

         for (var i = 0; i < NumLegs; i++)
         {
            // Combines with & rather than &&, so every leg's comparisons run even after an earlier
            // mismatch.
            returnVal = CheckSIntIntFloatArray(connection, (int) DMixControlID.GetInputSumGains, "down mix input sum gain", i, i, m_inputSumGains[i])
               & returnVal;

            returnVal = CheckSIntIntFloatArray(
                  connection,
                  (int) DMixControlID.GetOutputSumGains,
                  "down mix output sum gain",
                  i,
                  i,
                  m_outputSumGains[i])
               & returnVal;
         }

         return returnVal;
      }

      /// <summary>
      /// Builds trace text with three decimals per gain, so {0.5, 1} becomes "[0.500, 1.000]".
      /// </summary>
      private static string GetSumGainString(float[] gains)
      {
         var returnVal = "[";
         for (var i = 0; i < gains.Length; i++)
         {
            returnVal = returnVal + gains[i].ToString("0.000") + (i == gains.Length - 1 ? "]" : ", ");
         }
         return returnVal;
      }

      #region Public Control

      public void SetInputSumGains(int leg, float[] gains)
      {
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "dmix " + Num.ToString() + " leg " + leg.ToString() + ", ip gains : " + GetSumGainString(gains));
         lock (m_lock)
         {
            // The caller's array is kept by reference, so later edits to it change what
            // ResendMessages and Check use without any message being sent.
            m_inputSumGains[leg] = gains;
            SendIntFloatArrayMessage((int)DMixControlID.SetInputSumGains, leg, gains);
         }
      }

      public void SetOutputSumGains(int leg, float[] gains)
      {
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "dmix " + Num.ToString() + " leg " + leg.ToString() + ", op gains : " + GetSumGainString(gains));
         lock (m_lock)
         {
            // The same reference rule applies here as in SetInputSumGains.
            m_outputSumGains[leg] = gains;
            SendIntFloatArrayMessage((int)DMixControlID.SetOutputSumGains, leg, gains);
         }
      }

      #endregion
   }
}
