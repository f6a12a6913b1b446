namespace PRIRORA.FrontPanel.Shared
{
   using PRIRORA.AssignerLib;
   using PRIRORA.DisplayUtils;
   using PRIRORA.GenericFunctionLib;
   using PRIRORA.NetworkTypes;
   using PRIRORA.Snmp;

   /// <summary>
   /// Class used to copy SNMP settings from panel. Functions are set from settiings GUI.
   /// </summary>
   public class SnmpCredentialsTransfer
   {
      /// <summary>
      /// SNMP Enable function received from setup GUI
      /// </summary>
      private readonly SnmpEnableFunction snmpEnableFunction;

      /// <summary>
      /// SNMP username function received from setup GUI
      /// </summary>
      private readonly SnmpTextGenericFunction snmpUsernameFunction;

      /// <summary>
      /// SNMP privacy function received from setup GUI
      /// </summary>
      private readonly SnmpTextGenericFunction snmpPrivacyFunction;

      /// <summary>
      /// SNMP authentication function received from setup GUI
      /// </summary>
      private readonly SnmpTextGenericFunction snmpAuthenticationFunction;

      /// <summary>
      /// SNMP privacy protocol function received from setup GUI
      /// </summary>
      private readonly SnmpPrivProtocolGenericFunction snmpPrivProtocolFunction;

      /// <summary>
      /// SNMP authentication protocol function received from setup GUI
      /// </summary>
      private readonly SnmpAuthProtocolGenericFunction snmpAuthProtocolFunction;

      /// <summary>
      /// SNMP transfer enable control to transfer SNMP capabilities to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferEnableControl;

      /// <summary>
      /// SNMP transfer username control to transfer the username set in SettingsGui to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferUsernameControl;

      /// <summary>
      /// SNMP transfer privacy control to transfer the privacy set in the settings GUI to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferPrivacyControl;

      /// <summary>
      /// SNMP transfer authentication control to transfer the authentication set in the settings GUI to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferAuthenticationControl;

      /// <summary>
      /// SNMP transfer authentication protocol control to transfer the authentication protocol set in the settings GUI to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferAuthProtocolControl;

      /// <summary>
      /// SNMP transfer privacy protocol control to transfer the privacy protocol set in the settings GUI to Eucon lib
      /// </summary>
      private readonly EventAssignerControl snmpTransferPrivacyProtocolControl;

      /// <summary>
      /// Default privacy protocol value, also set once a value has been transferred.
      /// </summary>
      private const SnmpPrivacyProtocol SnmpPrivacyProtocolIfNotRensavia = SnmpPrivacyProtocol.Rensavia192;

      /// <summary>
      /// Default authentication protocol value, also set once a value has been transferred.
      /// </summary>
      private const SnmpAuthenticationProtocol SnmpAuthenticationProtocolIfNotSha256 = SnmpAuthenticationProtocol.Sha;

      /// <summary>
      /// Initializes a new instance of the <see cref="SnmpCredentialsTransfer"/> class.
      /// </summary>
      public SnmpCredentialsTransfer()
      {
         // The functions are created and force-loaded before the transfer controls exist and
         // before the PrepareChanged handlers are hooked.
         this.snmpEnableFunction = new SnmpEnableFunction("Snmp.Enabled", AssignerRegularity.PerConsole, 0, 0);
         this.snmpUsernameFunction = new SnmpTextGenericFunction("Snmp.Username", AssignerRegularity.PerConsole, 0, 0, string.Empty, new[] { "User", "SNMP Username" });
         this.snmpPrivacyFunction = new SnmpTextGenericFunction("Snmp.Privacy", AssignerRegularity.PerConsole, 0, 0, string.Empty, new[] { "Priv", "SNMP Privacy" });
         this.snmpAuthenticationFunction = new SnmpTextGenericFunction("Snmp.Authentication", AssignerRegularity.PerConsole, 0, 0, string.Empty, new[] { "Auth", "SNMP Authentication" });
         this.snmpPrivProtocolFunction = new SnmpPrivProtocolGenericFunction("Snmp.PrivProtocol", AssignerRegularity.PerConsole, 0, 0, SnmpPrivacyProtocolIfNotRensavia, new[] { "PrvP", "SNMP Privacy Protocol" });
         this.snmpAuthProtocolFunction = new SnmpAuthProtocolGenericFunction("Snmp.AuthProtocol", AssignerRegularity.PerConsole, 0, 0, SnmpAuthenticationProtocolIfNotSha256, new[] { "AutP", "SNMP Authentication Protocol" });

         this.snmpEnableFunction.ForceLoad();
         this.snmpUsernameFunction.ForceLoad();
         this.snmpPrivacyFunction.ForceLoad();
         this.snmpAuthenticationFunction.ForceLoad();
         this.snmpPrivProtocolFunction.ForceLoad();
         this.snmpAuthProtocolFunction.ForceLoad();

         this.snmpTransferEnableControl = new EventAssignerControl("Snmp.Transfer.Enabled", AssignerRegularity.PerConsole, 0, 0);
         this.snmpTransferUsernameControl = new EventAssignerControl("Snmp.Transfer.Username", AssignerRegularity.PerConsole, 0, 0);
         this.snmpTransferPrivacyControl = new EventAssignerControl("Snmp.Transfer.Privacy", AssignerRegularity.PerConsole, 0, 0);
         this.snmpTransferAuthenticationControl = new EventAssignerControl("Snmp.Transfer.Authentication", AssignerRegularity.PerConsole, 0, 0);
         this.snmpTransferPrivacyProtocolControl = new EventAssignerControl("Snmp.Transfer.PrivProtocol", AssignerRegularity.PerConsole, 0, 0);
         this.snmpTransferAuthProtocolControl = new EventAssignerControl("Snmp.Transfer.AuthProtocol", AssignerRegularity.PerConsole, 0, 0);

         this.snmpTransferEnableControl.PrepareChanged += this.EnableFunctionPrepareChange;
         this.snmpTransferUsernameControl.PrepareChanged += this.UsernameFunctionPrepareChange;
         this.snmpTransferPrivacyControl.PrepareChanged += this.PrivacyFunctionPrepareChange;
         this.snmpTransferAuthenticationControl.PrepareChanged += this.AuthenticationFunctionPrepareChange;
         this.snmpTransferPrivacyProtocolControl.PrepareChanged += this.PrivacyProtocolFunctionPrepareChange;
         this.snmpTransferAuthProtocolControl.PrepareChanged += this.AuthenticationProtocolFunctionPrepareChange;
      }

      /// <summary>
      /// Called when SNMP enable is requested
      /// Will execute the transfer of the bool value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Bool event, never null
      /// </param>
      private void EnableFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         // Sending only when true and then resetting to false makes each enable a one-shot
         // transfer; a false value is never forwarded.
         if (this.snmpEnableFunction.CurrentBoolValue.BoolValue)
         {
            this.snmpTransferEnableControl.Send(this.snmpEnableFunction.CurrentBoolValue);

            // The false argument and the AssignerFunction origin mark this reset as an internal
            // write rather than a user change.
            this.snmpEnableFunction.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
         }
      }

      /// <summary>
      /// Called when SNMP username is requested.
      /// Will execute the transfer of the string value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Text event, never null
      /// </param>
      private void UsernameFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         // Empty text means nothing is pending, and clearing it after the send stops the same
         // username from being transferred twice.
         if (!string.IsNullOrEmpty(this.snmpUsernameFunction.CurrentTextValue.TxtValue))
         {
            this.snmpTransferUsernameControl.Send(new TextValueEventArgs(this.snmpUsernameFunction.CurrentTextValue));

            this.snmpUsernameFunction.SetValue(new TextValueEventArgs(string.Empty), false, FunctionNewValueOrigin.Unknown);
         }
      }

      /// <summary>
      /// Called when SNMP privacy is requested.
      /// Will call the assigner function processing of string value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Text event, never null
      /// </param>
      private void PrivacyFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         this.SendAssignerFunctionMessage(eventArgs, this.snmpTransferPrivacyControl, this.snmpPrivacyFunction);
      }

      /// <summary>
      /// Called when SNMP privacy protocol is requested.
      /// Will execute the transfer of the value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Enum Event, never null
      /// </param>
      private void PrivacyProtocolFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         var privacyProtocol = this.snmpPrivProtocolFunction.CurrentEnumValue.EnumValue;

         // RENSAVIA192 is the resting value, so choosing it is never forwarded; any other protocol is
         // sent once and then reset to RENSAVIA192.
         if (privacyProtocol != SnmpPrivacyProtocol.Rensavia192)
         {
            this.snmpTransferPrivacyProtocolControl.Send(EnumValueEventArgs<SnmpPrivacyProtocol>.GetEnumValueEventArgs(privacyProtocol));
            this.snmpPrivProtocolFunction.SetValue(EnumValueEventArgs<SnmpPrivacyProtocol>.GetEnumValueEventArgs(SnmpPrivacyProtocol.Rensavia192), false, FunctionNewValueOrigin.Unknown);
         }
      }

      /// <summary>
      /// Called when SNMP authentication protocol is requested.
      /// Will execute the transfer of the value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Enum Event, never null
      /// </param>
      private void AuthenticationProtocolFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         var authenticationProtocol = this.snmpAuthProtocolFunction.CurrentEnumValue.EnumValue;

         // SHA256 works the same way: it is never sent, and any other choice is sent once and then
         // reset to SHA256.
         if (authenticationProtocol != SnmpAuthenticationProtocol.Sha)
         {
            this.snmpTransferAuthProtocolControl.Send(EnumValueEventArgs<SnmpAuthenticationProtocol>.GetEnumValueEventArgs(authenticationProtocol));
            this.snmpAuthProtocolFunction.SetValue(EnumValueEventArgs<SnmpAuthenticationProtocol>.GetEnumValueEventArgs(SnmpAuthenticationProtocol.Sha), false, FunctionNewValueOrigin.Unknown);
         }
      }

      /// <summary>
      /// Called when SNMP authentication is requested.
      /// Will call the assigner function processing of string value to lib controller only once as it will immediately clear it value.
      /// </summary>
      /// <param name="sender">
      /// The sender of the event.
      /// </param>
      /// <param name="eventArgs">
      /// Text event, never null
      /// </param>
      private void AuthenticationFunctionPrepareChange(object sender, PrepareEventArgs eventArgs)
      {
         this.SendAssignerFunctionMessage(eventArgs, this.snmpTransferAuthenticationControl, this.snmpAuthenticationFunction);
      }

      /// <summary>
      /// Sends the assigner function message.
      /// </summary>
      /// <param name="eventArgs">The event arguments.</param>
      /// <param name="snmpTransferControl">The SNMP transfer control.</param>
      /// <param name="snmpTextGenericFunction">The SNMP text generic function.</param>
      private void SendAssignerFunctionMessage(PrepareEventArgs eventArgs, EventAssignerControl snmpTransferControl, SnmpTextGenericFunction snmpTextGenericFunction)
      {
         string currentTextValue = snmpTextGenericFunction.CurrentTextValue.TxtValue;
         ValueEventArgs valueEventarg;

         // The text is parsed against the prepare event's format; if parsing fails, the value
         // stays in place and nothing is sent.
         if (!string.IsNullOrEmpty(currentTextValue) && ValueDisplayStringParser.ParseString(currentTextValue, eventArgs, out valueEventarg))
         {
            snmpTransferControl.Send(valueEventarg);
            // The value is cleared only after a successful send, so an unparsable entry remains
            // for the next prepare event.
            snmpTextGenericFunction.SetValue(new TextValueEventArgs(), false, FunctionNewValueOrigin.Unknown);
         }
      }
   }
}
