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
    public sealed class FileDictionary : SolutionSerializer
    {
        /// <summary>
        /// The five plain integers and the thirteen DomainLayout pairs are fixed here. Each pair
        /// names an odd id and then the even id one below it, and the pairs run up by two from
        /// 1903/1902 to 1927/1926.
        /// </summary>
        public FileDictionary(XmlFileFactory reader, Int32 devNum)
            : base(reader, devNum, 5, 4, 8048, 8096, 1900,
            new SolutionSerializer.DomainLayout(1903, 1902),
            new SolutionSerializer.DomainLayout(1905, 1904),
            new SolutionSerializer.DomainLayout(1907, 1906),
            new SolutionSerializer.DomainLayout(1909, 1908),
            new SolutionSerializer.DomainLayout(1911, 1910),
            new SolutionSerializer.DomainLayout(1913, 1912),
            new SolutionSerializer.DomainLayout(1915, 1914),
            new SolutionSerializer.DomainLayout(1917, 1916),
            new SolutionSerializer.DomainLayout(1919, 1918),
            new SolutionSerializer.DomainLayout(1921, 1920),
            new SolutionSerializer.DomainLayout(1923, 1922),
            new SolutionSerializer.DomainLayout(1925, 1924),
            new SolutionSerializer.DomainLayout(1927, 1926))
        {
        }
    }
}
