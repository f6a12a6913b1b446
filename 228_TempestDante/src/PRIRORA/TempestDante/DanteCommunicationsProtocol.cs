using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// The implementation of the Dante communications protocol.
	/// </summary>
    public class DanteCommunicationsProtocol : CommunicationsProtocol
    {
		/// <summary>
		/// The title of the communications protocol.
		/// </summary>
		public new const string Title = "Dante";
		
		/// <summary>
		/// Lazy&lt;T&gt; with no factory calls the public parameterless constructor on first access
		/// to Instance and is thread-safe by default, so this constructor must stay public.
		/// </summary>
		private static readonly Lazy<DanteCommunicationsProtocol> instance = new Lazy<global::PRIRORA.TempestDante.DanteCommunicationsProtocol>();
		/// <summary>
		/// One classification shared by every connection this protocol builds.
		/// </summary>
		private static readonly Classification classification = new Classification(Title);
		
		/// <summary>
		/// The full signal set of the protocol; connections get all of it unless a subset is
		/// requested, and any subset must lie within it.
		/// </summary>
		private const Signals allSignals = (Signals)0x1F;

        /// <summary>
		/// The singleton instance of the Dante communications protocol.
        /// </summary>
        public static DanteCommunicationsProtocol Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// The set of supported signals of the protocol. 
        /// </summary>
        public override Signals SupportedSignals
        {
            get
            {
                return allSignals;
            }
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="DanteCommunicationsProtocol"/> class.
        /// </summary>
		public DanteCommunicationsProtocol()
            : base(Title)
        {
        }

        /// <summary>
        /// Creates a new <see cref="Connection"/> object for the protocol.
        /// </summary>
        /// <param name="id">An <see cref="ConnectionID"/> object that uniquely identifies the connection</param>
        /// <param name="redundancy">An optional argument that specifies the redundancy rank of the connection (default: first connection)</param>
        /// <returns>A <see cref="Connection"/> object that represent the connection</returns>
        /// <exception cref="ArgumentNullException">The specified connection id was null.</exception>
        /// <exception cref="ArgumentException">The specified solraLor touch-point id was empty.</exception>
        public override Connection BuildConnection(ConnectionID id, RedundancyRank redundancy = RedundancyRank.Main)
        {
            // Connections built through the base-class signature are always virtual and carry the
            // full signal set.
            return BuildConnection(id, true, redundancy);
        }

        /// <summary>
        /// Creates a new connection for the protocol.
        /// </summary>
        /// <param name="id">The id of the connection.</param>
        /// <param name="isVirtual">Specifies whether or not the created connection is virtual.</param>
        /// <param name="redundancy">Specifies the redundancy rank of the connection.</param>
        /// <param name="supportedSignalsSubSet">An optional set of signals the connection is to support; otherwise, all signals will be supported.</param>
        /// <returns>A 'Connection' object corresponding to the specified parameters.</returns>
        /// <exception cref="ArgumentNullException">'id' was null.</exception>
        /// <exception cref="ArgumentException">The specified supported signals was not supported by the protocol.</exception>
        public Connection BuildConnection(ConnectionID id, bool isVirtual = true, RedundancyRank redundancy = RedundancyRank.Main, Signals? supportedSignalsSubSet = null)
        {
            var signals = GetSignalsToSupport(supportedSignalsSubSet);
            return new Connection(id, classification, signals, redundancy, isVirtual);
        }

        private Signals GetSignalsToSupport(Signals? signalsSubSet)
        {
            // No subset requested means the connection supports every signal of the protocol.
            if (!signalsSubSet.HasValue)
            {
                return SupportedSignals;
            }
            
            var supportedSignals = SupportedSignals;
            var setToSupport = signalsSubSet.Value;
            // If the intersection differs from the requested set, at least one requested signal
            // lies outside what the protocol supports. An empty request passes this check.
            if (supportedSignals.IntersectionWith(setToSupport) != setToSupport)
            {
                throw new ArgumentException(
                    @"One or more specified supported signals are not supported by the protocol",
                    nameof(signalsSubSet));
            }

            // The requested subset is returned as given, not widened to the full set.
            return setToSupport;
        }
    }
}
