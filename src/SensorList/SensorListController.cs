/*
 * Keeps a list view of sensors in step with the element repository and synchronises the selection
 * in both directions. Each sensor added to the repository becomes a list item tagged with that
 * sensor, carrying its image, the common commands of the first device package that can handle it,
 * and a SensorSyncer that keeps the item name current. Selecting an item asks the repository to
 * change the primary selection, and a PrimarySelectedSensor change from the sensor system
 * reselects the matching item. Two flags stop each direction from echoing back into the other.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.ItemList;
using TorteDex.SensorExplorer.Model.Extensions;
using System.Collections.Generic;

namespace TorteDex.SensorExplorer.Controllers.SensorList
{
    public class SensorListController
    {
        private readonly IItemListView _sensorListView;
        private readonly ISensorSystem _sensorSystem;
        private readonly IProgram _program;
        private readonly IElementRepository _elementRepo;

        public SensorListController(IItemListView sensorListView, ISensorSystem sensorSystem, IProgram program, IElementRepository elementRepo)
        {
            _sensorListView = sensorListView;
            _sensorSystem = sensorSystem;
            _program = program;
            _elementRepo = elementRepo;

            _sensorListView.RequestAddItem += SensorListViewRequestAddDevice;
            _sensorListView.RequestRemoveItem += SensorListViewRequestRemoveDevice;
            _sensorListView.SelectedItems.CollectionChanged += SelectedItemsCollectionChanged;
            _sensorListView.IsViewOptionsEnabled = false;
            _elementRepo.RegisterElementListChangedListener(Common.SensorTypeId, SensorsCollectionChanged);
            _sensorSystem.PropertyChanged += SensorBankPropertyChanged;
        }

        /// <summary>
        /// Re-entrancy guards: each is true only while this controller is itself changing the other
        /// side's selection, so the change notification that results is ignored instead of bouncing
        /// back.
        /// </summary>
        private bool _iChangedTheSensorBankPrimarySelectedSensorProperty = false;
        private bool _iChangedTheSensorListSelectedSensorProperty = false;

        private void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_iChangedTheSensorListSelectedSensorProperty) return;

            // Only Add actions are handled, and only the first new item is used; removals leave
            // the repository selection unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var newSelectedItem = (ItemListItem)e.NewItems[0];
                _iChangedTheSensorBankPrimarySelectedSensorProperty = true;
                _elementRepo.RequestChangePrimarySelectedElement(newSelectedItem.Tag);
                _iChangedTheSensorBankPrimarySelectedSensorProperty = false;
            }
        }

        private void SensorListViewRequestRemoveDevice(object sender, EventArgs e)
        {
            // Iterates over a snapshot, so any change to the selection caused by a disconnect does
            // not disturb the loop. Every tag is cast to Sensor.
            var itemListItems = new List<ItemListItem>(_sensorListView.SelectedItems);
            foreach (var ili in itemListItems)
            {
                _program.DisconnectSensorFromSystem((Sensor) ili.Tag);
            }
        }

        private void SensorBankPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PrimarySelectedSensor")
            {
                if (_iChangedTheSensorBankPrimarySelectedSensorProperty) return;

                // Finds the item whose tag is the repository's current primary element. If none
                // matches, the list selection is simply left empty.
                var ili = _sensorListView.ItemList.Where(x => x.Tag == _elementRepo.PrimarySelectedElement);
                _iChangedTheSensorListSelectedSensorProperty = true;
                _sensorListView.SelectedItems.Clear();
                if (ili.Count() > 0)
                {
                    _sensorListView.SelectedItems.Add(ili.First());
                }
                _iChangedTheSensorListSelectedSensorProperty = false;
            }
        }

        private void SensorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Sensor s in e.NewItems)
                {
                    // The syncer is not stored anywhere, but its handler on the sensor's
                    // PropertyChanged event keeps it alive for as long as the sensor is.
                    var newItem = new ItemListItem();
                    newItem.Tag = s;
                    if (s.Image != null) newItem.DisplayImage = s.Image;

                    new global::SensorExplorer.Controllers.SensorList.SensorSyncer(s, newItem);

                    var packages = _elementRepo.RetrieveElementList(Common.DevicePackageTypeId).Cast<ISensorPackageV1>();
                    // The first package whose CanHandleThisSensor accepts the sensor supplies the
                    // commands, and First throws if no package does. The commands are copied into
                    // a new dictionary for the item.
                    var package = packages.Where(x => x.CanHandleThisSensor(s)).First();
                    newItem.CommonDeviceCommands =
                        new Dictionary<string, EventHandler>(package.GetCommonCommandsForDevice(s));

                    _sensorListView.ItemList.Add(newItem);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Sensor s in e.OldItems)
                {
                    // Every removed sensor is expected to have an item; First throws if no item
                    // has that sensor as its tag.
                    var ili =
                        _sensorListView.ItemList.Where(x => x.Tag == s).First();
                    _sensorListView.ItemList.Remove(ili);
                }
            }
        }

        private void SensorListViewRequestAddDevice(object sender, EventArgs e)
        {
            _program.AttemptConnectionToNewSensor();
        }
    }
}

namespace SensorExplorer.Controllers.SensorList
{
    /// <summary>
    /// Keeps one list item's name set to the sensor's name and model, joined by " | ". The name is
    /// set once on construction and again on each Name change; a change to Model alone does not
    /// update it.
    /// </summary>
    public class SensorSyncer
    {
        private readonly Sensor _sensor;
        private readonly ItemListItem _ili;

        public SensorSyncer(Sensor sensorToSync, ItemListItem itemListItem)
        {
            _sensor = sensorToSync;
            _ili = itemListItem;

            _sensor.PropertyChanged += SensorPropertyChanged;
            SyncDisplayName();
        }

        private void SensorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    SyncDisplayName();
                    break;
            }
        }

        private void SyncDisplayName()
        {
            _ili.Name = _sensor.Name + " | " + _sensor.Model;
        }
    }
}
