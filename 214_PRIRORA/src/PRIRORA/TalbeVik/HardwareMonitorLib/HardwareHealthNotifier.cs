/*
 * Runs a reading through an ordered chain of filters and passes what survives to the subclass's
 * Notify. Each filter receives the previous filter's output, and the chain stops at the first
 * null. Notify is therefore called only for readings every filter let through.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    using System.Collections.Generic;
    public abstract class HardwareHealthNotifier
    {
        private readonly List<NotificationFilter> notificationFilterList;
        protected HardwareHealthNotifier(List<NotificationFilter> filters)
        {
            this.notificationFilterList = filters;
        }
        public void Update(bool frameEnd, SensorReading sensorReading)
        {
            foreach (NotificationFilter filter in this.notificationFilterList)
            {
                // frameEnd is handed to every filter unchanged, and each filter decides for itself
                // whether to use it.
                sensorReading = filter.InputValue(frameEnd, sensorReading);
                if (sensorReading == null)
                {
                    break;
                }
            }
            if (sensorReading != null)
            {
                this.Notify(sensorReading);
            }
        }
        protected abstract void Notify(SensorReading sensorReading);
    }
}
