
/*
 * A panel with a single Play / Stop button whose clicks are re-raised as
 * MasterPlayStopButtonClicked with the panel as sender. The panel keeps no playing state, and the
 * caption never changes.
 */
namespace TorteDex.SensorExplorer.Views.Playback
{
  public interface IPlaybackView
  {
    event EventHandler MasterPlayStopButtonClicked;
  }

  public class PlaybackView : FlowLayoutPanel, IPlaybackView
  {
    public readonly Button MasterPlayStop = new Button { Text = "Play / Stop", AutoSize = true };

    public PlaybackView()
    {
      Controls.Add(new Label { Text = "Playback", AutoSize = true });
      Controls.Add(MasterPlayStop);
      MasterPlayStop.Click += (s, e) => MasterPlayStopButtonClicked?.Invoke(this, e);
    }

    public event EventHandler MasterPlayStopButtonClicked;
  }
}
