/*
 * Forwards each entry appended to the logging system to the log view, passing its timestamp,
 * level, system name and message. The subscription is made in the constructor, so entries logged
 * before that are not shown.
 */
using System.Windows.Forms;
using TorteDex.SensorExplorer.Model.Logging;
using TorteDex.SensorExplorer.Views.Logging;

namespace TorteDex.SensorExplorer.Controllers.Logging
{
  public class LogController
  {
    private readonly ILogView _logView;
    private readonly ILoggingSystem _loggingSystem;

    public LogController(ILogView logView, ILoggingSystem loggingSystem)
    {
      _logView = logView;
      _loggingSystem = loggingSystem;

      _loggingSystem.LogAppended += LoggingSystemLogAppended;
    }

    private void LoggingSystemLogAppended(object sender, LogAppendedEventArgs e)
    {
      _logView.AppendLogDisplay(e.Timestamp, e.Level, e.AssociatedSystemName, e.Message);
    }
  }
}
