/*
 * Converts IPv4 addresses to and from their 32-bit integer form and moves an address by a signed
 * offset using that form. ModIPAddress, and IncrementIPAddress which forwards to it, check the
 * address, turn it into a uint, add the offset and turn the sum back into an address. IPv6 or null
 * input is rejected with an exception rather than converted.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace IIoTEnablement
{
    public class IPAddressTools
    {
        public uint ConvertIPv4AddressToUInt32(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address", "The value of address is a null reference.");
            }

            // IPv4 addresses are always four bytes long, so this function does not support IPv6 addresses.
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("The specified address's family is invalid.", "address");
            }

            byte[] octets = address.GetAddressBytes();
            return ((((uint)octets[0]) << 24) + (((uint)octets[1]) << 16) + (((uint)octets[2]) << 8) + octets[3]);
            
        }

        public IPAddress ConvertUInt32ToIPv4Address(uint addressInteger)
        {
            if (addressInteger < 0 || addressInteger > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("addressInteger", "The value of addressInteger must be between 0 and 4294967295.");
            }

            // Unpacks in the same byte order as ConvertIPv4AddressToUInt32, so the two conversions
            // undo each other.
            return new IPAddress(
                new byte[]{
                    (byte)((addressInteger >> 24) & 0xFFu),
                    (byte)((addressInteger >> 16) & 0xFFu),
                    (byte)((addressInteger >> 8) & 0xFFu),
                    (byte)(addressInteger & 0xFFu)
                }
            );
        }

        /// <summary>
        /// Adds offset exactly as ModIPAddress does, so a negative offset moves the address down.
        /// </summary>
        public IPAddress IncrementIPAddress(IPAddress address, int offset)
        {
            return ModIPAddress(address, offset);
        }

        public IPAddress ModIPAddress(IPAddress address, int offset)
        {

            if (address == null)
            {
                throw new ArgumentNullException("address", "The value of address is a null reference.");
            }

            // IPv4 addresses are always four bytes long, so this function does not support IPv6 addresses.
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("The specified address's family is invalid.");
            }

            uint addressInteger = ConvertIPv4AddressToUInt32(address);
            addressInteger += (uint)offset;

            return ConvertUInt32ToIPv4Address(addressInteger);

        }
    }
}
