/*
 * Owns one channel's 16-bit memory word, with gain in the low 14 bits and the AGC flag in bit
 * 0x4000, and keeps the gain, achieved-gain and high-sensitivity options in step with it. The last
 * known word is cached in deceleration under the childTimer lock, which the high-sensitivity
 * option also takes through LoadResource. Words from hardware enter through DetachCondition and
 * are split into the options. Option changes return through ResolveDialog and GenerateDeployment,
 * each replacing one half of the cached word and keeping the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA;
using PRIRORA.RalneRen.SettingsViewer;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.NodeEditor;

namespace PRIRORA.IOCard
{
    internal sealed class ContextAttribute : MenuSerializer, ClientDictionary, RegistrySet
    {
        private const ushort handlerAvailable = 0x4000;
        private const ushort lineCollection = 0x3FFF; //14 bits only

        private DeploymentLoader session;
        private readonly ushort managerList;
        private readonly object childTimer = new object();
        /// <summary>
        /// Cached copy of the whole word; every update rebuilds it from its two halves with
        /// AdjustProperties.
        /// </summary>
        private ushort deceleration;

        /// <summary>
        /// Becomes true only after all three options exist, so callbacks reaching ResolveDialog or
        /// GenerateDeployment while they are being built leave the word untouched.
        /// </summary>
        private readonly bool optionsInitialized;

        public override DeploymentManager[] ClearCondition
        {
            get { return new DeploymentManager[] { windowHeader, lastVersion, childColor }; }
        }

        public override ushort ViewDevice
        {
            get
            {
                // 0x4000 indicates AGC On
                // Bottom 14 bits are gain (0x3FFF max)
                bool lockTaken = false;
                // The lock makes this read wait for a DetachCondition or high-sensitivity write in
                // progress, so it returns a whole word rather than one with only one half changed.
                try
                {
                    Monitor.Enter(childTimer, ref lockTaken);
                    return deceleration;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(childTimer);
                }
            }
        }

        internal ContextAttribute(DeploymentLoader writer, ushort sessionPosition): 
            base(writer.SelectProcess, ConstructMemory(writer, sessionPosition))
        {
            session = writer;
            managerList = sessionPosition;
            childColor = new OutlineAttribute(this);
            windowHeader = new MenuStack(this);
            lastVersion = new SelectionService(this, PluginContext.AchievedGain.ToString());
            optionsInitialized = true;
            ushort memManagerPtr;
            ushort sscDebugCtrl;
            
            // Options are initialized before subset.  Memory is now up to date
            windowHeader.ClearQueue(windowHeader.FormattedValue, out memManagerPtr);
            childColor.ClearQueue(childColor.FormattedValue, out sscDebugCtrl);
            deceleration = AdjustProperties(memManagerPtr, sscDebugCtrl);
            
            ClearMethod();
        }


        /// <summary>
        /// Any nonzero agcOn sets bit 0x4000, so gain 0x1234 with agcOn 0x0001 gives 0x5234, while
        /// agcOn 0 returns gain as given, without clearing its upper bits.
        /// </summary>
        private static ushort AdjustProperties(ushort gain, ushort agcOn)
        {
            if (agcOn == 0)
            {
                return gain;
            }
            return (ushort)(gain | handlerAvailable);
        }

        private static ushort PrintStatus(ushort memory)
        {
            return (ushort)(memory & handlerAvailable); // just masks the agc mem
        }

        private static ushort HideComponent(ushort memory)
        {
            return (ushort)(memory & lineCollection); // just masks the gain factor mem
        }

        /// <summary>
        /// The channel index is added after the offset of two, so channel 3 of a card at host
        /// address A uses A + 5.
        /// </summary>
        private static uint ConstructMemory(DeploymentLoader writer, ushort sessionPosition)
        {
            return (uint)((ulong)(uint)(writer.AddressInHostMemory + 2) + (int)sessionPosition); // 2 for AGC memory
        }


        private readonly MenuStack windowHeader;
        public DeviceLayout IncreaseAction
        {
            get { return windowHeader; }
        }

        private readonly QueueType lastVersion;
        public QueueType UnregisterResource
        {
            get { return lastVersion; }
        }

        public object LoadResource
        {
            get { return childTimer; }
        }

        public Dictionary<PluginContext, DeploymentManager> UpdateTeltanex
        {
            get
            {
                return new Dictionary<PluginContext, DeploymentManager>
                {
                    { PluginContext.Gain, windowHeader },
                    { PluginContext.AchievedGain, lastVersion },
                    { PluginContext.HighSensitivity, childColor },
                };
            }
        }

        private readonly OutlineAttribute childColor;

        public IRealValueSetting QuoteConnection
        {
            get { var s = session; return s == null ? null : s.SelectProcess.QuoteConnection; }
        }

        /// <summary>
        /// Called by the high-sensitivity option while it holds the childTimer lock. It returns
        /// false without changes when ExitAspect is false; otherwise it keeps the gain bits,
        /// replaces the AGC flag and returns DeleteActivity's result.
        /// </summary>
        public bool ResolveDialog(ushort agcOn)
        {
            if (!optionsInitialized)
                return true; // optionsInitialized==false means in constructor, leave memory alone

            if (!this.ExitAspect)
            {
                return false;
            }

            ushort gain;
            gain = HideComponent(deceleration);

            deceleration = AdjustProperties(gain, agcOn);

            return this.DeleteActivity();
        }

        /// <summary>
        /// Reports only the AGC half, 0x4000 or 0; the high-sensitivity option inverts this through
        /// PaneProvider, so a set flag reads as false.
        /// </summary>
        public bool PublishToolbox(out ushort completionPct)
        {
            completionPct = 0;
            ushort temp;
            if (!this.ReplacePartition(out temp))
                return false;

            completionPct = PrintStatus(temp);
            return true;
        }

        private bool DeployMethod(ushort agcOn)
        {
            if (!childColor.SplitBookmark(agcOn))
                return false;

            ushort gain;
            gain = HideComponent(deceleration);

            deceleration = AdjustProperties(gain, agcOn);
            return true;
        }

        #region Options from RadioControl

        /// <summary>
        /// Counterpart of ResolveDialog for the gain option: keeps the cached AGC flag and puts the
        /// passed value in as the gain half.
        /// </summary>
        bool ClientDictionary.GenerateDeployment(ushort oldGain)
        {
            if (!optionsInitialized)
                return true;

            if (!this.ExitAspect)
            {
                return false;
            }

            ushort agcOn;
            agcOn = PrintStatus(deceleration);

            deceleration = AdjustProperties(oldGain, agcOn);

            return this.DeleteActivity();
        }

        bool ClientDictionary.ReplaceWindow(out ushort oldAgcOn)
        {
            oldAgcOn = 0;
            ushort temp;
            if (!this.ReplacePartition(out temp))
                return false;

            oldAgcOn = HideComponent(temp);
            return true;
        }

        #endregion Options from RadioControl

        #region Options from Hardware

        private bool BuildResource(ushort gain)
        {
            if (!windowHeader.SplitBookmark(gain))
                return false;

            ushort agcOn;
            agcOn = PrintStatus(deceleration);

            deceleration = AdjustProperties(gain, agcOn);
            return true;
        }

        protected override void DetachCondition(ushort memory)
        {
            base.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, memory);

            ushort agcOn = PrintStatus(memory);
            ushort gain = HideComponent(memory);

            // Keep both lines together to keep object consistent
            bool badUpdate = false;
            // ResolveDialog calls from the high-sensitivity option take this same lock, so they
            // cannot interleave with this update; Monitor is re-entrant, so the same thread can
            // take it again.
            lock (childTimer)
            {
                badUpdate = !DeployMethod(agcOn);
                UnregisterResource.SplitBookmark(gain);
                if (!BuildResource(gain))
                    badUpdate = true;
                if (badUpdate)
                    this.DeleteActivity();
            }
        }
        #endregion Options from Hardware

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            session = null;
        }

        public override string ToString()
        {
            // Displays the ADC#[#] of this object
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", session, managerList, FormatCondition, deceleration);
        }
    }
}
