/*
 * Carries bytes and text lines to and from a device over a serial port, on top of the same
 * connection base as the TCP link. A single SerialPort is created in the constructor and used by
 * every member. PortName and BaudRate write straight through to that port. ConnectAsync fixes 8
 * data bits, no parity, one stop bit and 3000 ms timeouts before opening the port. Reads and
 * writes go through the port's BaseStream, while port errors, pin changes and disposal are only
 * written to debug output.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControlSoftware.Core.Networking;

namespace ControlSoftware.WPF.Networking
{
    public class SerialConnection : ConnectionBase, ISerialConnection
    {
        private readonly SerialPort _serialPort;
       
        public SerialConnection(string portName = "COM1", int baudRate = 57600) :base()
        {
            _serialPort = new SerialPort();
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName
        {
            get { return _serialPort.PortName; }
            set
            {
                // PortName also becomes the base Name. SerialPort rejects a new name while the
                // port is open, so change it only while the connection is closed.
                _serialPort.PortName = Name = value;
                RaisePropertyChanged(() => PortName);
            }
        }

        public int BaudRate
        {
            get { return _serialPort.BaudRate; }
            set
            {
                _serialPort.BaudRate = value;
                RaisePropertyChanged(() => BaudRate);
            }
        }

        public string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }
        
        public override Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                State = ConnectionState.Opening;
                _serialPort.StopBits = StopBits.One;
                _serialPort.DataBits = 8;
                _serialPort.Parity = Parity.None;
                _serialPort.ErrorReceived += _serialPort_ErrorReceived;
                _serialPort.Disposed += _serialPort_Disposed;
                _serialPort.PinChanged += _serialPort_PinChanged;
                // With these timeouts, a blocked read or write throws TimeoutException after 3000
                // ms instead of waiting forever.
                _serialPort.ReadTimeout = 3000;
                _serialPort.WriteTimeout = 3000;
                try
                {
                    _serialPort.Open();
                }
                catch
                {
                    // A busy or missing port throws; the connection is closed again, not left
                    // opening.
                    State = ConnectionState.Closed;
                    throw;
                }

                if (_serialPort.IsOpen)
                {
                    // Both driver buffers are emptied once the port opens, so stale bytes from
                    // before the connect never reach the first read.
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    State = ConnectionState.Open;
                }
                else
                {
                    State = ConnectionState.Closed;
                    throw new TimeoutException("Timed out trying to connect");
                }
            });
        }

        private void _serialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            Debug.WriteLine(String.Format("****** PinChanged  ******** SERIAL PORT: {0}", e.EventType));
        }

        private void _serialPort_Disposed(object sender, EventArgs e)
        {
            Debug.WriteLine("****** Disposed  ******** SERIAL PORT");
        }

        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Debug.WriteLine(String.Format("****** ERROR  ******** SERIAL PORT: {0}", e.EventType));
        }

        public override Task DisconnectAsync()
        {
            return Task.Run(() =>
            {
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
                _serialPort.Dispose();
                State = ConnectionState.Closed;
            });
        }

        public override Task WriteAsync(byte[] data, int offset, int count, CancellationToken ct)
        {
            return _serialPort.BaseStream.WriteAsync(data, offset, count, ct);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<int>();

            Task.Run(async () =>
            {
                try
                {
                    var bytesRead = 0;
                    // This keeps reading until exactly count bytes are in, because BaseStream may
                    // deliver fewer per call. Zero bytes is reported as end of stream.
                    while (bytesRead != count)
                    {
                        var newBytes = await _serialPort.BaseStream.ReadAsync(buffer, offset + bytesRead, count - bytesRead, ct);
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

            Task.Run(() =>
            {
                // The variable starts at -1, which SerialPort treats as an infinite timeout. If
                // reading the current value throws, the finally block leaves the port with no read
                // timeout.
                var oldReadTimeout = -1;
                try
                {
                    oldReadTimeout = _serialPort.ReadTimeout;
                    // Each byte of a line may wait at most 2000 ms. The previous timeout, 3000 ms
                    // after ConnectAsync, is restored in finally whether the line completes, times
                    // out, fails or is cancelled.
                    _serialPort.ReadTimeout = 2000;

                    var character = -1;
                    while (character != delimater)
                    {
                        ct.ThrowIfCancellationRequested();                        
                        // As on the TCP link, the delimiter is kept at the end of the returned
                        // text, and each byte becomes one char without decoding.
                        character = _serialPort.BaseStream.ReadByte();
                        if (character == -1) throw new InvalidOperationException("End of stream.");
                        text.Append((char)character);
                    }
                    tcs.TrySetResult(text.ToString());
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
                finally
                {
                    _serialPort.ReadTimeout = oldReadTimeout;
                }
            });

            return tcs.Task;
        }

        public override Task ClearBuffers()
        {
            return Task.Run(() =>
            {
                // Unlike the TCP version, which can only drain incoming bytes, this also drops
                // output that has been queued but not yet transmitted.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            });
        }
    }
}
