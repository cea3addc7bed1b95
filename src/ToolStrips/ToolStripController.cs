/*
 * Turns tool-strip view requests into calls on the data system, playback, data logger and sensor
 * devices. The constructor stores its collaborators and subscribes one handler to each of nine
 * view events, and each handler runs whenever the view raises its event. Mode and logging requests
 * are coordinated: starting a recording first takes the data system out of playback mode, and
 * switching to live data first stops a playback that is still playing. The tare handlers reach
 * from the selected sensor element, or from every sensor element, to its low-level device, tare
 * only devices flagged IsVn100, and then post a message to the status bar.
 */
using System;
using TorteDex.Devices;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.ToolStrips;

namespace TorteDex.SensorExplorer.Controllers.ToolStrips
{
    /// <summary>
    /// This class' goal is to handle the Data Logging and Data Playback features, from both the GUI perspective, and the
    /// code perspective.
    /// </summary>
    public class ToolStripController
    {
        /// <summary>
        /// The _ts stands for tool strip.  The purpose is to reference back to the "parent" of this class and impact
        /// the results of it's variables.
        /// </summary>
        private readonly IToolStripView _ts;
        private readonly ISensorSystem _sensorSystem;
        private readonly ISimplePlayback _simplePlayback;
        private readonly IDataSystem _dataSystem;
        private readonly IDataLogger _dataLogger;
        private readonly IHacks _hacks;
        private readonly IElementRepository _elementRepo;
        private readonly IStatusBarNotify _statusBarNotify;

        public ToolStripController(IToolStripView toolStripView, ISensorSystem sensorSystem,
            ISimplePlayback simplePlayback, IDataSystem dataSystem, IDataLogger dataLogger, IHacks hacks, IElementRepository elementRepo,
            IStatusBarNotify statusBarNotify)
        {
            _ts = toolStripView;
            _sensorSystem = sensorSystem;
            _simplePlayback = simplePlayback;
            _dataSystem = dataSystem;
            _dataLogger = dataLogger;
            _hacks = hacks;
            _elementRepo = elementRepo;
            _statusBarNotify = statusBarNotify;

            //wire up the view events
            _ts.RequestTareAllSensors += TsRequestTareAllSensors;
            _ts.RequestTareCurrentSensor += TsRequestTareCurrentSensor;            
            _ts.RequestChangeDataMode += TsRequestChangeDataMode;
            _ts.RequestStartDataLogging += TsRequestStartDataLogging;
            _ts.RequestStartDataPlayback += TsRequestStartDataPlayback;
            _ts.RequestStopDataLogging += TsRequestStopDataLogging;
            _ts.RequestStopDataPlayback += TsRequestStopDataPlayback;
            _ts.RequestPauseLiveData += TsRequestPauseLiveData;
            _ts.RequestResumeLiveData += TsRequestResumeLiveData;
        }

        private void TsRequestResumeLiveData(object sender, EventArgs e)
        {
            _dataSystem.ResumeLiveData();
        }

        private void TsRequestPauseLiveData(object sender, EventArgs e)
        {
            _dataSystem.PauseLiveData();
        }

        private void TsRequestStopDataPlayback(object sender, EventArgs e)
        {                        
            _simplePlayback.Stop();
        }

        private void TsRequestStopDataLogging(object sender, EventArgs e)
        {
            //stop recording where the recording session was last "started"
            _dataLogger.StopRecording();
        }

        private void TsRequestStartDataLogging(object sender, EventArgs e)
        {
            // A recording starts only once the data system is out of playback mode. Playback is
            // switched to LiveData first, and any other mode is left unchanged.
            if (_dataSystem.DataMode == DataMode.Playback)
            {
                _dataSystem.ChangeDataMode(DataMode.LiveData);
            }
            //start recording from where the data system was last told to "start recording"
            _dataLogger.StartNewRecording();
        }

        private void TsRequestStartDataPlayback(object sender, EventArgs e)
        {                       
            _simplePlayback.Play();
        }        

        private void TsRequestChangeDataMode(object sender, SingleValueEventArgs<DataMode> e)
        {
            if (e.Item == DataMode.LiveData)
            {
                // Playback is stopped only when its State is Playing, and it is stopped before the
                // mode switch, so it is halted before the data system leaves playback mode.
                if (_simplePlayback.State == PlaybackState.Playing)
                {
                    _simplePlayback.Stop();
                }
                _dataSystem.ChangeDataMode(DataMode.LiveData);
            }
            else
            {
                // Every value other than LiveData lands here, so any further DataMode value would
                // also select Playback.
                _dataSystem.ChangeDataMode(DataMode.Playback);
            }
            
        }

        private void TsRequestTareCurrentSensor(object sender, EventArgs e)
        {
            //get the current selected Element, which is also the current selected Sensor.
            if (_elementRepo.PrimarySelectedElement == null)
            {
                return;
            }
            // The handler returns without a message when nothing is selected, when the selection
            // is not a Sensor, or when the sensor's LowLevelAccess is not a VnDevice.
            var sensorMaybe = _elementRepo.PrimarySelectedElement as Sensor;
            if (sensorMaybe == null)
            {
                return;
            }
            var device = sensorMaybe.LowLevelAccess as VnDevice;

            if (device == null)
            {
                return;
            }
            // Only devices reporting IsVn100 are tared and announced. Other VnDevice types get
            // neither a tare nor a status message.
            if (device.IsVn100)
            {
                ((Vn100)device).Tare(true);
                _statusBarNotify.UpdateStatusBar(sensorMaybe.Name + " tared");
            }

        }

        private void TsRequestTareAllSensors(object sender, EventArgs e)
        {
            //retrieve all the sensors
            var sensorElementList = _elementRepo.RetrieveElementList(Model.Common.SensorTypeId);
            // The foreach casts each element to Sensor, so the retrieved list must hold only
            // Sensor instances. An element of another type throws InvalidCastException.
            foreach (Sensor s in sensorElementList)
            {
                var device = s.LowLevelAccess as VnDevice;
                // Sensors without a VnDevice, or whose device is not flagged IsVn100, are skipped
                // silently.
                if (device == null) continue;
                if (!device.IsVn100) continue;
                var vn = device as Vn100;
                //do a tare for every sensor
                vn.Tare(true);
            }
            // This message is posted after the loop even when nothing was tared, for example when
            // the sensor list is empty.
            _statusBarNotify.UpdateStatusBar("All sensors tared");
        }
    }
}
