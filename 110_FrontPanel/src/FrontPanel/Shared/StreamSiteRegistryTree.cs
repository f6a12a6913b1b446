/*
 * A site that starts with the given text and registers three function objects through
 * PrintFunction, each built around this instance. The first also gets the name, regularity,
 * regular and index. UpdateHardware is overridden to do nothing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace FrontPanel.Shared
{
    class StreamSiteRegistryTree : DatabaseSiteRegistryTree
    {
      #region ctor
        public StreamSiteRegistryTree(string name, AssignerRegularity regularity, int regular,
                                      int index, string text)
                                      : base(new TextValueEventArgs(text))
        {
            PrintFunction(new LineOptionsRegistryTree(
                                name, regularity, regular, index,
                                new[] { "QryS", "Query State" },
                                this
                                ),
                            new CommandServiceRegistryTree( this ),
                            new ToolboxOptionsRegistryTree( this ) );
        }
        #endregion

      protected override void UpdateHardware()
      {
      }
   }
}
