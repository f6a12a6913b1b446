/*
 * Fixes the constructor arguments that SolutionSerializer receives for one device, so callers pass
 * only the reader and the device number.
 */
using System;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    public sealed class PackageAttribute : SolutionSerializer
    {
        /// <summary>
        /// The five plain integers and the thirteen DomainLayout pairs are fixed here. Each pair
        /// names an odd id and then the even id one below it, and the pairs run up by two from
        /// 5303/5302 to 5327/5326.
        /// </summary>
        public PackageAttribute(XmlFileFactory reader, Int32 devNum) :
            base(reader, devNum, 7, 1, 11504, 11568, 5300,
            new SolutionSerializer.DomainLayout(5303, 5302),
            new SolutionSerializer.DomainLayout(5305, 5304),
            new SolutionSerializer.DomainLayout(5307, 5306),
            new SolutionSerializer.DomainLayout(5309, 5308),
            new SolutionSerializer.DomainLayout(5311, 5310),
            new SolutionSerializer.DomainLayout(5313, 5312),
            new SolutionSerializer.DomainLayout(5315, 5314),
            new SolutionSerializer.DomainLayout(5317, 5316),
            new SolutionSerializer.DomainLayout(5319, 5318),
            new SolutionSerializer.DomainLayout(5321, 5320),
            new SolutionSerializer.DomainLayout(5323, 5322),
            new SolutionSerializer.DomainLayout(5325, 5324),
            new SolutionSerializer.DomainLayout(5327, 5326))
        {
        }
    }
}
