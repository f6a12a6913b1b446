/*
 * Holds one shared VectorContextConditionSet and hands the command-line arguments to its Main
 * method.
 */
namespace LiveMeterDataManager {
    class ClientServiceConditionSet {
        private static readonly VectorContextConditionSet TechniquesAggregated = new VectorContextConditionSet();
        private static void PublishAssistant(string[] commandLineArguments) => TechniquesAggregated.Main(commandLineArguments);
    }
}
