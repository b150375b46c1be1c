using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Common;

namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// CommonController
    /// </summary>
    public class CommonController : Controller
    {
        /// <summary>
        /// Dialog shown after frequencies have been copied
        /// </summary>
        public ActionResult CopiedFrequenciesDialog()
        {
            // Each action here shows its view model through MessageBox, not as a regular view.
            return MessageBox(new CopiedFrequenciesDialogViewModel());
        }

        /// <summary>
        /// Dialog with option to open a web link
        /// </summary>
        public ActionResult MessageWithLinkDialog(string address)
        {
            // The address is passed through unchanged to the view model.
            return MessageBox(new MessageWithLinkDialogViewModel(address));
        }

        /// <summary>
        /// Dialog confirming the import of previously exported database
        /// </summary>
        public ActionResult DatabaseImportMessage()
        {
            return MessageBox(new DatabaseImportMessageViewModel());
        }

        /// <summary>
        /// Dialog reporting an error during the database import
        /// </summary>
        public ActionResult DatabaseImportErrorMessage(string link)
        {
            // The link is handed to the error view model as given.
            return MessageBox(new DatabaseImportErrorMessageViewModel(link));
        }

        /// <summary>
        /// Displays the relevant Network incentive office location
        /// </summary>
        public ActionResult NetworkOfficeLocation()
        {
            // Takes no arguments, and the view model is constructed with none.
            return MessageBox(new NetworkOfficeLocationViewModel());
        }
    }
}
