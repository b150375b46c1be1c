/*
 * Loads a profile record from the service, exposes its fields for editing, and saves it back. The
 * constructor registers Save and Close actions, then starts a background chain. The chain reads
 * the database details, asks for the multi-user preference when the version is positive, and only
 * on success runs GetProfile, which maps the returned profile onto these properties. Saving copies
 * the properties into a request and passes the reply to HandleSaveResponse. User-editable
 * properties report through FieldHasChanged, while ID, IsMultiUser and the two dates use
 * NotifyChanged.
 */
using CODE.Framework.Wpf.Mvvm;
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using CODE.Framework.Services.Client;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Properties;
using System;

namespace CalriRen.WPF.Models.Profile
{
    public class ProfileViewModel : BaseEditViewModel
    {
        private int _id;
        private string _licensenumber;
        private string _office;
        private string _address1;
        private string _address2;
        private string _city;
        private string _zipcode;
        private string _comments;
        private string _state;
        private string _country;
        private string _phone1;
        private string _phone2;
        private string _cellphone;
        private string _doctor1;
        private string _doctor2;
        private string _doctor3;
        private string _doctor4;
        private string _doctor5;
        private string _doctor6;
        private string _doctor7;
        private string _doctor8;
        private string _doctor9;
        private string _doctor10;
        private DateTime _datecreated;
        private DateTime _datemodified;
        /// <summary>
        /// Stays false until GetDatabaseDetails gets a successful reply, and also when the database
        /// version is zero or below.
        /// </summary>
        private bool _isMultiUser = false;
        /// <summary>
        /// Starts at 0 and changes only when a loaded profile or the view sets ComPort.
        /// </summary>
        private int _comport = 0;

        public ProfileViewModel()
        {
            // The second delegate returns HasChanges, so the Save action's availability follows
            // whether there are unsaved edits.
            Actions.Add(new ViewAction("Save", false, (action, item) => DoSave(), (action, item) => HasChanges, "", standardIcon: StandardIcons.Save));
            Actions.Add(new ViewAction("Close", false, (action, item) => DoClose(), standardIcon: StandardIcons.Close));
            // Only starts the background work, so the profile fields are still empty when the
            // constructor returns.
            GetDatabaseDetails();
            // Runs straight after the load is started, not after it ends; GetProfile clears
            // HasChanges again once the loaded values are mapped in.
            HasChanges = false;
        }

        private void DoClose()
        {
            // With unsaved edits the user gets Yes, No or Cancel before the view is closed.
            if (HasChanges)
                Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNoCancel, MessageBoxImages.Warning, MessageBoxResults.OK, messageBoxResult => 
                {
                    // A missing result or Cancel leaves the view open; No closes it without
                    // saving.
                    if (messageBoxResult?.ModelMessageBox is null || messageBoxResult.ModelMessageBox.Result == MessageBoxResults.Cancel) return;
                    
                    // DoSave hands the save to AsyncWorker, and this callback goes on to close the
                    // view right after starting it, without waiting for the reply.
                    if (messageBoxResult.ModelMessageBox.Result == MessageBoxResults.Yes) DoSave();
                    StartViewModel.Current.ClosingViewAction();
                    // Calls the overload that takes a view model, not this parameterless method,
                    // so there is no recursion.
                    DoClose(this);
                });
            else
            {
                StartViewModel.Current.ClosingViewAction();
                DoClose(this);
            }
        }

        private void DoSave()
        {
            // Save has no checks of its own; it always forwards to SaveProfileData, whether or not
            // there are changes.
            SaveProfileData();
        }

        private void SaveProfileData()
        {
            AsyncWorker.Execute(() =>
                {
                    SaveProfileResponse response = null;
                    var request = new SaveProfileRequest();
                    // Copies this view model's property values into request.Profile, which comes
                    // from the new request object.
                    Mapper.Map(this, request.Profile);
                    // The lambda assigns the outer variable, so response stays null if the call
                    // never sets it.
                    ServiceClient.Call<ICalriRenService>(s => response = s.SaveProfile(request));
                    return response;
                },
                (response) =>
                {
                    // Any reply, including null, is passed to HandleSaveResponse unchanged.
                    HandleSaveResponse(response);
                    // Called after every save reply, whatever its outcome, because there is no
                    // success check before it.
                    StartViewModel.Current.ClosingViewAction();
                }, this);
        }

        /// <summary>
        /// Public so the profile can be reloaded; GetDatabaseDetails calls it once the multi-user
        /// preference is known.
        /// </summary>
        public void GetProfile()
        {
            AsyncWorker.Execute(() =>
                {
                    GetProfileResponse response = null;
                    var request = new GetProfileRequest();
                    ServiceClient.Call<ICalriRenService>(s => response = s.GetProfile(request));
                    return response;
                },
                (response) =>
                {
                    // A null reply means the call produced no response, which is reported
                    // differently from a reply that carries a failure message.
                    if (response == null)
                        Controller.Message("Could not contact service!", Resources.MessageHeader_ServiceError, MessageBoxButtons.OK, MessageBoxImages.Warning);
                    else if (!response.Success)
                        Controller.Message(response.FailureInformation, Resources.MessageHeader_ServiceError, MessageBoxButtons.OK, MessageBoxImages.Warning);
                    else
                    {
                        // Overwrites the properties with the stored profile, including ID and the
                        // two dates.
                        Mapper.Map(response.Profile, this);
                        // Cleared after mapping so that loaded values are not treated as unsaved
                        // edits.
                        HasChanges = false;
                    }
                }, this);
        }

        /// <summary>
        /// Builds one combined result on the worker side, so the completion callback deals with a
        /// single GetMultiUserPreferenceResponse whether the version call or the preference call
        /// failed.
        /// </summary>
        private void GetDatabaseDetails()
        {
            // The try covers starting the work; an exception raised there is logged instead of
            // leaving the constructor.
            try
            {
                AsyncWorker.Execute(() =>
                    {
                        // Starts as an empty response so the variable is set even before the call
                        // assigns the real reply.
                        GetDatabaseDetailsResponse dbVersionDetailsResponse = new GetDatabaseDetailsResponse();
                        ServiceClient.Call<ICalriRenService>(s => dbVersionDetailsResponse = s.GetDatabaseDetails(new GetDatabaseDetailsRequest()));
                        // A missing reply becomes an explicit failure, so the Success check below
                        // never meets null.
                        if (dbVersionDetailsResponse == null)
                            dbVersionDetailsResponse = new GetDatabaseDetailsResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                        if (dbVersionDetailsResponse.Success)
                        {
                            // For example, version 0 returns a successful single-user result
                            // without calling GetMultiUserPreference.
                            if (dbVersionDetailsResponse.DatabaseDetails.Version <= 0)
                                return new GetMultiUserPreferenceResponse { Success = true, IsMultiUser = false};
                            var response = new GetMultiUserPreferenceResponse();
                            ServiceClient.Call<ICalriRenService>(s => response = s.GetMultiUserPreference(new GetMultiUserPreferenceRequest()));
                            // A null preference reply becomes a failure with the same
                            // communication message used above.
                            return response ?? new GetMultiUserPreferenceResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                        }
                        // Reached only when the database details call failed, so Success is false
                        // here and its failure text is passed through.
                        return new GetMultiUserPreferenceResponse { Success = dbVersionDetailsResponse.Success, FailureInformation = dbVersionDetailsResponse.FailureInformation };
                    },
                    (response) =>
                    {
                        // Every path above returns a non-null response, so no null check is needed
                        // before reading Success.
                        if (!response.Success)
                            Controller.Message(response.FailureInformation, "Message", MessageBoxButtons.OK, MessageBoxImages.Warning);
                        else
                        {
                            // IsMultiUser is set before GetProfile starts, so it is already known
                            // when the profile fields arrive.
                            IsMultiUser = response.IsMultiUser;
                            GetProfile();
                        }
                    }, this);
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Exception);
            }
        }

        /// <summary>
        /// Uses NotifyChanged rather than FieldHasChanged, because the value comes from the
        /// service, not from an edit.
        /// </summary>
        public bool IsMultiUser
        {
            get => _isMultiUser;
            set
            {
                _isMultiUser = value;
                NotifyChanged("IsMultiUser");
            }
        }

        /// <summary>
        /// Set by the profile mapping and copied back into the save request; it reports through
        /// NotifyChanged, not FieldHasChanged.
        /// </summary>
        public int ID
        {
            get => _id;
            set
            {
                _id = value;
                NotifyChanged("ID");
            }
        }

        /// <summary>
        /// Each editable profile field from here on stores the value and calls FieldHasChanged with
        /// its own property name.
        /// </summary>
        public string LicenseNumber
        {
            get => _licensenumber;
            set
            {
                _licensenumber = value;
                FieldHasChanged("LicenseNumber");
            }
        }

        /// <summary>
        /// Integer field with a default of 0; like the text fields, it reports through
        /// FieldHasChanged.
        /// </summary>
        public int ComPort
        {
            get => _comport;
            set
            {
                _comport = value;
                FieldHasChanged("ComPort");
            }
        }

        public string Office
        {
            get => _office;
            set
            {
                _office = value;
                FieldHasChanged("Office");
            }
        }

        public string Address1
        {
            get => _address1;
            set
            {
                _address1 = value;
                FieldHasChanged("Address1");
            }
        }

        public string Address2
        {
            get => _address2;
            set
            {
                _address2 = value;
                FieldHasChanged("Address2");
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                FieldHasChanged("City");
            }
        }

        public string ZipCode
        {
            get => _zipcode;
            set
            {
                _zipcode = value;
                FieldHasChanged("ZipCode");
            }
        }

        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                FieldHasChanged("Comments");
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                FieldHasChanged("State");
            }
        }

        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                FieldHasChanged("Country");
            }
        }

        public string Phone1
        {
            get => _phone1;
            set
            {
                _phone1 = value;
                FieldHasChanged("Phone1");
            }
        }

        public string Phone2
        {
            get => _phone2;
            set
            {
                _phone2 = value;
                FieldHasChanged("Phone2");
            }
        }

        public string CellPhone
        {
            get => _cellphone;
            set
            {
                _cellphone = value;
                FieldHasChanged("CellPhone");
            }
        }

        /// <summary>
        /// Doctor1 to Doctor10 are ten separate fields rather than a list, so each needs its own
        /// property and FieldHasChanged name for mapping and binding.
        /// </summary>
        public string Doctor1
        {
            get => _doctor1;
            set
            {
                _doctor1 = value;
                FieldHasChanged("Doctor1");
            }
        }

        public string Doctor2
        {
            get => _doctor2;
            set
            {
                _doctor2 = value;
                FieldHasChanged("Doctor2");
            }
        }

        public string Doctor3
        {
            get => _doctor3;
            set
            {
                _doctor3 = value;
                FieldHasChanged("Doctor3");
            }
        }

        public string Doctor4
        {
            get => _doctor4;
            set
            {
                _doctor4 = value;
                FieldHasChanged("Doctor4");
            }
        }

        public string Doctor5
        {
            get => _doctor5;
            set
            {
                _doctor5 = value;
                FieldHasChanged("Doctor5");
            }
        }

        public string Doctor6
        {
            get => _doctor6;
            set
            {
                _doctor6 = value;
                FieldHasChanged("Doctor6");
            }
        }

        public string Doctor7
        {
            get => _doctor7;
            set
            {
                _doctor7 = value;
                FieldHasChanged("Doctor7");
            }
        }

        public string Doctor8
        {
            get => _doctor8;
            set
            {
                _doctor8 = value;
                FieldHasChanged("Doctor8");
            }
        }

        public string Doctor9
        {
            get => _doctor9;
            set
            {
                _doctor9 = value;
                FieldHasChanged("Doctor9");
            }
        }

        public string Doctor10
        {
            get => _doctor10;
            set
            {
                _doctor10 = value;
                FieldHasChanged("Doctor10");
            }
        }

        /// <summary>
        /// The two dates report through NotifyChanged rather than FieldHasChanged; they are set by
        /// mapping the loaded profile.
        /// </summary>
        public DateTime DateCreated
        {
            get => _datecreated;
            set
            {
                _datecreated = value;
                NotifyChanged("DateCreated");
            }
        }

        /// <summary>
        /// Same pattern as DateCreated: it is filled from the loaded profile and copied back into
        /// the save request with the other properties.
        /// </summary>
        public DateTime DateModified
        {
            get => _datemodified;
            set
            {
                _datemodified = value;
                NotifyChanged("DateModified");
            }
        }
    }
}
