/*
 * Writes rights lines of content id, start ms, end ms or '-', and a flag into wsdrights.txt, then
 * checks through the rights store that dates come back as Local times, that an open end gives a
 * null EndDateOrNull, that pruning drops only expired rights, and that single and total removal
 * work.
 */
using System;
using System.IO;
using GarteRia.Drm.Pub;
using Xunit;

namespace GarteRia.Tests
{
    public class WsdTerminalStorageTests
    {
        [Fact]
        public void ConstraintsAndRemovals()
        {
            // Times are Unix milliseconds around now, so urn:current spans a day either side and
            // urn:expired ended a day ago.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            const long day = 86400000;
            // The native module's stand-in keeps its rights in this file of the current folder.
            File.WriteAllLines("wsdrights.txt", new[] {
                $"urn:current\t{now - day}\t{now + day}\t0",
                $"urn:expired\t{now - 2 * day}\t{now - day}\t0",
                $"urn:interval\t{now}\t-\t1",
            });
            var store = WsdTerminalStorage.GetRightsStore();

            var term = store.GetConstraintsOrNull("urn:current", false).Term;
            Assert.Equal(DateTimeKind.Local, term.StartDateOrNull.Value.Kind);
            Assert.Equal(DateTimeKind.Local, term.EndDateOrNull.Value.Kind);
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(now - day).UtcDateTime, term.StartDateOrNull.Value.ToUniversalTime());
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(now + day).UtcDateTime, term.EndDateOrNull.Value.ToUniversalTime());

            term = store.GetConstraintsOrNull("urn:interval", false).Term;
            Assert.NotNull(term.StartDateOrNull);
            Assert.Null(term.EndDateOrNull);
            // With true, the urn:interval entry, whose last column is 1, reports no start, though
            // it reports one with false.
            Assert.Null(store.GetConstraintsOrNull("urn:interval", true).Term.StartDateOrNull);
            Assert.Null(store.GetConstraintsOrNull("urn:unknown", false));

            // Only urn:expired is past its end, so it alone is removed.
            store.RemoveIneffectiveRights("urn:expired");
            store.RemoveIneffectiveRights("urn:current");
            Assert.Null(store.GetConstraintsOrNull("urn:expired", false));
            Assert.NotNull(store.GetConstraintsOrNull("urn:current", false));

            store.RemoveRights("urn:current");
            Assert.Null(store.GetConstraintsOrNull("urn:current", false));
            Assert.NotNull(store.GetConstraintsOrNull("urn:interval", false));

            store.RemoveAllRights();
            Assert.Null(store.GetConstraintsOrNull("urn:interval", false));
        }
    }
}
