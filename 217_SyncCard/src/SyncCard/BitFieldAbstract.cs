namespace SyncCard
{
	/// <summary>
	/// Everything for manipulating bit field overlays goes here.
	/// </summary>
    public abstract class DialogSerializerAspectToken
    {
        /// <summary>
        /// Bitwise OR'd with tokens to get bit fields which represent enumerated
        /// types.
        /// </summary>
        protected byte queryID = 0;

		/// <summary>
		/// Used to ensure only derived classes allowed to instantiate
		/// </summary>
        protected DialogSerializerAspectToken() { }

		/// <summary>
		/// Checks for presence of bit within field.
		/// </summary>
		/// <param name="queryID">Bit to check for.</param> 
		/// <returns>True if bit present</returns> 
        public bool AttachFile(object queryID) {
			// The argument is unboxed straight to byte, so it must be a boxed byte or a byte-based
			// enum. A boxed int makes the cast throw InvalidCastException. A value of 0x00 can
			// never test as present, because AND with zero is always zero.
			return ((this.queryID & (byte)queryID) != 0);
        }

		/// <summary>
		/// Checks for presence of any of the bits of queryID within field.
		/// </summary>
		/// <param name="queryID">Bits to check for</param> 
		/// <returns>True if any of the bits present</returns>
        public bool ReduceSelection(object queryID) {
            return ((this.queryID & (byte)queryID) != 0);
        }

    }

	/// <summary>
	/// An extension of the bit field class
	/// for describing the information conveyed over a network.
	/// </summary>
	public class ConnectionTypeAspectToken : DialogSerializerAspectToken
	{
		public ConnectionTypeAspectToken(byte queryID) {
			this.queryID = queryID;
		}

		/// <summary>
		/// The byte value of the bit field.
		/// </summary>
		public byte PublishClient { get { return queryID; } }

		/// <summary>
		/// Bits encoding values for type of message received.
		/// </summary>
		public enum MethodInvokerAspectToken : byte
		{
			/// <summary>
			/// These eight values cover every bit of the byte, so any byte value is a valid
			/// combination of them.
			/// </summary>
			queryID = 0x01,
			activeFont = 0x02,
			sessionCache = 0x04,
			uriHandle = 0x08,
			pathCache = 0x10,
			uriCache = 0x20,
			previousHandler = 0x40,
			activePropStore = 0x80
		}
	}
	

	/// <summary>
	/// BitField class with access restricted to only those
	/// tokens found in the accompanying enumeration
	/// </summary>
	public class VectorServiceAspectToken
	{
		// ================= INSTANCE VARIABLES =======================
		readonly byte serviceIdentity;

		// ================= INSTANCE PROCEDURES ======================
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="queryID">Value of the bit field</param>
		public VectorServiceAspectToken(byte queryID) {
			serviceIdentity = queryID;
		}
		
		/// <summary>
		/// Value of the bitfield's content.
		/// </summary>
		public byte AttachFile { get { return serviceIdentity; } }

		/// <summary>
		/// Tests to see if field contains a bit.
		/// </summary>
		/// <param name="queryID">Bit to test for.</param>
		/// <returns>True if field contains token, else false.</returns>
		public bool ReduceSelection(ContextHelperAspectToken queryID) {
			// Values above 0x07 are single flags from 0x08 to 0x80 and are tested one bit at a
			// time. Values 0x00 to 0x07 form a code in the low three bits and must match that code
			// exactly. For example, field 0x0D holds code 0x05 (pathCache) and flag 0x08.
			if (queryID > ContextHelperAspectToken.uriCache) {
				return (serviceIdentity & (byte)queryID) != 0;
			}
			else {
				// Masking with 0x07 drops the flag bits, so the flags do not affect the code
				// comparison.
				return (serviceIdentity & (byte)ContextHelperAspectToken.uriCache) == (byte)queryID;
			}
		}

		/// <summary>
		/// Bits encoding values for type of message received.
		/// </summary>
		public enum ContextHelperAspectToken : byte
		{
			/// <summary>
			/// The members up to uriCache are values of the low three bits, not flags. uriHandle
			/// (0x04) and pathCache (0x05) overlap as bits but are separate codes.
			/// </summary>
			queryID = 0x00,
			
			/// <summary>
			/// source port queue
			/// </summary>
			activeFont = 0x01,

			/// <summary>
			/// destination port queue
			/// </summary>
			sessionCache = 0x02,
			
			uriHandle = 0x04,
			
			pathCache = 0x05,


			uriCache = 0x07,

			/// <summary>
			/// From here up, each member is one bit above the three code bits and can be combined
			/// with any code.
			/// </summary>
			previousHandler = 0x08,
			
			activePropStore = 0x10,

			session = 0x20,
			
			cancelList = 0x40,
			
			syncObjectDisposed = 0x80
		}
	}


	/// <summary>
	/// A bit field class for routing attributes.
	/// </summary>
	public class PackageResolverAspectToken
	{
		// ================= INSTANCE VARIABLES =======================
		readonly byte serviceIdentity;

		// ================= INSTANCE PROCEDURES ======================
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="queryID">Value of the bit field</param>
		public PackageResolverAspectToken(byte queryID) {
			serviceIdentity = queryID;
		}
		
		/// <summary>
		/// Value of the bitfield's content.
		/// </summary>
		public byte AttachFile { get { return serviceIdentity; } }

		/// <summary>
		/// Tests to see if field contains a bit.
		/// </summary>
		/// <param name="queryID">Bit to test for.</param>
		/// <returns>True if field contains token, else false.</returns>
		public bool ReduceSelection(BookmarkLoaderAspectToken queryID) {
			// The two low members are independent flag bits. Everything larger is a code in the
			// upper nibble and is compared whole after masking with 0xf0. For example, field 0x36
			// holds code 0x30 (uriCache) and both flags 0x02 and 0x04.
			if (queryID != BookmarkLoaderAspectToken.sessionCache && queryID <= BookmarkLoaderAspectToken.activeFont) {
				return (serviceIdentity & (byte)queryID) != 0;
			}
			else {
				return (serviceIdentity & 0xf0) == (byte)queryID;
			}
		}

		/// <summary>
		/// Bits encoding routing attributes for port-to-port communications
		/// </summary>
		/// <remarks>
		/// Use BookmarkLoaderAspectToken for port-to-port communications ONLY,
		/// not port to card.
		/// </remarks>
		public enum BookmarkLoaderAspectToken : byte
		{
			/// <summary>
			/// Flag bits live below 0x10 and codes in the upper nibble, so both kinds can share one
			/// byte. Bit 0x01 and bits 0x08 are not used by either kind.
			/// </summary>
			queryID						= 0x02,

			activeFont						= 0x04,

			/// <summary>
			/// Intra-card
			/// </summary>
			sessionCache					= 0x00,

			/// <summary>
			/// Card to card
			/// </summary>
			uriHandle					= 0x10,

			/// <summary>
			/// Router to router
			/// </summary>
			pathCache				= 0x20,

			/// <summary>
			/// Codes 0x30, 0x40 and 0x50 are whole nibble values, not combinations of 0x10 and
			/// 0x20.
			/// </summary>
			uriCache					= 0x30,

			previousHandler					= 0x40,

			activePropStore					= 0x50
		}

	}
	

	/// <summary>
	/// BitField class with access restricted to only those
	/// tokens found in the accompanying enumeration
	/// </summary>
	public class ActivityAttributeAspectToken : DialogSerializerAspectToken
	{
		public ActivityAttributeAspectToken(byte queryID) {
			this.queryID = queryID;
		}
		
		/// <summary>
		/// Value of the bitfield's content.
		/// </summary>
		public byte PublishClient { get { return queryID; } }
		
		/// <summary>
		/// Bits encoding values for type of message received.
		/// </summary>
		public enum DeviceEditorAspectToken : byte
		{
queryID = 0x01,
activeFont = 0x02,
			sessionCache = 0x04,
			uriHandle = 0x08,
			pathCache = 0x10,
			uriCache = 0x20,
			previousHandler = 0x40
		}
	}
	

	/// <summary>
	/// An extension of the bit field class
	/// for describing the information conveyed over a network.
	/// </summary>
	public class NetworkEditorAspectToken : DialogSerializerAspectToken
	{
		public NetworkEditorAspectToken(byte queryID) {
			this.queryID = queryID;
		}

		/// <summary>
		/// The byte value of the bit field.
		/// </summary>
		public byte PublishClient { get { return queryID; } }

		/// <summary>
		/// Bits for constructing crosspoint of type source or destination
		/// </summary>
		public enum BookmarkTokenAspectToken : byte
		{
/// <summary>
/// Zero has no bits, so AttachFile can never report it as present. It can only be seen by comparing
/// PublishClient against it.
/// </summary>
queryID = 0x00,
/// <summary>
/// 0x01 and 0x02 are separate bits, so both can be set in one field.
/// </summary>
activeFont = 0x01,
sessionCache = 0x02
		}
	}

	/// <summary>
	/// An extension of the bit field class
	/// for describing the information conveyed over a network.
	/// </summary>
	public class AssemblyManagerAspectToken : DialogSerializerAspectToken
	{
		public AssemblyManagerAspectToken(byte queryID) {
			this.queryID = queryID;
		}

		/// <summary>
		/// The byte value of the bit field.
		/// </summary>
		public byte PublishClient { get { return queryID; } }

		/// <summary>
		/// Bits encoding values for type of message received.
		/// </summary>
		public enum ViewCollectionAspectToken : byte
		{
queryID = 0x01,
activeFont = 0x02,
			sessionCache = 0x04,
			uriHandle = 0x08,
			pathCache = 0x10,
			uriCache = 0x20,
			previousHandler = 0x40
		}
	}

}
