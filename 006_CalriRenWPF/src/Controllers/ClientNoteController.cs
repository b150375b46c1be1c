using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.ClientNote;
using CalriRen.Services.Contracts;

namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ClientNoteController
    /// </summary>
    internal class ClientNoteController : Controller
    {
        /// <summary>
        /// Displays a note from the client B&P Noted section
        /// </summary>
        public ActionResult ClientNoteDisplay(ClientNoteInformation note)
        {
            // Modal at ViewLevel.High with global scope, like the other note dialogs.
            return ViewModal(new ClientNoteDisplayViewModel(note), ViewLevel.High, ViewScope.Global);
        }

        /// <summary>
        /// Add new note action from the clients B&P noted section
        /// </summary>
        public ActionResult ClientNoteAdd(ClientEditViewModel parent, int clientID)
        {
            // The parent client edit model and the client ID both go to the view model.
            return ViewModal(new ClientNoteAddViewModel(parent, clientID), ViewLevel.High, ViewScope.Global);
        }

        /// <summary>
        /// Add new note action from the programming panel
        /// </summary>
        public ActionResult ClientNoteProgrammingAdd(int clientID)
        {
            // Named explicitly so this action reuses the ClientNoteAdd view; this constructor
            // takes only the client ID.
            return ViewModal("ClientNoteAdd", new ClientNoteAddViewModel(clientID), ViewLevel.High, ViewScope.Global);
        }
    }
}
