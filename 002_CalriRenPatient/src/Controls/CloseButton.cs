using System.Windows;
using CODE.Framework.Wpf.Controls;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Patient.Models.Home;
using CalriRen.Patient.Models.User;
using CalriRen.Serial;

namespace CalriRen.Patient.Controls
{
    /// <summary>
    /// Represents the close button that typically shows up in the upper right corner of the window
    /// </summary>
    public class CloseButton : SpecialWindowButton
    {
        /// <summary>
        /// Method handles the click event from the button
        /// </summary>
        protected override void OnClick()
        {
            // Busy is checked inside the callback, so it reflects the state when the user answers
            // Yes, not when the button was clicked.
            Controller.Message("Exit CalriRen completely?", "Attention", MessageBoxButtons.YesNo, MessageBoxImages.Question, MessageBoxResults.Yes, result => {
                if (result.ModelMessageBox.Result == MessageBoxResults.Yes)
                {
                    if (ApplicationExitCheck())
                    {
                        var window = RootWindow;
                        // Without a root window nothing closes and the base click handling is
                        // skipped.
                        if (window == null) return;
                        window.Close();
                        base.OnClick();
                    }
                    else
                        Controller.Message("Currently communicating with device. Closing may cause data corruption. Please wait until the process has completed.", "Warning", MessageBoxButtons.OK, MessageBoxImages.Warning);
                }
            });
        }


        public bool ApplicationExitCheck()
        {
            // Exit is allowed only while the shared start model is not busy.
            return !StartViewModel.Current.Busy;
        }
    }
}
