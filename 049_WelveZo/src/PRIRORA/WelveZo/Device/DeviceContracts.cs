namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using Implementation;
    using Implementation.Operations;
    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    /// Outcome of comms contract negotiation with a device.
    /// </summary>
    public enum AgreementStatus
    {
        Pending,    // Awaiting negotiation result
        Agreed,     // Compatible comms contract supported
        Failed,     // Compatible comms contract not supported
    }

    /// <summary>
    /// Buffers transmissions of component states.
    /// </summary>
    public interface IBuffersTxComponentStates
    {
        /// <summary>
        /// Gets a value indicating whether this instance is buffering.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is buffering; otherwise, <c>false</c>.
        /// </value>
        bool IsBuffering { get; }

        /// <summary>
        /// Starts the buffering.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        bool StartBuffering(object token);

        /// <summary>
        /// Stops the buffering.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        bool StopBuffering(object token);

        /// <summary>
        /// Sets whether the device is validated automatically.
        /// </summary>
        void SetAutoValidateDevice(bool autoValidate);
    }

    /// <summary>
    /// Callbacks through which a transmit buffer sends arguments and checks whether sending can
    /// proceed.
    /// </summary>
    public interface ITxManagerDelegate
    {
        /// <summary>
        /// Transmits the arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        bool TransmitArguments(Arguments args);

        /// <summary>
        /// Readies to transmit.
        /// </summary>
        bool ReadyToTransmit();

        /// <summary>
        /// Attempts validation without returning a result.
        /// </summary>
        void TryValidate();
    }

    /// <summary>
    /// Validates state.
    /// </summary>
    public interface IValidatesState
    {
        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        bool IsValid { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is validating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is validating; otherwise, <c>false</c>.
        /// </value>
        bool ValidationInProgress { get; }

        /// <summary>
        /// Validates the current state.
        /// </summary>
        /// <param name="forceValidate">
        /// When true, forces validation.
        /// </param>
        /// <returns></returns>
        bool Validate(bool forceValidate = false);

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        /// <returns></returns>
        bool Invalidate();

        /// <summary>
        /// Raised after IsValid has changed.
        /// </summary>
        event EventHandler IsValidChanged;
    }

    /// <summary>
    /// Negotiates the comms contract with a device.
    /// </summary>
    public interface INegotiatesCommsContract : IProvidesCommsContract
    {
        /// <summary>
        /// Gets the supported version.
        /// </summary>
        HashSet<Version> SupportedDeviceContractVersions { get; }

        /// <summary>
        /// Gets the comms contract.
        /// </summary>
        CommsContract ReceivedContract { get; }

        /// <summary>
        /// Gets the agreement status.
        /// </summary>
        AgreementStatus AgreementStatus { get; }

        /// <summary>
        /// Fires when AgreementStatus changes.
        /// </summary>
        event EventHandler AgreementStatusChanged;
    }

    /// <summary>
    /// Exposes the comms contract in use.
    /// </summary>
    public interface IProvidesCommsContract
    {
        /// <summary>
        /// Gets the comms contract.
        /// </summary>
        CommsContract Contract { get; }
    }

    /// <summary>
    /// Reports and triggers synchronisation with a device.
    /// </summary>
    public interface ISynchronises
    {
        /// <summary>
        /// Gets a value indicating whether this instance is synchronised.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is synchronised; otherwise, <c>false</c>.
        /// </value>
        bool IsSynchronised { get; }

        /// <summary>
        /// Returns whether synchronisation was carried out.
        /// </summary>
        bool Synchronise();
    }
}
