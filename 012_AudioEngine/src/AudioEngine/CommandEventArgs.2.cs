/*
 * Holds a fixed pool of devices of one type, created once by index, and hands them out and takes
 * them back. A device counts as in use while its ShowFunction is true. Taking or returning a
 * device resets it and sends its state. SortPlugin resends every device, and UncheckAction checks
 * only the devices in use.
 */
using System;
using System.Collections.Generic;

namespace AudioEngine
{
    public class CommandEventArgs<T0> where T0 : RegistryEventArgs
    {
        private List<T0> queryID;
        internal CommandEventArgs(XmlFileFactory queryID, int activeFont)
        {
            this.queryID = new List<T0>(activeFont);
            for(int id = 0; id < activeFont; ++id)
            {
                // T0 needs a public constructor taking the factory and an int, or Activator throws
                // at runtime. The id passed in is the device's index in the list.
                T0 newDevice = (T0) Activator.CreateInstance(typeof(T0), queryID, id);
                this.queryID.Add(newDevice);
            }
        }
        internal T0 AttachFile(int queryID)
        {
            return this.queryID[queryID];
        }
        internal int ReduceSelection()
        {
            return queryID.Count;
        }
        public T0 PublishClient()
        {
            for(int id = 0; id < queryID.Count; ++id)
            {
                T0 device = queryID[id];
                if(!device.ShowFunction)
                {
                    queryID[id].QuoteServer();
                    queryID[id].ShowFunction = true;
                    queryID[id].IncreaseSelection();
                    return queryID[id];
                }
            }
            // Returns default(T0) when every device is in use.
            return default(T0);
        }
        public void BatchBuildTemplate(T0 queryID)
        {
            queryID.QuoteServer();
            queryID.ShowFunction = false;
            queryID.IncreaseSelection();
        }
        internal void SortPlugin()
        {
            for(int id = 0; id < queryID.Count; ++id)
            {
                T0 device = queryID[id];
                device.IncreaseSelection();
            }
        }
        internal bool UncheckAction()
        {
            bool value = true;
            for(int id = 0; id < queryID.Count; ++id)
            {
                T0 device = queryID[id];
                // After the first failed check, && skips InsertDeployment on the remaining
                // devices.
                if(device.ShowFunction)
                    value = value && device.InsertDeployment();
            }
            return value;
        }
    }
}
