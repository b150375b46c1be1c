using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.FrequencyPair;
using CalriRen.WPF.Models.ProtocolBank;


namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// FrequencyPairController
    /// </summary>
    public class FrequencyPairController : Controller
    {
        /// <summary>
        /// Opens a frequency pair in ProtocolBank for editing
        /// </summary>
        public ActionResult FrequencyPairEdit(ProtocolBankEditViewModel parent, FrequencyPairViewModel frequencyPair, int sequence)
        {
            // The sequence is passed through with the pair; shown modally at ViewLevel.High with
            // global scope.
            return ViewModal(new FrequencyPairEditViewModel(parent, frequencyPair, sequence), ViewLevel.High, ViewScope.Global);
        }

        /// <summary>
        /// Opens frequency pair set all
        /// </summary>
        public ActionResult FrequencyPairSetAll(ProtocolBankEditViewModel parent)
        {
            // Only the parent protocol edit model is needed here.
            return ViewModal(new FrequencyPairSetAllViewModel(parent), ViewLevel.High, ViewScope.Global);
        }
    }
}
