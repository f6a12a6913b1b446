/*
 * Down mixer with 8 routable inputs and two mixers, each holding 6 input sum gains and 2 output
 * sum gains. The constructor hands the base two resources of type 35. CheckProject then resets the
 * routes to ResourceQueue.syncObjectCache and allocates zeroed gain arrays. AttachAddin serialises
 * the whole state as resource 8100, while SelectEditor, UncheckOutline and AllocateActivity send
 * single updates as they change it. Route reads and writes and the full dump are serialised on the
 * base's filterInitialized lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace AudioEngine
{
    public sealed class OutlineQueue : AssemblyTree
    {
        public const int querySet = 8;
        public const int urlMap = querySet;
        private const int OutputCount = 2;
        public const int parentSyncObject = 2;
        private const int SlotsPerMixer = 4;
        private const int BaseSlotOffset = 0;
        private const int SumSlotOffset = 2;
        public const int syncObjectCollection = 2;
        public const int idCollection = 6;
        public const int keywordsMap = 2;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DownMixerProcess", true);
        /// <summary>
        /// One route per input, indexed by the input passed to SelectEditor.
        /// </summary>
        private readonly int[] inputRoutes = new int[querySet];
        private readonly float[][] inputSumGains = new float[parentSyncObject][];
        private readonly float[][] outputSumGains = new float[parentSyncObject][];

        #region Construction
        public OutlineQueue(ComponentSerializer serializer, int index) :
            base(serializer, index, CreateResources(index))
        {
            CheckProject();
        }

        private static List<ContextScope> CreateResources(int index)
        {
            var resources = new List<ContextScope>();
            // Two resources per instance at consecutive addresses, so index 3 yields addresses 6
            // and 7.
            var baseAddr = index * syncObjectCollection;

            for (var dmix = 0; dmix < syncObjectCollection; ++dmix)
            {
                resources.Add(new ContextScope(35, baseAddr + dmix));
            }
            return resources;
        }
        #endregion

        #region Initialisation

        public override void CheckProject()
        {
            // Initialise other fields to defaults
            for(int i = 0; i < inputRoutes.Length; i++)
            {
                inputRoutes[i] = ResourceQueue.syncObjectCache;
            }

            for (var i = 0; i < parentSyncObject; ++i)
            {
                inputSumGains[i] = new float[idCollection];
                outputSumGains[i] = new float[syncObjectCollection];
            }
        }
        #endregion Initialisation

        #region Configuration
        public override void AttachAddin(ComponentSerializer serializer)
        {
            ImageHelper propertyResource;

            // Field order in the payload is ExitDatabase, then firstName, then the 8 routes, then
            // for each mixer its input gains followed by its output gains.
            lock (filterInitialized)
            {
                propertyResource = ImageHelper.PrintStub(8100, 128);

                propertyResource.InsertSymbol((uint)ExitDatabase);
                propertyResource.UncheckMethod(firstName);

                foreach (var routing in inputRoutes)
                {
                    propertyResource.InsertSymbol((uint)routing);
                }

                for (var dmix = 0; dmix < parentSyncObject; ++dmix)
                {
                    foreach (var gain in inputSumGains[dmix])
                    {
                        var gain1 = gain;
                        propertyResource.NavigateDialog(gain1);
                    }

                    foreach (var gain in outputSumGains[dmix])
                    {
                        var gain1 = gain;
                        propertyResource.NavigateDialog(gain1);
                    }
                }

                serializer.RemoveResource(propertyResource, false);
            }
        }

        public override void SelectEditor(int input, int route)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "{0} : SetInputRoute - input {1}, route {2}", ExitDatabase, input, route);

            lock (filterInitialized)
            {
                // input must be 0 to 7, or IndexOutOfRangeException is thrown before anything is
                // published.
                inputRoutes[input] = route;
                PublishComponent(8104, input, inputRoutes[input]);
            }
        }

        public override int DisconnectPath(int input)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "{0} : GetInputRoute - input {1}", ExitDatabase, input);

            lock (filterInitialized)
            {
                return inputRoutes[input];
            }
        }

        private int GetSlot(int offset, int output)
        {
            // Each instance owns 4 consecutive slots after ResourceQueue.optionsList: offsets 0
            // and 1 for outputs, and 2 and 3 for sums. With ExitDatabase 1 and output 1, the
            // output slot is optionsList + 5 and the sum slot is optionsList + 7.
            return ResourceQueue.optionsList + SlotsPerMixer * ExitDatabase + offset + output;
        }

        public override int RemoveProcess(int output)
        {
            // Outputs 2 and above have no slot and get ResourceQueue.syncObjectCache.
            var slot = output < syncObjectCollection ? GetSlot(0, output) : ResourceQueue.syncObjectCache;
            Log.TraceEvent(TraceEventType.Verbose, 0, "{0} : GetOutputSlot - output {1}, slot {2}", ExitDatabase, output, slot);
            return slot;
        }

        public int ChangeWindow(int output)
        {
            // Sum slots use offset 2, so outputs 0 and 1 map to the instance's third and fourth
            // slots.
            return GetSlot(SumSlotOffset, output);
        }

        public override int RemoveCondition
        {
            get
            {
                return urlMap;
            }
        }

        public override int CheckFunction
        {
            get
            {
                return urlMap;
            }
        }

        public override bool SortOptions(FormSite endpoint)
        {
            var success = true;
            for(int i = 0; i < parentSyncObject; ++i)
            {
                // The call sits before "&& success", so it runs for every leg and gain set even
                // after an earlier failure.
                success = OrderToolbox(endpoint, 8107, "down mix input sum gain", i, i, inputSumGains[i]) && success;
                success = OrderToolbox(endpoint, 8109, "down mix output sum gain", i, i, outputSumGains[i]) && success;
            }

            return success;
        }

        private static string FormatGains(IReadOnlyList<float> gains)
        {
            var message = "[";
            for (var tap = 0; tap < gains.Count; ++tap)
            {
                // Formats each gain to three decimals, so [0.5, 1] becomes "[0.500, 1.000]"; an
                // empty list yields just "[".
                message = message + gains[tap].ToString("0.000") + (tap == gains.Count - 1 ? "]" : ", ");
            }

            return message;
        }

        public void UncheckOutline(int leg, float[] gains)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "dmix " + ExitDatabase + " leg " + leg + ", ip gains : " + FormatGains(gains));
            // The caller's array is stored by reference, and AttachAddin writes whatever length it
            // has.
            inputSumGains[leg] = gains;
            NavigateEditor(8106, leg, gains);
        }

        public void AllocateActivity(int leg, float[] gains)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "dmix " + ExitDatabase + " leg " + leg + ", op gains : " + FormatGains(gains));
            // As with input gains, leg must be 0 or 1.
            outputSumGains[leg] = gains;
            NavigateEditor(8108, leg, gains);
        }
        #endregion Configuration
    }
}
