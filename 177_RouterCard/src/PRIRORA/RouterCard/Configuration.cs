/*
 * Describes a router card as an ordered list of IO card configurations, made directly or from type
 * codes through their standard configurations. DetectInMemory has Detector read a configuration
 * from memory and, when every card here is standard, requires that result to equal this one.
 * Equality compares the cards position by position.
 */
namespace PRIRORA.RouterCard
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using Severity;

    public class Configuration : IEquatable<Configuration>
    {
        private readonly IOCard.Configuration[] ioCardConfigurations;

        public Configuration(params IOCard.Configuration[] ioCardConfigurations)
        {
            this.ioCardConfigurations = ioCardConfigurations;
        }

        /// <summary>
        /// Each code is looked up, then only the configurations before the first null lookup are
        /// kept: for codes whose lookups give A, null, C the result holds just A. If every lookup
        /// is null, no configuration is returned.
        /// </summary>
        public static Configuration Build(params int[] ioCardTypeCodes)
        {
            var built = new IOCard.Configuration[ioCardTypeCodes.Length];

            for (var i = 0; i < ioCardTypeCodes.Length; i++)
            {
                built[i] = IOCard.Configuration.GetStandardConfiguration(ioCardTypeCodes[i]);
            }

            return built.All(ioCardConfiguration => ioCardConfiguration == null)
                       ? null
                       : new Configuration(built.TakeWhile(ioCardConfiguration => ioCardConfiguration != null).ToArray());
        }

        /// <summary>
        /// The clone is shallow, so callers can reorder or replace entries without touching this
        /// instance, but they share the card objects.
        /// </summary>
        public IOCard.Configuration[] IOCardConfigurations => (IOCard.Configuration[])this.ioCardConfigurations.Clone();

        public bool DetectInMemory(uint[] zeroAddressedMemory, SeverityTraceSource trace)
        {
            Configuration detected;

            try
            {
                // A null result means nothing could be detected, so detection fails. An
                // ArgumentException from the detector is passed to the caller.
                detected = Detector.DetectRackConfiguration(zeroAddressedMemory, trace);

                if (detected == null)
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                // Deal with it further up
                throw;
            }

            // If any card is non-standard, detection succeeds without comparing against what was
            // found.
            if (this.IOCardConfigurations.All(ioCardConfiguration => ioCardConfiguration.IsStandard)
                && !this.Equals(detected))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: failed");

                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Configuration);
        }

        public override int GetHashCode()
        {
            // Each card's hash is multiplied by 397 before the XOR. Because XOR ignores order,
            // configurations with the same cards in different order get the same hash.
            return this.ioCardConfigurations.Aggregate(0, (current, ioCardConfiguration) => current ^ ioCardConfiguration.GetHashCode() * 397);
        }

        public bool Equals(Configuration other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            var otherIOCardConfigurations = other.IOCardConfigurations;

            if (otherIOCardConfigurations.Length != this.IOCardConfigurations.Length)
            {
                return false;
            }

            for (var i = 0; i < this.ioCardConfigurations.Length; i++)
            {
                if (!this.ioCardConfigurations[i].Equals(otherIOCardConfigurations[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return $"Router card configuration";
        }
    }
}
