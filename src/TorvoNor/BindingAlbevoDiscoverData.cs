/*
 * Wraps one discovered device record for display. Four read-only string properties carry
 * DisplayName labels for components that read that attribute. Each property turns a null source
 * field into an empty string, so bound views never receive null. GetTag hands back the wrapped
 * record itself.
 */
using libbouyerdiscover.net;
using System.ComponentModel;
namespace TorvoNor
{
    class BindingAlbevoDiscoverData
    {
        private AlbevoDiscoverData albevoDiscoverData = new AlbevoDiscoverData();

        public BindingAlbevoDiscoverData(AlbevoDiscoverData albevoDiscoverData)
        {
            this.albevoDiscoverData = albevoDiscoverData;
        }

        [DisplayName("Type")]
        public string TYPE
        {
            get
            {
                // A null type yields "" rather than null, and the same pattern repeats in each
                // property below.
                if(albevoDiscoverData.product_type != null)
                {
                    return albevoDiscoverData.product_type;
                }
                return "";
            }
        }

        [DisplayName("Ip Address")]
        public string IP_ADDRESS
        {
            get
            {
                if (albevoDiscoverData.ipaddress != null)
                {
                    // The address is shown through its own ToString text.
                    return albevoDiscoverData.ipaddress.ToString();
                }
                return "";
            }
        }

        [DisplayName("Mac Address")]
        public string MAC_ADDRESS
        {
            get
            {
                if (albevoDiscoverData.mac != null)
                {
                    // The MAC is turned into text by the library's formatter, so only its null
                    // case is handled here.
                    return libbouyerdiscover.net.PhysicalAddressUtil.Format(albevoDiscoverData.mac);
                }
                return "";
            }
        }

        [DisplayName("User ID")]
        public string USER_ID
        {
            get
            {
                if (albevoDiscoverData.user_id != null)
                {
                    return albevoDiscoverData.user_id;
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the wrapped record unchanged, so a caller can go from a displayed row back to
        /// its source data.
        /// </summary>
        public AlbevoDiscoverData GetTag()
        {
            return albevoDiscoverData;
        }
    }
}
