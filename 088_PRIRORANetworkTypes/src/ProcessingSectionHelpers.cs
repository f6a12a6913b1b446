/*
 * Builds fixed lookup tables once, when the type is first used: which processing sections apply to
 * each path regularity, which automation sections make up each processing section, and the order
 * processing sections are shown in. Each table has an Oracle and a Live variant. The static
 * constructor fills both variants. It then derives the full Live regularity table by adding dry
 * and slave regularities. Finally it points three active fields at the variant matching the
 * console family read from Options, or at empty collections for any other family. Every public
 * accessor and extension method reads only those three active fields. A lookup for an unknown key
 * reports false with an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Options;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    // A list of functions for getting information on the variable routing and automation sections.
    public static class ProcessingSectionHelpers
    {
        #region Private fields

        // General.
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProcessingSectionHelpers",
                                                                                      SourceLevels.Information);

        // These dictionaries map processing sections to corresponding list of automation sections, or to their display order.
        private static readonly Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            s_procToAutoSectionsMap;
        /// <summary>
        /// Active regularity-to-sections table, read by GetRegularityToProcessingSectionsMap and
        /// GetProcessingSections. It is assigned only in the static constructor: to the Oracle
        /// table, to the Live table with dry and slave entries, or to an empty dictionary.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            s_regularityToSectionsMap;
        /// <summary>
        /// Active display order returned by GetProcessingSectionDisplayOrder. It is a separate list
        /// from the map keys because dictionary enumeration order is not defined, so anything that
        /// shows sections in order must use this list rather than
        /// GetAllSupportedProcessingSections.
        /// </summary>
        private static readonly IReadOnlyList<ProcessingSection> s_processingSectionDisplayOrder;

        // Lists used for dynamically choosing the data based on Oracle / Live.
        private static readonly IReadOnlyList<ProcessingSection> s_oracleProcessingSectionDisplayOrder;
        /// <summary>
        /// Live display order; it holds the same ten sections, in the same order, as the Live
        /// PerChan entry of the base regularity table.
        /// </summary>
        private static readonly IReadOnlyList<ProcessingSection> s_liveProcessingSectionDisplayOrder;

        // Dictionaries which map processing sections to corresponding list of automation sections, for Oracle and Live
        // This allows us to dynamically choose the data based on console version.
        private static readonly Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            s_oracleProcToAutoSectionsMap;
        /// <summary>
        /// Live section-to-automation table. Here one processing section can expand to two
        /// automation sections; for example, each of the three routing sections pairs a Dsp and a
        /// Dry bus routing section.
        /// </summary>
        private static readonly Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            s_liveProcToAutoSectionsMap;

        // These dictionaries map regularities to a list of processing sections.
        // This allows us to dynamically choose the data based on console version.
        private static readonly Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            s_oracleRegularityToSectionsMap;
        /// <summary>
        /// Hand-written Live table holding only the base regularities. Its only use is as input to
        /// AddSlaveAndDryRegularitiesToRegularityToSectionsMap, which copies it and never modifies
        /// it.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            s_liveRegularityToSectionsMapWithoutSlaveAndDry;
        /// <summary>
        /// Full Live table: the base entries, plus a dry entry for each regularity whose ToDry
        /// result differs (only when HasDryPaths is set), plus a slave entry for each regularity
        /// that has a slave counterpart.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            s_liveRegularityToSectionsMap;

        /// <summary>
        /// Adds Dry and Slave regularity maps to Regularity To Sections Maps
        /// </summary>
        /// <param name="sectionMapWithoutSlaveAndDry">the section map with no slave or dry sections</param>
        /// <returns>a regularity section map including slave and dry sections</returns>
        public static Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            AddSlaveAndDryRegularitiesToRegularityToSectionsMap(
                Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>> sectionMapWithoutSlaveAndDry)
        {
            // Insert dry buses
            Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>> sectionMapWithDry;
            // Works in two stages, an optional dry pass and then a slave pass over the dry result.
            // Each stage writes only to a new copy, so the caller's dictionary is never changed.
            // HasDryPaths is read at call time, not cached.
            if (Options.Options.HasDryPaths)
            {
                // Copy first, so the dry entries sit alongside the originals without altering the
                // caller's map.
                sectionMapWithDry =
                    new Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>(
                        sectionMapWithoutSlaveAndDry);

                // Iterates the original rather than the copy being added to; adding to a
                // dictionary while enumerating it would throw InvalidOperationException.
                foreach (KeyValuePair<AssignerRegularity, IReadOnlyList<ProcessingSection>> regularityToSection in
                    sectionMapWithoutSlaveAndDry)
                {
                    // Every base key is treated as a DSP regularity whose dry form may need an
                    // entry.
                    AssignerRegularity dspReg = regularityToSection.Key;
                    // A regularity that equals its ToDry result has no separate dry form and gets
                    // no extra entry.
                    AssignerRegularity dryReg = dspReg.ToDry();

                    if (dryReg != dspReg)
                    {
                        // Remove sections which are not applicable for dry.
                        var processingSections = regularityToSection.Value.Where(
                                curSection => !new HashSet<ProcessingSection>
                                        {
                                            // Example with the ten-section Live PerChan list:
                                            // EqAndFilter, GateAndComp and DelayAndAllPass are
                                            // removed, leaving Input, MuteGroupAndVca, Fader,
                                            // StemRouting, AuxRouting, MasterRouting and Pan.
                                            // Filter, Dynamics and Equaliser occur only in Oracle
                                            // lists, so they never match Live input. PerVca holds
                                            // none of these sections, so its dry copy equals the
                                            // original.
                                            ProcessingSection.EqAndFilter,
                                            ProcessingSection.GateAndComp,
                                            ProcessingSection.DelayAndAllPass,
                                            ProcessingSection.Filter,
                                            ProcessingSection.Dynamics,
                                            ProcessingSection.Equaliser
                                        }
                                    .Contains(curSection)).ToList();

                        // Dictionary.Add throws ArgumentException if the dry regularity is already
                        // a key. The input must therefore not contain a regularity that another
                        // entry's ToDry also produces. Inside the static constructor, such an
                        // exception surfaces as a TypeInitializationException the first time this
                        // class is used.
                        sectionMapWithDry.Add(dryReg, processingSections);
                    }
                }
            }
            else
            {
                // With dry paths off, no dry entries are added and the slave pass reads the input
                // directly. The input is still not modified, because only the copy made below is
                // written to.
                sectionMapWithDry = sectionMapWithoutSlaveAndDry;
            }

            // Insert slave buses
            var sectionMapWithSlave =
                new Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>(sectionMapWithDry);

            // Enumerates the dry-stage map, so any dry regularity added above also gets a slave
            // entry when GetSlaveRegularity returns something other than NotSet for it.
            foreach (KeyValuePair<AssignerRegularity, IReadOnlyList<ProcessingSection>> regularityToSection in
                sectionMapWithDry)
            {
                // Each key, base or dry, is treated as a possible master.
                AssignerRegularity masterReg = regularityToSection.Key;
                // NotSet is the only result filtered out; it means the regularity has no slave
                // form.
                AssignerRegularity slaveReg =
                    masterReg.GetSlaveRegularity();

                // We allow the Slave
                // regularity to be inserted with the same processing 
                // sections as the associated master regularity.
                if (slaveReg != AssignerRegularity.NotSet)
                {
                    // The slave entry shares the master's list instance rather than a copy. Add
                    // throws here too if the slave regularity is already a key. For example, a dry
                    // master with the seven-section list above gives its slave those same seven
                    // sections.
                    sectionMapWithSlave.Add(slaveReg, regularityToSection.Value);
                }
            }

            // The result contains the original, dry and slave entries; its enumeration order is
            // not a defined part of the result.
            return sectionMapWithSlave;
        }

        #endregion

        #region Constructors

        // Static.
        static ProcessingSectionHelpers()
        {
            // Oracle display order of fifteen sections. Dynamics appears here but has no key in
            // the Oracle automation map, so GetAutoSections returns false and an empty list for
            // it. MSDecoder has a map entry but no position in this list, so
            // GetAllSupportedProcessingSections reports it while the display order does not.
            s_oracleProcessingSectionDisplayOrder = new List<ProcessingSection>
            {
                // Input
                ProcessingSection.ChannelInput,
                ProcessingSection.MonitorInput,
                ProcessingSection.Input,

                // Dynamic processing
                ProcessingSection.Filter,
                ProcessingSection.Equaliser,
                ProcessingSection.Dynamics,
                ProcessingSection.Insert,
                ProcessingSection.DynamicEQ,
                ProcessingSection.BusCompressor,

                // Signal routing - fader related, not generally shared/recalled in Oracle.
                ProcessingSection.LargeFader,
                ProcessingSection.SmallFader,
                ProcessingSection.Fader,

                // Signal routing
                ProcessingSection.AuxRouting,
                ProcessingSection.BusRouting,
                ProcessingSection.ProcessingOrder
            };

            // Live display order of ten sections; each one is also a key of the Live automation
            // map.
            s_liveProcessingSectionDisplayOrder = new List<ProcessingSection>
            {
                // Input
                ProcessingSection.Input,

                // Fader related
                ProcessingSection.MuteGroupAndVca,
                ProcessingSection.Fader,

                // Signal Routing
                ProcessingSection.StemRouting,
                ProcessingSection.AuxRouting,
                ProcessingSection.MasterRouting,

                // Dynamic processing - typically not stored/recalled in Live.
                ProcessingSection.EqAndFilter,
                ProcessingSection.GateAndComp,
                ProcessingSection.DelayAndAllPass,

                // Pan - typically not stored/recalled in Live.
                ProcessingSection.Pan
            };

            //
            // Grouping of processing sections and automation sections including order of display
            //
            s_oracleProcToAutoSectionsMap = new Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            {
                {
                    ProcessingSection.Input, new[]
                    {
                        AutoSection.Input
                    }
                    },
                {
                    ProcessingSection.ChannelInput, new[]
                    {
                        AutoSection.Input
                    }
                    },
                {
                    ProcessingSection.MonitorInput, new[]
                    {
                        AutoSection.Input2
                    }
                    },
                {
                    ProcessingSection.Equaliser, new[]
                    {
                        AutoSection.EQ
                    }
                    },
                {
                    ProcessingSection.Filter, new[]
                    {
                        AutoSection.Filter
                    }
                    },
                {
                    ProcessingSection.Fader, new[]
                    {
                        //  Order of display to user
                        AutoSection.Fader,
                        AutoSection.Panning,
                        AutoSection.PathMute,
                        AutoSection.Output
                    }
                    },
                {
                    ProcessingSection.SmallFader, new[]
                    {
                        //  Order of display to user
                        AutoSection.SmallFader,
                        AutoSection.SmallFaderPanning,
                        AutoSection.SmallFaderPathMute,
                        AutoSection.SmallFaderInsert,
                        AutoSection.SmallFaderOutput
                    }
                    },
                {
                    ProcessingSection.LargeFader, new[]
                    {
                        //  Order of display to user
                        AutoSection.LargeFader,
                        AutoSection.LargeFaderPanning,
                        AutoSection.LargeFaderPathMute,
                        AutoSection.LargeFaderInsert,
                        AutoSection.LargeFaderOutput
                    }
                    },
                {
                    ProcessingSection.Insert, new[]
                    {
                        AutoSection.Inserts
                    }
                    },
                {
                    ProcessingSection.AuxRouting, new[]
                    {
                        AutoSection.DspAuxBusRouting
                    }
                    },
                {
                    ProcessingSection.BusRouting, new[]
                    {
                        AutoSection.BusRouting
                    }
                    },
                {
                    ProcessingSection.ProcessingOrder, new[]
                    {
                        AutoSection.ProcessingOrder
                    }
                    },
                {
                    ProcessingSection.DynamicEQ, new[]
                    {
                        AutoSection.DynamicEq
                    }
                    },
                {
                    ProcessingSection.BusCompressor, new[]
                    {
                        AutoSection.BusComp
                    }
                    },
                {
                    ProcessingSection.MSDecoder, new[]
                    {
                        AutoSection.MSDecoder
                    }
                    }
            };

            // Within each array, the element order is the display order of the automation
            // sections. GetAutoSections hands these same arrays to callers, so the order reaches
            // them unchanged.
            s_liveProcToAutoSectionsMap = new Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            {
                {
                    ProcessingSection.Input, new[]
                    {
                        AutoSection.Input
                    }
                    },
                {
                    ProcessingSection.MuteGroupAndVca, new[]
                    {
                        AutoSection.MuteGroup,
                        AutoSection.VcaGrouping
                    }
                    },
                {
                    ProcessingSection.Fader, new[]
                    {
                        //  Order of display to user
                        AutoSection.Fader,
                        AutoSection.PathMute,
                        AutoSection.Solo
                    }
                    },
                {
                    ProcessingSection.StemRouting, new[]
                    {
                        AutoSection.DspStemBusRouting,
                        AutoSection.DryStemBusRouting
                    }
                    },
                {
                    ProcessingSection.AuxRouting, new[]
                    {
                        AutoSection.DspAuxBusRouting,
                        AutoSection.DryAuxBusRouting
                    }
                    },
                {
                    ProcessingSection.MasterRouting, new[]
                    {
                        AutoSection.DspMasterBusRouting,
                        AutoSection.DryMasterBusRouting
                    }
                    },
                {
                    ProcessingSection.EqAndFilter, new[]
                    {
                        AutoSection.EQ,
                        AutoSection.Filter
                    }
                    },
                {
                    ProcessingSection.GateAndComp, new[]
                    {
                        AutoSection.Gate,
                        AutoSection.Compressor
                    }
                    },
                {
                    ProcessingSection.DelayAndAllPass, new[]
                    {
                        AutoSection.Delay,
                        AutoSection.AllPassFilter
                    }
                    },
                {
                    ProcessingSection.Pan, new[]
                    {
                        AutoSection.Panning
                    }
                    }
            };

            // The Oracle regularity table is used as written, without the dry and slave expansion
            // the Live table receives. Every section listed here is a key of the Oracle automation
            // map. PerChan uses LargeFader and SmallFader, while the other regularities use the
            // plain Fader.
            s_oracleRegularityToSectionsMap = new Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            {
                {
                    AssignerRegularity.PerChan, new[]
                    {
                        // Input
                        ProcessingSection.ChannelInput,
                        ProcessingSection.MonitorInput,

                        // Stage Processing
                        ProcessingSection.Filter,
                        ProcessingSection.Equaliser,

                        // Signal routing - fader related
                        ProcessingSection.LargeFader,
                        ProcessingSection.SmallFader,

                        // Signal routing
                        ProcessingSection.AuxRouting,
                        ProcessingSection.BusRouting,
                        ProcessingSection.ProcessingOrder
                    }
                    },
                {
                    AssignerRegularity.PerAux, new[]
                    {
                        ProcessingSection.Fader
                    }
                    },
                {
                    AssignerRegularity.PerMaster, new[]
                    {
                        ProcessingSection.DynamicEQ,
                        ProcessingSection.BusCompressor,
                        ProcessingSection.Fader,
                        ProcessingSection.Insert,
                        ProcessingSection.ProcessingOrder
                    }
                    },
                {
                    AssignerRegularity.PerReturn, new[]
                    {
                        ProcessingSection.Input,
                        ProcessingSection.Insert,
                        ProcessingSection.Fader,
                        ProcessingSection.AuxRouting,
                        ProcessingSection.BusRouting,
                        ProcessingSection.ProcessingOrder
                    }
                    },
                {
                    AssignerRegularity.PerTrackBus, new[]
                    {
                        ProcessingSection.Fader
                    }
                    },
                {
                    AssignerRegularity.PerTalkbackChan, new[]
                    {
                        ProcessingSection.Input,
                        ProcessingSection.Fader
                    }
                    },
                {
                    AssignerRegularity.PerVca, new[]
                    {
                        ProcessingSection.Fader
                    }
                    }
            };

            // Eight base Live regularities. PerChan, PerStem and PerTalkbackChan list all ten Live
            // sections. The others list fewer: PerVca has only MuteGroupAndVca and Fader, and
            // PerMatrixChan omits GateAndComp, Pan and every routing section.
            s_liveRegularityToSectionsMapWithoutSlaveAndDry =
                new Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
                {
                    {
                        AssignerRegularity.PerChan, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Signal Routing
                            ProcessingSection.StemRouting,
                            ProcessingSection.AuxRouting,
                            ProcessingSection.MasterRouting,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass,

                            // Pan - typically not stored/recalled in Live.
                            ProcessingSection.Pan
                        }
                        },
                    {
                        AssignerRegularity.PerAux, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Signal Routing
                            ProcessingSection.MasterRouting,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass,

                            // Pan - typically not stored/recalled in Live.
                            ProcessingSection.Pan
                        }
                        },
                    {
                        AssignerRegularity.PerStem, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Signal Routing
                            ProcessingSection.StemRouting,
                            ProcessingSection.AuxRouting,
                            ProcessingSection.MasterRouting,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass,

                            // Pan - typically not stored/recalled in Live.
                            ProcessingSection.Pan
                        }
                        },
                    {
                        AssignerRegularity.PerMaster, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass
                        }
                        },
                    {
                        AssignerRegularity.PerVca, new[]
                        {
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader
                        }
                        },
                    {
                        AssignerRegularity.PerTalkbackChan, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Signal Routing
                            ProcessingSection.StemRouting,
                            ProcessingSection.AuxRouting,
                            ProcessingSection.MasterRouting,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass,
                            ProcessingSection.Pan
                        }
                        },
                    {
                        AssignerRegularity.PerSoloChan, new[]
                        {
                            // Input
                            ProcessingSection.Input,
                            ProcessingSection.Fader,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.GateAndComp,
                            ProcessingSection.DelayAndAllPass
                        }
                        },
                    {
                        AssignerRegularity.PerMatrixChan, new[]
                        {
                            // Input
                            ProcessingSection.Input,

                            // Fader related
                            ProcessingSection.MuteGroupAndVca,
                            ProcessingSection.Fader,

                            // Dynamic processing - typically not stored/recalled in Live.
                            ProcessingSection.EqAndFilter,
                            ProcessingSection.DelayAndAllPass
                        }
                        }
                };

            // Runs before the family check, so HasDryPaths is read and the expansion happens even
            // on an Oracle console. It depends on the base Live table having been assigned just
            // above; the statement order ensures that.
            s_liveRegularityToSectionsMap =
                AddSlaveAndDryRegularitiesToRegularityToSectionsMap(
                    s_liveRegularityToSectionsMapWithoutSlaveAndDry);

            // Choose the appropriate data based on console family.
            if (Options.Options.IsOracleFamily)
            {
                // Oracle is tested first, so if both family flags were true the Oracle tables
                // would be chosen. The family is read only here, once, so later changes to Options
                // do not affect these fields.
                s_procToAutoSectionsMap = s_oracleProcToAutoSectionsMap;
                s_regularityToSectionsMap = s_oracleRegularityToSectionsMap;
                s_processingSectionDisplayOrder = s_oracleProcessingSectionDisplayOrder;
            }
            else if (Options.Options.IsLiveFamily)
            {
                // Live uses the expanded table with dry and slave entries, not the base table.
                s_procToAutoSectionsMap = s_liveProcToAutoSectionsMap;
                s_regularityToSectionsMap = s_liveRegularityToSectionsMap;
                s_processingSectionDisplayOrder = s_liveProcessingSectionDisplayOrder;
            }
            else
            {
                // Any other family gets empty collections instead of null. Every accessor still
                // returns a usable value: lookups report false with an empty list, and the display
                // order is empty.
                s_procToAutoSectionsMap = new Dictionary<ProcessingSection, IReadOnlyList<AutoSection>>();
                s_regularityToSectionsMap = new Dictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>();
                s_processingSectionDisplayOrder = Array.Empty<ProcessingSection>();
            }
        }

        #endregion

        #region Public methods

        // Return the set of of proc groups that are supported by the system
        public static IReadOnlyCollection<ProcessingSection> GetAllSupportedProcessingSections()
        {
            // Returns the key collection of the active map itself. Its enumeration order is not
            // defined, so use GetProcessingSectionDisplayOrder for ordering. It is empty for an
            // unknown console family.
            return s_procToAutoSectionsMap.Keys;
        }

        public static IReadOnlyDictionary<ProcessingSection, IReadOnlyList<AutoSection>>
            GetProcessingSectionToAutoSectionsMap()
        {
            // Returns the active dictionary instance through a read-only interface; the lists
            // inside are the arrays built in the static constructor.
            return s_procToAutoSectionsMap;
        }

        // Return the lists of automation sections associated with the given routing section.
        // Note that the auto section list will either be valid or empty.  Hence there is no need/concept of
        // a 'None' automation section.
        public static bool GetAutoSections(this ProcessingSection processingSection,
            out IReadOnlyList<AutoSection> autoSections)
        {
            // TryGetValue sets autoSections to null when the key is missing, and the check below
            // turns that into an empty array so callers can enumerate without a null test.
            // Example: with the Oracle family active, ProcessingSection.Dynamics is not a key, so
            // this returns false with an empty list.
            var found = s_procToAutoSectionsMap.TryGetValue(processingSection, out autoSections);

            if (autoSections == null)
            {
                autoSections = Array.Empty<AutoSection>();
            }

            // Whether the section is known is given by this return value, not by the list's
            // length.
            return found;
        }

        // Given a collection of processing sections, returns a hash set of all unique autosections
        public static IReadOnlyCollection<AutoSection> GetAutoSections(
            this IReadOnlyCollection<ProcessingSection> processingSections)
        {
            // A set, so that sections sharing an automation section add it once. On Oracle, Input
            // and ChannelInput both map to AutoSection.Input, so passing both yields a single
            // Input.
            var autoSections = new HashSet<AutoSection>();

            if (processingSections == null)
            {
                // A null collection is logged as an error, and an empty set is returned instead of
                // throwing.
                s_trace.TraceEvent(TraceEventType.Error,
                    "GetAutoSectionsForProcessingSections: processingSections collection is null.");
            }
            else
            {
                foreach (var processingSection in processingSections)
                {
                    // Sections unknown to the active map return false here and add nothing.
                    if (processingSection.GetAutoSections(out var sections))
                    {
                        foreach (var section in sections)
                        {
                            autoSections.Add(section);
                        }
                    }
                }
            }

            // The set's enumeration order is not defined; callers that need display order must
            // arrange it themselves.
            return autoSections;
        }

        // Accessor for the list of ProcSections supported by each console
        public static IReadOnlyDictionary<AssignerRegularity, IReadOnlyList<ProcessingSection>>
            GetRegularityToProcessingSectionsMap()
        {
            // Returns the active table itself; on Live it includes the derived dry and slave
            // entries.
            return s_regularityToSectionsMap;
        }

        // Return the collection of proc sections that are applicable to the given path regularity.
        public static bool GetProcessingSections(this AssignerRegularity pathRegularity,
            out IReadOnlyList<ProcessingSection> processingSections)
        {
            // Same null-to-empty handling as GetAutoSections. A regularity absent from the active
            // table, such as any regularity on an unknown family, gives false and an empty list.
            var found = s_regularityToSectionsMap.TryGetValue(pathRegularity, out processingSections);

            if (processingSections == null)
            {
                processingSections = Array.Empty<ProcessingSection>();
            }

            return found;
        }

        // Returns a collection of proc sections in the order they should be displayed to the user.
        public static IReadOnlyList<ProcessingSection> GetProcessingSectionDisplayOrder()
        {
            // Returns the same list instance on every call; it is empty for an unknown family.
            return s_processingSectionDisplayOrder;
        }

        #endregion
    }
}
