/*
 * Event arguments that carry a SaveStatus value to handlers through a plain read/write property
 * with no checks.
 */
namespace Project
{
    using System;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;

    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    public class ComponentLoader : EventArgs
    {
        private SaveStatus currentSaveStatus;

        public SaveStatus CurrentSaveStatus
        {
            get
            {
                return this.currentSaveStatus;
            }

            set
            {
                this.currentSaveStatus = value;
            }
        }
    }
}
