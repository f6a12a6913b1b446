/*
 * Subclass of AssignableControlAttribute that passes an output ID and a FanParameterId to the
 * base, with null as the third argument.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
   internal sealed class FileDesignerDatabaseEditor : AssignableControlAttribute
   {
      public FileDesignerDatabaseEditor(string outputID, FanParameterId firstLog) : base(outputID, firstLog, null) { }
   }
}
