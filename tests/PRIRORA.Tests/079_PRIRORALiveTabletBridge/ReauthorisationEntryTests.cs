using System;
using System.Reflection;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The bridge's reauthorisation entry (internal): a held tablet command counts as expired until its
    /// countdown is started, and stays live while the countdown runs.
    /// </summary>
    public class ReauthorisationEntryTests
    {
        private static readonly Type Entry =
            Assembly.Load("PRIRORA.LiveTabletBridge").GetType("PRIRORA.LiveTabletBridge.ReauthorisationEntry", true);

        private static object NewEntry(int expirySecs)
        {
            return Activator.CreateInstance(Entry, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { null, expirySecs }, null);
        }

        private static bool HasExpired(object entry)
        {
            return (bool)Entry.GetMethod("HasExpired").Invoke(entry, null);
        }

        [Fact]
        public void EntryExpiresOnlyOnceItsStartedCountdownHasRunOut()
        {
            var entry = NewEntry(3600);
            Assert.True(HasExpired(entry));

            Entry.GetMethod("ResetExpiryCountdown").Invoke(entry, null);
            Assert.False(HasExpired(entry));
        }
    }
}
