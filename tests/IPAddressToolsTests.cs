/*
 * Checks the IPv4 arithmetic of IPAddressTools: conversion to and from an unsigned integer, adding
 * an offset that carries into the next octet, and rejecting IPv6 input with ArgumentException.
 */
using System;
using System.Net;
using Xunit;

namespace IIoTEnablement.Tests
{
    public class IPAddressToolsTests
    {
        [Fact]
        public void ConvertsToUInt32AndBackAndIncrementsByTheOffset()
        {
            var tools = new IPAddressTools();

            // 192·2^24 + 168·2^16 + 1·2^8 + 10 = 3221225472 + 11010048 + 256 + 10 = 3232235786, so
            // the first octet is the most significant.
            Assert.Equal(3232235786u, tools.ConvertIPv4AddressToUInt32(IPAddress.Parse("192.168.1.10")));
            Assert.Equal(IPAddress.Parse("192.168.1.10"), tools.ConvertUInt32ToIPv4Address(3232235786u));
            // 250 + 10 = 260 overflows the last octet: 256 carries into the third octet, leaving
            // 192.168.2.4.
            Assert.Equal(IPAddress.Parse("192.168.2.4"), tools.IncrementIPAddress(IPAddress.Parse("192.168.1.250"), 10));
        }

        [Fact]
        public void RefusesIPv6Addresses()
        {
            var tools = new IPAddressTools();

            Assert.Throws<ArgumentException>(() => tools.IncrementIPAddress(IPAddress.IPv6Loopback, 1));
            Assert.Throws<ArgumentException>(() => tools.ConvertIPv4AddressToUInt32(IPAddress.IPv6Loopback));
        }
    }
}
