/*
 * Shows a layer name and bank index taken from received layer-position arguments and sends a
 * requested name and index back through the assigner control. Each property change raises its own
 * event before the property-change notification. EventArgsReceived fires once after a received
 * update has been applied.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Windows;

namespace PRIRORA.UIFramework.Assigner
{
    public class LayerPositionAssignerControlViewModel : AssignerControlViewModel
    {
        private string layerAddress;
        private int bankIndex;

        public event EventHandler EventArgsReceived;
        public event EventHandler LayerNameChanged;
        public event EventHandler LayerIndexChanged;

        /// <summary>
        /// Holds the layer name. Setting the same value raises neither LayerNameChanged nor a
        /// property notification.
        /// </summary>
        public string LayerMetadata
        {
            get { return layerAddress; }
            set
            {
                if (value == layerAddress)
                    return;

                layerAddress = value;
                LayerNameChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(LayerMetadata));
            }
        }

        /// <summary>
        /// Like LayerMetadata, only a different value raises LayerIndexChanged and the property
        /// notification.
        /// </summary>
        public int BankIndex
        {
            get { return bankIndex; }
            set
            {
                if (value == bankIndex)
                    return;

                bankIndex = value;
                LayerIndexChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(BankIndex));
            }
        }

        /// <summary>
        /// Nothing is sent when no assigner control is attached. The arguments are built from the
        /// parameters, not from the current properties.
        /// </summary>
        public void RequestSend(string layerName, int layerIndex)
        {
            EventAssignerControl?.Send(new LayerPositionValueEventArgs(layerName, layerIndex));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // The base handling runs first. Only layer-position arguments update the properties.
            base.HandleDisplay(valueEventArgs);

            if (valueEventArgs is LayerPositionValueEventArgs layerPositionValueEventArgs)
            {
                LayerMetadata = layerPositionValueEventArgs.LayerName;
                BankIndex = layerPositionValueEventArgs.LayerIndex;
                // Raised after both properties are set, so handlers see the new name and index. It
                // still fires when neither value changed.
                EventArgsReceived?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
