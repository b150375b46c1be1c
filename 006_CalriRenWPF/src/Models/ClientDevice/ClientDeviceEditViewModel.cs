/*
 * Backs the add and edit form for a client device. The constructor copies a device into the model
 * and adds the Update and Close actions. Update checks the device ID and hands the model to the
 * parent client edit model. Close asks before it discards any edits.
 */
using System;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Properties;

namespace CalriRen.WPF.Models.ClientDevice
{
    /// <summary>
    /// Adds or edits a device of a client; the result goes to the client edit screen, which stores it
    /// with the client.
    /// </summary>
    public class ClientDeviceEditViewModel : BaseEditViewModel
    {
        private readonly ClientEditViewModel _parent;
        private string _deviceID = string.Empty;
        private string _deviceName = string.Empty;

        public ClientDeviceEditViewModel(ClientDeviceInformation device, ClientEditViewModel parent)
        {
            _parent = parent;
            // Copies the device's same-named properties into this model, and the DeviceID and
            // DeviceName setters call FieldHasChanged along the way.
            Mapper.Map(device, this);
            // A device counts as existing when it has a positive ID or a set creation date; a new
            // device with ID -1 and a default date gets "Add Device".
            FormTitle = ID > 0 || DateCreated != default(DateTime) ? "Edit Device" : "Add Device";
            Actions.Add(new ViewAction("Update", false, (a, o) => DoSave(), (a, o) => HasChanges, standardIcon: StandardIcons.Save));
            Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel(), standardIcon: StandardIcons.Close));
            // Clears the change flag that the mapping raised, so Update stays disabled until the
            // user edits a field.
            HasChanges = false;
        }

        private void DoSave()
        {
            if (DeviceID.IsNullOrWhiteSpace())
            {
                Controller.Message("Please enter the Device ID.", "Invalid input");
                return;
            }
            // The client save stores only devices flagged Edited.
            Edited = true;
            _parent.AddClientDevice(this);
            DoClose(this);
        }

        private void DoCancel()
        {
            if (!HasChanges)
            {
                DoClose(this);
                return;
            }
            Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNo, MessageBoxImages.Information, callback: x =>
            {
                // A callback without a message box result does nothing and leaves the form open.
                if (x?.ModelMessageBox == null) return;
                // Yes goes through DoSave, so a blank device ID still shows the error and keeps
                // the form open.
                if (x.ModelMessageBox.Result == MessageBoxResults.Yes) DoSave();
                else DoClose(this);
            });
        }

        public int ID { get; set; } = -1;
        public int ClientID { get; set; } = -1;
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public bool Edited { get; set; }
        public bool Deleted { get; set; }

        public string DeviceID
        {
            get => _deviceID;
            set
            {
                _deviceID = value;
                FieldHasChanged();
            }
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                FieldHasChanged();
            }
        }
    }
}
