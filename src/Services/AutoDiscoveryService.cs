/*
 * Finds devices on the local network by broadcasting a fixed UDP discovery datagram from every
 * IPv4 address of this host and collecting the senders of matching replies into an observable
 * list. BroadCastDiscovery clears the list, then starts one send-and-listen task per local address
 * and completes when all of them have finished. Each task owns its socket and runs a blocking
 * receive loop beside the send. After two seconds it closes the socket, which ends the loop. All
 * listeners share the list.
 */
using ControlSoftware.Core.MVVM;
using ControlSoftware.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ControlSoftware.WPF.Services
{
    public class AutoDiscoveryService : MvxModel, IAutoDiscoveryService
    {
        /// <summary>
        /// Setting a new collection raises the change notice; discovery fills whichever collection
        /// the backing field holds at that moment.
        /// </summary>
        public ObservableCollection<DeviceInfo> DetectedDevices
        {
            get
            {
                return _detectedDevices;
            }

            set
            {
                _detectedDevices = value;
                RaisePropertyChanged(() => DetectedDevices);
            }
        }

        #region "Structures"
        private byte[] DiscoveryMessage = { 0x00, 0x00, 0x00, 0xF8 };
        int GroupPort = 30718;
        private ObservableCollection<DeviceInfo> _detectedDevices = new ObservableCollection<DeviceInfo>();
        #endregion "Structures"

        #region "Functions"
        public Task BroadCastDiscovery()
        {
            ForceNetworkAccess();
            // Clearing first keeps only the replies from this round in the list.
            _detectedDevices.Clear();
            var ips = Dns.GetHostAddresses(Dns.GetHostName());
            List<Task> tasks = new List<Task>();
            // Only IPv4 addresses get a task; with none, WhenAll of the empty list completes at
            // once.
            foreach (var localIp in ips.Where(i => i.AddressFamily == AddressFamily.InterNetwork))
            {
                tasks.Add(BroadcastTo(localIp));
            }
            return Task.WhenAll(tasks);
        }

        Task BroadcastTo(IPAddress localIp)
        {
            return Task.Run(async () =>
            {
                using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 255);
                    client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.EnableBroadcast = true;


                    // Port 0 lets the system pick a free port, and binding to the local address
                    // sends the broadcast out through it; replies come back to this same socket.
                    client.Bind(new IPEndPoint(localIp, 0));
                    IPEndPoint ipep = new IPEndPoint(IPAddress.Broadcast, GroupPort);

                    var listeningTask = ListenForResponses(client);
                    client.SendTo(DiscoveryMessage, ipep);

                    // After at most two seconds the using block disposes the socket, which makes
                    // the pending ReceiveFrom throw and the catch end the listener.
                    await Task.WhenAny(new[] { listeningTask, Task.Delay(2000) });
                }
            });
        }
        Task ListenForResponses(Socket client)
        {
            return Task.Run(() =>
            {
                byte[] messageReceived = new byte[124];
                EndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, 0);

                try
                {
                    while (true)
                    {

                        // Blocks until a datagram arrives and writes the sender's address into
                        // receiveEndPoint.
                        int bytes = client.ReceiveFrom(messageReceived, ref receiveEndPoint);
                        // Only the bytes received are converted, so a short reply is not
                        // completed by bytes left over from an earlier packet.
                        string s = ConvertBytesToHex(messageReceived, bytes);

                        //00 00 00 F9
                        if (s.StartsWith("000000F9"))
                        {
                            // Only the reply's source address, without its port, becomes the
                            // device host.
                            var ip = (receiveEndPoint as IPEndPoint).Address.ToString();
                            Debug.WriteLine(receiveEndPoint.ToString());
                            var deviceInfo = new DeviceInfo();
                            deviceInfo.Host = ip;

                            // Devices replying from several interfaces, or twice, are added more
                            // than once. The listeners of several interfaces add at once, so each
                            // add holds the collection's lock.
                            lock (_detectedDevices)
                            {
                                _detectedDevices.Add(deviceInfo);
                            }
                        }
                    }
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Opens and at once closes a TCP listener on all addresses at the discovery port number;
        /// any exception is swallowed so discovery goes on.
        /// </summary>
        void ForceNetworkAccess()
        {
            try
            {
                TcpListener tcpListener = new TcpListener(IPAddress.Any, GroupPort);
                tcpListener.Start();
                tcpListener.Stop();
            }
            catch { }
        }

        /// <summary>
        /// Writes each of the first count bytes as two uppercase hex digits, so
        /// {0x00,0x00,0x00,0xF9} with count 4 gives "000000F9" and matches the reply check; count 0
        /// gives an empty string.
        /// </summary>
        static string ConvertBytesToHex(byte[] data, int count)
        {
            var hex = new StringBuilder(count * 2);
            for (var i = 0; i < count; i++)
            {
                hex.AppendFormat("{0:X2}", data[i]);
            }

            return hex.ToString();
        }
        #endregion "Functions"
    }
}
