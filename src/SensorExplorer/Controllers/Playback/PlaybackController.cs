/*
 * Turns the view's single play/stop button into a toggle on the playback system: a click while
 * playing stops it, and a click while paused starts playing. In any other playback state the click
 * has no effect.
 */
using System;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Views.Playback;

namespace SensorExplorer.Controllers.Playback
{
  public class PlaybackController
  {
    private readonly IPlaybackView _view;

    private readonly ISimplePlayback _playbackSystem;

    public PlaybackController(IPlaybackView view, ISimplePlayback playbackSystem)
    {
      _view = view;
      _playbackSystem = playbackSystem;
      _view.MasterPlayStopButtonClicked += ViewMasterPlayStopButtonClicked;
    }

    private void ViewMasterPlayStopButtonClicked(object sender, EventArgs e)
    {
      if (_playbackSystem.State == PlaybackState.Playing)
      {
        _playbackSystem.Stop();
      }
      else if (_playbackSystem.State == PlaybackState.Paused)
      {
        _playbackSystem.Play();
      }
    }
  }
}
