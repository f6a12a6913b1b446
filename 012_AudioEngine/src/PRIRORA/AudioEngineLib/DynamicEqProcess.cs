/*
 * Keeps a local copy of one dynamic EQ whose band count is chosen by the subclass. It holds the
 * main and sidechain routing, the listen value, the active flag, and ten parameters per band
 * stored in EQBandParamSet objects. Each setter stores its value under m_lock and sends it with
 * the Set code of that parameter's MsgCodes pair. Check queries each value with the Get code and
 * compares. ResendMessages packs the whole state under the subclass's init code. The sidechain
 * route sent to the engine is the sidechain input only while UseExternalKey is on; otherwise it
 * follows the main input route.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
   public abstract class DynamicEqProcess : MeteredProcessBlock, IInOutProcess, IGraphableProcessBlock
   {
      #region Types

      /// <summary>
      /// Pairs the message id used to query one parameter (Get) with the id used to set it (Set);
      /// subclasses supply one pair per parameter.
      /// </summary>
      protected struct MsgCodes
      {
         #region Private fields

         private readonly int m_get;
         private readonly int m_set;

         #endregion

         public MsgCodes(int get, int set)
         {
            m_get = get;
            m_set = set;
         }

         public int Get => m_get;

         public int Set => m_set;
      }

      /// <summary>
      /// SetType sends the numeric value of these members.
      /// </summary>
      public enum EqType
      {
         Bell = 0,
         LowShelf = 1,
         HighShelf = 2,
      }

      #endregion

      #region Public constants

      public const int TotalNumInputLegs = 2;
      public const int TotalNumOutputLegs = 2;

      #endregion


      #region Constants

      /// <summary>
      /// Number of meter slots in each band's graph block.
      /// </summary>
      private const int s_graphBlockLength = 6;

      #endregion

      #region Private fields

      /// <summary>
      /// One entry per band, filled once in the constructor; its Count is NumBands.
      /// </summary>
      private readonly List<EQBandParamSet> m_eqBandParamSets = new List<EQBandParamSet>();
      private readonly int m_initMsgCode;
      private readonly MsgCodes m_usedMsgCodes;
      private readonly MsgCodes m_inStateMsgCodes;
      private readonly MsgCodes m_inputRouteMsgCodes;
      private readonly MsgCodes m_scListenMsgCodes;
      private readonly MsgCodes m_scFreqMsgCodes;
      private readonly MsgCodes m_scQMsgCodes;
      private readonly MsgCodes m_scThreshMsgCodes;
      private readonly MsgCodes m_scSlopeMsgCodes;
      private readonly MsgCodes m_scAttackMsgCodes;
      private readonly MsgCodes m_scReleaseMsgCodes;
      private readonly MsgCodes m_scGainRangeMsgCodes;
      private readonly MsgCodes m_scStaticGainMsgCodes;
      private readonly MsgCodes m_scEqTypeMsgCodes;
      private readonly MsgCodes m_scTriggerModeMsgCodes;

      /// <summary>
      /// Built once from the band count and exposed through MeterGraphIDList.
      /// </summary>
      private readonly IReadOnlyList<MeterGraphID> m_meterGraphIDs;
      /// <summary>
      /// Start slots for the main and sidechain outputs; GetOutputSlot adds Num to them.
      /// </summary>
      private readonly int m_outputStartSlot;
      private readonly int m_scOutputStartSlot;
      private bool m_inState;
      private int m_inputRoute;
      /// <summary>
      /// Sidechain route set through SIDECHAIN_IN; it takes effect only while m_scExternalKeyEnable
      /// is true.
      /// </summary>
      private int m_scInput;
      private int m_scListen;
      /// <summary>
      /// When false, the effective sidechain route is m_inputRoute.
      /// </summary>
      private bool m_scExternalKeyEnable;
      #endregion

      #region Construction

      /// <summary>
      /// Meter IDs have to be built inside the base call. The band list is filled before Init runs,
      /// because Init resets each band in it.
      /// </summary>
      protected DynamicEqProcess(
         ISendsToConnections connections,
         int deqNum,
         int meterType,
         int numBands,
         int outputStartSlot,
         int scOutputStartSlot,
         int initMsgCode,
         MsgCodes usedMsgCodes,
         MsgCodes inStateMsgCodes,
         MsgCodes inputRouteMsgCodes,
         MsgCodes scListenMsgCodes,
         MsgCodes freqMsgCodes,
         MsgCodes qMsgCodes,
         MsgCodes threshMsgCodes,
         MsgCodes slopeMsgCodes,
         MsgCodes attackMsgCodes,
         MsgCodes releaseMsgCodes,
         MsgCodes gainRangeMsgCodes,
         MsgCodes staticGainMsgCodes,
         MsgCodes eqTypeMsgCodes,
         MsgCodes triggerModeMsgCodes
         )
         : base(connections, deqNum, MakeMeterIDs(meterType, deqNum, numBands))
      {

         m_meterGraphIDs = MakeMeterGraphIDs(meterType, deqNum, numBands);

         for (var band = 0; band < numBands; band++)
         {
            m_eqBandParamSets.Add(new EQBandParamSet());
         }

         m_outputStartSlot = outputStartSlot;
         m_scOutputStartSlot = scOutputStartSlot;

         m_initMsgCode = initMsgCode;

         m_usedMsgCodes = usedMsgCodes;
         m_inStateMsgCodes = inStateMsgCodes;
         m_inputRouteMsgCodes = inputRouteMsgCodes;
         m_scListenMsgCodes = scListenMsgCodes;
         m_scFreqMsgCodes = freqMsgCodes;
         m_scQMsgCodes = qMsgCodes;
         m_scThreshMsgCodes = threshMsgCodes;
         m_scSlopeMsgCodes = slopeMsgCodes;
         m_scAttackMsgCodes = attackMsgCodes;
         m_scReleaseMsgCodes = releaseMsgCodes;
         m_scGainRangeMsgCodes = gainRangeMsgCodes;
         m_scStaticGainMsgCodes = staticGainMsgCodes;
         m_scEqTypeMsgCodes = eqTypeMsgCodes;
         m_scTriggerModeMsgCodes = triggerModeMsgCodes;

         // Init is sealed, so calling it from the constructor cannot reach overridden code in a
         // subclass.
         Init();
      }

      #endregion

      public override int NumInputs => TotalNumInputLegs;

      public override int NumOutputs => TotalNumOutputLegs;

      public int NumBands => m_eqBandParamSets.Count;

      #region Private static methods

      private static int MakeOffset(int processIndex)
      {
         return processIndex;
      }

      private static int MakeNumActionDbGraphBlocks(int numBands)
      {
         return s_graphBlockLength * numBands;
      }

      /// <summary>
      /// Stride per instance: numBands meter numbers plus one six-slot graph block per band, which
      /// is 7 × numBands; 4 bands give 28.
      /// </summary>
      private static int MakeOutputStepInSlots(int numBands)
      {
         return MakeOffset(numBands) + MakeNumActionDbGraphBlocks(numBands);
      }

      private static List<MeterID> MakeMeterIDs(int meterType, int dynamicEqNum, int numBands)
      {
         var returnVal = new List<MeterID>();
         // Example: instance 2 with 4 bands starts at 2 × 28 = 56 and takes meters 56 to 59.
         var firstMeterNum = dynamicEqNum * MakeOutputStepInSlots(numBands);
         for (var i = 0; i < numBands; i++)
         {
            returnVal.Add(new MeterID(meterType, firstMeterNum + i));
         }
         return returnVal;
      }

      /// <summary>
      /// Every band gets the same stride. Offsets start just after the numBands meter numbers and
      /// step by six, so 4 bands get offsets 4, 10, 16 and 22.
      /// </summary>
      private static List<MeterGraphID> MakeMeterGraphIDs(int meterType, int dynamicEqNum, int numBands)
      {
         var returnVal = new List<MeterGraphID>();
         var stepInSlots = MakeOutputStepInSlots(numBands);
         var offset = MakeOffset(numBands);
         for (var band = 0; band < numBands; band++)
         {
            returnVal.Add(new MeterGraphID(meterType, dynamicEqNum, stepInSlots, offset, s_graphBlockLength));
            offset += s_graphBlockLength;
         }

         return returnVal;
      }

      #endregion

      public IReadOnlyList<MeterGraphID> MeterGraphIDList => m_meterGraphIDs;

      #region IProcess implementation

      /// <summary>
      /// Resets routing, listen and every band without taking m_lock or sending messages; the band
      /// list itself is kept.
      /// </summary>
      public sealed override void Init()
      {
         m_inState = false;
         m_inputRoute = FixedRoutes.SILENCE;
         m_scInput = FixedRoutes.SILENCE;
         m_scListen = 0;
         m_scExternalKeyEnable = false;

         foreach (var eqBandParamSet in m_eqBandParamSets)
         {
            eqBandParamSet.Reset();
         }
      }

      public override void ResendMessages(ISendsToConnections connectionsForResend)
      {
            lock (m_lock)
            {
            // Layout: number, used, active, main route, effective sidechain route, listen, then
            // for each band its type, w0, Q, threshold, slope, attack, release, gain range, static
            // gain and trigger mode.
            var txMessage = TxMessage.Allocate(m_initMsgCode, 178);

            txMessage.AddInt(Num);
               txMessage.AddBool(m_used);
               txMessage.AddBool(m_inState);
               txMessage.AddInt(m_inputRoute);
               txMessage.AddInt(GetScInputRoute());
               txMessage.AddInt(m_scListen);

            foreach (var t in m_eqBandParamSets)
            {
               txMessage.AddInt(t.Type);
               txMessage.AddFloat(t.W0);
               txMessage.AddFloat(t.Q);
               txMessage.AddFloat(t.Threshold);
               txMessage.AddFloat(t.Slope);
               txMessage.AddFloat(t.Attack);
               txMessage.AddFloat(t.Release);
               txMessage.AddFloat(t.GainRangeDb);
               txMessage.AddFloat(t.StaticGainDb);
               txMessage.AddInt((int)t.TriggerMode);
            }

               connectionsForResend.SendMessage(txMessage, false);
            }
      }

      /// <summary>
      /// Any input other than MAIN_IN and SIDECHAIN_IN is ignored without a message.
      /// </summary>
      public override void SetInputRoute(int input, int route)
      {
         lock (m_lock)
         {
            if (input == FixedInputs.MAIN_IN)
            {
               m_inputRoute = route;

               SendIntIntMessage(m_inputRouteMsgCodes.Set, FixedInputs.MAIN_IN, m_inputRoute);

               // While no external key is used, the sidechain follows the main route, so its route
               // is sent again as well.
               if (!m_scExternalKeyEnable)
               {
                  SendScInputRoute();
               }
            }
            else if (input == FixedInputs.SIDECHAIN_IN)
            {
               // Stored even while the external key is off, so it is ready when UseExternalKey
               // turns on; it is sent only while the key is on.
               m_scInput = route;
               if (m_scExternalKeyEnable)
               {
                  SendScInputRoute();
               }
            }
         }
      }

      public override int GetInputRoute(int input)
      {
         lock (m_lock)
         {
            if (input == FixedInputs.MAIN_IN)
            {
               return m_inputRoute;
            }

            // Returns the stored sidechain input, not the effective route from GetScInputRoute, so
            // the two can differ while the external key is off.
            if (input == FixedInputs.SIDECHAIN_IN)
            {
               return m_scInput;
            }
            return FixedRoutes.SILENCE;
         }
      }

      public override int GetOutputSlot(int output)
      {
         // Any output other than MAIN_OUT maps to the sidechain range. Each instance takes one
         // slot per range, so Num 3 gets the start slot + 3.
         return (output == FixedOutputs.MAIN_OUT ? m_outputStartSlot : m_scOutputStartSlot) + Num;
      }

      private void SendScInputRoute()
      {
         // The lock is reentrant, so callers that already hold m_lock can call this.
         lock (m_lock)
         {
            SendIntIntMessage(m_inputRouteMsgCodes.Set, FixedInputs.SIDECHAIN_IN, GetScInputRoute());
         }
      }

      private int GetScInputRoute()
      {
         // Example: with the key off, main route 12 and sidechain input 20, the engine gets 12 as
         // the sidechain route; turning the key on makes it 20.
         return m_scExternalKeyEnable ? m_scInput : m_inputRoute;
      }
      #endregion

      #region Public methods


      public bool InState
      {
         set
         {
            lock (m_lock)
            {
               m_inState = value;
               SendBoolMessage(m_inStateMsgCodes.Set, m_inState);
            }
         }
      }

      public int ScListen
      {
         set
         {
            lock (m_lock)
            {
               m_scListen = value;
               SendIntMessage(m_scListenMsgCodes.Set, m_scListen);
            }
         }
      }

      public bool UseExternalKey
      {
         set
         {
            lock (m_lock)
            {
               // The effective sidechain route is sent on every set, even when the flag does not
               // change.
               m_scExternalKeyEnable = value;
               SendScInputRoute();
            }
         }
      }

      public void SetType(int band, EqType type)
      {
         lock (m_lock)
         {
            // Band indexes go straight to the List indexer, so one outside 0 to NumBands - 1
            // throws ArgumentOutOfRangeException before anything is sent; this holds for every
            // band setter.
            m_eqBandParamSets[band].Type = (int)type;
            SendIntIntMessage(m_scEqTypeMsgCodes.Set, band, (int)type);
         }
      }

      public void SetW0(int band, float w0)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].W0 = w0;
            SendIntFloatMessage(m_scFreqMsgCodes.Set, band, w0);
         }
      }

      public void SetQ(int band, float q)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].Q = q;
            SendIntFloatMessage(m_scQMsgCodes.Set, band, q);
         }
      }

      public void SetGainRangeDb(int band, float gainRangeDb)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].GainRangeDb = gainRangeDb;
            SendIntFloatMessage(m_scGainRangeMsgCodes.Set, band, gainRangeDb);
         }
      }

      public void SetStaticGainDb(int band, float staticGainDb)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].StaticGainDb = staticGainDb;
            SendIntFloatMessage(m_scStaticGainMsgCodes.Set, band, staticGainDb);
         }
      }

      public void SetThreshold(int band, float threshold)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].Threshold = threshold;
            SendIntFloatMessage(m_scThreshMsgCodes.Set, band, threshold);
         }
      }

      public void SetSlope(int band, float slope)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].Slope = slope;
            SendIntFloatMessage(m_scSlopeMsgCodes.Set, band, slope);
         }
      }

      public void SetAttack(int band, float attack)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].Attack = attack;
            SendIntFloatMessage(m_scAttackMsgCodes.Set, band, attack);
         }
      }

      public void SetRelease(int band, float release)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].Release = release;
            SendIntFloatMessage(m_scReleaseMsgCodes.Set, band, release);
         }
      }

      public void SetTriggerMode(int band, DynamicEqTriggerMode mode)
      {
         lock (m_lock)
         {
            m_eqBandParamSets[band].TriggerMode = mode;
            SendIntIntMessage(m_scTriggerModeMsgCodes.Set, band, (int)mode);
         }
      }

      #endregion

      public override bool Check(Connection connection)
      {
         // Labels in the check output name the variant, for example "4-band Dynamic EQ used".
         var nameChar = $"{NumBands}-band Dynamic EQ ";
         var returnVal = CheckBool(connection, m_usedMsgCodes.Get, nameChar + "used", m_used);
         // The checks chain with &&, so after the first mismatch the later queries are skipped.
         returnVal = returnVal && CheckBool(connection, m_inStateMsgCodes.Get, nameChar + "inState", m_inState);
         returnVal = returnVal && CheckSIntIntInt(connection, m_inputRouteMsgCodes.Get, nameChar + "inputRoute", FixedInputs.MAIN_IN, FixedInputs.MAIN_IN, m_inputRoute);
         // The sidechain is compared with the effective route, since that is the value the setters
         // send.
         returnVal = returnVal && CheckSIntIntInt(connection, m_inputRouteMsgCodes.Get, nameChar + "scInputRoute", FixedInputs.SIDECHAIN_IN, FixedInputs.SIDECHAIN_IN, GetScInputRoute());
         returnVal = returnVal && CheckInt(connection, m_scListenMsgCodes.Get, nameChar + "scListen", m_scListen);

         for (var i = 0; i < NumBands; i++)
         {
            returnVal = returnVal && CheckSIntIntInt(connection, m_scEqTypeMsgCodes.Get, nameChar + "type", i, i, m_eqBandParamSets[i].Type);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scFreqMsgCodes.Get, nameChar + "w0", i, i, m_eqBandParamSets[i].W0);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scQMsgCodes.Get, nameChar + "Q", i, i, m_eqBandParamSets[i].Q);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scGainRangeMsgCodes.Get, nameChar + "gain range", i, i, m_eqBandParamSets[i].GainRangeDb);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scStaticGainMsgCodes.Get, nameChar + "static gain", i, i, m_eqBandParamSets[i].StaticGainDb);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scThreshMsgCodes.Get, nameChar + "threshold", i, i, m_eqBandParamSets[i].Threshold);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scSlopeMsgCodes.Get, nameChar + "slope", i, i, m_eqBandParamSets[i].Slope);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scAttackMsgCodes.Get, nameChar + "attack", i, i, m_eqBandParamSets[i].Attack);
            returnVal = returnVal && CheckSIntIntFloat(connection, m_scReleaseMsgCodes.Get, nameChar + "release", i, i, m_eqBandParamSets[i].Release);
            returnVal = returnVal && CheckSIntIntInt(connection, m_scTriggerModeMsgCodes.Get, nameChar + "trigger mode", i, i, (int)m_eqBandParamSets[i].TriggerMode);
         }

         return returnVal;
      }

      /// <summary>
      /// Local copy of one band's parameters; Reset supplies the defaults used both at construction
      /// and by Init.
      /// </summary>
      private class EQBandParamSet
      {
         #region Construction
         public EQBandParamSet()
         {
            Reset();
         }

         public void Reset()
         {
            Type = 0;
            W0 = 1.0f;
            Q = 1.0f;
            GainRangeDb = 0.0f;
            StaticGainDb = 0.0f;
            Threshold = 1.0f;
            Slope = 1.0f;
            Attack = 0.01f;
            Release = 0.0001f;
            TriggerMode = DynamicEqTriggerMode.Above;
         }

         #endregion
         #region Public properties
         public int Type { get; set; }

         public float W0 { get; set; }

         public float Q { get; set; }
         public float GainRangeDb { get; set; }

         public float StaticGainDb { get; set; }

         public float Threshold { get; set; }

         public float Slope { get; set; }

         public float Attack { get; set; }

         public float Release { get; set; }

         public DynamicEqTriggerMode TriggerMode { get; set; }

         #endregion
      }
   }
   }
