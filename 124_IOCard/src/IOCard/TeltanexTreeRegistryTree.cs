/*
 * Collects the memory objects of the ADCs and DACs on every I/O card of a host into two flat
 * arrays that callers index by position. The constructor first passes the same ADC and DAC
 * location enumerators to each card in host order. Only after that are the arrays built, with card
 * 0's converters first, then card 1's, and so on.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

using SolraLor = PRIRORA.SolraLor;


namespace PRIRORA.IOCard
{
   public sealed class  //  IOCard
          TeltanexTreeRegistryTree
   {
      private readonly DeviceListRegistryTree[] adcMemories;
      private readonly DeviceListRegistryTree[] dacMemories;


      public TeltanexTreeRegistryTree( ConnectionStackRegistryTree host, IEnumerator<PaneContextRegistryTree> adcLocations,
                                                                               IEnumerator<PaneContextRegistryTree> dacLocations )
      {
         foreach( AddinLoaderRegistryTree sniCard in host.HostedIOCards )
         {
            sniCard.SortPluginAndTestStream( adcLocations );
            sniCard.DeployQueueAndTestStream( dacLocations );
         }
         
         AddinLoaderRegistryTree[] Iocards = host.HostedIOCards;
         this.adcMemories = Iocards.SelectMany( GetAdcMemories ).ToArray();
         AddinLoaderRegistryTree[] Iocardss = host.HostedIOCards;
         this.dacMemories = Iocardss.SelectMany( GetDacMemories ).ToArray();
      }

      
      /// <summary>
      /// Out-of-range indices give null rather than throwing; with 4 ADC memories, index 4 returns
      /// null and index 3 returns the last one.
      /// </summary>
      public DeviceListRegistryTree LoadControl( uint index )  // RGB index
      {
         if( adcMemories.Length <= index )
            return null;
         return adcMemories[index];
      }


      public DeviceListRegistryTree QuoteOptions( uint index )  // Overkey index
      {
         if( dacMemories.Length <= index )
            return null;
         return dacMemories[index];
      }


      static IEnumerable<DeviceListRegistryTree> GetAdcMemories( AddinLoaderRegistryTree card ) { return card.Adcs.Select( GetAdcMemory ); }
      static IEnumerable<DeviceListRegistryTree> GetDacMemories( AddinLoaderRegistryTree card )  { return card.Dacs.Select( GetDacMemory ); }


      /// <summary>
      /// Each entry is the converter's NameInMemory, so array order follows card order, then each
      /// card's own Adcs or Dacs order.
      /// </summary>
      static DeviceListRegistryTree GetAdcMemory( EmulatorTreeRegistryTree adc ) { return adc.NameInMemory; }
      static DeviceListRegistryTree GetDacMemory( DriveScopeRegistryTree dac ) { return dac.NameInMemory; }
   }
}
