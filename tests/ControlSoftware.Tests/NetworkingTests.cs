/*
 * Tests the networking classes against a device that the test itself plays over loopback. It
 * covers AutoDiscoveryService's UDP request and reply, and EthernetConnection's connect, write,
 * exact-length read, line read, buffer clearing and disconnect against a TcpListener. It also
 * checks the failures expected on a refused port, a peer that closes, a peer that never sends, and
 * a serial port that does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControlSoftware.Core.Networking;
using ControlSoftware.WPF.Networking;
using ControlSoftware.WPF.Services;
using Xunit;

namespace ControlSoftware.Tests
{
    /// <summary>
    /// The test plays the device, on this machine only.
    /// </summary>
    public class NetworkingTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        private static TcpListener StartDevice()
        {
            // Port 0 lets the system pick a free port, which PortOf reads back after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// The device answers the request; then a short reply from another address follows, which
        /// must not count as a device.
        /// </summary>
        [Fact]
        public async Task DiscoveryFindsTheDeviceThatAnswers()
        {
            // With only loopback present, discovery cannot reach or hear any real device on the
            // machine's networks.
            Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
                "Run the tests with the README's command, in a network namespace that has only loopback.");

            using (var device = new UdpClient(new IPEndPoint(IPAddress.Any, 30718)))
            using (var stranger = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                var answering = Task.Run(async () =>
                {
                    var request = await device.ReceiveAsync();
                    // The request must be exactly these four bytes. The device answers with five,
                    // and the stranger's two-byte datagram follows 100 ms later.
                    Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0xF8 }, request.Buffer);
                    await device.SendAsync(new byte[] { 0x00, 0x00, 0x00, 0xF9, 0x01 }, 5, request.RemoteEndPoint);
                    await Task.Delay(100);
                    await stranger.SendAsync(new byte[] { 0x00, 0x00 }, 2, request.RemoteEndPoint);
                });
                var discovery = new AutoDiscoveryService();

                await discovery.BroadCastDiscovery();
                await answering;

                Assert.Equal(new[] { "127.0.0.1" }, discovery.DetectedDevices.Select(d => d.Host));
            }
        }

        [Fact]
        public async Task EthernetConnectionTalksToTheDevice()
        {
            var listener = StartDevice();
            var connection = new EthernetConnection("127.0.0.1", PortOf(listener));
            // Accepting starts before connecting, and the accepted client is awaited only after
            // ConnectAsync returns.
            var accepting = listener.AcceptTcpClientAsync();

            await connection.ConnectAsync();

            Assert.Equal(ConnectionState.Open, connection.State);
            using (var device = await accepting)
            {
                var stream = device.GetStream();
                // Offset 1 and count 3 send only 1, 2, 3; the 9s on either side stay behind.
                await connection.WriteAsync(new byte[] { 9, 1, 2, 3, 9 }, 1, 3, None);
                var written = new byte[3];
                Assert.Equal(3, await stream.ReadAsync(written, 0, 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, written);

                var buffer = new byte[6];
                // Six bytes arrive in two writes 100 ms apart. ReadAsync is expected to keep
                // reading until all 6 are in, rather than return after the first 2.
                var reading = connection.ReadAsync(buffer, 0, 6, None);
                await stream.WriteAsync(new byte[] { 4, 5 }, 0, 2);
                await Task.Delay(100);
                await stream.WriteAsync(new byte[] { 6, 7, 8, 9 }, 0, 4);
                Assert.Equal(6, await reading);
                Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9 }, buffer);

                var line = Encoding.ASCII.GetBytes("OK\rnext");
                await stream.WriteAsync(line, 0, line.Length);
                // The returned line ends with and keeps the carriage return; next stays unread
                // until ClearBuffers discards it.
                Assert.Equal("OK\r", await connection.ReadLineAsync(None));
                await connection.ClearBuffers();

                await connection.DisconnectAsync();
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
            listener.Stop();
        }

        [Fact]
        public async Task ConnectionsFailOnARefusedPortAClosedOrSilentLinkAndAMissingSerialPort()
        {
            var listener = StartDevice();
            var refused = new EthernetConnection("127.0.0.1", PortOf(listener));
            // The listener is stopped before connecting, so nothing listens on the port and the
            // connect is refused.
            listener.Stop();

            await Assert.ThrowsAnyAsync<Exception>(() => refused.ConnectAsync());
            Assert.Equal(ConnectionState.Closed, refused.State);

            listener = StartDevice();
            var connection = new EthernetConnection("127.0.0.1", PortOf(listener));
            var accepting = listener.AcceptTcpClientAsync();
            await connection.ConnectAsync();
            (await accepting).Close();
            listener.Stop();

            // Both reads must report the closed peer as an InvalidOperationException with the same
            // message.
            var read = await Assert.ThrowsAsync<InvalidOperationException>(() => connection.ReadAsync(new byte[4], 0, 4, None));
            Assert.Equal("End of stream.", read.Message);
            var readLine = await Assert.ThrowsAsync<InvalidOperationException>(() => connection.ReadLineAsync(None));
            Assert.Equal("End of stream.", readLine.Message);

            listener = StartDevice();
            // This listener never accepts and never sends, so the line read gets no data.
            var silent = new EthernetConnection("127.0.0.1", PortOf(listener));
            await silent.ConnectAsync();
            var waiting = silent.ReadLineAsync(None);
            // The read must end by itself within 10 seconds, and then with an IOException.
            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(10000)));
            await Assert.ThrowsAsync<IOException>(() => waiting);
            listener.Stop();

            // A device path that does not exist must make ConnectAsync throw and leave State
            // Closed.
            var serial = new SerialConnection("/dev/no-such-port");
            await Assert.ThrowsAnyAsync<Exception>(() => serial.ConnectAsync());
            Assert.Equal(ConnectionState.Closed, serial.State);
        }
    }
}
