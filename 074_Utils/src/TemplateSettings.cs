using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class TemplateSettings
    {
        public TemplateSettings(double minX, double maxX, double startValue, double endValue, double betaPlus, double betaMinus)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.startValue = startValue;
            this.endValue = endValue;
            this.betaPlus = betaPlus;
            this.betaMinus = betaMinus;
            // These two terms shape the cubic so that the slope is betaPlus at minX and betaMinus
            // at maxX. With minX 0, maxX 1, values 0 to 1 and both slopes 0, startTerm is -1 and
            // endTerm is 1.
            this.startTerm = this.betaPlus*(this.maxX - this.minX) - (this.endValue - this.startValue);
            this.endTerm = -this.betaMinus*(this.maxX - this.minX) + (this.endValue - this.startValue);
        }

        /// <summary>
        /// Get customized 'S'-curve value for X,
        /// where X ranges from minX to maxX and
        /// the curve runs from startValue to endValue,
        /// with slope betaPlus at minX and betaMinus at maxX.
        /// </summary>
        public double ShowXmlFile(double x)
        {
            // alpha runs from 0 at minX to 1 at maxX
            var alpha = (x - this.minX)/(this.maxX - this.minX);
            // This is the straight-line blend between the end values. The cubic term added next is
            // zero at both ends, so the curve always passes through startValue and endValue.
            var betaTerm = (1 - alpha)*this.startValue + alpha*this.endValue;
            // Using the constructor example at x = 0.5: 0.25 × (-0.5 + 0.5) + 0.5 = 0.5.
            var delta = (1 - alpha)*alpha*(this.startTerm*(1 - alpha) + this.endTerm*alpha) + betaTerm;

            // No range checking is imposed here.

            return delta;
        }

        /// <summary>
        /// This samples numSteps evenly spaced points from minX through maxX inclusive. A numSteps
        /// of 2 or more puts the first sample at minX and the last at maxX; 0 returns an empty
        /// array.
        /// </summary>
        public double[] ProcessTeltanex(int numSteps)
        {
            var result = new double[numSteps];
            var stepSize = numSteps > 1 ? (this.maxX - this.minX)/(numSteps - 1) : 0.0;
            for (int i = 0; i < numSteps; i++)
            {
                var point = this.minX + i*stepSize;
                result[i] = ShowXmlFile(point);
            }

            return result;
        }

        readonly double minX;
        readonly double maxX;
        readonly double startValue;
        readonly double endValue;
        readonly double betaPlus;
        readonly double betaMinus;
        readonly double startTerm;
        readonly double endTerm;
    }

    public class PluginTable
    {
        public static double MaxIterations = 500;
    }
}
