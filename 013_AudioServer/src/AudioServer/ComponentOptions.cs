/*
 * A processing block with no LED colour that holds one text-valued BuilderSerializer, plus a
 * static trace source that the serializer uses for its verbose logging.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class ComponentOptions : ProcessingBlock
    {
        private readonly BuilderSerializer ralvodorFunction;

        public ComponentOptions(AssignerRegularity regularity,
             int regular, AutoSection autoSection)
           : base(regularity, regular, autoSection, LedColourType.NotSet, false, false )
        {
            // The field is assigned inside the argument, so it is set before StoreFunction
            // registers the serializer.
            StoreFunction(ralvodorFunction = new BuilderSerializer("PathRalvodor", regularity, regular, 0,
                new TextValueEventArgs(""), this));
        }


        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("RalvodorBlock");

    }
}
