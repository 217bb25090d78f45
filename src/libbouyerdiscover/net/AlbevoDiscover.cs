/*
 * Discovers devices on the local IPv4 networks over UDP and can ask one of them to signal itself.
 * Constructing AlbevoDiscover starts a socket thread that binds port 5151, joins a multicast group
 * on each usable interface and publishes READY or NOT_READY. On success it then starts a search
 * thread and loops on Receive. Find wakes the search thread, which sends a request text to each
 * subnet broadcast address and to the group, then sleeps for the timeout while the receive loop
 * gathers distinct reply strings into a shared set under a lock; it then parses them with
 * AlbevoDiscoverData.Parse and raises OnEndFindProcess. Dispose closes the socket, which ends the
 * receive loop and, through it, the search thread; results can be shown as text or written to a
 * delimited file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;

namespace libbouyerdiscover.net
{ 
    /// <summary>
    /// READY is set only when the socket thread's bind succeeded.
    /// </summary>
    public enum BOUYERDISCOVER_STATE { BOUYERDISCOVER_STATE_READY, BOUYERDISCOVER_STATE_NOT_READY };
    public enum AlbevoDiscoverVersion { VERSION_1, VERSION_2 };
    public enum AlbevoDiscoverSignalisationAvailable { AVAILABLE, NOT_AVAILABLE };

    public class PhysicalAddressUtil
    {
        /// <summary>
        /// Uses a colon as the separator, so six bytes print as, for example, 00:1A:2B:3C:4D:5E.
        /// </summary>
        public static string Format(PhysicalAddress physicaladdress)
        {
            return Format(physicaladdress, ":");
        }

        /// <summary>
        /// Returns an empty string when either argument is null or the address has fewer than six
        /// bytes; only the first six bytes are printed.
        /// </summary>
        public static string Format(PhysicalAddress physicaladdress, string separator)
        {
            string retVal = "";
            if ((physicaladdress != null) && (separator != null))
            {
                byte[] bytes = physicaladdress.GetAddressBytes();
                if (bytes.Length > 5)
                {
                    // Placeholder {0} is the separator, so bytes[0] through bytes[5] are {1} to
                    // {6}; with "-" and bytes 0x00, 0x1A, … the result starts "00-1A-".
                    retVal = string.Format("{1:X2}{0}{2:X2}{0}{3:X2}{0}{4:X2}{0}{5:X2}{0}{6:X2}", separator, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                }
            }
            return retVal;
        }
    }

    public class AlbevoDiscoverData
    {
        /// <summary>
        /// Compared exactly against the sixth field of a reply; any other text leaves signalling
        /// NOT_AVAILABLE.
        /// </summary>
        const string BOUYERDISCOVERY_SIG_REQ_AV = "SIGNAL REQ AVAIBLE";
        const string BOUYERDISCOVERY_SIG_REQ_UNAV = "SIGNAL REQ UNAVAIBLE";

        public AlbevoDiscoverVersion version { get; set; }
        public string product_type { get; set; }
        public IPAddress ipaddress { get; set; }
        public PhysicalAddress mac { get; set; }
        public string user_id { get; set; }
        public Uri url_ihm { get; set; }
        public AlbevoDiscoverSignalisationAvailable signalisation_available { get; set; }

        public AlbevoDiscoverData()
        {

        }

        /// <summary>
        /// Each field is on its own labelled line ending in "\n"; null references print as empty,
        /// and the enum fields print by name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[product_type]     : {0}\n" +
                                 "[ipaddress]        : {1}\n" +
                                 "[mac]              : {2}\n" +
                                 "[discover version] : {3}\n" +
                                 "[user_id]          : {4}\n" +
                                 "[url_ihm]          : {5}\n" +
                                 "[signal available] : {6}\n", (product_type == null) ? "" : product_type,
                                                               (ipaddress == null) ? "" : ipaddress.ToString(),
                                                               (mac == null) ? "" : PhysicalAddressUtil.Format(mac),
                                                               version,
                                                               (user_id == null) ? "" : user_id,
                                                               (url_ihm == null) ? "" : url_ihm.ToString(),
                                                               signalisation_available);
        }

        /// <summary>
        /// Splits a reply on '|': field 0 is the product type, 1 the IP address, 2 the MAC, and
        /// with at least six fields, 3 the user id, 4 the URL and 5 the signalling flag. Returns
        /// null for null input, fewer than three fields, or an address or MAC that fails to parse;
        /// an unparsable URL only leaves url_ihm null.
        /// </summary>
        public static AlbevoDiscoverData Parse(string data)
        {
            AlbevoDiscoverData retVal = null;
            if (data != null)
            {
                string[] results = data.Split('|');

                if (results != null)
                {
                    int length = results.Length;
                    if (length > 2)
                    {
                        AlbevoDiscoverData newdiscoverdata = new AlbevoDiscoverData();
                        IPAddress addr_val;
                        if (IPAddress.TryParse(results[1], out addr_val))
                        {
                            newdiscoverdata.ipaddress = addr_val;
                            PhysicalAddress tmpAddress;
                            try
                            {
                                // Colons are removed, so "00:11:22:33:44:55" becomes
                                // "001122334455" before parsing; a throw here leaves tmpAddress
                                // null and the whole reply is rejected.
                                tmpAddress = PhysicalAddress.Parse(results[2].Replace(":", ""));
                            }
                            catch
                            {
                                tmpAddress = null;
                            }
                            if (tmpAddress != null)
                            {
                                newdiscoverdata.mac = tmpAddress;
                                newdiscoverdata.product_type = results[0];
                                newdiscoverdata.version = AlbevoDiscoverVersion.VERSION_1;
                                newdiscoverdata.signalisation_available = AlbevoDiscoverSignalisationAvailable.NOT_AVAILABLE;
                                retVal = newdiscoverdata;

                                // Six or more fields mark a version 2 reply, and fields past the
                                // sixth are ignored; with four or five fields the record stays
                                // VERSION_1 and fields 3 and 4 are not read.
                                if (length > 5)
                                {
                                    newdiscoverdata.version = AlbevoDiscoverVersion.VERSION_2;
                                    newdiscoverdata.user_id = results[3];

                                    Uri tmpurl;
                                    try
                                    {
                                        // A relative or malformed string makes the Uri constructor
                                        // throw, which is caught so the record is still kept.
                                        tmpurl = new Uri(results[4]);
                                    }
                                    catch
                                    {
                                        tmpurl = null;
                                    }
                                    newdiscoverdata.url_ihm = tmpurl;

                                    if (results[5].Equals(BOUYERDISCOVERY_SIG_REQ_AV))
                                    {
                                        newdiscoverdata.signalisation_available = AlbevoDiscoverSignalisationAvailable.AVAILABLE;
                                    }
                                }
                            }        
                        }
                    }
                }
            }

            return retVal;
        }
    }

    public class AlbevoDiscover : IDisposable
    {
        /// <summary>
        /// Used whenever findCmdTimeoutMs is -1, which is what Find() produces.
        /// </summary>
        private const uint ALBEVO_DISCOVER_TIMEOUT_MS_DEFAULT = 2000;

        public delegate void EndFindProcessData(object sender, List<AlbevoDiscoverData> bouyerdiscoverdatas);
        public event EndFindProcessData OnEndFindProcess;

        /// <summary>
        /// The group is joined on each usable interface and is also the destination for requests
        /// and signalling; replies come back to the same port.
        /// </summary>
        const string BOUYERDISCOVERY_MULTICAST_ADD = "224.82.51.51";
        const ushort BOUYERDISCOVERY_PORT = 5151;
        const ushort RECEIVE_BUFFER_SIZE = 4096;
        const string BOUYERDISCOVERY_MAGIC_STRING = "FIND ALBEVO PRODUCTS";
        const string BOUYERDISCOVERY_SIGNAL_REQ = "SIGNAL REQ ALBEVO PRODUCTS";

        /// <summary>
        /// Used both to encode outgoing requests and to decode received replies.
        /// </summary>
        private static readonly Encoding ALBEVO_DISCOVER_ENCODING = Encoding.UTF8;

        /// <summary>
        /// Signalled once by the socket thread after state is set, releasing the blocked
        /// constructor.
        /// </summary>
        AutoResetEvent startSem = new AutoResetEvent(false);
        BOUYERDISCOVER_STATE state = BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_NOT_READY;

        public BOUYERDISCOVER_STATE State
        {
            get
            {
                return state;
            }
        }

        Thread socketThread = null;
        Thread findCmd = null;
        Socket udpSocket = null;

        IPEndPoint multicast = null;

        AutoResetEvent startFindCmd = new AutoResetEvent(false);
        /// <summary>
        /// True while the search thread runs a search; the receive loop stores datagrams only while
        /// it is true, and Find refuses to start another while it is true.
        /// </summary>
        bool findCmdRunning = false;
        /// <summary>
        /// Set only by the socket thread after its receive loop ends; the search thread exits on
        /// its next wake.
        /// </summary>
        bool findCmdStopRequested = false;
        /// <summary>
        /// The value -1 selects the default timeout.
        /// </summary>
        int findCmdTimeoutMs = -1;

        /// <summary>
        /// Null except during a search: the search thread creates it, the receive thread adds to
        /// it, and the search thread drains it and sets it back to null, all under
        /// mutexCollect_request. Being a set, a reply that arrives identically by broadcast and by
        /// multicast is kept once.
        /// </summary>
        HashSet<string> collect_request = null;
        object mutexCollect_request = new object();

        /// <summary>
        /// Blocks until the socket thread has bound and joined the groups, so State is final when
        /// the constructor returns.
        /// </summary>
        public AlbevoDiscover()
        {
            socketThread = new Thread(socketThreadFunction);
            socketThread.Start();
            startSem.WaitOne();
        }

        /// <summary>
        /// Picks interfaces that are up, multicast-capable and have IPv4 properties, and returns
        /// their IPv4 interface indices; it also prints each one's multicast memberships to the
        /// console.
        /// </summary>
        private static HashSet<int> Windows_GetAllIfacesIndex()
        {
            HashSet<int> retval = new HashSet<int>();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                IPv4InterfaceProperties ip4properties = networkInterface.GetIPProperties().GetIPv4Properties();

                bool available = networkInterface.OperationalStatus == OperationalStatus.Up &&
                                  networkInterface.SupportsMulticast &&
                                  ip4properties != null;

                if (available)
                {
                    retval.Add(ip4properties.Index);

                    foreach (MulticastIPAddressInformation ip in networkInterface.GetIPProperties().MulticastAddresses)
                    {
                        Console.WriteLine("[{0}] : {1}", ip4properties.Index, ip);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// For each IPv4 unicast address with a mask, computes its subnet broadcast address on port
        /// 5151; the set removes duplicates when two addresses share a subnet.
        /// </summary>
        private static HashSet<IPEndPoint> Windows_GetAllBroadcastIPEndPoint()
        {
            HashSet<IPEndPoint> retval = new HashSet<IPEndPoint>();

            List<NetworkInterface> iface = new List<NetworkInterface>(NetworkInterface.GetAllNetworkInterfaces());

            if (iface != null)
            {
                List<NetworkInterface> ifacelist = iface.FindAll(item => (item.GetIPProperties().GetIPv4Properties() != null) && (item.GetIPProperties().UnicastAddresses != null));
                foreach (NetworkInterface networkInterface in ifacelist)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if ((unicastIPAddressInformation.Address != null) && (unicastIPAddressInformation.IPv4Mask != null) && (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork))
                        {
                            int ipAddress = BitConverter.ToInt32(unicastIPAddressInformation.Address.GetAddressBytes(), 0);
                            int ipMaskV4 = BitConverter.ToInt32(unicastIPAddressInformation.IPv4Mask.GetAddressBytes(), 0);
                            int broadCastIpAddress = ipAddress | ~ipMaskV4;

                            IPAddress broadcastadd = new IPAddress(BitConverter.GetBytes(broadCastIpAddress));
                            retval.Add(new IPEndPoint(broadcastadd, BOUYERDISCOVERY_PORT));
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Sends the same datagram once per usable interface by re-pointing the socket's outgoing
        /// multicast interface before each SendTo; a failure on one interface is printed and the
        /// others are still sent.
        /// </summary>
        private void SendToMulticast(byte[] datas)
        {
            foreach (int interfaceIndex in Windows_GetAllIfacesIndex())
            {
                try
                {
                    // The index is passed in network byte order, the form Windows takes for an
                    // interface index instead of an address in this option.
                    udpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(interfaceIndex));
                    udpSocket.SendTo(datas, multicast);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the search thread: each wake of startFindCmd performs one search unless a stop
        /// was requested, and the loop ends once findCmdStopRequested is true.
        /// </summary>
        private void findCmdFunction()
        {
            if (startFindCmd == null)
            {
                startFindCmd = new AutoResetEvent(false);
            }

            do
            {
                startFindCmd.WaitOne();
                if (findCmdStopRequested == false)
                {
                    findCmdRunning = true;
                    // Without the socket and group endpoint, the wake is consumed without sending
                    // or raising the event.
                    if ((udpSocket != null) && (multicast != null) && (collect_request == null))
                    {
                        // Created under the lock and before sending, so the receive loop sees
                        // either null or the new set and replies that arrive at once are kept.
                        lock (mutexCollect_request)
                        {
                            collect_request = new HashSet<string>();
                        }

                        HashSet<IPEndPoint> allbroadcast = Windows_GetAllBroadcastIPEndPoint();

                        foreach (IPEndPoint broadcastEp in allbroadcast)
                        {
                            try
                            {
                                // An error for one broadcast address is printed and the remaining
                                // addresses are still tried.
                                udpSocket.SendTo(ALBEVO_DISCOVER_ENCODING.GetBytes(BOUYERDISCOVERY_MAGIC_STRING), broadcastEp);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                            }
                        }

                        SendToMulticast(ALBEVO_DISCOVER_ENCODING.GetBytes(BOUYERDISCOVERY_MAGIC_STRING));

                        TimeSpan timeout = TimeSpan.FromMilliseconds(ALBEVO_DISCOVER_TIMEOUT_MS_DEFAULT);

                        // For example, Find() passes -1 ms, stored as -1, so the 2000 ms default
                        // applies; Find(500) waits 500 ms, and Find(TimeSpan.Zero) reads the
                        // results at once.
                        if (findCmdTimeoutMs != -1)
                        {
                            timeout = TimeSpan.FromMilliseconds(findCmdTimeoutMs);
                        }

                        // Replies are gathered by the receive loop only during this sleep;
                        // anything arriving after the set is nulled is dropped.
                        Thread.Sleep(timeout);

                        List<AlbevoDiscoverData> retAlbevoDiscoverData = new List<AlbevoDiscoverData>();
                        lock (mutexCollect_request)
                        {
                            // Strings that Parse rejects, such as the request text itself if it is
                            // received, are discarded, so the list holds only well-formed replies.
                            foreach (string data in collect_request)
                            {
                                AlbevoDiscoverData currentAlbevoDiscoverData = AlbevoDiscoverData.Parse(data);
                                if (currentAlbevoDiscoverData != null)
                                {
                                    retAlbevoDiscoverData.Add(currentAlbevoDiscoverData);
                                }
                            }

                            collect_request.Clear();
                            // Setting the set to null under the lock stops the receive loop from
                            // adding to it and lets the next search create a fresh set.
                            collect_request = null;
                        }

                        // The handler runs on the search thread, not the caller's thread; a
                        // Windows Forms handler has to marshal to the UI thread itself. It gets a
                        // copy, so a handler may keep the list after this one is cleared.
                        if (OnEndFindProcess != null)
                        {
                            OnEndFindProcess(this, new List<AlbevoDiscoverData>(retAlbevoDiscoverData));
                        }

                        retAlbevoDiscoverData.Clear();
                        retAlbevoDiscoverData = null;
                    }

                    // Cleared even when the preconditions failed, so a later Find is accepted
                    // again.
                    findCmdRunning = false;
                }
            } while (findCmdStopRequested == false);
        }

        /// <summary>
        /// Runs on socketThread for the lifetime of the object and owns the socket's setup and
        /// receive loop.
        /// </summary>
        private void socketThreadFunction()
        {
            udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            if (udpSocket != null)
            {
                // Needed so SendTo to subnet broadcast addresses is allowed.
                udpSocket.EnableBroadcast = true;

                bool bindOK = true;
                try
                {
                    // Binds to all addresses on the fixed port; if another socket already holds
                    // the port, this throws and state stays NOT_READY.
                    udpSocket.Bind(new IPEndPoint(IPAddress.Any, BOUYERDISCOVERY_PORT));
                }
                catch
                {
                    bindOK = false;
                }

                // Joins the group on each usable interface whatever the bind result; a join that
                // fails is printed and skipped.
                foreach (int interfaceIndex in Windows_GetAllIfacesIndex())
                {
                    NetworkInterface networkInterface = new List<NetworkInterface>(NetworkInterface.GetAllNetworkInterfaces()).Find(item => (item.GetIPProperties().GetIPv4Properties() != null) && (item.GetIPProperties().GetIPv4Properties().Index == interfaceIndex));
                    Console.WriteLine("networkInterface.Name [{0}] : {1}", interfaceIndex, networkInterface.Name);
                    MulticastOption mcastOption = new MulticastOption(IPAddress.Parse(BOUYERDISCOVERY_MULTICAST_ADD), interfaceIndex);
                    try
                    {
                        udpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }

                // State is written before startSem.Set, so the constructor reads the final value.
                state = bindOK ? BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_READY : BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_NOT_READY;
                startSem.Set();

                if (bindOK)
                {
                    byte[] bufferReceive = new byte[RECEIVE_BUFFER_SIZE];
                    int length = -1;

                    // multicast and findCmd are assigned only after the constructor has been
                    // released, so for a short time after construction Find and SendSignalisation
                    // may see them unset and do nothing.
                    multicast = new IPEndPoint(IPAddress.Parse(BOUYERDISCOVERY_MULTICAST_ADD), BOUYERDISCOVERY_PORT);

                    bool stop_request = false;

                    findCmd = new Thread(findCmdFunction);
                    findCmd.Start();

                    do
                    {
                        try
                        {
                            // Blocks until a datagram arrives; any exception, including the one
                            // caused by Dispose closing the socket, ends the loop.
                            length = udpSocket.Receive(bufferReceive);
                        }
                        catch
                        {
                            stop_request = true;
                        }

                        // Datagrams outside a search, and empty ones, are discarded; stop_request
                        // is checked because length keeps its previous value after a throw.
                        if ((stop_request == false) && (length > 0) && (findCmdRunning == true))
                        {
                            lock (mutexCollect_request)
                            {
                                if (collect_request != null)
                                {
                                    collect_request.Add(ALBEVO_DISCOVER_ENCODING.GetString(bufferReceive, 0, length));
                                }
                            }
                        }
                    } while (stop_request == false);

                    // The flag is set before the wake, so the search thread wakes, sees it, skips
                    // the body and exits; Join first waits for any search in progress to finish
                    // its sleep.
                    findCmdStopRequested = true;
                    startFindCmd.Set();
                    findCmd.Join();
                    findCmd = null;
                }
                else
                {
                    // After a failed bind no search thread is started, so Find never has an effect
                    // for this instance.
                    udpSocket.Close();
                }

                udpSocket = null;
            }
        }

        /// <summary>
        /// Converts to a TimeSpan, which Find(TimeSpan) turns back into whole milliseconds; -1
        /// means the default timeout.
        /// </summary>
        public void Find(int timeout_ms)
        {
            Find(TimeSpan.FromMilliseconds(timeout_ms));
        }

        public void Find()
        {
            Find(-1);
        }

        public void Find(TimeSpan timeout)
        {
            // A request made while a search is running, or before the socket thread has started
            // the search thread, is silently ignored rather than queued.
            if ((findCmd != null) && (startFindCmd != null) && (findCmdRunning == false))
            {
                // The cast truncates fractional milliseconds, for example 1.7 ms becomes 1.
                findCmdTimeoutMs = (int)timeout.TotalMilliseconds;

                // Only wakes the search thread; results arrive later through OnEndFindProcess, not
                // as a return value.
                startFindCmd.Set();
            }
        }

        /// <summary>
        /// Accepts colon- or hyphen-separated text, with both stripped before parsing; an
        /// unparsable string is passed on as null, and nothing is sent.
        /// </summary>
        public void SendSignalisation(string macAddress)
        {
            if (macAddress != null)
            {
                PhysicalAddress physicaladdress;
                try
                {
                    physicaladdress = PhysicalAddress.Parse(macAddress.Replace(":", "").Replace("-", ""));
                }
                catch
                {
                    physicaladdress = null;
                }

                SendSignalisation(physicaladdress);
            }
        }

        public void SendSignalisation(PhysicalAddress physicaladdress)
        {
            if ((physicaladdress != null) && (udpSocket != null) && (multicast != null))
            {
                // For example "SIGNAL REQ ALBEVO PRODUCTS|00:11:22:33:44:55", sent to the
                // multicast group on each usable interface but not to broadcast addresses.
                string line = string.Format("{0}|{1}", BOUYERDISCOVERY_SIGNAL_REQ, PhysicalAddressUtil.Format(physicaladdress));
                SendToMulticast(ALBEVO_DISCOVER_ENCODING.GetBytes(line));
            }
        }

        /// <summary>
        /// Only records whose reply reported signalling as available are signalled, which only
        /// version 2 replies can do.
        /// </summary>
        public void SendSignalisation(AlbevoDiscoverData bouyerdiscoverdata)
        {
            if ((bouyerdiscoverdata != null) && (bouyerdiscoverdata.signalisation_available == AlbevoDiscoverSignalisationAvailable.AVAILABLE))
            {
                SendSignalisation(bouyerdiscoverdata.mac);
            }
        }

        /// <summary>
        /// Concatenates each record's ToString followed by a dashed line; a null or empty list
        /// gives an empty string.
        /// </summary>
        public static string GenerateDisplay(List<AlbevoDiscoverData> bouyerdiscoverdatas)
        {
            string retVal = "";
            if (bouyerdiscoverdatas != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (AlbevoDiscoverData bouyerdiscoverdata in bouyerdiscoverdatas)
                {
                    builder.Append(bouyerdiscoverdata);
                    builder.Append("----------------------------------------------\n");
                }
                retVal = builder.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Writes out.csv in the current working directory, with ';' between columns and the
        /// platform line break.
        /// </summary>
        public static void SaveToFile(List<AlbevoDiscoverData> bouyerdiscoverdatas)
        {
            SaveToFile(bouyerdiscoverdatas, "out.csv");
        }

        public static void SaveToFile(List<AlbevoDiscoverData> bouyerdiscoverdatas, string fileName)
        {
            SaveToFile(bouyerdiscoverdatas, fileName, ";", System.Environment.NewLine);
        }

        /// <summary>
        /// Writes a header row, then one row per record, overwriting any existing file in
        /// ISO-8859-1, so characters outside that set are not kept as they are. Nothing is written
        /// if the name or a separator is null; a null list writes only the header.
        /// </summary>
        public static void SaveToFile(List<AlbevoDiscoverData> bouyerdiscoverdatas, string fileName, string rowSeparator, string lineSeparator)
        {
            if ((fileName != null) && (rowSeparator != null) && (lineSeparator != null))
            {
                System.IO.StreamWriter file = new System.IO.StreamWriter(fileName, false, Encoding.GetEncoding("ISO-8859-1"));
                if (file != null)
                {
                    // Same index shift as PhysicalAddressUtil.Format: {0} is the column separator
                    // and {8} ends the row, giving "[product_type];[ipaddress];…;[signal
                    // available]" plus the line break.
                    string line = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{8}", rowSeparator, "[product_type]", "[ipaddress]", "[mac]", "[discover version]", "[user_id]", "[url_ihm]", "[signal available]", lineSeparator);
                    file.Write(line);

                    if (bouyerdiscoverdatas != null)
                    {
                        foreach (AlbevoDiscoverData bouyerdiscoverdata in bouyerdiscoverdatas)
                        {
                            // Null fields become empty cells; values are not quoted, so a
                            // separator inside a value shifts the columns.
                            line = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{8}", rowSeparator, (bouyerdiscoverdata.product_type == null) ? "" : bouyerdiscoverdata.product_type,
                                                                        (bouyerdiscoverdata.ipaddress == null) ? "" : bouyerdiscoverdata.ipaddress.ToString(),
                                                                        (bouyerdiscoverdata.mac == null) ? "" : PhysicalAddressUtil.Format(bouyerdiscoverdata.mac),
                                                                        bouyerdiscoverdata.version,
                                                                        (bouyerdiscoverdata.user_id == null) ? "" : bouyerdiscoverdata.user_id,
                                                                        (bouyerdiscoverdata.url_ihm == null) ? "" : bouyerdiscoverdata.url_ihm.ToString(),
                                                                        bouyerdiscoverdata.signalisation_available, lineSeparator);
                            file.Write(line);
                        }
                    }

                    file.Flush();
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Closing the socket makes the blocked Receive throw, which lets the socket thread stop
        /// the search thread and end. Join waits for both, so Dispose can block for up to the
        /// current search timeout, and a second call does nothing because socketThread is null.
        /// </summary>
        public void Dispose()
        {
            if (socketThread != null)
            {
                if (udpSocket != null)
                {
                    udpSocket.Close();
                }

                socketThread.Join();
                socketThread = null;
            }
        }
    }
}
