/*
 * Keeps the automation mode of each automation block, backed by one mode-setting function per
 * block stored in the processing block. The constructor builds each function with a default mode,
 * creates a switch for each valid mode plus a combined Snap/Rollback switch when both are valid,
 * and seeds a cached mode from the function. GetMode and GetModesForBlocks read that cache under a
 * lock. SetAutomationModes and the SET command write through the functions, while the cache
 * changes only in UpdateMode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.CmdInterp;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class AutomationModeManager
    {
        static readonly SeverityTraceSource _ss = new SeverityTraceSource("AutomationModeManager", SourceLevels.Warning);
        /// <summary>
        /// Cached mode per block, read by GetMode and written only by UpdateMode, always under
        /// _modesLock.
        /// </summary>
        private readonly Dictionary<AutoBlock, AutomationMode> _modes = new Dictionary<AutoBlock, AutomationMode>();
        private readonly object _modesLock = new object();
        static readonly AutomationMode _defaultMode = AutomationMode.MixEnd;
        /// <summary>
        /// Blocks listed here start in the given mode; every other block starts in _defaultMode.
        /// </summary>
        static readonly Dictionary<AutoBlock, AutomationMode> _defaultModesForBlocks =
            new Dictionary<AutoBlock, AutomationMode>
            {
                {AutoBlock.Invalid, AutomationMode.Safe}
            };

        /// <summary>
        /// Filled only in the constructor, so later lookups read it without a lock.
        /// </summary>
        private readonly Dictionary<AutoBlock, AutomationModeFunction> _modeFunctions =
            new Dictionary<AutoBlock, AutomationModeFunction>();

        public AutomationModeManager(ProcessingBlock block, CmdLevel cmdLevel)
        {
            foreach (AutoBlock functionOwner in AutoSectionAutoBlockMap.Blocks)
            {
                // For example, AutoBlock.Invalid starts as Safe and any other block as MixEnd.
                AutomationMode enumValue = _defaultModesForBlocks.TryGetValueOrDefault(functionOwner, _defaultMode);
                // The display names are the block's description cut to four characters and in
                // full.
                var modeSettingFunction = new AutomationModeFunction(
                    "AutomationMode" + functionOwner.ToString(),
                    AssignerRegularity.PerConsole,
                    0, 0,
                    new[] { functionOwner.ToDescription().Truncate(4), functionOwner.ToDescription() },
                    functionOwner, this, enumValue);
                _modeFunctions.Add(functionOwner, modeSettingFunction);

                block.StoreFunction(modeSettingFunction);
                bool snap = false;
                bool rollback = false;
                foreach (var mode in modeSettingFunction.ValidModes)
                {
                    string desc = functionOwner.ToDescription() + " " + mode.ToDescription();
                    new EnumToSwitch<AutomationMode>(modeSettingFunction.GenericAssignerFunction.Id,
                        "AutomationMode" + functionOwner.ToString() + "." + mode.ToString(),
                        new[] { desc.Abbreviate(4), desc },
                        mode);
                    if (mode == AutomationMode.Snap)
                        snap = true;
                    if (mode == AutomationMode.Rollback)
                        rollback = true;

                }
                // When both modes are valid, a combined switch covers Snap and Rollback, with its
                // LED on for Snap.
                if (snap && rollback)
                {
                    var stateBoth = "Snap/Rollback";
                    string desc = functionOwner.ToDescription() + " " + stateBoth;
                    new EnumToSwitch<AutomationMode>(modeSettingFunction.GenericAssignerFunction.Id,
                        "AutomationMode" + functionOwner.ToString() + "." + stateBoth,
                        new[] { desc.Abbreviate(4), desc },
                        new List<AutomationMode> { AutomationMode.Snap, AutomationMode.Rollback },
                        new Dictionary<AutomationMode, LedValueEventArgs> { { AutomationMode.Snap, LedValueEventArgs.On } });
                }
                // Seeds the cache with the function's starting value, so GetMode has an entry for
                // every block built here.
                UpdateMode(functionOwner);
            }
            SetupCommandInterpreter(cmdLevel);
        }

        public AutomationMode GetMode(AutoBlock autoBlock)
        {
            lock (_modesLock)
            {
                AutomationMode mode;
                // A block missing from the cache gives AutomationMode.Invalid with an error trace
                // rather than an exception.
                if (!_modes.TryGetValue(autoBlock, out mode))
                {
                    _ss.TraceEvent(TraceEventType.Error, 0, "No AutomationMode stored for block {0}.", autoBlock);
                    mode = AutomationMode.Invalid;
                }
                return mode;
            }
        }

        public Dictionary<AutoBlock, AutomationMode> GetModesForBlocks()
        {
            lock (_modesLock)
            {
                // Returns a copy so that callers can enumerate it without holding the lock.
                return new Dictionary<AutoBlock, AutomationMode>(_modes);
            }
        }

        /// <summary>
        /// Applies each entry in turn through SetMode; Invalid modes and unknown blocks are traced
        /// and skipped without stopping the remaining entries.
        /// </summary>
        public void SetAutomationModes(IReadOnlyDictionary<AutoBlock, AutomationMode> modes)
        {
            PriroraAssert.Assert(modes != null);
            foreach (var modeInfo in modes)
            {
                var autoBlock = modeInfo.Key;
                var mode = modeInfo.Value;
                _ss.TraceEvent(TraceEventType.Verbose, 0, "SetAutomationModes setting mode for block {0} to {1}.", autoBlock, mode);
                SetMode(autoBlock, mode);
            }
        }

        /// <summary>
        /// Copies the function's current value into the cache; a block without a function leaves
        /// the cache unchanged.
        /// </summary>
        internal void UpdateMode(AutoBlock autoBlock)
        {
            AutomationModeFunction fun;
            if (_modeFunctions.TryGetValue(autoBlock, out fun))
            {
                lock (_modesLock)
                {
                    _modes[autoBlock] = fun.CurrentEnumValue.EnumValue;
                }
            }
            else
            {
                _ss.TraceEvent(TraceEventType.Error, 0, "UpdateMode failed to find function to update for block {0}.", autoBlock);
            }
        }

        private void SetMode(AutoBlock autoBlock, AutomationMode newMode)
        {
            // Invalid is rejected before any function is touched.
            if (newMode == AutomationMode.Invalid)
            {
                _ss.TraceEvent(TraceEventType.Error, 0, "SetMode can't apply mode {0} for block {1}.", newMode, autoBlock);
                return;
            }
            AutomationModeFunction fun;
            if (_modeFunctions.TryGetValue(autoBlock, out fun))
            {
                // Writes through the mode function; this method does not change the cached value
                // in _modes.
                fun.SetValue(EnumValueEventArgs<AutomationMode>.GetEnumValueEventArgs(newMode), false);
            }
            else
            {
                _ss.TraceEvent(TraceEventType.Warning, 0, "SetMode failed to find function to set for block {0}.", autoBlock);
            }
        }

        private void SetupCommandInterpreter(CmdLevel cl)
        {
            var modeCmdLevel = new CmdLevel("AutomationModes", "Automation Mode diagnostics (rollback/mix fill/etc.)")
                .AddCmd(new Cmd("SHOw", "Lists currently configured modes", ListModes))
                .AddCmd(new Cmd("SET", "<AutoBlock> <AutomationMode> Sets the mode for the specified block", SetModeCommand,
                    new MandatoryArgument("Block", "The AutoBlock whose mode is to be set"),
                    new MandatoryArgument("Mode", "The AutomationMode to apply for the specified AutoBlock")));
            cl.AddCmd(modeCmdLevel);
        }

        private void ListModes()
        {
            lock (_modesLock)
            {
                foreach (var modeForBlock in _modes)
                {
                    Console.WriteLine("AutoBlock {0} in mode {1}.", modeForBlock.Key, modeForBlock.Value);
                }
            }
        }

        private void SetModeCommand(UserArgumentValues args)
        {
            AutoBlock autoBlock;
            AutomationMode mode;


            // Mode is parsed only if Block parses, and either failure prints one message and sets
            // nothing.
            if (args.GetEnumValueForArgument("Block", out autoBlock) &&
                args.GetEnumValueForArgument("Mode", out mode))
            {
                Console.WriteLine("Setting AutomationMode for {0} to {1}.", autoBlock, mode);
                SetMode(autoBlock, mode);
            }
            else
            {
                Console.WriteLine("Failed to set mode for block.");
            }

        }
    }
}
