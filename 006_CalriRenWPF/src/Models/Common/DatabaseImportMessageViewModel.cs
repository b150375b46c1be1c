/*
 * Asks which parts of a database to import (profile, clients, protocols) and reports the choice
 * through Result: Yes for Import, Cancel for Cancel. The three checkbox properties feed the Import
 * action's can-execute, so Import is enabled only while at least one is true. Each of their
 * setters calls InvalidateAllActions so the button state follows the checkboxes. CanImportProfile
 * is only stored and notified here; nothing in this class ties ImportProfile to it.
 */
using CODE.Framework.Core.Utilities.Extensions;
using CODE.Framework.Wpf.Mvvm;

namespace CalriRen.WPF.Models.Common
{
    public class DatabaseImportMessageViewModel : MessageBoxViewModel
    {
        private bool _canImportProfile = false;

        #region Constructor

        public DatabaseImportMessageViewModel()
        {
            // Closes with Yes; the caller then reads the three Import flags to decide what to
            // import.
            Actions.Add(new ViewAction("Import", false, (a, o) =>
                {
                    Result = MessageBoxResults.Yes;
                    Controller.CloseViewForModel(this);
                }, (a,o) => ImportProfile || ImportClients || ImportProtocols
                ) {IsDefault = true});
            Actions.Add(new ViewAction("Cancel", false, (a, o) =>
                {
                    Result = MessageBoxResults.Cancel;
                    Controller.CloseViewForModel(this);
                }) { IsDefault = false });
        }

        #endregion

        #region Import Profile Property

        private bool _importProfile;

        public bool ImportProfile
        {
            get => _importProfile;
            set
            {
                _importProfile = value;
                NotifyChanged(() => ImportProfile);
                // Without this call the Import button keeps the enabled state it had before the
                // change.
                InvalidateAllActions();
            }
        }

        #endregion

        #region Import Clients Property

        private bool _importClients;

        public bool ImportClients
        {
            get => _importClients;
            set
            {
                _importClients = value;
                NotifyChanged(() => ImportClients);
                InvalidateAllActions();
            }
        }

        #endregion

        #region Import Protocols Property

        private bool _importProtocols;

        public bool ImportProtocols
        {
            get => _importProtocols;
            set
            {
                _importProtocols = value;
                NotifyChanged(() => ImportProtocols);
                InvalidateAllActions();
            }
        }

        #endregion

        #region Can Import Profile Property
        /// <summary>
        /// Not part of the Import condition above; it is only exposed for the view to bind to.
        /// </summary>
        public bool CanImportProfile
        {
            get => _canImportProfile;
            set
            {
                _canImportProfile = value;
                NotifyChanged(() => CanImportProfile);
            }
        }
        #endregion
    }
}
