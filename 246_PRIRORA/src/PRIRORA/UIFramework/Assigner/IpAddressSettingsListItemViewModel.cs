/*
 * Shows one adapter's IP settings as a list item. IpAddressSettingsInit loads received
 * IpSettingsValueEventArgs into the inherited view-model state. SendSettings sends the edited mode
 * and addresses back through the EventAssignerControl given to the constructor. The adapter
 * identifier and connection name that SendSettings sends come only from the last init, so init
 * should come first. SettingsChangeInProgress is set on send and cleared by the next init.
 */
namespace PRIRORA.UIFramework.Assigner
{
   using AssignerLib;
   using GUIUtils;
   using NetworkTypes;

   public class IpAddressSettingsListItemViewModel : IpAddressSettingsViewModel
   {
      #region Fields
      /// <summary>
      /// Control that SendSettings sends through; when it is null, nothing is sent.
      /// </summary>
      private readonly EventAssignerControl masterEventAssignerControl;
      private string uniqueAdapterIdentifier;
      private string connectionName;
      private int externalConnectionOrder;
      #endregion Fields

      #region Constructors
      public IpAddressSettingsListItemViewModel(EventAssignerControl masterEventAssignerControl)
      {
         this.masterEventAssignerControl = masterEventAssignerControl;
      }
      #endregion Constructors

      #region Properties
      public string UniqueAdapterIdentifier
      {
         get => uniqueAdapterIdentifier;
         private set => uniqueAdapterIdentifier = value;
      }

      public string ConnectionName
      {
         get => connectionName;
         private set => connectionName = value;
      }

      public int ExternalConnectionOrder
      {
         get => externalConnectionOrder;
         private set => externalConnectionOrder = value;
      }
      #endregion Properties

      #region Methods
      public void IpAddressSettingsInit(IpSettingsValueEventArgs args)
      {
         // A null argument leaves every property as it was.
         if (args == null)
            return;

         LastReceivedArgs = args;

         SetAddressMode(args.Mode);

         UpdateIpSettings(args);

         // Addresses are editable only in Fixed mode.
         AddressesEditable = Mode == AdapterAddressMode.Fixed;

         ConfigurationErrorStr = args.ConfigurationErrorString;

         // Clears the in-progress flag that SendSettings sets.
         SettingsChangeInProgress = false;

         UniqueAdapterIdentifier = args.UniqueAdapterIdentifier;

         ConnectionName = args.ConnectionName;

         ExternalConnectionOrder = args.ExternalConnectionOrder;
      }

      protected override void SendSettings()
      {
         // Nothing is sent unless the base reports changed IP info.
         if (IpInfoChanged && masterEventAssignerControl != null)
         {
            SettingsChangeInProgress = true;

            masterEventAssignerControl.Send(new IpSettingsValueEventArgs
            {
               UniqueAdapterIdentifier = UniqueAdapterIdentifier,
               ConnectionName = ConnectionName,
               Mode = Mode,
               IpAddress = IpAddress,
               Gateway = GatewayAddress,
               SubnetMask = SubnetMask
            });
         }
      }
      #endregion Methods
   }
}
