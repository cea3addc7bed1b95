/*
 * Only one stream is attached at a time, whether it comes from a sensor or a serial port. Attach
 * detaches any current stream, subscribes to the new one's TextReceived and notes the connection
 * in the output box. The buttons only raise request events; the stream arrives through
 * ConnectToSensor or ConnectToComPort. The listing methods refill the choice lists and keep the
 * current choice where it still exists.
 */
using TorteDex.Communication;

namespace TorteDex.SensorExplorer.Views.Terminal
{
  // A serial terminal: shows what a sensor's stream or a serial port sends and sends a typed line to it.
  public class TerminalView : UserControl
  {
    /// <summary>
    /// Sensor entries are (sensor, display name) tuples, shown by their second item.
    /// </summary>
    public readonly ComboBox Sensors = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Item2", Width = 150 },
      ComPorts = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 },
      Baudrates = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
    public readonly Button ConnectSensor = new Button { Text = "Connect" }, DisconnectSensor = new Button { Text = "Disconnect" },
      ConnectComPort = new Button { Text = "Connect" }, DisconnectComPort = new Button { Text = "Disconnect" }, Send = new Button { Text = "Send" };
    public readonly TextBox Received = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill },
      Line = new TextBox { Width = 300 };
    /// <summary>
    /// Null when nothing is attached, and then sending and detaching do nothing.
    /// </summary>
    private ISimpleStream _stream;

    public TerminalView()
    {
      var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
      bar.Controls.AddRange(new Control[] { new Label { Text = "Sensor", AutoSize = true }, Sensors, ConnectSensor, DisconnectSensor,
        new Label { Text = "Port", AutoSize = true }, ComPorts, Baudrates, ConnectComPort, DisconnectComPort, Line, Send });
      Controls.Add(Received);
      Controls.Add(bar);
      ConnectSensor.Click += (s, e) => Raise(RequestConnectToSensor);
      DisconnectSensor.Click += (s, e) => Raise(RequestDisconnectFromSensor);
      ConnectComPort.Click += (s, e) => Raise(RequestConnectToComPort);
      DisconnectComPort.Click += (s, e) => Raise(RequestDisconnectFromComPort);
      Send.Click += (s, e) => SendLine();
      Line.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) SendLine(); };
    }

    public event EventHandler RequestConnectToComPort, RequestConnectToSensor, RequestDisconnectFromComPort, RequestDisconnectFromSensor;

    /// <summary>
    /// Null when no sensor entry is chosen.
    /// </summary>
    public Sensor SelectedSensor => Sensors.SelectedItem == null ? null : ((Tuple<Sensor, string>)Sensors.SelectedItem).Item1;
    public string SelectedComPort => (string)ComPorts.SelectedItem;
    public int SelectedBaudrate => (int)Baudrates.SelectedItem;

    public void ConnectToSensor(ISimpleStream stream) { Attach(stream, "sensor"); }
    public void ConnectToComPort(VnSerialPort port) { Attach(port, "port " + SelectedComPort); }
    /// <summary>
    /// Both disconnect methods drop whichever stream is attached, sensor or port alike.
    /// </summary>
    public void DisconnectFromSensor() { Detach(); }
    public void DisconnectFromComPort() { Detach(); }

    public void UpdateDisplayAfterFullConnectionToSensorIsMade(Sensor connectedSensor)
    {
      // Selects the listing entry for that sensor by reference; if there is no such entry, the
      // selection is cleared.
      Sensors.SelectedItem = Sensors.Items.Cast<Tuple<Sensor, string>>().FirstOrDefault(t => t.Item1 == connectedSensor);
      Received.AppendText("[connected to " + connectedSensor.Name + "]\r\n");
    }

    public void UpdateSensorListing(List<Tuple<Sensor, string>> sensors)
    {
      var selected = SelectedSensor;
      Sensors.Items.Clear();
      Sensors.Items.AddRange(sensors.Cast<object>().ToArray());
      // Keeps the previous sensor selected if it is still listed, otherwise the first entry; an
      // empty list leaves nothing selected.
      Sensors.SelectedItem = sensors.FirstOrDefault(t => t.Item1 == selected) ?? sensors.FirstOrDefault();
    }

    public void UpdateComPortListing(List<string> comPorts)
    {
      // If the port names are unchanged and in the same order, the method returns without touching
      // the box or its selection.
      if (comPorts.SequenceEqual(ComPorts.Items.Cast<string>())) return;
      var selected = SelectedComPort;
      ComPorts.Items.Clear();
      ComPorts.Items.AddRange(comPorts.Cast<object>().ToArray());
      ComPorts.SelectedItem = comPorts.Contains(selected) ? selected : comPorts.FirstOrDefault();
    }

    public void UpdateBaudrateListing(List<int> baudrates)
    {
      Baudrates.Items.AddRange(baudrates.Cast<object>().ToArray());
      // 115200 is preselected only when it is among the listed rates.
      Baudrates.SelectedItem = 115200;
    }

    private void Attach(ISimpleStream stream, string name)
    {
      Detach();
      _stream = stream;
      _stream.TextReceived += StreamTextReceived;
      Received.AppendText("[connected to " + name + "]\r\n");
    }

    private void Detach()
    {
      if (_stream == null) return;
      _stream.TextReceived -= StreamTextReceived;
      _stream = null;
      Received.AppendText("[disconnected]\r\n");
    }

    private void StreamTextReceived(object sender, string text)
    {
      Received.AppendText(text);
    }

    private void SendLine()
    {
      if (_stream == null) return;
      // Appends CR LF, so typing ABC sends ABC followed by CR LF; the box is then cleared.
      _stream.Write(Line.Text + "\r\n");
      Line.Clear();
    }

    private void Raise(EventHandler handler) => handler?.Invoke(this, EventArgs.Empty);
  }
}
