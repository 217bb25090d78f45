// Stand-in for Albevo devices, for the tests and tries on the test LAN (stubs/test-lan.sh); it is
// not a device. It plays the devices given on its command line on UDP port 5151: each
// "FIND ALBEVO PRODUCTS" gets one reply per device, and a "SIGNAL REQ ALBEVO PRODUCTS|<mac>" that
// names one of them prints a line in place of the device's blinking.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AlbevoDeviceStandIn
{
    class Program
    {
        const string BOUYERDISCOVERY_MULTICAST_ADD = "224.82.51.51";
        const ushort BOUYERDISCOVERY_PORT = 5151;
        const string BOUYERDISCOVERY_MAGIC_STRING = "FIND ALBEVO PRODUCTS";
        const string BOUYERDISCOVERY_SIGNAL_REQ = "SIGNAL REQ ALBEVO PRODUCTS|";

        static string NormaliseMac(string mac)
        {
            return mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
        }

        /// <summary>
        /// Each argument is one device: type|ip|mac|user id|url|yes, or no as last field for a
        /// device that does not accept signalling.
        /// </summary>
        static int Main(string[] args)
        {
            List<string[]> devices = new List<string[]>();
            foreach (string arg in args)
            {
                string[] fields = arg.Split('|');
                if (fields.Length != 6)
                {
                    Console.Error.WriteLine("usage: AlbevoDeviceStandIn.exe 'type|ip|mac|user id|url|yes or no'...");
                    return 2;
                }
                devices.Add(fields);
            }

            Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udpSocket.Bind(new IPEndPoint(IPAddress.Any, BOUYERDISCOVERY_PORT));
            udpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(BOUYERDISCOVERY_MULTICAST_ADD)));
            Console.WriteLine("listening on UDP port {0} for {1} device(s)", BOUYERDISCOVERY_PORT, devices.Count);

            byte[] bufferReceive = new byte[4096];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int length = udpSocket.ReceiveFrom(bufferReceive, ref sender);
                string request = Encoding.UTF8.GetString(bufferReceive, 0, length);

                if (request == BOUYERDISCOVERY_MAGIC_STRING)
                {
                    foreach (string[] device in devices)
                    {
                        string reply = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", device[0], device[1], device[2], device[3], device[4],
                                                     (device[5] == "yes") ? "SIGNAL REQ AVAIBLE" : "SIGNAL REQ UNAVAIBLE");
                        udpSocket.SendTo(Encoding.UTF8.GetBytes(reply), sender);
                    }
                }
                else if (request.StartsWith(BOUYERDISCOVERY_SIGNAL_REQ))
                {
                    string mac = NormaliseMac(request.Substring(BOUYERDISCOVERY_SIGNAL_REQ.Length));
                    foreach (string[] device in devices.FindAll(item => NormaliseMac(item[2]) == mac))
                    {
                        Console.WriteLine("device {0} ({1}) signals", device[2], device[0]);
                    }
                }
            }
        }
    }
}
