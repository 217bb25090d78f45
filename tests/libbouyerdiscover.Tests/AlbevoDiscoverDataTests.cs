/*
 * Tests of reply parsing and of the formatting helpers that use no network. Parse is fed
 * pipe-separated reply strings, and its results are passed to PhysicalAddressUtil.Format,
 * AlbevoDiscover.GenerateDisplay and AlbevoDiscover.SaveToFile to check the exact text they
 * produce.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using libbouyerdiscover.net;
using Xunit;

namespace libbouyerdiscover.Tests
{
    public class AlbevoDiscoverDataTests
    {
        [Fact]
        public void ParseThreeFieldsGivesVersion1WithoutSignalisation()
        {
            // A three-field reply (type, ip, mac) is the version 1 form: it has no user id and no
            // URL, and signalisation is reported as not available.
            AlbevoDiscoverData data = AlbevoDiscoverData.Parse("PUMP|192.0.2.10|00:1A:2B:3C:4D:5E");

            Assert.Equal("PUMP", data.product_type);
            Assert.Equal("192.0.2.10", data.ipaddress.ToString());
            Assert.Equal("00:1A:2B:3C:4D:5E", PhysicalAddressUtil.Format(data.mac));
            Assert.Equal(AlbevoDiscoverVersion.VERSION_1, data.version);
            Assert.Equal(AlbevoDiscoverSignalisationAvailable.NOT_AVAILABLE, data.signalisation_available);
            Assert.Null(data.user_id);
            Assert.Null(data.url_ihm);
        }

        /// <summary>
        /// The sixth field is compared case-sensitively: only the exact upper-case available flag
        /// gives AVAILABLE, and any other text, the lower-case spelling included, gives
        /// NOT_AVAILABLE.
        /// </summary>
        [Theory]
        [InlineData("SIGNAL REQ AVAIBLE", AlbevoDiscoverSignalisationAvailable.AVAILABLE)]
        [InlineData("SIGNAL REQ UNAVAIBLE", AlbevoDiscoverSignalisationAvailable.NOT_AVAILABLE)]
        [InlineData("signal req avaible", AlbevoDiscoverSignalisationAvailable.NOT_AVAILABLE)]
        public void ParseSixFieldsGivesVersion2(string flag, AlbevoDiscoverSignalisationAvailable expected)
        {
            // The mac here is written with dashes, while the version 1 test uses colons and the
            // bad-URL test uses no separator; all three forms parse.
            AlbevoDiscoverData data = AlbevoDiscoverData.Parse("PUMP|192.0.2.10|00-1A-2B-3C-4D-5E|hall|http://192.0.2.10/|" + flag);

            Assert.Equal(AlbevoDiscoverVersion.VERSION_2, data.version);
            Assert.Equal("hall", data.user_id);
            Assert.Equal(new Uri("http://192.0.2.10/"), data.url_ihm);
            Assert.Equal(expected, data.signalisation_available);
        }

        [Fact]
        public void ParseKeepsDeviceWithBadUrl()
        {
            // An unparsable URL field leaves url_ihm null but does not reject the reply, and the
            // other fields are still read.
            AlbevoDiscoverData data = AlbevoDiscoverData.Parse("PUMP|192.0.2.10|001A2B3C4D5E|hall|not a url|SIGNAL REQ AVAIBLE");

            Assert.NotNull(data);
            Assert.Null(data.url_ihm);
            Assert.Equal(AlbevoDiscoverSignalisationAvailable.AVAILABLE, data.signalisation_available);
        }

        /// <summary>
        /// A bad ip, a bad mac, fewer than three fields or a null reply all make Parse return null
        /// rather than throw.
        /// </summary>
        [Theory]
        [InlineData("PUMP|not an ip|00:1A:2B:3C:4D:5E")]
        [InlineData("PUMP|192.0.2.10|not a mac")]
        [InlineData("PUMP|192.0.2.10")]
        [InlineData(null)]
        public void ParseRejectsBadReplies(string reply)
        {
            Assert.Null(AlbevoDiscoverData.Parse(reply));
        }

        [Fact]
        public void FormatPrintsSixBytesWithSeparator()
        {
            PhysicalAddress mac = PhysicalAddress.Parse("001A2B3C4D5E");

            Assert.Equal("00:1A:2B:3C:4D:5E", PhysicalAddressUtil.Format(mac));
            Assert.Equal("00-1A-2B-3C-4D-5E", PhysicalAddressUtil.Format(mac, "-"));
            // A five-byte address formats as an empty string, so Format prints only six-byte
            // addresses.
            Assert.Equal("", PhysicalAddressUtil.Format(PhysicalAddress.Parse("001A2B3C4D")));
        }

        [Fact]
        public void GenerateDisplayFollowsEachDeviceWithSeparatorLine()
        {
            AlbevoDiscoverData first = AlbevoDiscoverData.Parse("PUMP|192.0.2.10|00:1A:2B:3C:4D:5E");
            AlbevoDiscoverData second = AlbevoDiscoverData.Parse("VALVE|192.0.2.11|00:1A:2B:3C:4D:5F|hall|http://192.0.2.11/|SIGNAL REQ AVAIBLE");
            string separator = "----------------------------------------------\n";

            string display = AlbevoDiscover.GenerateDisplay(new List<AlbevoDiscoverData> { first, second });

            // Every device's ToString is followed by one separator line, the last one included; a
            // null list gives an empty string.
            Assert.Equal(first.ToString() + separator + second.ToString() + separator, display);
            Assert.Contains("[product_type]     : VALVE\n", display);
            Assert.Contains("[url_ihm]          : http://192.0.2.11/\n", display);
            Assert.Equal("", AlbevoDiscover.GenerateDisplay(null));
        }

        [Fact]
        public void SaveToFileWritesHeaderAndOneLinePerDeviceInLatin1()
        {
            string fileName = Path.GetTempFileName();
            try
            {
                List<AlbevoDiscoverData> devices = new List<AlbevoDiscoverData>
                {
                    AlbevoDiscoverData.Parse("PUMP|192.0.2.10|00:1A:2B:3C:4D:5E"),
                    AlbevoDiscoverData.Parse("VALVE|192.0.2.11|00:1A:2B:3C:4D:5F|é|http://192.0.2.11/|SIGNAL REQ AVAIBLE"),
                };

                // The third and fourth arguments become the field separator and the line ending,
                // as the expected text shows.
                AlbevoDiscover.SaveToFile(devices, fileName, ",", "\n");

                byte[] bytes = File.ReadAllBytes(fileName);
                // In ISO-8859-1 é is the single byte 0xE9, while UTF-8 would write two bytes, so
                // finding that byte shows the encoding. Version 1 devices write empty user id and
                // URL fields.
                Assert.Contains((byte)0xE9, bytes);
                Assert.Equal(
                    "[product_type],[ipaddress],[mac],[discover version],[user_id],[url_ihm],[signal available]\n" +
                    "PUMP,192.0.2.10,00:1A:2B:3C:4D:5E,VERSION_1,,,NOT_AVAILABLE\n" +
                    "VALVE,192.0.2.11,00:1A:2B:3C:4D:5F,VERSION_2,é,http://192.0.2.11/,AVAILABLE\n",
                    System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(bytes));
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
