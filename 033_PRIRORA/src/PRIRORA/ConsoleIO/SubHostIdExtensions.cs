using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Extension methods for the <see cref="PRIRORA.ConsoleIO.SubHostID"/> enum.
    /// </summary>
    public static class SubHostIdExtensions
    {
        #region Constants

        /// <summary>
        /// Product subset. Unlike IdsInSystem it includes the dry and Madi IDs and leaves out the
        /// bus, monitor and external IDs.
        /// </summary>
        private static readonly SubHostID[] IdsInCurrentProduct = {
            SubHostID.Analogue,
            SubHostID.Rensavia,
            SubHostID.Gpi,
            SubHostID.Channel,
            SubHostID.DryChannel,
            SubHostID.Aux,
            SubHostID.DryAux,
            SubHostID.Stem,
            SubHostID.DryStem,
            SubHostID.Master,
            SubHostID.DryMaster,
            SubHostID.Vca,
            SubHostID.EffectsRack,
            SubHostID.Talkback,
            SubHostID.SoloChannel,
            SubHostID.MatrixChannel,
            SubHostID.Matrix,
            SubHostID.Madi,
            SubHostID.Blacklight,
            SubHostID.EffectsLoop,
            SubHostID.Scene,
            SubHostID.Midi,
            SubHostID.Dante,
            SubHostID.GpioLogicBlock,
            SubHostID.SignalSwitcher,
            SubHostID.Event,
            SubHostID.IpMidi
        };

        /// <summary>
        /// Not referenced by any member here.
        /// </summary>
        private static readonly SubHostID[] IdsInSystem = {
            SubHostID.Analogue,
            SubHostID.Rensavia,
            SubHostID.Gpi,
            SubHostID.Channel,
            SubHostID.Aux,
            SubHostID.Stem,
            SubHostID.Master,
            SubHostID.Vca,
            SubHostID.EffectsRack,
            SubHostID.Talkback,
            SubHostID.SoloChannel,
            SubHostID.MatrixChannel,
            SubHostID.Matrix,
            SubHostID.Blacklight,
            SubHostID.EffectsLoop,
            SubHostID.Scene,
            SubHostID.Midi,
            SubHostID.Dante,
            SubHostID.GpioLogicBlock,
            SubHostID.TrackBus,
            SubHostID.MixMinus,
            SubHostID.AflBus,
            SubHostID.PflBus,
            SubHostID.ToneBus,
            SubHostID.IdentBus,
            SubHostID.StudioMonitor,
            SubHostID.MonitorSection,
            SubHostID.Event,
            SubHostID.IpMidi,
            SubHostID.ExternalGpi,
            SubHostID.ExternalMidi,
            SubHostID.SignalSwitcher,
            SubHostID.VirtualGpio
        };

        /// <summary>
        /// Every enum value needs an entry: the static constructor asserts this, and
        /// GetDefaultTitle throws KeyNotFoundException for a missing key. Options is read once at
        /// type initialisation, so the broadcast-dependent titles never change afterwards.
        /// </summary>
        private static readonly Dictionary<SubHostID, string> DefaultTitlesBySubHostId = new Dictionary
            <SubHostID, string> {
                {
                    SubHostID.Analogue, "Analogue"
                },
                {
                    SubHostID.Rensavia, "RENSAVIA"
                },
                {
                    SubHostID.Gpi, Options.Options.IsBroadcastFamily ? "Internal GPIO" : "GPIO"
                },
                {
                    SubHostID.Channel, "Channel"
                },
                {
                    SubHostID.DryChannel, "Dry Channel"
                },
                {
                    SubHostID.Aux, "Aux"
                },
                {
                    SubHostID.DryAux, "Dry Aux"
                },
                {
                    SubHostID.Stem, "Stem"
                },
                {
                    SubHostID.DryStem, "Dry Stem"
                },
                {
                    SubHostID.Master, "Master"
                },
                {
                    SubHostID.DryMaster, "Dry Master"
                },
                {
                    SubHostID.Vca, "VCA"
                },
                {
                    SubHostID.EffectsRack, "Effects Rack"
                },
                {
                    SubHostID.Talkback, "Talkback"
                },
                {
                    SubHostID.SoloChannel, "Solo Channel"
                },
                {
                    SubHostID.MatrixChannel, "Matrix Channel"
                },
                {
                    SubHostID.Matrix, "Matrix"
                },
                {
                    SubHostID.Madi, "MADI"
                },
                {
                    SubHostID.Blacklight, Options.Options.IsBroadcastFamily ? "Virtual Tie Lines" : "Bridge Virtual Tie Lines"
                },
                {
                    SubHostID.EffectsLoop, "FX Loop"
                },
                {
                    SubHostID.Scene, "Scene"
                },
                {
                    SubHostID.Midi, "MIDI"
                },
                {
                    SubHostID.Dante, "Local Virtual Tie Lines"
                },
                {
                    SubHostID.GpioLogicBlock, "GPIO Logic"
                },
                {
                    SubHostID.TrackBus, "Track Bus"
                },
                {
                    SubHostID.MixMinus, "Mix Minus"
                },
                {
                    SubHostID.AflBus, "AFL Bus"
                },
                {
                    SubHostID.PflBus, "PFL Bus"
                },
                {
                    SubHostID.ToneBus, "Tone Bus"
                },
                {
                    SubHostID.IdentBus, "Ident Bus"
                },
                {
                    SubHostID.StudioMonitor, "Studio Monitor"
                },
                {
                    SubHostID.MonitorSection, "Monitor Section"
                },
                {
                    SubHostID.Event, "Event Manager"
                },
                {
                    SubHostID.IpMidi, "ipMIDI"
                },
                {
                    SubHostID.ExternalGpi, "External GPIO"
                },
                {
                    SubHostID.ExternalMidi, "External MIDI"
                },
                {
                    SubHostID.SignalSwitcher, "Signal Switcher"
                },
                {
                    SubHostID.VirtualGpio, "Virtual GPIO"
                }
            };

        /// <summary>
        /// Array of the sub host ids with an IO layer.
        /// </summary>
        private static readonly SubHostID[] IdsWithIoLayer = { SubHostID.Scene, SubHostID.GpioLogicBlock };

        /// <summary>
        /// Array of the sub host ids that are bridging virtual tie line IO domains.
        /// </summary>
        private static readonly SubHostID[] VirtualTieLinesIds = { HcVirtualTieLinesSubHostID, LdeVirtualTieLinesSubHostID };

        #endregion // Constants

        #region Construction

        /// <summary>
        /// Initializes static members of the <see cref="SubHostIdExtensions"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Sanity check from re-factoring exercise.")]
        static SubHostIdExtensions()
        {
            // Adding a SubHostID value without a title fails this assertion when the type is first
            // used.
            PriroraAssert.Assert(PriroraAssert.ForAll(Enum.GetValues(typeof(SubHostID)).Cast<SubHostID>(),
                                              x => DefaultTitlesBySubHostId.Keys.Contains(x)));
        }

        #endregion // Construction

        #region Public properties

        /// <summary>
        /// Gets an enumeration of all sub host IDs in the context of the current product.
        /// </summary>
        public static IEnumerable<SubHostID> AllInCurrentProduct {
            get {
                // The backing array is returned directly, so a caller that casts it back to an
                // array can change it for every caller.
                return IdsInCurrentProduct;
            }
        }

        /// <summary>
        /// Gets the id of the layer that supports the bridging virtual tie lines in an LDE cluster.
        /// </summary>
        public static SubHostID LdeVirtualTieLinesSubHostID {
            get {
                // Dante and Blacklight here must match the VirtualTieLinesIds array and the
                // regularity map, which map VirtualTieLines to Blacklight and MasterBusArray to
                // Dante.
                return SubHostID.Dante;
            }
        }

        /// <summary>
        /// Gets the id of the layer that supports the bridging virtual tie lines in an HC cluster.
        /// </summary>
        public static SubHostID HcVirtualTieLinesSubHostID {
            get {
                return SubHostID.Blacklight;
            }
        }

        /// <summary>
        /// Gets an array of sub host IDs that are bridging virtual tie line IO domains.
        /// </summary>
        public static SubHostID[] AllVirtualTieLinesSubHosts {
            get {
                // The shared static array is returned, so any write by a caller changes it for all
                // callers.
                return VirtualTieLinesIds;
            }
        }

        #endregion // Public properties

        #region Public methods

        /// <summary>
        /// Attempts to retrieve the default title of this sub host.
        /// </summary>
        /// <param name="subHostId">The sub host ID.</param>
        /// <returns>Title of the sub host.</returns>
        public static string GetDefaultTitle(this SubHostID subHostId)
        {
            // Throws KeyNotFoundException for an unknown value, such as one cast from an
            // out-of-range integer.
            return DefaultTitlesBySubHostId[subHostId];
        }

        /// <summary>
        /// Retrieves the <see cref="Layers"/> that the specified sub host contains.
        /// </summary>
        /// <param name="subHostId">The sub host ID.</param>
        /// <returns>Layers present.</returns>
        /// <remarks>Scene and LDE GPIO Logic sub hosts contain only an IO layer, the rest contain both DSP and IO layers.</remarks>
        public static Layers GetLayers(this SubHostID subHostId)
        {
            // Only Scene and GpioLogicBlock are IO-only; every other ID, even one not in the
            // product lists, is reported as having both DSP and IO layers.
            return IdsWithIoLayer.Contains(subHostId) ? Layers.Io : Layers.Dsp | Layers.Io;
        }

        #endregion // Public methods
    }
}
