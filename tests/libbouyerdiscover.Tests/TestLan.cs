using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using libbouyerdiscover.net;
using Xunit;

namespace libbouyerdiscover.Tests
{
    /// <summary>
    /// The test LAN made by stubs/test-lan.sh: the tests that create an AlbevoDiscover share it,
    /// one at a time, and refuse to run anywhere else, since it broadcasts on every interface.
    /// </summary>
    public class TestLan
    {
        public const string SensorSignals = "device 00:11:22:33:44:55 (SENSOR) signals";
        public const string GatewaySignals = "device 00:11:22:33:44:66 (GATEWAY) signals";

        readonly string standInLog = Environment.GetEnvironmentVariable("ALBEVO_STANDIN_LOG");

        public TestLan()
        {
            if (standInLog == null)
            {
                throw new InvalidOperationException("run the tests through stubs/test-lan.sh, never on this machine's own network");
            }
        }

        public string[] StandInLines()
        {
            return File.ReadAllLines(standInLog);
        }

        public void WaitForStandInLine(string line, int from)
        {
            for (int i = 0; (i < 50) && !StandInLines().Skip(from).Contains(line); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(line, StandInLines().Skip(from));
        }

        /// <summary>
        /// Find is ignored until the search thread is up, so it is asked again until a search
        /// ends; returns the list the handler was given, kept after it returned.
        /// </summary>
        public static List<AlbevoDiscoverData> FindAll(AlbevoDiscover discover)
        {
            List<AlbevoDiscoverData> found = null;
            ManualResetEvent done = new ManualResetEvent(false);
            AlbevoDiscover.EndFindProcessData handler = (sender, list) =>
            {
                found = list;
                done.Set();
            };
            discover.OnEndFindProcess += handler;
            for (int i = 0; (i < 10) && !done.WaitOne(0); i++)
            {
                discover.Find(TimeSpan.FromMilliseconds(500));
                done.WaitOne(1500);
            }
            discover.OnEndFindProcess -= handler;
            Assert.True(done.WaitOne(0), "OnEndFindProcess was not raised");
            return found;
        }
    }

    [CollectionDefinition("Test LAN")]
    public class TestLanCollection : ICollectionFixture<TestLan>
    {
    }
}
