/*
 * Abstract pane settings whose AddAssistant hands the long name from the last received value to a
 * subclass's CheckFile, passing an empty string when no usable name exists.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal abstract class ConfigList : PaneSettings
   {
      #region METHODS

      /// <summary>
      /// Constructor 
      /// </summary>
      protected ConfigList(PRIRORA.NetworkTypes.ControlId queryHeader) : base(queryHeader, false)
      {
      }

      protected abstract void CheckFile(string queryHeader);

      #endregion METHODS

      #region ASSISTANT METHODS

      public override void AddAssistant()
      {
         CheckFile(CleanSymbol());
      }

      public string CleanSymbol()
      {
         NameDisplayValueEventArgs name = LastValue as NameDisplayValueEventArgs;
         // A non-null value of another type is traced as an error, then handled like a missing
         // name.
         if (name == null && LastValue != null)
         {
            syncObjectPosition.TraceEvent(TraceEventType.Error, 0, "{0} LastValue unsupported type {1}", this, LastValue.GetType());
         }

         // Invalid output also yields empty, even when a name is present.
         if (!OutputValid || name == null)
         {
            return string.Empty;
         }

         return name.LongName;
      }

      #endregion ASSISTANT METHODS
   }
}
