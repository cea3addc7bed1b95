
/*
 * Builds a toolbar whose buttons only raise request events for taring, changing data mode, pausing
 * or resuming live data, logging and playback, so subscribers do the actual work. Each plain
 * button looks up its event when clicked. There is one data-mode entry per DataMode value, and
 * that entry passes its mode in the event arguments.
 */
namespace TorteDex.SensorExplorer.Views.ToolStrips
{
  public interface IToolStripView
  {
    event EventHandler RequestTareAllSensors, RequestTareCurrentSensor, RequestStartDataLogging, RequestStartDataPlayback,
      RequestStopDataLogging, RequestStopDataPlayback, RequestPauseLiveData, RequestResumeLiveData;
    event EventHandler<SingleValueEventArgs<DataMode>> RequestChangeDataMode;
  }

  public class ToolStripView : ToolStrip, IToolStripView
  {
    public ToolStripView()
    {
      Add("Tare Current Sensor", () => RequestTareCurrentSensor);
      Add("Tare All Sensors", () => RequestTareAllSensors);
      Items.Add(new ToolStripSeparator());
      foreach (DataMode mode in Enum.GetValues(typeof(DataMode)))
      {
        var value = mode;
        // Any DataMode value other than LiveData is labelled "Playback Mode".
        Items.Add(mode == DataMode.LiveData ? "Live Data" : "Playback Mode", null, (s, e) =>
        {
          RequestChangeDataMode?.Invoke(this, new SingleValueEventArgs<DataMode>(value));
        });
      }
      Add("Pause Live Data", () => RequestPauseLiveData);
      Add("Resume Live Data", () => RequestResumeLiveData);
      Items.Add(new ToolStripSeparator());
      Add("Start Logging", () => RequestStartDataLogging);
      Add("Stop Logging", () => RequestStopDataLogging);
      Add("Play", () => RequestStartDataPlayback);
      Add("Stop", () => RequestStopDataPlayback);
    }

    public event EventHandler RequestTareAllSensors, RequestTareCurrentSensor, RequestStartDataLogging, RequestStartDataPlayback,
      RequestStopDataLogging, RequestStopDataPlayback, RequestPauseLiveData, RequestResumeLiveData;
    public event EventHandler<SingleValueEventArgs<DataMode>> RequestChangeDataMode;

    /// <summary>
    /// The handler argument returns the event's delegate and is called at click time. A delegate
    /// passed directly here would be null, because nobody has subscribed during construction. When
    /// there are still no subscribers at click time, h?.Invoke does nothing. The item's name is set
    /// to its text.
    /// </summary>
    private void Add(string text, Func<EventHandler> handler)
    {
      Items.Add(new ToolStripButton(text, null, (s, e) => { var h = handler(); h?.Invoke(this, e); }, text));
    }
  }
}
