// Stand-in for the TorteDex.Devices library and the VN-100 sensor board (a device, not rebuilt): a simulated
// board that keeps turning and reports attitude, magnetic field, acceleration and angular rate at 20 Hz.
using TorteDex.Communication;

namespace TorteDex.Devices
{
  public class VnDeviceException : Exception
  {
    public VnDeviceException(string message) : base(message) { }
  }

  public abstract class VnDevice
  {
    public static readonly int[] SupportedBaudrates = { 9600, 19200, 38400, 57600, 115200, 128000, 230400, 460800, 921600 };
    protected readonly DeviceStream Stream = new DeviceStream();

    protected VnDevice(string portName) => SerialPortName = portName;

    public string SerialPortName { get; }
    public abstract bool IsVn100 { get; }
    public ISimpleStream AssociatedSafeSimpleStream => Stream;
  }

  // The device's end of its line: what it sends arrives as received text, and each written line is a command it answers.
  public class DeviceStream : ISimpleStream
  {
    public Func<string, string> AnswerCommand;
    public event EventHandler<string> TextReceived;

    public void Send(string line) => TextReceived?.Invoke(this, line + "\r\n");

    public void Write(string text)
    {
      foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) Send(AnswerCommand(line.Trim()));
    }
  }

  public class Vn100DataEventArgs : EventArgs
  {
    public YawPitchRoll YawPitchRoll;
    public Vector3 MagneticField, Acceleration, AngularRate;
  }

  public class Vn100 : VnDevice
  {
    private const double StepInSeconds = 0.05, Gravity = 9.80665;
    private static readonly double[] EarthField = { 0.21, 0.0, 0.43 }, HardIron = { 0.12, -0.08, 0.05 }, SoftIron = { 1.1, 0.9, 1.05 };
    private readonly Timer _timer = new Timer { Interval = 50 };
    private double _time;
    private double[] _tare = new double[3], _hsiOffset = new double[3], _hsiScale = { 1, 1, 1 };

    public Vn100(string portName, int baudrate) : base(portName)
    {
      Stream.AnswerCommand = AnswerCommand;
      _timer.Tick += (s, e) => Step();
    }

    public event EventHandler<Vn100DataEventArgs> AsyncDataReceived;

    public override bool IsVn100 => true;
    public bool IsConnected => _timer.Enabled;

    public void Connect() { _timer.Start(); }
    public void Disconnect() { _timer.Stop(); }

    public void Tare(bool waitForResponse)
    {
      CheckConnected();
      _tare = Angles(_time);
    }

    public YawPitchRoll ReadYawPitchRoll()
    {
      CheckConnected();
      return CurrentYawPitchRoll();
    }

    public void WriteHardSoftIronCompensation(Vector3 offset, Vector3 scale)
    {
      CheckConnected();
      _hsiOffset = offset.Components;
      _hsiScale = scale.Components;
    }

    private void CheckConnected()
    {
      if (!IsConnected) throw new VnDeviceException("The sensor on " + SerialPortName + " is not connected.");
    }

    // Yaw, pitch and roll in degrees of the simulated motion at a time in seconds.
    private static double[] Angles(double t)
    {
      return new[] { 90 * t, 80 * Math.Sin(1.6 * t), 179 * Math.Sin(0.8 * t) };
    }

    private YawPitchRoll CurrentYawPitchRoll()
    {
      var a = Angles(_time);
      return new YawPitchRoll(Wrap(a[0] - _tare[0]), Wrap(a[1] - _tare[1]), Wrap(a[2] - _tare[2]));
    }

    private static double Wrap(double degs)
    {
      degs %= 360;
      return degs > 180 ? degs - 360 : degs <= -180 ? degs + 360 : degs;
    }

    private void Step()
    {
      _time += StepInSeconds;
      var a = Angles(_time);
      double r = Math.PI / 180, y = a[0] * r, p = a[1] * r, l = a[2] * r;
      double cy = Math.Cos(y), sy = Math.Sin(y), cp = Math.Cos(p), sp = Math.Sin(p), cl = Math.Cos(l), sl = Math.Sin(l);
      // Rotation from the north-east-down frame to the board's frame.
      var c = new[,] { { cp * cy, cp * sy, -sp }, { sl * sp * cy - cl * sy, sl * sp * sy + cl * cy, sl * cp }, { cl * sp * cy + sl * sy, cl * sp * sy - sl * cy, cl * cp } };
      var mag = new double[3];
      for (var i = 0; i < 3; i++)
      {
        var raw = SoftIron[i] * (c[i, 0] * EarthField[0] + c[i, 1] * EarthField[1] + c[i, 2] * EarthField[2]) + HardIron[i];
        mag[i] = (raw - _hsiOffset[i]) * _hsiScale[i];
      }
      var rates = Angles(_time + 1e-4);
      double dy = (rates[0] - a[0]) * r / 1e-4, dp = (rates[1] - a[1]) * r / 1e-4, dl = (rates[2] - a[2]) * r / 1e-4;
      var args = new Vn100DataEventArgs
      {
        YawPitchRoll = CurrentYawPitchRoll(),
        MagneticField = new Vector3(mag[0], mag[1], mag[2]),
        Acceleration = new Vector3(-Gravity * c[0, 2], -Gravity * c[1, 2], -Gravity * c[2, 2]),
        AngularRate = new Vector3(dl - dy * sp, dp * cl + dy * cp * sl, -dp * sl + dy * cp * cl)
      };
      AsyncDataReceived?.Invoke(this, args);
      Stream.Send(Format("$VNYMR", args.YawPitchRoll.ToVector3InDegs(), args.MagneticField, args.Acceleration, args.AngularRate));
    }

    private static string Format(string header, params Vector[] vectors)
    {
      var text = header;
      foreach (var v in vectors)
        foreach (var x in v.Components) text += "," + x.ToString("0.000", CultureInfo.InvariantCulture);
      return text;
    }

    // Answers a read of the yaw, pitch and roll register; other commands are refused.
    private string AnswerCommand(string command) => IsConnected && command == "$VNRRG,8" ? Format(command, CurrentYawPitchRoll().ToVector3InDegs()) : "$VNERR," + command;
  }
}
