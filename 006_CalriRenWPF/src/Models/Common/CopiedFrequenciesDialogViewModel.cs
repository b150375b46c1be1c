/*
 * Shows the copied frequency pairs held in StartViewModel.Current.CopiedFrequencyPairs and lets
 * the user clear them, delete one at a time, or close with OK. The shared list is the only state,
 * and Frequencies copies it into a new collection on every read. So after each edit to the shared
 * list the view refreshes only when NotifyChanged(() => Frequencies) is raised. Deleting the last
 * remaining pair clears the list and closes the dialog.
 */
using System.Linq;
using System.Collections.ObjectModel;

using CODE.Framework.Wpf.Mvvm;

using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.Home;

namespace CalriRen.WPF.Models.Common
{
    public class CopiedFrequenciesDialogViewModel : MessageBoxViewModel
    {
        /// <summary>
        /// Set once in the constructor from the first pair and not updated when pairs are later
        /// removed, so Title keeps its first wording.
        /// </summary>
        private readonly bool _isClientProtocolFrequencyPairs = false;
        private ClientProtocolFrequencyPairViewModel _selectedFrequency;

        public ObservableCollection<ClientProtocolFrequencyPairViewModel> Frequencies
        {
            get
            {
                // A fresh copy per read, so adding to or removing from this collection never
                // changes the shared list.
                return new ObservableCollection<ClientProtocolFrequencyPairViewModel>(StartViewModel.Current.CopiedFrequencyPairs);
            }
        }

        public CopiedFrequenciesDialogViewModel()
        {
            // With an empty list the flag stays false and Title reads "Copied Frequency Pairs"; a
            // first pair with ClientID 5 gives "Copied Client Frequency Pairs".
            var first = Frequencies.FirstOrDefault();
            if (first != null)
            {
                _isClientProtocolFrequencyPairs = first.ClientID > 0;
                NotifyChanged(() => Title);
            }

            Actions.Add(new ViewAction("Clear", false, (a, o) => DoClear()));
            Actions.Add(new ViewAction("OK", false, (a, o) => DoOK()) {IsDefault = true});

            // The command parameter o carries the pair to delete; DoDelete ignores any parameter
            // that is not a ClientProtocolFrequencyPairViewModel.
            DeleteFrequencyCommand = new ViewAction("Delete Frequency", false, (_, o) => DoDelete(o), id: "DeleteFrequency");
        }

        public IViewAction DeleteFrequencyCommand { get; set; }

        public ClientProtocolFrequencyPairViewModel SelectedFrequency
        {
            get => _selectedFrequency;
            set
            {
                _selectedFrequency = value;
                NotifyChanged(() => SelectedFrequency);
            }
        }

        public string Title =>
            "Copied " + (_isClientProtocolFrequencyPairs ? "Client Frequency Pairs" : "Frequency Pairs");

        private void DoOK()
        {
            Result = MessageBoxResults.OK;
            Controller.CloseViewForModel(this);
        }

        private void DoClear()
        {
            StartViewModel.Current.CopiedFrequencyPairs.Clear();
            NotifyChanged(() => Frequencies);

            // StartViewModel is told about the emptied list after it is cleared, in the same order
            // DoDelete uses.
            StartViewModel.Current.UpdateCopyFrequencyPairs();
        }

        private void DoDelete(object sender)
        {
            if (!(sender is ClientProtocolFrequencyPairViewModel frequencyPair)) return;

            if (!Frequencies.Any()) return;

            // With one pair left, the list is cleared without comparing IDs, and the dialog then
            // closes through DoOK.
            if (StartViewModel.Current.CopiedFrequencyPairs.Count == 1)
            {
                StartViewModel.Current.CopiedFrequencyPairs.Clear();
                StartViewModel.Current.UpdateCopyFrequencyPairs();
                DoOK();
            }
            else
            {
                // Matched by ID rather than by reference, because the view's items come from a
                // copied collection.
                var f = StartViewModel.Current.CopiedFrequencyPairs.FirstOrDefault(fp => fp.ID == frequencyPair.ID);
                StartViewModel.Current.CopiedFrequencyPairs.Remove(f);

                // Renumbers the remaining pairs from 1 in their old order, so sequences 1, 2, 3
                // become 1, 2 after deleting the pair at 2.
                var i = 1;
                foreach (var fp in StartViewModel.Current.CopiedFrequencyPairs.OrderBy(fp => fp.Sequence))
                {
                    fp.Sequence = i;
                    i++;
                }

                NotifyChanged(() => Frequencies);
            }
        }
    }
}
