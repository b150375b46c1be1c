using CODE.Framework.Wpf.Controls;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models;
using CalriRen.WPF.Models.Home;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CalriRen.WPF.Controls
{
    /// <summary>
    /// CloseButton
    /// </summary>
    public class CloseButton : SpecialWindowButton
    {
        /// <summary>
        /// Called when the button is pressed
        /// </summary>
        protected override void OnClick()
        {
            // Exit runs from the reply callback, and only after the user confirms.
            Controller.Message("Exit CalriRen completely?",
                "Attention",
                MessageBoxButtons.YesNo,
                MessageBoxImages.Question,
                MessageBoxResults.Yes,
                r =>
                {
                    // Any answer other than Yes leaves the application running.
                    if (r.ModelMessageBox.Result == MessageBoxResults.Yes)
                    {
                        if (ApplicationExitCheck())
                        {
                            var window = RootWindow;
                            // Without a root window nothing closes and AppClosing stays false.
                            if (window == null) return;

                            // Set before Close so that anything reacting to the close already sees
                            // the flag.
                            StartViewModel.AppClosing = true;
                            window.Close();
                            base.OnClick();
                        }           
                    }
                });
        }

        /// <summary>
        /// Checks whether the application can exit currently
        /// </summary>
        /// <returns></returns>
        public bool ApplicationExitCheck()
        {
            var canExit = true;

            //Get open normal views to check for unsaved changes
            var names = new List<string> { };
            // Only normal views are checked; views at other levels are not counted.
            foreach (var viewResult in Shell.Current.NormalViews)
            {
                // Views whose model is not a BaseEditViewModel are skipped.
                if (viewResult.Model is BaseEditViewModel viewModel)
                {
                    if (viewModel.HasChanges)
                    {
                        names.Add(viewModel.FormTitle);
                    }
                }
            }

            //exit with error dialog
            if (names.Count > 0)
            {
                // OK and Discard All each record their result on the message box model and close
                // it. Only Discard All lets the application exit; OK, or closing the warning, keeps
                // it open.
                canExit = false;
                var actions = new List<IViewAction> { 
                    new MessageBoxViewAction("OK", false, (action, o) => { if (action is MessageBoxViewAction a) { a.Model.Result = MessageBoxResults.OK; Controller.CloseViewForModel(a.Model); canExit = false; }}),
                    new MessageBoxViewAction("Discard All", false, (action, o) => { if (action is MessageBoxViewAction a) { a.Model.Result = MessageBoxResults.No; Controller.CloseViewForModel(a.Model); canExit = true; }}) 
                };
                Controller.Message("Please Save or Discard the changes made to the following:" + Environment.NewLine + names.ToDotPointList("-", 1),
                    "Warning",
                    MessageBoxButtons.OK,
                    MessageBoxImages.Shield,
                    MessageBoxResults.OK,
                    null,
                    actions);
            }

            return canExit;
        }
    }
}
