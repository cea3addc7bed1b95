/*
 * Tests connecting sensors by every route (the Sensor menu, the sensor list's Add button and the
 * tree's Add Sensor), and disconnecting them by menu, list and tree. It also tests that selection
 * in the lists decides the selected element and whether Disconnect is enabled, and that tare
 * commands reach the device or show its errors. Every connected sensor must appear in the sensor
 * list, the data stream list, the project tree and the log.
 */
using TorteDex.Devices;
using TorteDex.SensorExplorer.Views.Device;

namespace TorteDex.SensorExplorer.Tests
{
  public class SensorTests : TestProgram
  {
    static Vn100 Device(Sensor s) => (Vn100)s.LowLevelAccess;
    /// <summary>
    /// After Tare the device's reading is the current angles minus the tare angles. Its time only
    /// advances on its timer tick, so a reading taken right after a tare, with no pumping, gives a
    /// roll of zero.
    /// </summary>
    static bool Tared(Sensor s) => Math.Abs(Device(s).ReadYawPitchRoll().RollInDegs) < 0.01;

    [Fact]
    public void StartShowsEveryPanel()
    {
      var w = MainWindow;
      // Every panel must be visible and laid out with some height.
      Assert.All(new Control[] { w.MenuView, w.ToolStripView, w.StatusBar, w.ProjectView, w.SensorList, w.DataStreamList, w.LogView }, c => Assert.True(c.Visible && c.Height > 0));
      Assert.Equal("Sensors DataSets Graphs Maps", string.Join(" ", w.ProjectView.Nodes.Cast<TreeNode>().Select(n => n.Text)));
    }

    [Fact]
    public void EachConnectRouteAddsASensorToEveryList()
    {
      var w = MainWindow;
      DeviceConnectView seen = null;
      WhenShown<DeviceConnectView>(v => seen = v);
      Connect("COM1");
      Assert.Equal("VN-100", seen.DeviceTypes.Text);
      // The connect dialog offers one baud rate for each supported rate.
      Assert.Equal(VnDevice.SupportedBaudrates.Length, seen.Baudrate.Items.Count);
      Connect("COM2", () => w.SensorList.AddButton.PerformClick());
      Connect("COM3", () => Click(w.ProjectView.MenuFor(Common.SensorTypeId), "Add Sensor"));
      Assert.Equal("COM1 COM2 COM3", string.Join(" ", Sensors.Select(s => Device(s).SerialPortName)));
      // A sensor list entry joins the sensor's name with its device type.
      Assert.Equal("VN-100 on COM1 | VN-100", w.SensorList.List.Items[0].Text);
      Assert.Equal(3, w.ProjectView.Nodes[0].Nodes.Count);
      // Each sensor adds four streams, so skipping the first two sensors' eight leaves those of
      // COM3.
      Assert.Equal("Yaw Pitch Roll,Magnetic,Acceleration,Angular Rate", string.Join(",", w.DataStreamList.List.Items.Cast<ListViewItem>().Skip(8).Select(i => i.Text)));
      var log = string.Join(" ", w.LogView.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
      // The first log row reads timestamp, level, category and message.
      Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Info Sensors Connected to VN-100 on COM1 \(VN-100\)\.$", log);
    }

    [Fact]
    public void SelectionFollowsTheListsAndEnablesDisconnect()
    {
      var w = MainWindow;
      var disconnect = w.MenuView.Disconnect;
      var first = Connect("COM1");
      var second = Connect("COM2");
      // No sensor is selected yet, so Disconnect is off.
      Assert.False(disconnect.Enabled);
      w.SensorList.List.Items[1].Selected = true;
      Assert.Same(second, ElementRepo.PrimarySelectedElement);
      Assert.True(disconnect.Enabled);
      // Selecting the first sensor's tree node also makes it selected in the sensor list.
      w.ProjectView.SelectedNode = w.ProjectView.Nodes[0].Nodes[0];
      Assert.Same(first, ElementRepo.PrimarySelectedElement);
      Assert.Equal(0, w.SensorList.List.SelectedIndices.Cast<int>().Single());
      // Selecting the DataSets node turns Disconnect off again.
      w.ProjectView.SelectedNode = w.ProjectView.Nodes[1];
      Assert.False(disconnect.Enabled);
    }

    [Fact]
    public void EachDisconnectRouteRemovesTheSensorAndItsStreams()
    {
      var w = MainWindow;
      var sensors = new[] { Connect("COM1"), Connect("COM2"), Connect("COM3") };
      w.SensorList.List.Items[0].Selected = true;
      w.MenuView.Disconnect.PerformClick();
      // After COM1 is removed, COM2 is item 0.
      w.SensorList.List.Items[0].Selected = true;
      w.SensorList.RemoveButton.PerformClick();
      Assert.Equal(sensors[2], Sensors.Single());
      Click(w.ProjectView.MenuFor(sensors[2]), "Disconnect");
      // Nothing must be left of the three sensors in the repository, either list or the tree.
      Assert.Equal(0, Sensors.Count() + w.SensorList.List.Items.Count + w.DataStreamList.List.Items.Count + w.ProjectView.Nodes[0].Nodes.Count);
      // Disconnecting from the program also disconnects the device.
      Assert.False(Device(sensors[0]).IsConnected);
      Assert.Contains("Disconnected from VN-100 on COM3", w.LogView.Items[w.LogView.Items.Count - 1].SubItems[3].Text);
    }

    [Fact]
    public void SensorCommandsRunOnTheDeviceAndShowItsErrors()
    {
      var w = MainWindow;
      var sensor = Connect("COM1");
      // Both the sensor list's command menu and the sensor's tree menu are tried. Pumping first
      // lets the motion move the roll away from zero, so that the tare has something to undo.
      foreach (var menu in new[] { w.SensorList.CommandMenu(w.SensorList.ItemList[0]), w.ProjectView.MenuFor(sensor) })
      {
        Pump(200);
        Click(menu, "Tare");
        Assert.True(Tared(sensor));
      }
      Device(sensor).Disconnect();
      // Each Tare on the disconnected device raises an error box, which is answered with OK.
      foreach (var menu in new[] { w.SensorList.CommandMenu(w.SensorList.ItemList[0]), w.ProjectView.MenuFor(sensor) })
      {
        AnswerMessageBox(DialogResult.OK);
        Click(menu, "Tare");
      }
      Assert.Equal(new[] { "Sensor Error Received", "Sensor Error Received" }, Captions);
    }

    [Fact]
    public void ToolStripTaresTheSelectedOrEverySensor()
    {
      var w = MainWindow;
      var sensors = new[] { Connect("COM1"), Connect("COM2") };
      Pump(200);
      // With no sensor selected, this changes nothing and the status stays "Ready".
      Click(w.ToolStripView, "Tare Current Sensor");
      Assert.Equal("Ready", w.StatusBar.Message.Text);
      w.SensorList.List.Items[1].Selected = true;
      Click(w.ToolStripView, "Tare Current Sensor");
      Assert.Equal("VN-100 on COM2 tared", w.StatusBar.Message.Text);
      // Only the selected COM2 sensor is tared.
      Assert.True(Tared(sensors[1]) && !Tared(sensors[0]));
      Click(w.ToolStripView, "Tare All Sensors");
      Assert.Equal("All sensors tared", w.StatusBar.Message.Text);
      Assert.True(Tared(sensors[0]));
    }
  }
}
