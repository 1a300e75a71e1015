// Stand-in for one Pulsar Ethernet device, for the test LAN of stubs/lan.sh; the real program needs none of stubs/.
// Usage: PulsarDevice.exe MAC NAME FIRMWARE   (MAC as 00-1A-2B-3C-4D-5E)
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Obbelix.Device.PulsarEthernet.Stubs
{
    static class PulsarDevice
    {
        static void Main(string[] args)
        {
            byte[] mac = args[0].Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
            byte[] text = Encoding.GetEncoding(1251).GetBytes(args[1] + "\r" + args[2]);
            byte[] reply = new byte[] { 218, 218, 1 }.Concat(mac).Concat(text).ToArray();

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 9999));
            udp.EnableBroadcast = true;
            while (true)
            {
                IPEndPoint sender = null;
                byte[] probe = udp.Receive(ref sender);
                if (probe.Length >= 2 && probe[0] == 218 && probe[1] == 218)
                    udp.Send(reply, reply.Length, sender);
            }
        }
    }
}
