/*
 * Turns the logger view's record/stop and reset requests into calls on the data logger. The
 * record/stop request acts as a toggle. While recording it stops the recording. While not
 * recording it starts a new recording, first switching the data system back to live data if it is
 * in playback.
 */
using System;
using System.Collections.Specialized;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Views.Data.Logging;

namespace TorteDex.SensorExplorer.Controllers.DataLogger
{
  public class DataLoggerController
  {
    private readonly IDataLoggerView _dataLoggerView;
    private readonly IDataLogger _dataLogger;
    private readonly IProgram _program;
    private readonly IDataSystem _dataSystem;

    public DataLoggerController (IDataLoggerView dataLoggerView, IDataLogger dataLogger, IProgram program, IDataSystem dataSystem)
    {
      _dataSystem = dataSystem;
      _dataLoggerView = dataLoggerView;
      _dataLogger = dataLogger;
      _program = program;

      _dataLoggerView.RequestRecordStop += DataLoggerViewRequestRecordStop;
      _dataLoggerView.RequestReset += DataLoggerViewRequestReset;
    }

    private void DataLoggerViewRequestReset (object sender, EventArgs e)
    {
      _dataLogger.Reset();
    }

    private void DataLoggerSensorsCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
    {
      _dataLoggerView.SensorList.Clear();
    }

    private void DataLoggerViewRequestRecordStop (object sender, EventArgs e)
    {
      if (_dataLogger.CurrentMode == DataLoggingMode.Recording)
      {
        _dataLogger.StopRecording();
      }
      else if (_dataLogger.CurrentMode == DataLoggingMode.NotRecording)
      { 
        // The switch happens before StartNewRecording, so the new recording begins with the data
        // system in live mode.
        if (_dataSystem.DataMode == DataMode.Playback)
        {
          _dataSystem.ChangeDataMode(DataMode.LiveData);
        }
        _dataLogger.StartNewRecording();
      }
      else
      {
        throw new NotImplementedException();
      }
    }

  }
}
