/*
 * Reports a hardware sample rate to the assigner displays and warns on the status bar when it
 * differs from the rate selected on the console. The constructor shows the current rate,
 * subscribes to the hardware's and the console's rate-change events, and runs the check once. A
 * hardware change updates the displays and then rechecks, while a console change only rechecks.
 */
using System;

using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace BulkIO.GenericControl
{
   sealed class SampleRateFunction : OutputOnlyAssignerFunction
   {
      #region Data members

      /// <summary>
      /// The hardware whose sample rate this function reports.
      /// </summary>
      private readonly IHasSampleRate hardware;

      #endregion //Data members

      public SampleRateFunction(String name, AssignerRegularity regularity, int familyIndexOnParent, int indexOnHost, IHasSampleRate sampleRateSource)
         : base(name, regularity, familyIndexOnParent, indexOnHost, DisplayAs.SampleRateEnum, new EnumValueEventArgs<SampleRate>(sampleRateSource.SampleRate))
      {
         hardware = sampleRateSource;
         sampleRateSource.SampleRateChanged += OnHardwareSampleRateChanged;
         SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnConsoleSampleRateChanged;
         SampleRateSettingsCheck();
      }

      /// <summary>
      /// Warns on the status bar when the sample rate of the hardware does not match that currently selected on this console.
      /// </summary>
      private void SampleRateSettingsCheck()
      {
         // Hardware that is not a HardwareObject skips the fitted and console tests and goes
         // straight to the rate comparison.
         var hardwareObject = hardware as HardwareObject;
         if (hardwareObject != null)
         {
            // This binds as !IsFitted || (!IsOnAConsole && !PretendOnAConsole). The check is
            // skipped for unfitted hardware, or when not on a console and not pretending to be on
            // one. For example, fitted hardware off a console with pretending turned on is still
            // checked.
            if (!hardwareObject.IsFitted || !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
               return;
            }
         }

         var hardwareSampleRate = hardware.SampleRate;
         // Gives no warning when the hardware reports no rate.
         if (hardwareSampleRate == SampleRate.None)
         {
            return;
         }

         var consoleSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
         if (hardwareSampleRate == consoleSampleRate)
         {
            return;
         }

         var message = String.Format("{0} sample rate ({1}) does not match the console ({2})", hardware.UserFriendlyName, hardwareSampleRate.ToDisplayName(), consoleSampleRate.ToDisplayName());
         StatusBar.SendMessage(new WarningMsgEventArgs(message, 15, Guid.Empty));
      }

      private void OnHardwareSampleRateChanged(Object sender, EnumValueEventArgs<SampleRate> valueEventArgs)
      {
         SendToDisplays(valueEventArgs);
         SampleRateSettingsCheck();
      }

      private void OnConsoleSampleRateChanged(Object sender, EventArgs eventArgs)
      {
         SampleRateSettingsCheck();
      }
   }
}
