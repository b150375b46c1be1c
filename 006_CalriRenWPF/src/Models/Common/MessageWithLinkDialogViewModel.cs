/*
 * A general message dialog with a title, a message and an optional link. OK closes the dialog with
 * an OK result. The link action opens LinkAddress through the shell and then closes with the same
 * OK result. LinkCommand exists only if a non-blank address was set, because the LinkAddress
 * setter is the only place it is created.
 */
using System.Diagnostics;

using CODE.Framework.Wpf.Mvvm;

using CalriRen.Services.Implementation;

namespace CalriRen.WPF.Models.Common
{
    /// <summary>
    ///     View model used for the link dialog.
    /// </summary>
    internal class MessageWithLinkDialogViewModel : MessageBoxViewModel
    {
        #region Constructor

        public MessageWithLinkDialogViewModel(string address)
        {
            // Assigned through the setter so LinkCommand is built before the view binds to it.
            LinkAddress = address;

            Actions.Add(new ViewAction("OK", false, (a, o) => DoOK()) {IsDefault = true});
        }

        #endregion

        #region Methods

        private void DoOK()
        {
            Result = MessageBoxResults.OK;
            Controller.CloseViewForModel(this);
        }

        private void OpenLink()
        {
            // Shell execute hands the address to the program the operating system associates with
            // it.
            Process.Start(new ProcessStartInfo(LinkAddress) { UseShellExecute = true });

            Result = MessageBoxResults.OK;
            Controller.CloseViewForModel(this);
        }

        #endregion

        #region Title Property

        /// <summary>
        /// Shown until a caller sets a title.
        /// </summary>
        private string _title = "Dialog";

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyChanged(() => Title);
            }
        }

        #endregion

        #region Message Property

        private string _message = string.Empty;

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

        private string _linkAddress;

        public string LinkAddress
        {
            get => _linkAddress;
            set
            {
                _linkAddress = value;
                NotifyChanged(() => LinkAddress);

                // Each non-blank address builds a new action that replaces the previous
                // LinkCommand; a blank one leaves whatever was there.
                if (!value.IsNullOrWhiteSpace())
                    LinkCommand = new ViewAction("Link", false, (a, o) => OpenLink());
            }
        }

        #endregion

        #region LinkTitle

        private string _linkTitle;

        /// <summary>
        /// Display text for the link, kept separate from LinkAddress, which is what actually gets
        /// opened.
        /// </summary>
        public string LinkTitle
        {
            get => _linkTitle;
            set
            {
                _linkTitle = value;
                NotifyChanged(() => LinkTitle);
            }
        }

        #endregion

        #region LinkCommand Property

        /// <summary>
        /// Raises no change notification, so a view already bound to it is not told when a later
        /// LinkAddress change replaces it.
        /// </summary>
        public IViewAction LinkCommand { get; set; }

        #endregion
    }
}
