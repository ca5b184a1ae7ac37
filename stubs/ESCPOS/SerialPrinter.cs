// Stand-in for the ESCPOS receipt-printing package, which no registry serves: a receipt printer
// on a serial port, as Helper/TerminalPrinting.cs opens it (port name and baud rate).
using System;
using System.IO.Ports;
using System.Threading;

namespace ESCPOS
{
    public class SerialPrinter : IDisposable
    {
        private readonly SerialPort _port;

        public SerialPrinter(string portName, int baudRate)
        {
            _port = new SerialPort(portName, baudRate);
            _port.Open();
        }

        public void Write(byte[] bytes)
        {
            _port.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Closing the port drops what the driver has not sent yet, so wait for it to drain.
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (_port.IsOpen && _port.BytesToWrite > 0 && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
            _port.Dispose();
        }
    }
}
