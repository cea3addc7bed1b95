
/*
 * Shows a Record/Stop button and a Reset button, and re-raises each click as its own request event
 * with the panel as sender. ShowRecording relabels the first button, so that one button both
 * starts and stops recording.
 */
namespace TorteDex.SensorExplorer.Views.Data.Logging
{
  public interface IDataLoggerView
  {
    event EventHandler RequestRecordStop, RequestReset;
    List<string> SensorList { get; }
  }

  public class DataLoggerView : FlowLayoutPanel, IDataLoggerView
  {
    public readonly Button RecordStop = new Button { Text = "Record", AutoSize = true }, Reset = new Button { Text = "Reset", AutoSize = true };

    public DataLoggerView()
    {
      SensorList = new List<string>();
      Controls.Add(new Label { Text = "Data Logger", AutoSize = true });
      Controls.AddRange(new Control[] { RecordStop, Reset });
      RecordStop.Click += (s, e) => RequestRecordStop?.Invoke(this, e);
      Reset.Click += (s, e) => RequestReset?.Invoke(this, e);
    }

    public event EventHandler RequestRecordStop, RequestReset;

    public List<string> SensorList { get; }

    /// <summary>
    /// The panel keeps no recording flag of its own; the caption is its only trace of the recording
    /// state.
    /// </summary>
    public void ShowRecording(bool isRecording) => RecordStop.Text = isRecording ? "Stop" : "Record";
  }
}
