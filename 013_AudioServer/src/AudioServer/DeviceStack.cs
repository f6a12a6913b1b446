using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.DspIO;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DisplayUtils;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.TempoTapTimer;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace AudioServer
{
   /// <summary>
   /// One DSP rack. It holds the rack type menu, the tempo delay with its tap function, and one
   /// effects-rack slot per effect index, each registered as an audio IO range.
   /// </summary>
   internal class DeviceStack
   {
      #region Private Properties

      private readonly MenuItemLoader rackType;
      private readonly MethodDesigner rackConfiguration;
      private readonly ConfigHelper rackConfigDatabase;
      private int rackNumber;

      /// <summary>
      /// The EffectsRackSlots of this dsp rack
      /// </summary>
      private readonly List<EffectsRackSlot> effectRackSlots = new List<EffectsRackSlot>();

      #endregion

      #region Constructor

      public DeviceStack(
         TextFileEditor ioInstanceService, AssignerRegularity regualar, int regularOffset)
      {
         // Map for dsp rack selection rack type
         this.rackType = new MenuItemLoader("SoloBusAssignment", regualar,
            regularOffset, 0, BookmarkTable.messageIDAndreasonCount, BookmarkTable.dataLengthAndreasonCount,
            this);


         // Create a rack number property
         RackNumber = regularOffset;

         string rackName = string.Format("Rack {0}", regularOffset);
         rackConfiguration = new MethodDesigner(
            regualar, regularOffset, rackName, true, AutoSection.Labels, true);

         // DSP Section 
         rackConfigDatabase = new ConfigHelper();
         rackConfigDatabase.CleanAspect(new ReferenceService("TempoDelay",
            regualar, regularOffset, 0, 1, 0.005208333333333333333333333333333, 3 * 1000));
         new TempoTapFunction("TempoDelay.TapTempo", regualar, regularOffset, 0, new[] { "Tempo", string.Format("{0} Tap Tempo", rackName) }, "TempoDelay", AssignerFunctionLocation.Here);

         // Indices are one-based, so effectRackSlots[i - MinEffectIndex] matches index i. GetSlot
         // relies on that order.
         for (int chipEffect = MinEffectIndex; chipEffect <= MaxEffectIndex; ++chipEffect)
         {
            // Map regsections to effectracks
            int regularOffsetAsEffectsRack = EffectsRackMap.GetRackSlot(regularOffset, chipEffect);

            var effectsRackSlot = new EffectsRackSlot(
               ioInstanceService,
               this,
               AssignerRegularity.PerRackSlot,
               regularOffsetAsEffectsRack,
               chipEffect,
               rackConfigDatabase);

            this.effectRackSlots.Add(effectsRackSlot);
            var inputEffectsSource = effectsRackSlot.ViewTextFile;
            var outputEffectsDest = effectsRackSlot.InsertResource;
            var controlSignalEffectsDest = effectsRackSlot.AttachControl;
            var effectsRackSlotIorange = new AudioSlotIORange(
               EffectsRackMap.RackSlotRegularity.ToSubHostId(), (ushort)regularOffsetAsEffectsRack)
            {
               SlotName = GetSlotName(chipEffect),
               Sources = new List<IDspSource>() { inputEffectsSource },
               Dests = new List<IDspDest>() { outputEffectsDest, controlSignalEffectsDest },
               Pairs = new List<SourceDestPair>() { new SourceDestPair(inputEffectsSource, outputEffectsDest) }
            };
            // Register the range with a local audio IO registry.
            LocalAudioIORegistry.Instance.Register(effectsRackSlotIorange);
            effectsRackSlot.OpenToolbox();
         }

         // Subscribed last, so a configuration change cannot rename slots before all of them
         // exist.
         this.rackConfiguration.previousUrlAndreasonCount += OnRackConfigurationChanged;
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// The selected timeslot type for this DSP rack
      /// </summary>
      public SoloBusToFeed DspRackType => rackType.CurrentEnumValue.EnumValue;

      /// <summary>
      /// The zero-based rack number of this DSP rack
      /// </summary>
      public int RackNumber
      {
         get => rackNumber;
         private set => rackNumber = value;
      }

      /// <summary>
      /// The index of the first effect
      /// </summary>
      public static int MinEffectIndex
      {
         get { return 1; }
      }

      /// <summary>
      /// The index of the last effect
      /// </summary>
      public static int MaxEffectIndex
      {
         // Integer division: the number of effects per rack is the total PerRackSlot regulars
         // divided by the PerRack regulars. For example, 32 / 8 = 4, which gives indices 1
         // to 4.
         get { return AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot)/AssignerRegularityHelper.Max(AssignerRegularity.PerRack); }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// All effect slots within this rack
      /// </summary>
      public IEnumerable<EffectsRackSlot> EffectRackSlots
      {
         get { return effectRackSlots; }
      }

      /// <summary>
      /// Returns a friendly name for an EffectsRackSlot
      /// </summary>
      private string GetSlotName(int index)
      {
         // The result has the form "<rack type>, <slot name>". A blank slot name falls back to
         // "Slot n" plus the effect type on a new line.
         string rackTypeName = rackConfiguration.UpdateMenuItem;
         string name = GetSlot(index).ExtractDialog;

         if (String.IsNullOrWhiteSpace(name))
         {
            name = string.Format("Slot {0} \n {1}", index, EffectsRackTypeNames.FullDisplayName(GetSlot(index).FindActivity));
         }

         return string.Format("{0}, {1}", rackTypeName, name);
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Called when the rack configuration changes
      /// </summary>
      private void OnRackConfigurationChanged(object sender, EventArgs e)
      {
         refreshRackSlotNames(effectRackSlots);
      }

      #endregion

      #region Helper Methods

      /// <summary>
      /// Returns an EffectsRackSlot object for a given index. Note
      /// that the index is in user terms (ie. minIndex to maxIndex), not
      /// necessarily zero-based.
      /// </summary>
      /// <param name="index">Index of slot to get</param>
      /// <returns>The EffectsRackSlot at the given index (if any), or null</returns>
      public EffectsRackSlot GetSlot(int index)
      {
         EffectsRackSlot copySlot = null;

         // Null if the index is out of bounds
         if (index >= MinEffectIndex && index <= MaxEffectIndex)
         {
            // The index must be between MinEffectIndex and MaxEffectIndex; anything outside that
            // range returns null. Before all slots are added, a valid index can still run past the
            // end of the list.
            copySlot = effectRackSlots[index - MinEffectIndex];
         }

         return copySlot;
      }

      /// <summary>
      /// Refresh io server naming for the effect rack slots.
      /// </summary>
      public void refreshRackSlotNames(IEnumerable<EffectsRackSlot> changed)
      {
         SubHost effectRackRoutingDomain = SubHostLookup.Instance.GetSubHost(EffectsRackMap.RackSlotRegularity.ToSubHostId());
         foreach (EffectsRackSlot rackSlotInfo in changed)
         {
            Address rackInfoServerAddress = effectRackRoutingDomain.Address.CreateNested(
               (ushort)rackSlotInfo.IncreaseServer, RoutingAssignerArgs.IoStyle.None);
            // A missing domain is logged and asserted, and the remaining slots are still renamed.
            Domain serverReservedSlotsDomain = NetManager.Instance.Domains.GetDomain(rackInfoServerAddress);
            if (serverReservedSlotsDomain != null)
            {
               serverReservedSlotsDomain.Name = GetSlotName(rackSlotInfo.CloseServer);
            }
            else
            {
               TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "Failed to get routing domain for {0}", rackInfoServerAddress);
               PriroraAssert.Assert(false);
            }
         }
      }

      #endregion
   }
}
