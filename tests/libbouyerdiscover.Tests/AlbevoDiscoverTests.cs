/*
 * Integration tests that run AlbevoDiscover against the devices answering on the test LAN. The
 * collection attribute makes them share one TestLan fixture, which runs them one at a time and
 * refuses to start anywhere else. Searches go through TestLan.FindAll, and signals are checked by
 * waiting for log lines written after a count taken before sending.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using libbouyerdiscover.net;
using Xunit;

namespace libbouyerdiscover.Tests
{
    [Collection("Test LAN")]
    public class AlbevoDiscoverTests
    {
        readonly TestLan lan;

        public AlbevoDiscoverTests(TestLan lan)
        {
            this.lan = lan;
        }

        [Fact]
        public void FindReportsEachStandInDeviceOnce()
        {
            using (AlbevoDiscover discover = new AlbevoDiscover())
            {
                Assert.Equal(BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_READY, discover.State);

                // Each found device is flattened to one string and the strings are sorted, so the
                // check ignores reply order and fails on a device reported twice.
                string[] found = TestLan.FindAll(discover)
                    .Select(item => string.Join("|", item.product_type, item.ipaddress, PhysicalAddressUtil.Format(item.mac), item.user_id, item.url_ihm, item.signalisation_available))
                    .OrderBy(item => item).ToArray();

                Assert.Equal(new[]
                {
                    "GATEWAY|192.0.2.2|00:11:22:33:44:66|cellar|http://192.0.2.2:8080/|NOT_AVAILABLE",
                    "SENSOR|192.0.2.2|00:11:22:33:44:55|hall|http://192.0.2.2/|AVAILABLE",
                }, found);
            }
        }

        [Fact]
        public void SignalisationOfFoundDeviceIsSentOnlyWhereAvailable()
        {
            using (AlbevoDiscover discover = new AlbevoDiscover())
            {
                var found = TestLan.FindAll(discover);
                // The log line count taken before sending lets the checks look only at lines this
                // test caused.
                int from = lan.StandInLines().Length;

                discover.SendSignalisation(found.Single(item => item.product_type == "GATEWAY"));
                discover.SendSignalisation(found.Single(item => item.product_type == "SENSOR"));

                lan.WaitForStandInLine(TestLan.SensorSignals, from);
                // The answering program logs any request that names the gateway's mac, so the
                // missing line shows that no request was sent to a device flagged not available.
                Assert.DoesNotContain(TestLan.GatewaySignals, lan.StandInLines().Skip(from));
            }
        }

        [Fact]
        public void SignalisationByMacAcceptsColonsAndDashes()
        {
            using (AlbevoDiscover discover = new AlbevoDiscover())
            {
                TestLan.FindAll(discover);
                int from = lan.StandInLines().Length;

                // Given a mac string, the gateway still signals here although it is flagged not
                // available, and both the colon and the dash forms match.
                discover.SendSignalisation("00:11:22:33:44:55");
                discover.SendSignalisation("00-11-22-33-44-66");

                lan.WaitForStandInLine(TestLan.SensorSignals, from);
                lan.WaitForStandInLine(TestLan.GatewaySignals, from);
            }
        }

        [Fact]
        public void PortInUseGivesNotReadyAndFindRaisesNothing()
        {
            using (Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Mono sets SO_REUSEADDR on every socket it makes: the port is taken only by a
                // socket without it.
                other.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                // Bound first with address reuse turned off, this socket holds the port, so the
                // discoverer does not reach READY.
                other.Bind(new IPEndPoint(IPAddress.Any, 5151));
                using (AlbevoDiscover discover = new AlbevoDiscover())
                {
                    bool raised = false;
                    discover.OnEndFindProcess += (sender, list) => raised = true;

                    // The short timeout followed by a one-second sleep leaves a search time to
                    // end, yet the event must still not be raised.
                    discover.Find(TimeSpan.FromMilliseconds(100));
                    Thread.Sleep(1000);

                    Assert.Equal(BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_NOT_READY, discover.State);
                    Assert.False(raised);
                }
            }
        }

        [Fact]
        public void DisposeEndsBothThreads()
        {
            AlbevoDiscover discover = new AlbevoDiscover();
            TestLan.FindAll(discover);
            // Both private threads are read by reflection before Dispose so that their state can
            // be checked after it returns.
            Thread socketThread = (Thread)typeof(AlbevoDiscover).GetField("socketThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(discover);
            Thread findCmd = (Thread)typeof(AlbevoDiscover).GetField("findCmd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(discover);

            // Dispose runs on its own thread, so a hang shows up as a failed five-second Join
            // instead of a stuck test run.
            Thread disposing = new Thread(discover.Dispose);
            disposing.Start();

            Assert.True(disposing.Join(5000), "Dispose did not return");
            Assert.False(socketThread.IsAlive);
            Assert.False(findCmd.IsAlive);
        }

        [Fact]
        public void DisposeRightAfterConstructionEndsTheSearchThread()
        {
            // Disposed before the search thread is up, it must still stop it (findCmd back to null).
            for (int i = 0; i < 5; i++)
            {
                AlbevoDiscover discover = new AlbevoDiscover();
                discover.Dispose();
                Assert.Null(typeof(AlbevoDiscover).GetField("findCmd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(discover));
            }
        }
    }
}
