/*
 * Reports a database import that ran into issues and shows the location of the import log. Both
 * the OK action and LinkCommand run OpenLink. So dismissing the dialog with OK also opens the log
 * location before closing with an OK result.
 */
using System.Diagnostics;

using CODE.Framework.Wpf.Mvvm;

using CalriRen.Services.Implementation;

namespace CalriRen.WPF.Models.Common
{
    /// <summary>
    ///     View model used for the link dialog.
    /// </summary>
    public class DatabaseImportErrorMessageViewModel : MessageBoxViewModel
    {
        #region Constructor

        public DatabaseImportErrorMessageViewModel(string location)
        {
            // Going through the Link setter here also builds LinkCommand when the location is not
            // blank.
            Link = location;

            Actions.Add(new ViewAction("OK", false, (a, o) => OpenLink()) {IsDefault = true});
        }

        private void OpenLink()
        {
            // UseShellExecute lets the operating system open the path or address with its
            // associated program instead of starting it as an executable.
            Process.Start(new ProcessStartInfo(Link) { UseShellExecute = true });

            Result = MessageBoxResults.OK;
            Controller.CloseViewForModel(this);
        }

        #endregion

        #region Message Property

        private string _message = "Database import completed.\r\n\r\nIssues were encountered while importing the data. Please ensure imported data is correct.\r\n\r\nA log of the import can be found at:";

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyChanged(() => Message);
            }
        }

        #endregion

        #region Address Property

        private string _link;

        public string Link
        {
            get => _link;
            set
            {
                _link = value;
                NotifyChanged(() => Link);

                // A blank location leaves LinkCommand without an action from this setter.
                if (!value.IsNullOrWhiteSpace())
                    LinkCommand = new ViewAction("Link", false, (a, o) => OpenLink());
            }
        }

        #endregion

        #region LinkCommand Property

        public IViewAction LinkCommand { get; set; }

        #endregion
    }
}
