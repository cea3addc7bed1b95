
/*
 * Replays a loaded data set's samples through the data system in real time, driven by a 20 ms
 * timer. _position holds the playback time, in sample seconds, as of the last Play. Each tick
 * publishes every sample whose time has been reached, and reaching the end rewinds and pauses.
 */
namespace TorteDex.SensorExplorer.Model
{
  public enum PlaybackState { NoData, Paused, Playing }

  public interface ISimplePlayback
  {
    PlaybackState State { get; }
    void LoadPlaybackData(IDataSet dataSet);
    void Play();
    void Stop();
  }

  public class SimplePlayback : ISimplePlayback
  {
    private readonly IDataSystem _dataSystem;
    private readonly Timer _timer = new Timer { Interval = 20 };
    private DataStream[] _dataStreams;
    private List<DataSample> _samples;
    private int _index;
    private double _position;
    private DateTime _playStarted;

    public SimplePlayback(IDataSystem dataSystem)
    {
      _dataSystem = dataSystem;
      _timer.Tick += TimerTick;
    }

    public PlaybackState State { get; private set; }

    public void LoadPlaybackData(IDataSet dataSet)
    {
      _dataStreams = dataSet.DataStreams;
      _samples = dataSet.Samples.ToList();
      Rewind();
    }

    public void Play()
    {
      // Play only works from Paused. Before any data is loaded the state is NoData, so Play does
      // nothing.
      if (State != PlaybackState.Paused) return;
      _dataSystem.ChangeDataMode(DataMode.Playback);
      _playStarted = DateTime.Now;
      State = PlaybackState.Playing;
      _timer.Start();
    }

    public void Stop()
    {
      if (State != PlaybackState.Playing) return;
      _timer.Stop();
      _position = CurrentPosition();
      State = PlaybackState.Paused;
    }

    private double CurrentPosition() => _position + (DateTime.Now - _playStarted).TotalSeconds;

    private void Rewind()
    {
      _timer.Stop();
      _index = 0;
      // Playback starts at the first sample's own time: with samples beginning at 12.0 s, 0.5 s of
      // playing reaches 12.5 s.
      _position = _samples.Count > 0 ? _samples[0].TimeInSeconds : 0;
      State = PlaybackState.Paused;
    }

    private void TimerTick(object sender, EventArgs e)
    {
      var position = CurrentPosition();
      while (_index < _samples.Count && _samples[_index].TimeInSeconds <= position)
      {
        // Checked per sample, because publishing is the only call here that can stop playback
        // partway through the loop.
        if (State != PlaybackState.Playing) return;
        _dataSystem.PublishSample(_dataStreams, _samples[_index++].Values, DataMode.Playback);
      }
      if (_index >= _samples.Count) Rewind();
    }
  }
}
