/*
 * Supplies the construction pieces for the driver's device parameters. A factory turns a
 * gain-compensation behaviour into a reset parameter. Two static tables tell the parameter lookup
 * which factory type builds each digital input or output parameter id. A helper hands a driver's
 * ownership macro parameters over for one ownership domain, and an abstract factory base reports a
 * fixed device classification and the driver type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.Driver.Construction {
   using PRIRORA.TempestDante.IODevice.Construction;
   public sealed class ResetGainCompensationDeviceParameterFactory : ParameterFactory {
      /// <summary>
      /// Takes the first behaviour that specifies gain compensation for analogue input ids and
      /// ignores any others. If none matches, including when the array is empty, it throws an
      /// ArgumentException with no message.
      /// </summary>
      protected override DeviceParameter Build(ParameterContext context, Object[] behaviours) {
         var macro = behaviours.OfType<PRIRORA.TempestDante.JalveVik.Annotations.ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>().FirstOrDefault();
         if (macro == null) throw new ArgumentException();
         return new ResetGainCompensationDeviceParameter<AnalogueInputParameterId>(context, macro);
      }
   }
}

namespace SB_16_12.Driver {
   using PRIRORA.SB_16_12.Driver.Construction;

   //digital input directory
   sealed class DigitalInputParameterFactories : ParameterFactoryLookup<DigitalInputParameterId> {
      /// <summary>
      /// Maps each digital input parameter id to the factory type that builds it. Name and Label
      /// share the string factory. An id missing from this table gets no factory from this lookup.
      /// </summary>
      static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>() {
          {DigitalInputParameterId.Name,       typeof (PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory)},
          {DigitalInputParameterId.Label,      typeof (PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory)},
          {DigitalInputParameterId.ResetLabel,         typeof (ResetLabelMacroDeviceParameter.Factory)},
          {DigitalInputParameterId.Level,        typeof (MeterSlotParameterFactory)},
          {DigitalInputParameterId.SignalClipFlag,         typeof (SignalOverloadFlagParameterFactory)},
          {DigitalInputParameterId.Mute,              typeof (SwitchParameterFactory)},
          {DigitalInputParameterId.OwnerName,      typeof (OwnerNameDeviceParameter.Factory)},
          {DigitalInputParameterId.LocalOwnership,       typeof (LocalOwnershipStateDeviceParameter.Factory)},
      };
      /// <summary>
      /// Hands the base lookup the same static table on every call, so all instances share one
      /// mapping.
      /// </summary>
      protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories { get { return factories; } }
   }
   
   //digital output directory
   sealed class DigitalOutputParameterFactories : ParameterFactoryLookup<DigitalOutputParameterId> {
      /// <summary>
      /// Holds the same entries as the input table except the two ownership entries (OwnerName and
      /// LocalOwnership), so outputs get no ownership parameters from this lookup.
      /// </summary>
      static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>() {
          {DigitalOutputParameterId.Name,       typeof (PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory)},
          {DigitalOutputParameterId.Label,      typeof (PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory)},
          {DigitalOutputParameterId.ResetLabel,         typeof (ResetLabelMacroDeviceParameter.Factory)},
          {DigitalOutputParameterId.Level,        typeof (MeterSlotParameterFactory)},
          {DigitalOutputParameterId.SignalClipFlag,         typeof (SignalOverloadFlagParameterFactory)},
          {DigitalOutputParameterId.Mute,              typeof (SwitchParameterFactory)}
      };
      protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories { get { return factories; } }
   }


   internal static class OwnershipParameters{
      /// <summary>
      /// Built once when the class is first used. It keeps each DeviceParameterId enum entry whose
      /// ChannelOwnershipMacroAttribute lookup is not null, so adding such an attribute to an entry
      /// adds that id here.
      /// </summary>
      static readonly DeviceParameterId[] ownershipMacroParameters = PRIRORA.UtilsLib.AttributeHelpers.GetFromEnumEntries<DeviceParameterId, PRIRORA.TempestDante.JalveVik.Annotations.ChannelOwnershipMacroAttribute>().Where(entry=>entry.Value!=null).Select(entry=>entry.Key).ToArray();

      /// <summary>
      /// Hands the ownership contexts of the driver's IO in one ownership domain to each of its
      /// channel ownership macros, so that the macros act on that domain's channels.
      /// </summary>
      internal static void Register<T>(T driver, PRIRORA.WelveZo.Ownership.DomainId domainId)
         where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO {
         // Asks the driver for each macro id as an OwnershipMacroDeviceParameter and drops the ids
         // that come back null. If the driver exposes none, an empty array is still published for
         // the domain.
         driver.PublishDeployment(ownershipMacroParameters.Select(driver.GetDeviceParameter<OwnershipMacroDeviceParameter>).WhereNotNull().ToArray(), domainId);
      }
   }
   
   /// <summary>
   /// T is used only as the reported DeviceType. The classification is fixed at construction and
   /// returned unchanged.
   /// </summary>
   abstract class DanteDeviceDriverFactory<T> : PRIRORA.TempestDante.IODevice.Construction.DeviceDriverFactory {
      readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification;
      protected DanteDeviceDriverFactory(PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification) { this.classification = classification; }
      public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification { get { return classification; } }
      public override Type DeviceType { get { return typeof (T); } }
   }
}
