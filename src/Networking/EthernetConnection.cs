/*
 * Carries bytes and text lines to and from a device over TCP, on top of a shared connection base
 * whose Name and State it keeps current. ConnectAsync must succeed before any read, write or
 * buffer clear, because those all use the stream it opens. It races the connect against a 3000 ms
 * delay and moves State from Opening to Open or Closed. Reads run on pool threads and hand their
 * result back through a TaskCompletionSource, so a failure shows up when the returned task is
 * awaited.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControlSoftware.Core.Networking;

namespace ControlSoftware.WPF.Networking
{
    class EthernetConnection : ConnectionBase, IEthernetConnection
    {      
        private string _host;
        private int _port;
        private TcpClient _socket;
        private NetworkStream _stream;
             
        public EthernetConnection(string host = "192.168.1.200", int port = 10001):base()
        {
            Host = host;
            Port = port;
        }

        public string Host
        {
            get { return _host;}
            set
            {
                // Setting Host also sets the base Name, so the connection's name follows its
                // target host. The constructor sets Host through this setter as well.
                _host = Name = value;
                RaisePropertyChanged(() => Host);
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                RaisePropertyChanged(() => Port);
            }
        }

        public override async Task ConnectAsync()
        {
            State = ConnectionState.Opening;
            // An existing client is closed first. DisconnectAsync sets State to Closed, so during
            // a reconnect State goes from Opening to Closed and then to Open or Closed.
            if (_socket != null) await DisconnectAsync();
            _socket = new TcpClient();

            var connectTask = _socket.ConnectAsync(Host, Port);
            // WhenAny completes with whichever task finishes first and does not stop the other
            // one. A slow connect therefore keeps running after the 3000 ms delay wins, which is
            // why the else branch closes the client.
            var completedTask = await Task.WhenAny(connectTask, Task.Delay(3000));
            if (completedTask == connectTask)
            {
                if (connectTask.Status == TaskStatus.Faulted)
                {
                    State = ConnectionState.Closed;
                    // connectTask.Exception is an AggregateException wrapping the socket error, so
                    // callers catch that wrapper rather than the socket exception itself.
                    throw connectTask.Exception;
                }
                _stream = _socket.GetStream();
                // As on the serial link, a silent device makes ReadByte fail after 3000 ms
                // rather than block for ever.
                _stream.ReadTimeout = 3000;
                State = ConnectionState.Open;
            }
            else
            {
                // Closing also ends the pending attempt, so the unconnected client is not leaked.
                _socket.Close();
                State = ConnectionState.Closed;
                throw new TimeoutException("Timed out trying to connect");
            }
        }

        public override Task DisconnectAsync()
        {
            return Task.Run(() =>
            {
                if (_stream != null) _stream.FlushAsync();
                _socket.Close();
                State = ConnectionState.Closed;
            });
        }

        public override Task WriteAsync(byte[] data, int offset, int count, CancellationToken ct)
        {
            return _stream.WriteAsync(data, offset, count, ct);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<int>();

            // Because the result goes through tcs, an exception thrown inside the loop faults the
            // returned task instead of escaping.
            Task.Run(async () =>
            {
                try
                {
                    var bytesRead = 0;
                    // A stream read may return fewer bytes than asked for, so the loop keeps
                    // reading at an advancing offset until exactly count bytes have arrived. For
                    // example, count 10 served as 4 and then 6 bytes fills offset to offset+3,
                    // then offset+4 to offset+9. A zero-byte read means the peer has closed.
                    while (bytesRead != count)
                    {
                        var newBytes = await _stream.ReadAsync(buffer, offset + bytesRead, count - bytesRead, ct);
                        if (newBytes == 0) throw new InvalidOperationException("End of stream.");
                        bytesRead += newBytes;
                    }      
                    tcs.TrySetResult(bytesRead);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                } 
            });

            return tcs.Task;
        }

        public override Task<string> ReadLineAsync(CancellationToken ct, char delimater = '\r')
        {
            var tcs = new TaskCompletionSource<string>();
            var text = new StringBuilder();

            // Request the task is run on a different thread, 
            // so as not to block the response being captured
            Task.Run(() =>
            {
                try
                {
                    var character = -1;
                    // The delimiter is appended before the loop test stops, so a reply of "OK\r"
                    // comes back as "OK\r". Each byte is cast straight to char, so bytes above 127
                    // become Latin-1 characters rather than UTF-8.
                    while (character != delimater)
                    {
                        // Cancellation is checked only between bytes. A ReadByte that is already
                        // waiting returns only on data, end of stream or the 3000 ms timeout.
                        ct.ThrowIfCancellationRequested();

                        // This is a blocking call, ended by the stream's ReadTimeout
                        character = _stream.ReadByte();
                        
                        if (character == -1) throw new InvalidOperationException("End of stream.");
                        text.Append((char)character);
                    }
                    tcs.TrySetResult(text.ToString());
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            });

            return tcs.Task;
        }

        public async override Task ClearBuffers()
        {
            await _stream.FlushAsync();
            // Flush sends nothing back, so bytes already waiting are read and dropped here.
            while (_stream.DataAvailable) _stream.ReadByte();
        }
    }
}
