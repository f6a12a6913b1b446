using System;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Provides a mechanism to transmit or buffer the data under assigned roles
    /// for destination component that might be allocated at a different machine.
    /// </summary>
    public interface AspectEditorServerLayout {
        /// <summary>
        /// Returns true if <see cref="AspectEditorServerLayout"/> has pending data for engine.
        /// Returns false if <see cref="AspectEditorServerLayout"/> has pending data from engine.
        /// Default null if none is put to <see cref="AspectEditorServerLayout"/> yet or after <see cref="QuoteReference(bool)"/>.
        /// </summary>
        bool? PrintStub { get; }

        /// <summary>
        /// Set <see cref="PrintStub"/> default.
        /// </summary>
        /// <param name="incomingData">
        /// Set true if <see cref="PrintStub"/> has pending data for engine.
        /// Set false if <see cref="PrintStub"/> has pending data from engine.
        /// </param>
        void QuoteReference(bool incomingData);

        /// <summary>
        /// Occurs when connection is terminated.
        /// </summary>
        event EventHandler wrapperDisposed;
    }
}
