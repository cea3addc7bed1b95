using System.Linq;
using System.Windows.Forms;
using TorteDex.Devices;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Views.Device;
using Xunit;

namespace TorteDex.SensorExplorer.Tests
{
  public class SensorTests
  {
    [Fact]
    public void StartShowsEveryPanel()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        foreach (Control c in new Control[] { w.MenuView, w.ToolStripView, w.StatusBar, w.ProjectView, w.SensorList, w.DataStreamList, w.LogView })
          Assert.True(c.Visible && c.Width > 0 && c.Height > 0, c.GetType().Name);
        Assert.Equal(new[] { "Sensors", "DataSets", "Graphs", "Maps" }, w.ProjectView.Nodes.Cast<TreeNode>().Select(n => n.Text));
      }
    }

    [Fact]
    public void EachConnectRouteAddsASensorToEveryList()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        DeviceConnectView seen = null;
        p.WhenShown<DeviceConnectView>(v => seen = v);
        var first = p.Connect("COM1");
        Assert.Equal("VN-100", seen.DeviceTypes.Text);
        Assert.Equal(VnDevice.SupportedBaudrates.Length, seen.Baudrate.Items.Count);
        p.Connect("COM2", () => w.SensorList.AddButton.PerformClick());
        p.Connect("COM3", () => TestProgram.Click(w.ProjectView.MenuFor(Common.SensorTypeId), "Add Sensor"));
        Assert.Equal(new[] { "COM1", "COM2", "COM3" }, p.Sensors.Select(s => ((VnDevice)s.LowLevelAccess).SerialPortName));
        Assert.Equal("VN-100 on COM1 | VN-100", w.SensorList.List.Items[0].Text);
        Assert.Equal(3, w.ProjectView.Nodes[0].Nodes.Count);
        Assert.Equal(12, w.DataStreamList.List.Items.Count);
        Assert.Equal(new[] { "Yaw Pitch Roll", "Magnetic", "Acceleration", "Angular Rate" }, first.DataStreams.Select(d => d.Name));
        Assert.Contains("Connected to VN-100 on COM1", w.LogView.Items[0].SubItems[3].Text);
      }
    }

    [Fact]
    public void SelectionFollowsTheListsAndEnablesDisconnect()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var disconnect = w.MenuView.Sensor.DropDownItems[1];
        var first = p.Connect("COM1");
        var second = p.Connect("COM2");
        Assert.False(disconnect.Enabled);
        w.SensorList.List.Items[1].Selected = true;
        Assert.Same(second, p.ElementRepo.PrimarySelectedElement);
        Assert.True(disconnect.Enabled);
        w.ProjectView.SelectedNode = w.ProjectView.Nodes[0].Nodes[0];
        Assert.Same(first, p.ElementRepo.PrimarySelectedElement);
        Assert.Equal(new[] { 0 }, w.SensorList.List.SelectedIndices.Cast<int>());
        w.ProjectView.SelectedNode = w.ProjectView.Nodes[1];
        Assert.False(disconnect.Enabled);
      }
    }

    [Fact]
    public void EachDisconnectRouteRemovesTheSensorAndItsStreams()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var sensors = new[] { p.Connect("COM1"), p.Connect("COM2"), p.Connect("COM3") };
        w.SensorList.List.Items[0].Selected = true;
        w.MenuView.Sensor.DropDownItems[1].PerformClick();
        w.SensorList.List.Items[0].Selected = true;
        w.SensorList.RemoveButton.PerformClick();
        Assert.Equal(new[] { sensors[2] }, p.Sensors);
        TestProgram.Click(w.ProjectView.MenuFor(sensors[2]), "Disconnect");
        Assert.Empty(p.Sensors);
        Assert.Equal(0, w.SensorList.List.Items.Count + w.DataStreamList.List.Items.Count + w.ProjectView.Nodes[0].Nodes.Count);
        Assert.False(((Vn100)sensors[0].LowLevelAccess).IsConnected);
        Assert.Contains("Disconnected from VN-100 on COM3", w.LogView.Items[w.LogView.Items.Count - 1].SubItems[3].Text);
      }
    }

    [Fact]
    public void SensorCommandsRunOnTheDeviceAndShowItsErrors()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var sensor = p.Connect("COM1");
        var device = (Vn100)sensor.LowLevelAccess;
        TestProgram.Pump(300);
        TestProgram.Click(w.SensorList.CommandMenu(w.SensorList.ItemList[0]), "Tare");
        Assert.InRange(device.ReadYawPitchRoll().RollInDegs, -0.01, 0.01);
        TestProgram.Pump(300);
        TestProgram.Click(w.ProjectView.MenuFor(sensor), "Tare");
        Assert.InRange(device.ReadYawPitchRoll().YawInDegs, -0.01, 0.01);
        device.Disconnect();
        p.AnswerMessageBox(DialogResult.OK);
        TestProgram.Click(w.ProjectView.MenuFor(sensor), "Tare");
        p.AnswerMessageBox(DialogResult.OK);
        TestProgram.Click(w.SensorList.CommandMenu(w.SensorList.ItemList[0]), "Tare");
        Assert.Equal(new[] { "Sensor Error Received", "Sensor Error Received" }, p.Captions);
      }
    }

    [Fact]
    public void ToolStripTaresTheSelectedOrEverySensor()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var devices = new[] { p.Connect("COM1"), p.Connect("COM2") }.Select(s => (Vn100)s.LowLevelAccess).ToArray();
        TestProgram.Pump(300);
        TestProgram.Click(w.ToolStripView, "Tare Current Sensor");
        Assert.Equal("Ready", w.StatusBar.Message.Text);
        w.SensorList.List.Items[1].Selected = true;
        TestProgram.Click(w.ToolStripView, "Tare Current Sensor");
        Assert.Equal("VN-100 on COM2 tared", w.StatusBar.Message.Text);
        Assert.InRange(devices[1].ReadYawPitchRoll().RollInDegs, -0.01, 0.01);
        Assert.NotInRange(devices[0].ReadYawPitchRoll().RollInDegs, -0.01, 0.01);
        TestProgram.Click(w.ToolStripView, "Tare All Sensors");
        Assert.Equal("All sensors tared", w.StatusBar.Message.Text);
        Assert.InRange(devices[0].ReadYawPitchRoll().RollInDegs, -0.01, 0.01);
      }
    }

    [Fact]
    public void LogPanelShowsTimeLevelSystemAndMessage()
    {
      using (var p = new TestProgram())
      {
        p.LoggingSystem.AppendLog(Model.Logging.LogLevel.Warning, "Import", "A line could not be read.");
        var row = p.MainWindow.LogView.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray();
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", row[0]);
        Assert.Equal(new[] { "Warning", "Import", "A line could not be read." }, row.Skip(1));
      }
    }
  }
}
