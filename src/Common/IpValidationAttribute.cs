/*
 * Validates an attribute value as an IP address, optionally restricted to the loopback addresses
 * and this host's own addresses, and publishes those addresses as the list of allowed values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace TorleLix.Common
{
    public class IpValidationAttribute : BaseValidationAttribute
    {
        public string[] DefaultArray;
        public IpValidationAttribute(bool ownIpsOnly = false)
        {
            // The IPv4 and IPv6 loopback addresses; the first also serves as DefaultValue.
            DefaultArray = new string[] { "127.0.0.1", "::1" };
            OwnIpsOnly = ownIpsOnly;
        }

        public bool OwnIpsOnly { get; }

        public override string DefaultValue => DefaultArray[0];
        public override string ValidationName => "IPAddress";
        /// <summary>
        /// Resolves this host's name through DNS on each access, so every check sees the current
        /// addresses.
        /// </summary>
        public static IPAddress[] LocalIPs => Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        public override Dictionary<string, object> ValidationRestrictions
        {
            get
            {
                var localIPsStrings = LocalIPs.Select(ip => ip.ToString());
                return new()
                {
                    [VALUE_LIST] = DefaultArray.Concat(localIPsStrings).ToArray()
                };
            }
        }

        /// <summary>
        /// Any parsable address passes unless OwnIpsOnly is set. In that case the text must exactly
        /// equal a loopback entry or a local address string, so '::0001' parses but fails where
        /// '::1' passes.
        /// </summary>
        public override bool Validate(string value)
        {
            if (!IPAddress.TryParse(value, out _))
            {
                return false;
            }

            if (!OwnIpsOnly)
            {
                return true;
            }

            if (DefaultArray.Contains(value))
            {
                return true;
            }

            foreach (var ip in LocalIPs)
            {
                if (value == ip.ToString())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
