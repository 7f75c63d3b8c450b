/*
 * Exercises BaseItemProbabilityCacheService against a memcached server on the local machine. Tests
 * load tables through UpdateCache, open boxes with Get and compare the dropped ids. One test
 * writes raw protocol commands to announce a newer version. Because the cache is process-wide,
 * every load uses a fresh, higher version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Enyim.Caching;
using Obravel.Probability.CAL.Services;
using Obravel.Probability.Common.Types;
using Xunit;

namespace Obravel.Probability.CAL.Tests
{
    // One class: every test shares BaseItemProbabilityCache.Instance, so they must not run in parallel.
    public class BaseItemProbabilityCacheServiceTests
    {
        /// <summary>
        /// Incremented before every load. UpdateCache refuses a version that is not above the one
        /// held, so pre-incrementing keeps each test's table accepted in any run order.
        /// </summary>
        private static int _version;
        private static readonly MemcachedClient _client = new MemcachedClient("127.0.0.1", 11211);

        private static KeyValuePair<BaseItemIdLevel, double> Item(int id, string value, double weight)
        {
            return new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel { BaseItemId = id, Value = value }, weight);
        }

        private static SlotArea Slot(int count, int? limit, params KeyValuePair<BaseItemIdLevel, double>[] items)
        {
            return new SlotArea { Count = count, DropSlotLimit = new DropSlotLimit { Limit = limit }, ProbabilityItems = items.ToList() };
        }

        private static void Load(int key, params SlotArea[] slotAreas)
        {
            int count;
            Assert.True(BaseItemProbabilityCacheService.UpdateCache(new Dictionary<int, List<SlotArea>> { { key, slotAreas.ToList() } }, ++_version, out count));
        }

        private static int[] Open(int key)
        {
            return BaseItemProbabilityCacheService.Get(key, _client).Select(x => x.BaseItemId).ToArray();
        }

        /// <summary>
        /// Opens a connection per command and returns only the first reply line, which is enough
        /// for replies such as STORED or DELETED.
        /// </summary>
        private static string Send(string command)
        {
            using (var client = new TcpClient("127.0.0.1", 11211))
            {
                var stream = client.GetStream();
                var writer = new StreamWriter(stream);
                writer.Write(command + "\r\n");
                writer.Flush();
                return new StreamReader(stream).ReadLine();
            }
        }

        [Fact]
        public void UpdateCacheTakesOnlyANewerVersion()
        {
            var table = new Dictionary<int, List<SlotArea>> { { 1, new List<SlotArea>() }, { 2, new List<SlotArea>() } };
            int count;

            Assert.True(BaseItemProbabilityCacheService.UpdateCache(table, ++_version, out count));
            Assert.Equal(2, count);
            // Reusing the same version is refused, and count still reports the two boxes already
            // held.
            Assert.False(BaseItemProbabilityCacheService.UpdateCache(new Dictionary<int, List<SlotArea>>(), _version, out count));
            Assert.Equal(2, count);
        }

        [Fact]
        public void GetFillsEachCountAndOpensNestedBoxes()
        {
            int count;
            var table = new Dictionary<int, List<SlotArea>>
            {
                { 1, new List<SlotArea> { Slot(3, null, Item(10, "2", 1), Item(11, "1", 0)), Slot(1, null, Item(2, "1", 1)) } },
                { 2, new List<SlotArea> { Slot(1, null, Item(20, "5", 1)) } }
            };
            BaseItemProbabilityCacheService.UpdateCache(table, ++_version, out count);

            Assert.Equal(new[] { 10, 10, 20 }, Open(1));
            Assert.Empty(Open(99));
        }

        [Fact]
        public void LimitedSlotDrawsOnlyFromItsPool()
        {
            Load(1, Slot(4, 1, Item(10, "1", 1), Item(11, "1", 1)));

            for (var i = 0; i < 20; i++)
            {
                var drops = Open(1);
                Assert.Equal(4, drops.Length);
                // A limit of 1 should tie all four drops to one item; repeating the opening
                // catches a random mix.
                Assert.Single(drops.Distinct());
            }
        }

        [Fact]
        public void EmptySlotAreaThrowsWhenEnumerated()
        {
            Load(1, Slot(1, null));

            var drops = BaseItemProbabilityCacheService.Get(1, _client);

            // Get itself does not throw here; the error appears only once ToList enumerates the
            // drops.
            Assert.Equal("List is empty", Assert.Throws<Exception>(() => drops.ToList()).Message);
        }

        [Fact]
        public void GetYieldsNothingWhileANewerVersionIsAnnounced()
        {
            Load(1, Slot(1, null, Item(10, "1", 1)));
            var announced = (_version + 1).ToString();

            // Announces a version one above the loaded one, using set with zero flags and no
            // expiry followed by the data length; the server answers STORED.
            Assert.Equal("STORED", Send("set CacheVersion_2 0 0 " + announced.Length + "\r\n" + announced));
            try
            {
                Assert.Empty(Open(1));
                // This load raises _version to the announced value, so that value is no longer
                // newer and drops return.
                Load(1, Slot(1, null, Item(10, "1", 1)));
                Assert.Equal(new[] { 10 }, Open(1));
            }
            finally
            {
                // Deleted in finally so the announcement cannot block later tests.
                Send("delete CacheVersion_2");
            }
        }
    }
}
