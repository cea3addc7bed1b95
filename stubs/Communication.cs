// Stand-in for the TorteDex.Communication library (outside code): a text stream interface and a serial port
// on a real System.IO.Ports.SerialPort, polled on the UI thread.
using System.IO.Ports;

namespace TorteDex.Communication
{
  public interface ISimpleStream
  {
    event EventHandler<string> TextReceived;
    void Write(string text);
  }

  public class VnSerialPort : ISimpleStream
  {
    private readonly SerialPort _port;
    private readonly Timer _pollTimer = new Timer { Interval = 50 };

    public VnSerialPort(string portName, int baudrate)
    {
      _port = new SerialPort(portName, baudrate);
      _pollTimer.Tick += (s, e) =>
      {
        if (_port.IsOpen && _port.BytesToRead > 0 && TextReceived != null) TextReceived(this, _port.ReadExisting());
      };
    }

    public event EventHandler<string> TextReceived;

    public void Connect()
    {
      _port.Open();
      _pollTimer.Start();
    }

    public void Disconnect()
    {
      _pollTimer.Stop();
      _port.Close();
    }

    public void Write(string text) => _port.Write(text);
  }
}
