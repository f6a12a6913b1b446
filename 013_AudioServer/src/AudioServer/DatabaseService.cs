using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace AudioServer
{
    /// <summary>
    /// Specifies a settings references controller function that provides a user
    /// interface for configuring certain options.
    /// </summary>
    /// <typeparam name="TEnum">The type of underlying enumeration.</typeparam>
    internal class DatabaseService<TEnum> : ReferenceContextRegistryTree<TEnum> where TEnum : struct
    {
        public DatabaseService(string sourceType, string[] iconStart, EnumValueEventArgs<TEnum> targetSetter, SymbolScope parentUrl = null,
            BuilderAttribute blockID = BuilderAttribute.PARAMETERS_ONLY, IEnumerable<TEnum> userDataID = null) :
            base(targetSetter, userDataID)
        {
            // The value part always uses the editor-display regularity with zero for both numeric
            // arguments.
            PrintFunction(new ResourceTreeRegistryTree<TEnum>(sourceType, AssignerRegularity.ADMIN_OPERATION_DENIED_EDITOR_DISPLAY_ROLE, 0, 0, iconStart, this,
                DisplayAs.ENUM),
                NetworkAttribute.TestStream(blockID, this, GenericStorageProjectItemType.Input),
                new ToolboxOptionsRegistryTree(this));

            // Add control commands to set the settings
            if (parentUrl != null)
            {
                // The help text lists every enumeration value with its number so users can type
                // either form.
                parentUrl.HideMethod(new TeltanexScope("SET" + sourceType, "Sets the " + sourceType, PoolIcon, new ComponentCollection("value", "The new value for this setting:" +
                    "\n" + OrderMenu())));

                parentUrl.HideMethod(new TeltanexScope("SHow" + sourceType, "Shows the " + sourceType, SolutionConfiguration, new ComponentCollection[0]));
            }
        }

        public event EventHandler userDataToken;

        private void OrderTreeNode()
        {
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from causing a null reference.
            EventHandler handler = userDataToken;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribers are notified before the change is traced.
        /// </summary>
        protected override void UpdateHardware()
        {
            OrderTreeNode();

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, DisconnectReference.EnumValue);
        }

        #region Command Interpreter Support

        private static string OrderMenu()
        {
            StringBuilder curSolo = new StringBuilder();
            // Each entry reads like "  2 = Name" followed by a newline.
            foreach (TEnum document in Enum.GetValues(typeof(TEnum)))
            {
                curSolo.AppendFormat("  {0} = {1}\n", Convert.ToInt32(document), document);
            }
            return curSolo.ToString();
        }

        private void PoolIcon(IconDesigner so)
        {
            if (so.NavigateSolution("value", out TEnum value))
            {
                // Valid input goes through the same processing path as any other value change.
                ProcessForm(new EnumValueEventArgs<TEnum>(value), false);
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        private void SolutionConfiguration(IconDesigner so)
        {
            foreach (TEnum blockID in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
            {
                // Lists all values, marking the one equal to the current value.
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(blockID), blockID,
                    blockID.Equals(DisconnectReference.EnumValue) ? " <-- Current value" : String.Empty);
            }
        }

        #endregion
    }
}
