/*
 * Gives each test a freshly shown main window, answers the dialogs the program opens, and drives
 * it through its menus, toolbar and tree. Dialogs are answered by WinForms timers that poll the
 * open forms while the message loop runs. A test therefore queues an answer before the click that
 * opens a dialog, and calls Pump to let timers, sensor data and invokes run. File dialogs are
 * replaced by NextFile, and tests run one at a time.
 */
using System.Collections.Generic;
using System.Threading;
using TorteDex.SensorExplorer.Views.Data.Raw;
using TorteDex.SensorExplorer.Views.Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteDex.SensorExplorer.Tests
{
  // Starts the program's main window for one test and answers the dialogs it opens.
  public class TestProgram : Program, IDisposable
  {
    /// <summary>
    /// Every polling timer made by WhenShown is kept here, so Dispose can stop any that are still
    /// waiting.
    /// </summary>
    static readonly List<IDisposable> Timers = new List<IDisposable>();
    public readonly List<string> Captions = new List<string>();
    public string NextFile;

    /// <summary>
    /// Exceptions in UI events are thrown to the caller instead of opening the error dialog, so a
    /// failure inside a click fails the test.
    /// </summary>
    static TestProgram() => Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

    public TestProgram()
    {
      MainWindow.Show();
      Pump(50);
    }

    /// <summary>
    /// Returns NextFile instead of showing the dialog, or null when NextFile was not set.
    /// </summary>
    protected override string AskForFile(FileDialog dialog)
    {
      dialog.Dispose();
      return NextFile;
    }

    public IEnumerable<Sensor> Sensors => ElementRepo.RetrieveElementList(Common.SensorTypeId).Cast<Sensor>();
    public IDataSet[] Sets => ElementRepo.RetrieveElementList(Common.DataSetTypeId).Cast<IDataSet>().ToArray();
    public void Tree(object element, string item) => Click(MainWindow.ProjectView.MenuFor(element), item);
    public void Tool(string item) => Click(MainWindow.ToolStripView, item);
    /// <summary>
    /// Vector views alternate name and value labels, so value i is child 2i+1; for example, yaw (i
    /// = 0) is child 1, after its "Yaw" label.
    /// </summary>
    public static Control Value(VectorView view, int index) => view.Controls[0].Controls[2 * index + 1];

    public IDataSet Import(string text)
    {
      NextFile = Path.GetTempFileName();
      File.WriteAllText(NextFile, text);
      Tree(Common.DataSetTypeId, "Import Data Log");
      return Sets.Last();
    }
    /// <summary>
    /// Two samples, at times 0 and 0.05. The second leaves its attitude cells blank.
    /// </summary>
    public const string Log = "Time\tAttitude.Yaw\tAttitude.Pitch\tAttitude.Roll\tGps.Latitude\tGps.Longitude\tGps.Altitude\tSpeed\n0\t1.5\t-2\t3\t45\t-122.5\t10\t0.25\n0.05\t\t\t\t45.001\t-122.501\t11\t0.5\n";

    public IDataSet Record(int milliseconds)
    {
      Tool("Start Logging");
      Pump(milliseconds);
      Tool("Stop Logging");
      return Sets.Last();
    }

    // Answers the next form of type T that opens (a message box when T is Form) with the given action.
    public static void WhenShown<T>(Action<T> answer) where T : Form
    {
      var timer = new System.Windows.Forms.Timer { Interval = 20 };
      Timers.Add(timer);
      var seen = 0;
      timer.Tick += (s, e) =>
      {
        // Finds the last visible form of exactly type T, or a message box when T is Form, and
        // never the main window.
        var form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && !(f is MainWindow) && (f.GetType() == typeof(T) || f.GetType().Name == "MessageBoxForm"));
        // The first two ticks that find the form are skipped, so the answer comes about 40 ms
        // after the form is first seen.
        if (form == null || seen++ < 2) return;
        timer.Dispose();
        // The answer runs later on the form's thread, after the tick has returned, and the timer
        // is already disposed.
        form.BeginInvoke(new Action(() => answer(form)));
      };
      timer.Start();
    }

    public void AnswerMessageBox(DialogResult result)
    {
      WhenShown<Form>(f =>
      {
        Captions.Add(f.Text);
        f.DialogResult = result;
      });
    }

    public Sensor Connect(string port, Action openDialog = null)
    {
      WhenShown<DeviceConnectView>(v =>
      {
        v.Port.Text = port;
        v.ConnectButton.PerformClick();
      });
      (openDialog ?? (() => MainWindow.MenuView.Sensor.DropDownItems[0].PerformClick()))();
      return Sensors.Last();
    }

    /// <summary>
    /// Runs the message loop for at least the given time, passing at least once, so timers, device
    /// ticks and queued invokes run on the test thread.
    /// </summary>
    public static void Pump(int milliseconds)
    {
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      do
      {
        Application.DoEvents();
        Thread.Sleep(5);
      } while (DateTime.Now < end);
    }

    public static void Click(ToolStrip strip, string text)
    {
      // Clicks the first item with exactly this text, and throws if there is none.
      strip.Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick();
    }

    public void Dispose()
    {
      // ToList copies the sensors first, because each disconnect removes that sensor from the
      // element list.
      foreach (var sensor in Sensors.ToList()) DisconnectSensorFromSystem(sensor);
      MainWindow.Dispose();
      Timers.ForEach(t => t.Dispose());
    }
  }
}
