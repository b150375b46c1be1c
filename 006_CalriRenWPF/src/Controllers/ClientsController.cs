using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Models.Clients;
using CalriRen.Services.Contracts;


namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ClientsController
    /// </summary>
    public class ClientsController : Controller
    {
        /// <summary>
        /// Edit a Client
        /// </summary>
        public ActionResult ClientEdit(int id, ClientListViewModel parent)
        {
            // EditPageOpen is set before each edit screen opens; ClientProgramAdd and the
            // frequency pair dialogs leave it unchanged.
            StartViewModel.Current.EditPageOpen = true;
            ClientEditViewModel model = new ClientEditViewModel(id, parent);
            return ViewModal(model, default, ViewScope.Global);
        }

        /// <summary>
        /// Lists the clients
        /// </summary>
        public ActionResult ClientList()
        {
            // The list replaces the current view without being kept in history.
            return View(new ClientListViewModel(), keepHistory: false);
        }

        /// <summary>
        /// Opens the program of a client
        /// </summary>
        public ActionResult ClientProgram(int clientId, ClientListViewModel parent)
        {
            // Set before ClientProgramViewModel is constructed.
            StartViewModel.Current.EditPageOpen = true;
            return ViewModal(new ClientProgramViewModel(clientId, parent), default, ViewScope.Global);
        }

        /// <summary>
        /// Open a client protocol for editing
        /// </summary>
        public ActionResult ClientProgramEdit(ClientProtocolInformation protocol, ClientProgramViewModel parent)
        {
            StartViewModel.Current.EditPageOpen = true;
            return ViewModal(new ClientProgramEditViewModel(protocol, parent), default, ViewScope.Global);
        }

        /// <summary>
        /// Add a new protocol from ProtocolBank to the client program
        /// </summary>
        public ActionResult ClientProgramAdd(ClientProgramViewModel parent, int sequence)
        {
            // The view name differs from the action name, so it is given explicitly; opened at
            // ViewLevel.Normal.
            return ViewModal("ClientProgramProtocolList", new ClientProgramProtocolListViewModel(parent, sequence), ViewLevel.Normal, ViewScope.Global);
        }

        /// <summary>
        /// Opens a frequency pair in ClientProgram for editing
        /// </summary>
        public ActionResult ClientProgramFrequencyPairEdit(ClientProgramEditViewModel parent, ClientProtocolFrequencyPairViewModel frequencyPair, int sequence)
        {
            // Uses the ClientFrequencyPairEdit view; the pair and its sequence go to the view
            // model unchanged.
            return ViewModal("ClientFrequencyPairEdit", new ClientProgramFrequencyPairEditViewModel(parent, frequencyPair, sequence), ViewLevel.High, ViewScope.Global);
        }

        /// <summary>
        /// Opens frequency pair set all
        /// </summary>
        public ActionResult ClientProgramFrequencyPairSetAll(ClientProgramEditViewModel parent)
        {
            // Uses the ClientFrequencyPairSetAll view rather than one named after this action.
            return ViewModal("ClientFrequencyPairSetAll", new ClientProgramFrequencyPairSetAllViewModel(parent), ViewLevel.High, ViewScope.Global);
        }
    }
}
