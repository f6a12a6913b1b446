/*
 * A control registered under the function's name plus ".SelectMgrCtrl" that relays to its soft
 * key. Prepare passes prepare data straight to the key's DisconnectPage. Display accepts only LED
 * values, records whether the LED counts as on, and passes a value to the key's ViewServer; other
 * types are dropped and leave IsOn unchanged.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    class TextFileTokenEditorSerializer : AssignerControl
    {        
        private readonly SymbolTreeEditorSerializer softKey;

        private bool isOn;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="softKey"></param>
        public TextFileTokenEditorSerializer( FunctionId functionId, SymbolTreeEditorSerializer softKey)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            this.softKey = softKey;
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (softKey != null)
            {
                softKey.DisconnectPage(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            var display = e as LedValueEventArgs;

            if (display != null)
            {
                LedStatus status = display.LedStatus;
                // Any status other than Off or Dim counts as on, so Flash makes IsOn true.
                IsOn = !(status == LedStatus.Off || status == LedStatus.Dim);

                // Notify index
                if (softKey != null)
                {
                    // When on, the manager's OnArgs replaces the LED value if it is set; otherwise
                    // the received LED value passes through.
                    ValueEventArgs value = IsOn &&
                         softKey.Group.Manager.OnArgs != null ?
                         softKey.Group.Manager.OnArgs : display;

                    softKey.ViewServer(value);
                }
            }
        }
    }
}
