/*
 * Visitor that refreshes every hardware item and, recursively, its sub-hardware, leaving sensors
 * and parameters untouched.
 */
using OpenHardwareMonitor.Hardware;
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class UpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }
        public void VisitHardware(IHardware hardware)
        {
            // The item is updated before its sub-hardware, and each sub-item recurses in turn.
            hardware.Update();
            foreach (IHardware subHardware in hardware.SubHardware)
            {
                subHardware.Accept(this);
            }
        }
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }
}
