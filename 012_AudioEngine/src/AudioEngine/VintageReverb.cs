/*
 * Defines four WindowDesigner variants that differ only in three constructor arguments. These are
 * a ResourceQueue value, a base id (5900, 5700, 5800 or 6000) and a ReverbHallERType (Small,
 * Normal, Large or VeryLarge). Each variant passes seventeen StoreTable pairs built by adding the
 * same offsets to its base id, so all shared behaviour comes from WindowDesigner.
 */
namespace AudioEngine {
     /// <summary>
     /// Each StoreTable pair puts the odd id first and its even neighbour second, for example 5903
     /// then 5902. The odd offsets run 3, 5, 7, 11, 37, then 13 through 35, so 9 is skipped and 37
     /// sits fifth. The arguments are positional, so a new variant must keep this order.
     /// </summary>
     public class MenuContext : WindowDesigner {
          public MenuContext(ComponentSerializer owner, int instance) :
               base(owner, instance, ResourceQueue.rootSession, 5900, new WindowDesigner.StoreTable(5903, 5902), new WindowDesigner.StoreTable(5905, 5904), new WindowDesigner.StoreTable(5907, 5906), new WindowDesigner.StoreTable(5911, 5910), new WindowDesigner.StoreTable(5937, 5936), new WindowDesigner.StoreTable(5913, 5912), new WindowDesigner.StoreTable(5915, 5914), new WindowDesigner.StoreTable(5917, 5916), new WindowDesigner.StoreTable(5919, 5918), new WindowDesigner.StoreTable(5921, 5920), new WindowDesigner.StoreTable(5923, 5922), new WindowDesigner.StoreTable(5925, 5924), new WindowDesigner.StoreTable(5927, 5926), new WindowDesigner.StoreTable(5929, 5928), new WindowDesigner.StoreTable(5931, 5930), new WindowDesigner.StoreTable(5933, 5932), new WindowDesigner.StoreTable(5935, 5934), PRIRORA.NetworkTypes.ReverbHallERType.Small) {}
     }
     /// <summary>
     /// Uses the same offsets from base 5700, with Normal.
     /// </summary>
     public class PluginType : WindowDesigner {
          public PluginType(ComponentSerializer owner, int instance) :
               base(owner, instance, ResourceQueue.urlList, 5700, new WindowDesigner.StoreTable(5703, 5702), new WindowDesigner.StoreTable(5705, 5704), new WindowDesigner.StoreTable(5707, 5706), new WindowDesigner.StoreTable(5711, 5710), new WindowDesigner.StoreTable(5737, 5736), new WindowDesigner.StoreTable(5713, 5712), new WindowDesigner.StoreTable(5715, 5714), new WindowDesigner.StoreTable(5717, 5716), new WindowDesigner.StoreTable(5719, 5718), new WindowDesigner.StoreTable(5721, 5720), new WindowDesigner.StoreTable(5723, 5722), new WindowDesigner.StoreTable(5725, 5724), new WindowDesigner.StoreTable(5727, 5726), new WindowDesigner.StoreTable(5729, 5728), new WindowDesigner.StoreTable(5731, 5730), new WindowDesigner.StoreTable(5733, 5732), new WindowDesigner.StoreTable(5735, 5734), PRIRORA.NetworkTypes.ReverbHallERType.Normal) {}
     }
     /// <summary>
     /// Uses the same offsets from base 5800, with Large.
     /// </summary>
     public class PluginFactory : WindowDesigner {
          public PluginFactory(ComponentSerializer owner, int instance) :
               base(owner, instance, ResourceQueue.handlerCount, 5800, new WindowDesigner.StoreTable(5803, 5802), new WindowDesigner.StoreTable(5805, 5804), new WindowDesigner.StoreTable(5807, 5806), new WindowDesigner.StoreTable(5811, 5810), new WindowDesigner.StoreTable(5837, 5836), new WindowDesigner.StoreTable(5813, 5812), new WindowDesigner.StoreTable(5815, 5814), new WindowDesigner.StoreTable(5817, 5816), new WindowDesigner.StoreTable(5819, 5818), new WindowDesigner.StoreTable(5821, 5820), new WindowDesigner.StoreTable(5823, 5822), new WindowDesigner.StoreTable(5825, 5824), new WindowDesigner.StoreTable(5827, 5826), new WindowDesigner.StoreTable(5829, 5828), new WindowDesigner.StoreTable(5831, 5830), new WindowDesigner.StoreTable(5833, 5832), new WindowDesigner.StoreTable(5835, 5834), PRIRORA.NetworkTypes.ReverbHallERType.Large) {}
     }
     /// <summary>
     /// Uses the same offsets from base 6000, with VeryLarge. Its fifth pair uses 6037 and 6036,
     /// the largest ids in this set.
     /// </summary>
     public class BookmarkStream : WindowDesigner {
          public BookmarkStream(ComponentSerializer owner, int instance) :
               base(owner, instance, ResourceQueue.parentLock, 6000, new WindowDesigner.StoreTable(6003, 6002), new WindowDesigner.StoreTable(6005, 6004), new WindowDesigner.StoreTable(6007, 6006), new WindowDesigner.StoreTable(6011, 6010), new WindowDesigner.StoreTable(6037, 6036), new WindowDesigner.StoreTable(6013, 6012), new WindowDesigner.StoreTable(6015, 6014), new WindowDesigner.StoreTable(6017, 6016), new WindowDesigner.StoreTable(6019, 6018), new WindowDesigner.StoreTable(6021, 6020), new WindowDesigner.StoreTable(6023, 6022), new WindowDesigner.StoreTable(6025, 6024), new WindowDesigner.StoreTable(6027, 6026), new WindowDesigner.StoreTable(6029, 6028), new WindowDesigner.StoreTable(6031, 6030), new WindowDesigner.StoreTable(6033, 6032), new WindowDesigner.StoreTable(6035, 6034), PRIRORA.NetworkTypes.ReverbHallERType.VeryLarge) {}
     }
}
