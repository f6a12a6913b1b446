/*
 * Subclass of AssignableControlAttribute that takes a PsuParameterId; its constructor passes it to
 * the base with an output ID and null.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
   internal sealed class ProcessScopeDatabaseEditor : AssignableControlAttribute
   {
      public ProcessScopeDatabaseEditor(string outputID, PsuParameterId firstLog) : base(outputID, firstLog, null) { }
   }
}
