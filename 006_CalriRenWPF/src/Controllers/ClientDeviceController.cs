/*
 * Opens a client device editor as a global, high-level modal view, handing both the device and its
 * parent client editor to the new view model.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.ClientDevice;
using CalriRen.Services.Contracts;


namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ClientDeviceController
    /// </summary>
    public class ClientDeviceController : Controller
    {
        /// <summary>
        /// Opens a client device for editing
        /// </summary>
        public ActionResult ClientDeviceEdit(ClientDeviceInformation device, ClientEditViewModel parent)
        {
            return ViewModal(new ClientDeviceEditViewModel(device, parent), ViewLevel.High, ViewScope.Global);
        }
    }
}
