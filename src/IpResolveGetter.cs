/*
 * Resolves server hostnames to IPv4 addresses with a hand-built DNS query sent over UDP to
 * Cfg.DnsServer, then uses the results to drop connections that point at an IP already chosen.
 * SelectIps calls Resolve for each connection. Resolve sends the packet from BuildQuery and checks
 * the reply's source, ID and response bit. ParseResponse then walks the questions and answers with
 * SkipName to collect A records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ZalmeNo;

namespace SolreTec.Common.Internal.Client
{
    public class IpResolveGetter
    {
        public List<ServerAddressData> SelectIps(List<ServerDataConnection> connections)
        {
            List<ServerAddressData> res = new List<ServerAddressData>();
            foreach (var connect in connections)
            {
                var ips = Resolve(connect.AddressTcp, Cfg.DnsServer).Select(s => s.ToString()).ToList();
                // A connection is kept only when none of its IPs was already chosen. When
                // resolution returns nothing the test passes and the hostname itself is used as
                // Ip. Two hostnames resolving to the same address keep only the first.
                if (res.All(d => !ips.Contains(d.Ip)))
                {
                    res.Add(new ServerAddressData()
                    {
                        Address = connect.AddressTcp,
                        Ip = ips.FirstOrDefault() ?? connect.AddressTcp,
                        Port = connect.PortTcp,
                    });
                }
            }

            return res;
        }
        
        IEnumerable<IPAddress> Resolve(string domain, string dnsServer, int port = 53)
        {
            var udp = new UdpClient();
            // Receive waits at most two seconds; a timeout surfaces as a SocketException and
            // yields an empty result.
            udp.Client.ReceiveTimeout = 2000;
            udp.Connect(dnsServer, port);

            byte[] request = BuildQuery(domain);
            udp.Send(request, request.Length);

            var remote = new IPEndPoint(IPAddress.Any, 0);
            byte[] response;
            try
            {
                response = udp.Receive(ref remote);
            }
            catch (SocketException)
            {
                return Enumerable.Empty<IPAddress>();
            }

            var server = udp.Client.RemoteEndPoint as IPEndPoint;
            // Replies from any endpoint other than the connected DNS server are ignored.
            if (server == null || !remote.Address.Equals(server.Address) || remote.Port != server.Port)
                return Enumerable.Empty<IPAddress>();

            // 12 bytes is the DNS header size; the first two bytes must echo the query ID, and bit
            // 0x80 of byte 2 marks the packet as a response.
            if (response == null || response.Length < 12 ||
                response[0] != request[0] || response[1] != request[1] ||
                (response[2] & 0x80) == 0)
                return Enumerable.Empty<IPAddress>();

            return ParseResponse(response);
        }

        byte[] BuildQuery(string domain)
        {
            var idBytes = new byte[2];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(idBytes);
            }
            // A random 16-bit transaction ID, written big-endian so Resolve can match the reply to
            // this query.
            ushort id = (ushort)((idBytes[0] << 8) | idBytes[1]);
            var bytes = new List<byte>();

            // Заголовок: ID, флаги (стандартный запрос), кол-во вопросов = 1
            bytes.AddRange(new byte[] 
            {
                (byte)(id >> 8), (byte)(id & 0xFF), // Transaction ID
                0x01, 0x00, // Flags: standard query
                0x00, 0x01, // Questions: 1
                0x00, 0x00, // Answer RRs
                0x00, 0x00, // Authority RRs
                0x00, 0x00  // Additional RRs
            });

            // Each label is written as a length byte followed by its ASCII text, so a.bc becomes
            // 01 'a' 02 'b' 'c' 00.
            foreach (var part in domain.Split('.'))
            {
                bytes.Add((byte)part.Length);
                bytes.AddRange(Encoding.ASCII.GetBytes(part));
            }
            bytes.Add(0x00); // конец домена

            bytes.AddRange(new byte[] { 0x00, 0x01, 0x00, 0x01 }); // Qtype = A, Class = IN

            return bytes.ToArray();
        }

        IEnumerable<IPAddress> ParseResponse(byte[] response)
        {
            List<IPAddress> ips = new List<IPAddress>();

            if (response == null || response.Length < 12)
                return ips;

            // The counts are big-endian 16-bit fields at header offsets 4 and 6.
            ushort qdcount = (ushort)((response[4] << 8) | response[5]);
            ushort ancount = (ushort)((response[6] << 8) | response[7]);

            int index = 12;

            // Пропускаем вопросы
            for (int i = 0; i < qdcount; i++)
            {
                // Each question is a name followed by 4 bytes of type and class.
                index = SkipName(response, index) + 4;
                if (index > response.Length)
                    return ips;
            }

            for (int i = 0; i < ancount; i++)
            {
                // After the name come 10 fixed bytes: type, class, a 4-byte TTL and the data
                // length at offsets 8 and 9. Records of other types are stepped over by that
                // length.
                int nameRef = SkipName(response, index);
                if (nameRef + 10 > response.Length)
                    break;
                ushort type = (ushort)((response[nameRef] << 8) | response[nameRef + 1]);
                ushort rdlength = (ushort)((response[nameRef + 8] << 8) | response[nameRef + 9]);
                nameRef += 10;
                if (nameRef + rdlength > response.Length)
                    break;

                if (type == 1 && rdlength == 4) // A record
                {
                    byte[] ip = new byte[rdlength];
                    Array.Copy(response, nameRef, ip, 0, rdlength);
                    ips.Add(new IPAddress(ip));
                }

                index = nameRef + rdlength;
            }

            return ips;
        }

        int SkipName(byte[] response, int index)
        {
            while (index < response.Length && response[index] != 0)
            {
                // When the top two bits are set, the byte starts a 2-byte compression pointer that
                // ends the name; otherwise a label is skipped as its length plus one. For 03 w w w
                // 00 at offset 12 the result is 17.
                if ((response[index] & 0xC0) == 0xC0)
                {
                    return index + 2;
                }
                index += response[index] + 1;
            }

            return index + 1;
        }
    }
}
