/*
 * Creates a name function for each numbered input and output domain of a MADI port. The
 * MEF-exported MadiPortsController passes each port to CreateMadiPortNameFunctions. That method
 * copies the port's regularity and two assigner arguments into a NameFunctionIdBuilder. It then
 * numbers the domains from 1 and builds an "Input Name n" or "Output Name n" id for each one.
 * Functions whose regularity is InterIoQOutput or TinyQOutput are marked not user-configurable.
 */
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer {
    internal static class PaneTokenActivityService {
        /// <summary>
        /// Holds the three values that every id for one port shares. They are public fields rather
        /// than properties because C# allows only fields, not properties, as out arguments.
        /// </summary>
        private sealed class NameFunctionIdBuilder {
            public AssignerRegularity regularity;
            public int firstArgument;
            public int secondArgument;
            public NameFunctionIdBuilder() { }

            internal FunctionId BuildInputNameId(int number) {
                return new FunctionId(
                    "Input Name " + number,
                    regularity,
                    firstArgument,
                    secondArgument);
            }

            internal FunctionId BuildOutputNameId(int number) {
                return new FunctionId(
                    "Output Name " + number,
                    regularity,
                    firstArgument,
                    secondArgument);
            }
        }

        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortsController : IControlsMadiPorts {
            public MadiPortsController() { }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port) {
                CreateMadiPortNameFunctions(port);
            }
        }

        public static void CreateMadiPortNameFunctions(MainDspCorePrimaryMadiPortDriver port) {
            // The builder is allocated even for a null port. A null port returns early, so
            // GetAssignerFunctionArguments is never called on it.
            var idBuilder = new NameFunctionIdBuilder();
            if (port == null) {
                return;
            }

            port.GetAssignerFunctionArguments(
                out idBuilder.regularity,
                out idBuilder.firstArgument,
                out idBuilder.secondArgument);

            // Inputs are processed before outputs. Each side numbers its domains from 1
            // independently.
            CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedInputDomains, idBuilder.BuildInputNameId);
            CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedOutputDomains, idBuilder.BuildOutputNameId);
        }

        /* helper method only used once. */
        private static void CreateDomainNameFunctions(
                System.Collections.Generic.IEnumerable<Domain> numberedDomains,
                System.Func<int, FunctionId> buildFunction) {
            // Numbers are the index plus 1. For example, three input domains give "Input Name 1"
            // to "Input Name 3", with the number text "1" to "3" formatted in the invariant
            // culture.
            foreach (var numberedDomain in numberedDomains.Select((d, i) => new { domain = d, number = i + 1 })) {
                var nameFunctionId = buildFunction(numberedDomain.number);
                // The new DomainNameFunction is not stored. Its domain and configurability are set
                // through the object initializer.
                new DomainNameFunction(nameFunctionId, numberedDomain.number.ToString(CultureInfo.InvariantCulture)) {
                    Domain = numberedDomain.domain,
                    IsUserConfigurable = nameFunctionId.IsUserConfigurable()
                };
            }
        }

        /* helper method only used once. */
        private static bool IsUserConfigurable(this FunctionId functionId) {//excludeInterIoTinyQOutput
            switch (functionId.Regularity) {
                case AssignerRegularity.InterIoQOutput:
                case AssignerRegularity.TinyQOutput:
                    return false;
            }
            // Every regularity other than the two listed counts as user-configurable.
            return true;
        }
    }
}
