/*
 * Connects the project view's user requests to the model. The constructor subscribes one private
 * handler per view event, and each handler forwards the event payload to the program, graphing,
 * playback, data, map, import, polling or selection subsystem. Most handlers are a single
 * delegation. The exceptions are the generic action dispatcher, the sensor command runner that
 * reports device errors in a message box, playback that halts a running playback before loading
 * new data, and deletion, which asks for confirmation first.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.Mapping;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.ProgramSystems;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.Projects;
using TorteDex.Devices;

namespace TorteDex.SensorExplorer.Controllers.Project
{
    public class ProjectController
    {
        private readonly IProjectView _projectView;
        private readonly IProgram _program;
        private readonly IGraphingSystem _graphingSystem;
        private readonly ISimplePlayback _playback;
        private readonly IDataSystem _dataSystem;
        private readonly ISensorSystem _sensorSystem;
        private readonly IHacks _hacks;
        private readonly IMapSystem _mapSystem;
        private readonly IDataImportSystem _dataImportSystem;
        private readonly IElementRepository _elementRepo;

        /// <summary>
        /// Every subscription is made here and none is removed, so the view's events keep this
        /// controller reachable for as long as the view lives.
        /// </summary>
        public ProjectController(IProjectView projectView, IProgram program, IGraphingSystem graphingSystem, ISimplePlayback playback, IDataSystem dataSystem, ISensorSystem sensorSystem, IHacks hacks, IMapSystem mapSystem, IDataImportSystem dataImportSystem, IElementRepository elementRepository)
        {
            _projectView = projectView;
            _program = program;
            _graphingSystem = graphingSystem;
            _playback = playback;
            _dataSystem = dataSystem;
            _sensorSystem = sensorSystem;
            _hacks = hacks;
            _mapSystem = mapSystem;
            _dataImportSystem = dataImportSystem;
            _elementRepo = elementRepository;

            _projectView.RequestAction += ProjectViewRequestAction;
            _projectView.UserChangedSelectedDomainObject += ProjectViewUserChangedSelectedDomainObject;
            _projectView.RequestAddSensor += ProjectViewRequestAddSensor;
            _projectView.RequestAddGraph += ProjectViewRequestAddGraph;
            _projectView.RequestRemoveGraph += ProjectViewRequestRemoveGraph;
            _projectView.RequestDeleteDataSet += ProjectViewRequestDeleteRecording;
            _projectView.RequestPlaybackDataSet += ProjectViewRequestPlaybackRecording;
            _projectView.RequestExportDataSet += ProjectViewRequestExportData;
            _projectView.RequestDisconnectSensor += ProjectViewRequestDisconnectSensor;
            _projectView.RequestPerformSensorCommand += ProjectViewRequestPerformSensorCommand;
            _projectView.RequestNewPollingAgent += ProjectViewRequestNewPollingAgent;
            _projectView.RequestNewDerivedDataStream += ProjectViewRequestNewDerivedDataStream;
            _projectView.RequestNewMap += ProjectViewRequestNewMap;
            _projectView.RequestPlaceAsCameraInNewMap += ProjectViewRequestPlaceAsCameraInNewMap;
            _projectView.RequestImportDataLog += ProjectViewRequestImportDataLog;
        }

        /// <summary>
        /// Dispatches on the action type. The argument is cast with as, so a payload of the wrong
        /// type reaches the program method as null instead of failing here. Any action type not
        /// listed raises NotSupportedException.
        /// </summary>
        private void ProjectViewRequestAction(object sender, RequestActionEventArgs e)
        {
            switch (e.ActionType)
            {
                case RequestAction.LocationView:
                    _program.PerformActionViewPathOnEarth(e.ActionArguments as IDataSet);
                    break;
                case RequestAction.PlaybackLocationView:
                    _program.PerformActionPlaybackPathOnEarth(e.ActionArguments as IDataSet);
                    break;
                case RequestAction.PlaybackLocationViewForSamsung:
                    _program.PerformActionPlaybackPathForSamsung(e.ActionArguments as IDataSet);
                    break;
                // This case expects a DataStream array as its argument, while the sensor cases
                // below expect a Sensor.
                case RequestAction.InsDevelopmentGraphs:
                    _program.DisplayInsDevelopmentGraphs(e.ActionArguments as DataStream[]);
                    break;
                case RequestAction.PlaceSensorAsObjectInNewMap:
                    _program.PlaceSensorAsObjectInNewMap(e.ActionArguments as Sensor);
                    break;
                case RequestAction.PlaceSensorAsCameraInNewPanoramicView:
                    _program.PlaceSensorAsCameraInNewPanoramicView(e.ActionArguments as Sensor);
                    break;
                case RequestAction.Perform3dMagnetometerHardIronCorrection:
                    // This older hard-iron request is not performed: it raises an exception whose
                    // message points to the new 3D algorithm, which the next case handles.
                    throw new Exception("Only the new 3D HSI algorithm is supported now.");
                case RequestAction.Perform3dMagnetometerHardIronCorrectionNew:
                    _program.Perform3DHardSoftIronCalibrationNew(e.ActionArguments as Sensor);
                    break;
                case RequestAction.Perform2dMagnetometerHardSoftIronCorrection:
                    _program.Perform2DHardSoftIronCalibration(e.ActionArguments as Sensor);
                    break;
                case RequestAction.PerformHsi:
                    _program.PerformHardSoftIronCalibration(e.ActionArguments as Sensor);
                    break;
                case RequestAction.WriteHsiCoefficientsToSensor:
                    _program.WriteLastComputedHsiParameters(e.ActionArguments as Sensor);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void ProjectViewRequestImportDataLog(object sender, EventArgs e)
        {
            _dataImportSystem.PerformDataImport();
        }

        private void ProjectViewRequestPlaceAsCameraInNewMap(object sender, SingleValueEventArgs<Sensor> e)
        {
            // The camera is attached to the map returned by the creation call, so the
            // sensor-linked camera becomes that new map's main camera.
            var map = _mapSystem.CreateNewMapAndWaitForLoad();
            map.MainCamera = _mapSystem.CreateCameraLinkedToSensor(e.Item);
        }

        private void ProjectViewRequestNewMap(object sender, EventArgs e)
        {
            _mapSystem.CreateNewMap();
        }

        private void ProjectViewRequestNewDerivedDataStream(object sender, EventArgs e)
        {
            _program.CreateNewDerivedDataStream();
        }

        /// <summary>
        /// Item1 is the sensor, and Item2 is the integer passed unchanged to the polling agent
        /// factory.
        /// </summary>
        private void ProjectViewRequestNewPollingAgent(object sender, DoubleValueEventArgs<Sensor, int> e)
        {
            _hacks.CreatePollingAgent(e.Item1, e.Item2);
        }

        /// <summary>
        /// Runs a command handler supplied with the event, passing Item1 (the sensor) as the
        /// sender. Only VnDeviceException is caught and shown as an error box; other exceptions
        /// from the command propagate back to whoever raised the view event.
        /// </summary>
        private void ProjectViewRequestPerformSensorCommand(object sender, DoubleValueEventArgs<Sensor, EventHandler> e)
        {
            try
            {
                e.Item2(e.Item1, EventArgs.Empty);
            }
            catch (VnDeviceException vde)
            {
                KryptonMessageBox.Show(vde.Message, "Sensor Error Received", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ProjectViewRequestDisconnectSensor(object sender, SingleValueEventArgs<Sensor> e)
        {
            _program.DisconnectSensorFromSystem(e.Item);
        }

        private void ProjectViewRequestExportData(object sender, SingleValueEventArgs<IDataSet> e)
        {
            _dataSystem.ExportDataRecording(e.Item);
        }

        private void ProjectViewRequestPlaybackRecording(object sender, SingleValueEventArgs<IDataSet> e)
        {
            // A playback that is already running is halted before new data is loaded. In any other
            // state the load happens directly, and playback always starts afterwards.
            if (_playback.State == PlaybackState.Playing)
                _playback.Stop();
            _playback.LoadPlaybackData(e.Item);
            _playback.Play();
        }

        private void ProjectViewRequestDeleteRecording(object sender, SingleValueEventArgs<IDataSet> e)
        {
            // Button2 (No) is the default button, so pressing Enter keeps the data set; only an
            // explicit Yes removes it.
            var result = KryptonMessageBox.Show("Are you sure you want to delete this DataSet?", "Delete DataSet Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                _dataSystem.RemoveDataSet(e.Item);
            }
        }

        private void ProjectViewRequestRemoveGraph(object sender, SingleValueEventArgs<Model.Graphing.Graph> e)
        {
            _graphingSystem.RemoveGraph(e.Item);
        }

        private void ProjectViewRequestAddGraph(object sender, EventArgs e)
        {
            // Graph creation is requested from the program, while graph removal goes straight to
            // the graphing system.
            _program.CreateNewGraph();
        }

        private void ProjectViewRequestAddSensor(object sender, EventArgs e)
        {
            _program.AttemptConnectionToNewSensor();
        }
        
        private void ProjectViewUserChangedSelectedDomainObject(object sender, UserChangedSelectedDomainObjectEventArgs e)
        {
            // Selection is not applied here. It is sent as a request to the element repository,
            // which holds the primary selected element.
            _elementRepo.RequestChangePrimarySelectedElement(e.SelectedDomainObject);
        }

    }
}
