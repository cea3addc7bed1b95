/*
 * Drives the terminal view, which can show traffic from a bare COM port or from a connected
 * sensor's stream. Fills the view's sensor, COM port and baud rate lists, refreshes the port list
 * every second, and rebuilds the sensor list on repository changes, dropping the sensor connection
 * if that sensor is removed. _sensor and _vnSerialPort record the current connections and are null
 * when there is none. Connecting to a sensor requires a VnDevice underneath, and a COM port
 * already used by a sensor is refused.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using TorteDex.Communication;
using TorteDex.Devices;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Views.Terminal;

namespace TorteDex.SensorExplorer.Controllers.Terminal
{
    public class TerminalController
    {
        private readonly TerminalView _terminalView;
        private readonly IElementRepository _elementRepo;

        private VnSerialPort _vnSerialPort;
        private Sensor _sensor;

        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread. It is stopped when the
        /// view is disposed and again in the finalizer.
        /// </summary>
        readonly Timer _comPortUpdateTimer = new Timer();

        public TerminalController(TerminalView terminalView, IElementRepository elementRepository)
        {
            _terminalView = terminalView;
            _elementRepo = elementRepository;

            _terminalView.RequestConnectToComPort += TerminalViewRequestConnectToComPort;
            _terminalView.RequestConnectToSensor += TerminalViewRequestConnectToSensor;
            _terminalView.RequestDisconnectFromComPort += TerminalViewRequestDisconnectFromComPort;
            _terminalView.RequestDisconnectFromSensor += TerminalViewRequestDisconnectFromSensor;
            _elementRepo.RegisterElementListChangedListener(Common.SensorTypeId, SensorsCollectionChanged);

            UpdateSensorListing();
            UpdateComPortListing();
            UpdateBaudrateListing();

            _comPortUpdateTimer.Interval = 1000;
            _comPortUpdateTimer.Tick += ComPortUpdateTimerTick;
            _comPortUpdateTimer.Start();
            _terminalView.Disposed += (s, e) => _comPortUpdateTimer.Stop();
        }

        /// <summary>
        /// Hands the view a port directly without setting _sensor, so this controller's removal
        /// handling does not track this connection.
        /// </summary>
        public void StartDisplayingPreliminarySensorDataCommunication(VnSerialPort vnSerialPort)
        {
            _terminalView.ConnectToSensor(vnSerialPort);
        }

        public void UpdateDisplayAfterFullConnectionToSensorIsMade(Sensor connectedSensor)
        {
            _terminalView.UpdateDisplayAfterFullConnectionToSensorIsMade(connectedSensor);
        }

        /// <summary>
        /// ConnectToSensor resets _sensor to null when the sensor has no VnDevice, so a non-null
        /// _sensor afterwards means the connection was made and the display can be completed.
        /// </summary>
        public void AutomaticallyConnectToSensor(Sensor sensor)
        {
            ConnectToSensor(sensor);
            if (_sensor != null)
                _terminalView.UpdateDisplayAfterFullConnectionToSensorIsMade(sensor);
        }

        private void TerminalViewRequestDisconnectFromSensor(object sender, EventArgs e)
        {
            _terminalView.DisconnectFromSensor();
            _sensor = null;
        }

        private void TerminalViewRequestDisconnectFromComPort(object sender, EventArgs e)
        {
            // The port is disconnected before the view is detached, then released so that the next
            // request creates a new VnSerialPort.
            _vnSerialPort.Disconnect();
            _terminalView.DisconnectFromComPort();
            _vnSerialPort = null;
        }

        /// <summary>
        /// Sets _sensor first, so the error message reads the name from it. A sensor whose
        /// low-level access is not a VnDevice gets an error box and _sensor goes back to null;
        /// otherwise the view is given the device's stream.
        /// </summary>
        private void ConnectToSensor(Sensor sensor)
        {
            _sensor = sensor;
            var vnDevice = _sensor.LowLevelAccess as VnDevice;
            if (vnDevice == null)
            {
                KryptonMessageBox.Show(
                    string.Format(
                        "Unable to connect to sensor ({0}) because it does not appear to be a TorteDex sensor.",
                        _sensor.Name), "Unable To Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _sensor = null;
                return;
            }
            _terminalView.ConnectToSensor(vnDevice.AssociatedSafeSimpleStream);
        }

        private void TerminalViewRequestConnectToSensor(object sender, EventArgs e)
        {
            ConnectToSensor(_terminalView.SelectedSensor);
        }

        private void TerminalViewRequestConnectToComPort(object sender, EventArgs e)
        {
            var comPort = _terminalView.SelectedComPort;
            var baudrate = _terminalView.SelectedBaudrate;

            // Refuses any port whose name exactly equals the serial port of a VnDevice-backed
            // sensor. For example, with a sensor on COM3, selecting COM3 shows an error and
            // nothing is opened.
            var activeSensors = _elementRepo.RetrieveElementList(Common.SensorTypeId).Cast<Sensor>();
            foreach (var s in activeSensors)
            {
                var device = s.LowLevelAccess as VnDevice;
                if (device != null)
                {
                    if (device.SerialPortName == comPort)
                    {
                        KryptonMessageBox.Show(
                            string.Format("Unable to connect to COM port ({0}) since it is being used by the sensor ({1}). Please try connecting directly to the Sensor instead of to the COM port.", comPort, s.Name),
                            "Unable To Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            _vnSerialPort = new VnSerialPort(comPort, baudrate);
            _terminalView.ConnectToComPort(_vnSerialPort);
            _vnSerialPort.Connect();
        }

        private void UpdateBaudrateListing()
        {
            _terminalView.UpdateBaudrateListing(VnDevice.SupportedBaudrates.ToList());
        }

        private void ComPortUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateComPortListing();
        }

        private void SensorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing the connected sensor also disconnects the view from it. Add only needs the
            // listing rebuilt, and any other action, such as Reset or Replace, throws.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (_sensor != null && e.OldItems.Contains(_sensor))
                {
                    _terminalView.DisconnectFromSensor();
                    _sensor = null;
                }
            }
            else if (e.Action != NotifyCollectionChangedAction.Add)
            {
                throw new NotSupportedException("TerminalController does not know what to do.");
            }

            UpdateSensorListing();
        }

        private void UpdateSensorListing()
        {
            var sensors = _elementRepo.RetrieveElementList(Common.SensorTypeId).Cast<Sensor>();
            // Each entry pairs a sensor with its name as read now, so a later rename appears only
            // after the next rebuild.
            var sList = new List<Tuple<Sensor, string>>();
            foreach (var s in sensors)
            {
                sList.Add(new Tuple<Sensor, string>(s, s.Name));
            }
            _terminalView.UpdateSensorListing(sList);
        }

        private void UpdateComPortListing()
        {
            // The port list is read from the system on every call, so ports that are plugged in or
            // removed show up within a second.
            var comPorts = SerialPort.GetPortNames().ToList();
            _terminalView.UpdateComPortListing(comPorts);
        }

        ~TerminalController()
        {
            _elementRepo.UnregisterElementListChangedListener(SensorsCollectionChanged);
            _comPortUpdateTimer.Stop();
        }
    }
}
