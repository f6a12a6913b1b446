/*
 * Subclass of AssignableControlAttribute whose only constructor forwards an output ID and a
 * TemperatureSensorParameterId, leaving the third base argument null.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
   internal sealed class NodeQueueDatabaseEditor : AssignableControlAttribute
   {
      public NodeQueueDatabaseEditor(string outputID, TemperatureSensorParameterId firstLog) : base(outputID, firstLog, null) { }
   }
}
