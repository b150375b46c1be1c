/*
 * Collects an office name and saves it into a profile through ICalriRenService. Save is enabled
 * only while OfficeText is not blank. It runs the service call on a background worker under
 * ModelStatus.Saving, closes the dialog on success, and on failure shows the failure text while
 * the dialog stays open. The whole Profile object is sent with Office overwritten, so callers set
 * Profile before saving.
 */
using System.Linq;

using CODE.Framework.Wpf.Mvvm;

using CalriRen.Services.Contracts;
using CODE.Framework.Services.Client;

namespace CalriRen.WPF.Models.Common
{
    public class NetworkOfficeLocationViewModel : MessageBoxViewModel
    {
        private string _officeText = string.Empty;
        /// <summary>
        /// Starts as an empty profile, so Profile is not null unless a caller assigns null.
        /// </summary>
        private ProfileInformation _profile = new ProfileInformation();

        #region Constructor

        public NetworkOfficeLocationViewModel()
        {
            Actions.Add(new ViewAction("Save", false, (a, o) =>
                {
                    // Result becomes Yes before the save outcome is known and stays Yes even if
                    // the save fails.
                    Result = MessageBoxResults.Yes;
                    SaveOfficeData();

                }, (a, o) => !string.IsNullOrWhiteSpace(OfficeText)) { IsDefault = true});
            Actions.Add(new ViewAction("Cancel", false, (a, o) =>
                {
                    Result = MessageBoxResults.Cancel;
                    Controller.CloseViewForModel(this);
                }) { IsDefault = false });
        }
        #endregion

        private void SaveOfficeData()
        {
            AsyncWorker.Execute(() =>
            {
                var response = new SaveProfileResponse();

                // Written into the shared Profile object before the call, so the profile keeps the
                // new office even when the save fails.
                Profile.Office = OfficeText;

                ServiceClient.Call<ICalriRenService>(s =>
                {
                    response = s.SaveProfile(new SaveProfileRequest()
                    {
                        Profile = Profile
                    });
                });
                // A null reply is replaced with a failure response so the completion callback can
                // read Success and FailureInformation directly.
                if (response == null) response = new SaveProfileResponse() { Success = false, FailureInformation = "Unable to communicate with the service." };
                return response;
            }, response =>
            {
                // Runs after the worker finishes; on failure the message box appears and the
                // dialog stays open for another try.
                if (!response.Success)
                    Controller.Message(response.FailureInformation, "Message", MessageBoxButtons.OK, MessageBoxImages.Warning);
                else 
                    Controller.CloseViewForModel(this);
            }, this, ModelStatus.Saving);
        }


        public string OfficeText
        {
            get => _officeText;
            set
            {
                _officeText = value;
                NotifyChanged(() => OfficeText);
                // Re-evaluates Save's can-execute as the text changes, for example enabling it
                // once "A" is typed; the caption check keeps the indexer from being used when no
                // Save action exists.
                if (Actions.Any(x => x.Caption == "Save")) Actions["Save"].InvalidateCanExecute();
            }
        }

        public ProfileInformation Profile
        {
            get => _profile;
            set
            {
                _profile = value;
                NotifyChanged(() => Profile);
            }
        }
    }
}
