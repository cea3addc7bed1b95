
/*
 * Broadcasts log entries as events, stamping each with the local time when it is appended; nothing
 * is stored, so an entry appended while no handler is subscribed is lost.
 */
namespace TorteDex.SensorExplorer.Model.Logging
{
  public enum LogLevel { Info, Warning, Error }

  public class LogAppendedEventArgs : EventArgs
  {
    public DateTime Timestamp;
    public LogLevel Level;
    public string AssociatedSystemName, Message;
  }

  public interface ILoggingSystem
  {
    event EventHandler<LogAppendedEventArgs> LogAppended;
    void AppendLog(LogLevel level, string associatedSystemName, string message);
  }

  public class LoggingSystem : ILoggingSystem
  {
    public event EventHandler<LogAppendedEventArgs> LogAppended;

    public void AppendLog(LogLevel level, string associatedSystemName, string message)
    {
      // Handlers run synchronously on the thread that appends the entry.
      if (LogAppended != null)
        LogAppended(this, new LogAppendedEventArgs { Timestamp = DateTime.Now, Level = level, AssociatedSystemName = associatedSystemName, Message = message });
    }
  }
}
