/*
 * Registers the generic MADI driver factory with the device factory registry when this exported
 * bootstrap component is constructed; shared creation yields one instance per container.
 */
namespace PRIRORA.LiveRecorder
{
   using System.ComponentModel.Composition;
   using UtilsLib.Platform.Composition;
   using PRIRORA.IODevice;

   [Export(typeof(IServerBootstrapComponent))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   public class GenericMadiDriverComposer : ServerBootstrapComponent
   {
      public GenericMadiDriverComposer()
      {
         DeviceFactoryRegistry.Instance.Register(
             new GenericMadiAudioDeviceDriver.
             SupportedClassificationsReadOnlyDictionary());
      }
   }
}
