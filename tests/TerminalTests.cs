/*
 * Tests the terminal tab: text from a connected sensor or serial port shows in the Received box,
 * and typed lines are sent out. The constructor selects the tab page holding the terminal before
 * each test. The serial test uses socat to make two linked pseudo-terminals, one opened by the
 * terminal and the other by the test.
 */
using System.Diagnostics;
using System.Text;
using TorteDex.SensorExplorer.Views.Terminal;

namespace TorteDex.SensorExplorer.Tests
{
  public class TerminalTests : TestProgram
  {
    TerminalView t => MainWindow.TerminalView;

    public TerminalTests() => ((TabControl)t.Parent.Parent).SelectedTab = (TabPage)t.Parent;

    [Fact]
    public void ConnectedSensorTalksThroughTheTerminal()
    {
      var sensor = Connect("COM1");
      Pump(150);
      Assert.Contains("$VNYMR,", t.Received.Text);
      t.Line.Text = "$VNRRG,8";
      t.Send.PerformClick();
      // "$VNRRG,8" asks for the attitude register, so the answer repeats the command followed by
      // numbers.
      Assert.Matches(@"\$VNRRG,8,-?\d", t.Received.Text);
      t.DisconnectSensor.PerformClick();
      var shown = t.Received.Text;
      Pump(150);
      // After DisconnectSensor no more text may arrive.
      Assert.Equal(shown, t.Received.Text);
      t.ConnectSensor.PerformClick();
      DisconnectSensorFromSystem(sensor);
      // Removing the sensor from the program while the terminal is connected to it ends the text
      // with "[disconnected]".
      Assert.EndsWith("[disconnected]\r\n", t.Received.Text);
    }

    [Fact]
    public void TerminalSensorListFollowsConnections()
    {
      var first = Connect("COM1");
      Connect("COM2");
      DisconnectSensorFromSystem(first);
      // Each entry pairs a sensor with its display name, and COM1's entry must be gone.
      Assert.Equal("VN-100 on COM2", ((Tuple<Sensor, string>)t.Sensors.Items.Cast<object>().Single()).Item2);
    }

    [Fact]
    public void SerialPortsTalkThroughTheTerminal()
    {
      using (var socat = Process.Start("socat", "pty,raw,echo=0,link=/dev/ttyUSB70 pty,raw,echo=0,link=/dev/ttyUSB71"))
      {
          // Gives socat time to create the links.
          Pump(1200);
        t.ComPorts.SelectedItem = "/dev/ttyUSB70";
        t.ConnectComPort.PerformClick();
        using (var other = new FileStream("/dev/ttyUSB71", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
        {
          other.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
          other.Flush();
          Pump(200);
          Assert.EndsWith("hello", t.Received.Text);
          t.Line.Text = "ping";
          t.Send.PerformClick();
          var buffer = new byte[6];
          // Send adds CR LF after the typed line.
          Assert.Equal("ping\r\n", Encoding.ASCII.GetString(buffer, 0, other.Read(buffer, 0, 6)));
        }
        t.DisconnectComPort.PerformClick();
        Connect("/dev/ttyUSB70");
        AnswerMessageBox(DialogResult.OK);
        t.ConnectComPort.PerformClick();
        // A sensor now holds the port, so the terminal's connect fails with "Unable To Connect".
        Assert.Equal("Unable To Connect", Captions.Single());
        socat.Kill();
      }
    }
  }
}
