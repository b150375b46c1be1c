/*
 * Routes protocol bank actions: a history-free list view, and a global modal editor used both for
 * editing a protocol by id and for cloning an existing editor's protocol.
 */
using CODE.Framework.Wpf.Mvvm;
using CODE.Framework.Wpf.Utilities;
using CalriRen.WPF.Common;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Models.ProtocolBank;
using CalriRen.WPF.Models.Common;

namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ProtocolBankController
    /// </summary>
    public class ProtocolBankController : Controller
    {
        /// <summary>
        /// Search available protocols.
        /// </summary>
        public ActionResult ProtocolBankList()
        {
            return View(new ProtocolBankListViewModel(), keepHistory: false);
        }

        /// <summary>
        /// Edit an available protocol.
        /// </summary>
        public ActionResult ProtocolBankEdit(ProtocolBankListViewModel parent, int id, string nextCode)
        {
            // Flags an edit page as open on the shared start model; the clone action below leaves
            // this flag untouched.
            StartViewModel.Current.EditPageOpen = true;
            var destination = new ProtocolBankEditViewModel(parent, id, nextCode);
            return ViewModal(destination, default, ViewScope.Global);
        }

        /// <summary>
        /// Clone an available protocol.
        /// </summary>
        public ActionResult ProtocolBankClone(ProtocolBankListViewModel parent, ProtocolBankEditViewModel original, string nextCode)
        {
            // Passes the view name "ProtocolBankEdit" with a model built from the original editor
            // and the supplied nextCode.
            return ViewModal("ProtocolBankEdit", new ProtocolBankEditViewModel(parent, original, nextCode), default, ViewScope.Global);
        }
    }
}
