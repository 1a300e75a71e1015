using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Linq;

namespace Obbelix.Device.PulsarEthernet
{
    /// <summary>Бродкастед-клиент. Рассылает датаграммы по всем активным сетевым картам.</summary>
    public class BroadcastClient
    {
        /// <summary>Адрес и порт для широковещательной отправки.</summary>
        private readonly IPEndPoint destAddress;

        /// <summary>Список UDP-клиентов для разных сетевых карт.</summary>
        public readonly List<UdpClient> Interfaces;

        public BroadcastClient(int port)
        {
            destAddress = new IPEndPoint(IPAddress.Broadcast, port);
            Interfaces = new List<UdpClient>();
            SocketException bindError = null;

            // Создание UdpClient для каждой доступной сетевой карты
            foreach (NetworkInterface nIface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties nProps = nIface.GetIPProperties();

                // Выбираем только карты, поддерживающие мультикаст и имеющие мультикаст-адреса
                if (nIface.OperationalStatus != OperationalStatus.Up ||
                    !nIface.SupportsMulticast || 
                    !nProps.MulticastAddresses.Any())
                    continue;

                // One socket per adapter: after the first IPv4 address that binds, the loop stops.
                foreach (UnicastIPAddressInformation ipInfo in nProps.UnicastAddresses)
                {
                    if (ipInfo.Address.AddressFamily != AddressFamily.InterNetwork) continue;

                    try
                    {
                        // Binding to the adapter's own address makes the broadcast leave through
                        // that adapter; on a bind failure the address is skipped and the next one
                        // is tried.
                        UdpClient client = new UdpClient(new IPEndPoint(ipInfo.Address, port));
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                        // DontRoute keeps the probe on the directly attached network instead of
                        // passing it through a gateway.
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
                        client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
                        Interfaces.Add(client);
                        break;
                    }
                    catch (SocketException se)
                    { bindError = se; }
                }
            }

            // When no adapter could be bound (the port is held by another program), the caller gets the error.
            if (Interfaces.Count == 0 && bindError != null) throw bindError;
        }

        /// <summary>Отправить широковещательный пакет.</summary>
        /// <param name="dgram">Пакет.</param>
        /// <param name="bytes">Размер пакета.</param>
        public void SendBroadcast(byte[] dgram, int bytes)
        {
            foreach(UdpClient client in Interfaces)
                client.Send(dgram, bytes, destAddress);
        }

        /// <summary>Закрытие UDP-клиентов.</summary>
        public void Close()
        {
            foreach (UdpClient client in Interfaces) client.Close();
        }
    }
}
