namespace PRIRORA.WelveZo.Implementation.Operations {
    using System;
    using WelveZo.Implementation.Operations;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// An attribute that identifies the <see cref="Operation"/> OpCode.
    /// </summary>
    public class OpCodeAttribute : Attribute
    {
        /// <summary>
        /// Each OpCode must be unique across the registered operations, or building
        /// OperationContainer fails.
        /// </summary>
        private readonly uint m_opCode;

        /// <summary>
        /// Creates a new <see cref="OpCodeAttribute"/> for the given OpCode.
        /// </summary>
        /// <param name="opCode"></param>
        public OpCodeAttribute(uint opCode)
        {
            m_opCode = opCode;
        }

        /// <summary>
        /// The OpCode represented by this attribute.
        /// </summary>
        public uint OpCode
        {
            get { return m_opCode; }
        }
    }

    /// <summary>
    /// All operations must derive from this class.
    /// </summary>
    public abstract class Operation {

        /// <summary>
        /// Protected constructor to ensure this is an Abstract class.
        /// </summary>
        protected Operation()
        {
        }

        /// <summary>
        /// Message ids start at 1 and increase by one per call.
        /// </summary>
        private static uint s_nextMultiPartMessageId = 1u;

        /// <summary>
        /// Guards access to s_nextMultiPartMessageId.
        /// </summary>
        private static readonly object s_multiPartMessageIdLock = new object();
        
        /// <summary>
        /// Helpful method when using MultiPart Messages.
        /// </summary>
        public static uint GetNewMultiPartMessageId()
        {
            // The increment is done under a lock, so concurrent callers receive distinct ids. After
            // uint.MaxValue the value wraps to 0.
            lock (s_multiPartMessageIdLock)
            {
                return s_nextMultiPartMessageId++;
            }
        }

        /// <summary>
        /// Gets the Operation Code.
        /// </summary>
        public virtual uint OpCode
        {
            get
            {
                // Subclasses with no OpCodeAttribute must override this property, or reading it
                // throws.
                OpCodeAttribute attributes = this.GetAttribute<OpCodeAttribute>(false);
                if (attributes == null)
                    throw new Exception("Annotate with "+typeof(OpCodeAttribute)+" or override");
                return attributes.OpCode;
            }
        }

        /// <summary>
        /// Determines whether this Operation supports the use of MultiPart
        /// Messaging.
        /// </summary>
        public virtual bool SupportsMultiPartMessaging
        {
            // Only UpdateParameterOperation overrides this to return true.
            get { return false; }
        }
    }
}
