using System;
using System.IO;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Properties;

namespace CalriRen.WPF.Models
{
    /// <summary>
    /// Base view model that contains basic common fields for view models used with edit view types
    /// </summary>
    public class BaseEditViewModel : BaseViewModel
    {
        private bool _haschanges;
        public bool HasChanges
        {
            get => _haschanges;
            set
            {
                _haschanges = value; 
                NotifyChanged("HasChanges");
                // Actions are invalidated on every set, even when the value is unchanged, so their
                // enabled state follows HasChanges.
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// Notifies the base model that a field has changed so actions are updated
        /// </summary>
        /// <param name="fieldName">The name of the field that has changed</param>
        public void FieldHasChanged([System.Runtime.CompilerServices.CallerMemberName] string fieldName = "")
        {
            HasChanges = true;
            // Setting HasChanges already invalidates actions, but invalidating again after the
            // field notification lets them see the new field value too.
            NotifyChanged(fieldName);
            InvalidateAllActions();
        }

        /// <summary>
        /// Common base method to handle standard save responses
        /// </summary>
        protected void HandleSaveResponse(BaseResponse response)
        {
            //Validate the save happened properly
            if (response == null)
            {
                // A null or failed response leaves the view open with its edits, and only a
                // successful response closes it.
                Controller.Message("Could not communicate with services!", Resources.MessageHeader_SaveError, MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }

            if (!response.Success)
            {
                Controller.Message(response.FailureInformation, Resources.MessageHeader_SaveError, MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }

            //Save must have worked
            Controller.CloseViewForModel(this);
        }

        protected virtual void Invalidate()
        {
            InvalidateAllActions();
        }
    }

    /// <summary>
    /// Base view model that contains basic common fields for view models used with list view types
    /// </summary>
    public class BaseListViewModel : BaseViewModel
    {
        
    }

    /// <summary>
    /// Base common fields used for all view model types
    /// </summary>
    public class BaseViewModel : ViewModel
    {
        private string _formTitle;
        public string FormTitle
        {
            get => _formTitle;
            set
            {
                _formTitle = value; 
                NotifyChanged("FormTitle");
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// Closes a provided ViewModel
        /// </summary>
        /// <param name="model">ViewModel to be closed</param>
        protected void DoClose(ViewModel model)
        {
            // A null model throws rather than being passed on to CloseViewForModel.
            if (model == null)
                throw new Exception("Provided Model was NULL.");

            Controller.CloseViewForModel(model);
        }

        /// <summary>
        /// Common base method to handle standard report responses
        /// </summary>
        protected void HandleReportResponse(BaseResponse response, string path)
        {
            string userMessage = String.Empty;
            string developerMessage = String.Empty;
            // The checks run in order and only the first applies, so the path is checked only once
            // the response succeeded. A success with an existing file shows and logs nothing.
            if (response == null)
            {
                userMessage = "Could not generate report!";
                developerMessage = "Response was NULL!";
            }
            else if (!response.Success)
            {
                userMessage = response.FailureInformation;
                developerMessage = "Response Success status was False.";
            }
            else if (path.IsNullOrWhiteSpace() || !File.Exists(path))
            {
                userMessage = "Could not generate report!";
                developerMessage = "Report path was empty or the file didn't exist.";
            }
            if (!userMessage.IsNullOrWhiteSpace())
            {
                Controller.Message(userMessage, Resources.MessageHeader_ReportError, MessageBoxButtons.OK, MessageBoxImages.Information);
                // This is logged as Critical with both messages, e.g. "Could not generate report!"
                // then a new line and "EX:Response was NULL!".
                CODE.Framework.Core.Utilities.LoggingMediator.Log(userMessage + Environment.NewLine + "EX:" + developerMessage, CODE.Framework.Core.Utilities.LogEventType.Critical);
            }
        }

        /// <summary>
        /// Common base method to handle standard delete responses
        /// </summary>
        protected void HandleDeleteResponse(BaseResponse response)
        {
            // Validate the delete happened properly
            if (response == null)
            {
                // Unlike saving, a delete never closes the view, and a successful delete shows
                // nothing.
                Controller.Message("Could not communicate with services!", Resources.MessageHeader_DeleteError, MessageBoxButtons.OK, MessageBoxImages.Information);
            }
            else if (!response.Success)
            {
                Controller.Message(response.FailureInformation, Resources.MessageHeader_DeleteError, MessageBoxButtons.OK, MessageBoxImages.Information);
            }
        }
    }
}
