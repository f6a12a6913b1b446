/*
 * Holds one shared instance of each of the seven operation types and lets callers find one by its
 * OpCode or by its exact runtime type. Both lookup tables are filled once, in the private
 * constructor, which runs on the first read of Instance; after that the container is only read. A
 * new operation goes into the array in the constructor and needs an OpCode that no other listed
 * operation uses.
 */
namespace PRIRORA.WelveZo.Implementation.Operations {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The OperationContainer.
    /// </summary>
    public sealed class OperationContainer : IEnumerable<Operation> {
        private readonly Dictionary<uint, Operation> m_operationsByOpCode;

        private readonly Dictionary<Type, Operation> m_operationsByType;

        private OperationContainer() {
            Operation[] operations = new Operation[] {
                        new EchoOperation(),
                        new NoOperation(),
                        new RequestParameterOperation(),
                        new SetParameterOperation(),
                        new SpiReadOperation(),
                        new SpiWriteOperation(),
                        new UpdateParameterOperation()};
            try {
                // Reading OpCode takes each operation's OpCodeAttribute, and a type without one
                // throws a plain Exception, which the catch below does not wrap. If two operations
                // share an OpCode, ToDictionary throws ArgumentException.
                this.m_operationsByOpCode = operations.ToDictionary(op => op.OpCode, op => op);
                // Keys are exact runtime types, so a lookup by a base type such as
                // ParameterOperation returns false.
                this.m_operationsByType = this.m_operationsByOpCode.Values.ToDictionary(op => op.GetType(), op => op);
            }
            catch (ArgumentException ex) {
                throw new ApplicationException("Failed to init PRIRORA ConMon message handler due to discovered " +
                                           "operations", ex);
            }
        }

        /// <summary>
        /// Lazy with a factory builds the container only once, even if several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<OperationContainer> s_instance = new Lazy<OperationContainer>(() => new OperationContainer());

        /// <summary>
        /// Gets the singleton <see cref="OperationContainer"/> instance.
        /// </summary>
        public static OperationContainer Instance {
            get {
                return s_instance.Value;
            }
        }
        
        /// <summary>
        /// Attempts to retrieve the operation of type <paramref
        /// name="operationType"/> from this container.
        /// </summary>
        public bool TryGetOperation(Type operationType, out Operation operation) {
            return this.m_operationsByType.TryGetValue(operationType, out operation);
        }
        
        /// <summary>
        /// Attempts to retrieve the operation with the <code>opCode</code> from this container.
        /// </summary>
        public bool TryGetOperation(uint opCode, out Operation operation) {
            return this.m_operationsByOpCode.TryGetValue(opCode, out operation);
        }

        public IEnumerator<Operation> GetEnumerator() {
            return this.m_operationsByType.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
