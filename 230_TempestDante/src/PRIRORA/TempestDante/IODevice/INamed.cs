using System;

using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary> Indicates that a <see cref="DanteDeviceDriver"/> has the ability to have its name changed. </summary>
    public interface INamed
    {
        /// <summary>
        /// Holds the hardware default name that RequestRemoveName restores.
        /// </summary>
        StringDeviceParameter DefaultNameParameter { get; }

        /// <summary>
        /// The current device name, which RequestSetName writes and the name-change registration
        /// observes.
        /// </summary>
        StringDeviceParameter NameParameter { get; }

        /// <summary> Registers for updates coming from the hardware instance of <see cref="NameParameter"/>. </summary>
        void RegisterForNameChanges();

        /// <summary> Unregisters for updates coming from the hardware instance of <see cref="NameParameter"/>. </summary>
        void UnregisterForNameChanges();

        /// <summary>
        /// Synchronously refreshes the value in the hardware instance of 
        /// <see cref="DefaultNameParameter"/>.
        /// </summary>
        void RefreshDefaultName();

        /// <summary>
        /// Synchronously refreshes the value in the hardware instance of 
        /// <see cref="NameParameter"/>.
        /// </summary>
        void RefreshName();

        /// <summary>
        /// Sets the new name of the device (<paramref name="newName"/>) by setting the value of
        /// <see cref="NameParameter"/>.
        /// </summary>
        /// <param name="newName">
        /// The name that the value of <see cref="NameParameter"/>
        /// should adopt.
        /// Only <a href="http://msdn.microsoft.com/en-us/library/b19bk56a.aspx">UnicodeCategory.UppercaseLetter</a>,
        /// and the symbol '_' are allowed to appear in the string. <paramref name="newName"/> must have a length appropriate
        /// for <see cref="NameParameter"/>.
        /// </param>
        /// <param name="actionOnFailure">Additional action to perform on failure.</param>
        /// <returns>Whether or not the new name was set successfully.</returns>
        bool RequestSetName(string newName, Action actionOnFailure);

        /// <summary>
        /// Set the value of <see cref="NameParameter"/> to be replaced
        /// by the value of <see cref="DefaultNameParameter"/>
        /// </summary>
        /// <param name="actionOnFailure">Additional action to perform on failure.</param>
        /// <returns>Whether or not the new name was set successfully.</returns>
        bool RequestRemoveName(Action actionOnFailure);
    }
}
