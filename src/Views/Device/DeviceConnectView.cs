/*
 * A dialog for choosing how to reach a sensor: device type, serial port and baud rate. The ports
 * come from the machine's serial port names and the rates from VnDevice.SupportedBaudrates. On
 * Connect, the chosen port and rate are written into the selected device type's
 * ConnectionParameters before RequestToConnect fires, so handlers read them from
 * SelectedDeviceConnectType; then the dialog closes.
 */
using System.IO.Ports;

namespace TorteDex.SensorExplorer.Views.Device
{
  public interface IDeviceConnectView
  {
    event EventHandler RequestToConnect;
    DeviceConnectType SelectedDeviceConnectType { get; }
    void LoadAvailableDeviceTypes(IEnumerable<DeviceConnectType> deviceConnectTypes);
  }

  public class DeviceConnectView : Form, IDeviceConnectView
  {
    /// <summary>
    /// Port keeps the default editable style, so a port name that is not in the list can be typed.
    /// </summary>
    public readonly ComboBox DeviceTypes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" },
      Port = new ComboBox(), Baudrate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    public readonly Button ConnectButton = new Button { Text = "Connect", DialogResult = DialogResult.OK };

    public DeviceConnectView()
    {
      Text = "Connect To Sensor";
      ClientSize = new Size(300, 150);
      var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
      foreach (var row in new[] { Tuple.Create("Device type", (Control)DeviceTypes), Tuple.Create("Port", (Control)Port), Tuple.Create("Baud rate", (Control)Baudrate) })
      {
        table.Controls.Add(new Label { Text = row.Item1, AutoSize = true });
        table.Controls.Add(row.Item2);
        row.Item2.Width = 180;
      }
      table.Controls.Add(ConnectButton);
      Controls.Add(table);
      AcceptButton = ConnectButton;
      var ports = SerialPort.GetPortNames();
      Port.Items.AddRange(ports);
      // When no serial port is found, the box falls back to a default name.
      Port.Text = ports.FirstOrDefault() ?? "COM1";
      Baudrate.Items.AddRange(VnDevice.SupportedBaudrates.Cast<object>().ToArray());
      // The match is by value against the boxed rates, so 115200 is preselected only if the
      // supported list contains it.
      Baudrate.SelectedItem = 115200;
      ConnectButton.Click += (s, e) =>
      {
        SelectedDeviceConnectType.ConnectionParameters.PortName = Port.Text;
        SelectedDeviceConnectType.ConnectionParameters.Baudrate = (int)Baudrate.SelectedItem;
        RequestToConnect?.Invoke(this, e);
        Close();
      };
    }

    public event EventHandler RequestToConnect;

    public DeviceConnectType SelectedDeviceConnectType => (DeviceConnectType)DeviceTypes.SelectedItem;

    public void LoadAvailableDeviceTypes(IEnumerable<DeviceConnectType> deviceConnectTypes)
    {
      DeviceTypes.Items.AddRange(deviceConnectTypes.Cast<object>().ToArray());
      // Selecting the first type means SelectedDeviceConnectType is not null once at least one
      // type is loaded.
      if (DeviceTypes.Items.Count > 0) DeviceTypes.SelectedIndex = 0;
    }
  }
}
