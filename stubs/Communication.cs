// Stand-in for the TorteDex.Communication library (outside code): a text stream interface and a serial port
// on a real System.IO.Ports.SerialPort, read on a worker thread and handed on from the UI thread.
using System.IO.Ports;
using System.Text;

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
    private readonly StringBuilder _received = new StringBuilder();
    private Stream _stream;

    public VnSerialPort(string portName, int baudrate)
    {
      _port = new SerialPort(portName, baudrate);
      _pollTimer.Tick += (s, e) =>
      {
        string text;
        lock (_received)
        {
          text = _received.ToString();
          _received.Clear();
        }
        if (text.Length > 0) TextReceived?.Invoke(this, text);
      };
    }

    public event EventHandler<string> TextReceived;

    public void Connect()
    {
      try
      {
        _port.Open();
        _stream = _port.BaseStream;
      }
      catch (IOException)
      {
        // Mono cannot set the modem lines of a pseudo-terminal, so such a port is read and written as a file.
        _stream = new FileStream(_port.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
      }
      var stream = _stream;
      new System.Threading.Thread(() =>
      {
        var buffer = new byte[256];
        int count;
        try
        {
          while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            lock (_received) _received.Append(Encoding.ASCII.GetString(buffer, 0, count));
        }
        catch (Exception) { }
      }) { IsBackground = true }.Start();
      _pollTimer.Start();
    }

    public void Disconnect()
    {
      _pollTimer.Stop();
      _port.Close();
      _stream.Dispose();
    }

    public void Write(string text)
    {
      var bytes = Encoding.ASCII.GetBytes(text);
      _stream.Write(bytes, 0, bytes.Length);
      _stream.Flush();
    }
  }
}
