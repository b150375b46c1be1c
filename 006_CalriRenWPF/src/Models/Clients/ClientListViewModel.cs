/*
 * Loads client records from the service on a background worker, turns them into quick-view rows
 * sorted by last name and then first name, and keeps a separate filtered collection for display.
 * The constructor registers the view actions and starts the first load. Each load refills Clients,
 * selects the first row and calls Filter, which rebuilds FilteredClients from SearchText. Changing
 * SelectedClient invalidates the actions so their enablers re-check. DoDelete asks for
 * confirmation, calls the service and then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
using Controller = CODE.Framework.Wpf.Mvvm.Controller;
using MessageBox = System.Windows.MessageBox;

namespace CalriRen.WPF.Models.Clients
{
    public class ClientListViewModel : BaseListViewModel
    {
        public ClientListViewModel()
        {
            // This enabler is evaluated again whenever the SelectedClient setter calls
            // InvalidateAllActions.
            Actions.Add(new ViewAction("Program", action: (a, o) => OpenClientProgram(), enabler: (a, o) => SelectedClient != null, id: "ClientProgram", icon: StandardIcons.Group));

            // Add passes -1 to DoEdit instead of an existing client ID.
            Actions.Add(new ViewAction(action: (a, o) => DoEdit(-1), icon: StandardIcons.Add, text: "Add"));
            Actions.Add(new ViewAction(action: (a, o) => DoEdit(SelectedClient.ID), icon: StandardIcons.Edit, text: "Edit", enabler: (a, o) => SelectedClient != null));
            Actions.Add(new ViewAction(action: (a, o) =>
                {
                    StartViewModel.Current.ClosingViewAction(); 
                    DoClose(this);
                }, icon: StandardIcons.ListView, text: "Close"));

            // The load runs asynchronously, so Clients and FilteredClients are still empty when
            // the constructor returns.
            GetClients();
        }

        public void GetClients()
        {
            AsyncWorker.Execute(() =>
            {
                GetClientsResponse response = null;
                var request = new GetClientsRequest();
                // The response is assigned only inside the call lambda; if that lambda never runs,
                // response stays null.
                ServiceClient.Call<ICalriRenService>(s => response = s.GetClients(request));

                // A null response is replaced by a failure response so that Success and
                // FailureInformation can still be read below.
                if (response == null)
                {
                    response = new GetClientsResponse { Success = false, FailureInformation = "Unable to communicate with service."};
                }

                // The result is sorted by LastName, then FirstName, so last name "A" with first
                // name "Z" comes before last name "B" with first name "A".
                return new
                    {
                        response.Success,
                        response.FailureInformation,
                        Clients = response.Clients.Select(x => new ClientQuickViewModel
                            {
                                ID = x.ID,
                                PatientNumber = x.PatientNumber,
                                FirstName = x.FirstName,
                                LastName = x.LastName,
                                State = x.State,
                                Country = x.Country,
                                DoctorName = x.DoctorName,
                                DateModified = x.DateModified
                            }).OrderBy(x => x.LastName).ThenBy(y=>y.FirstName)
                    };
            }, response =>
                {
                    // Clients is refilled in place rather than reassigned, so the Clients setter
                    // and its change notification are not used here.
                    Clients.Clear();
                    Clients.AddRange(response.Clients);

                    // When the list is empty, SelectedClient keeps its previous value.
                    if (Clients != null && Clients.Count > 0)
                        SelectedClient = Clients[0];

                    // FilteredClients is rebuilt from the new list, and the current search text is
                    // applied again.
                    Filter();
                }, this);
        }

        List<ClientQuickViewModel> _clients = new List<ClientQuickViewModel>();
        public List<ClientQuickViewModel> Clients
        {
            get { return _clients; }
            set { _clients = value; NotifyChanged("Clients"); }
        }

        ObservableCollection<ClientQuickViewModel> _filteredClients = new ObservableCollection<ClientQuickViewModel>();
        public ObservableCollection<ClientQuickViewModel> FilteredClients
        {
            get { return _filteredClients; }
            set { _filteredClients = value; NotifyChanged("FilteredClients"); }
        }

        ClientQuickViewModel _selectedClient;
        public ClientQuickViewModel SelectedClient
        {
            get { return _selectedClient; }
            set
            {
                _selectedClient = value;
                NotifyChanged("SelectedClient");
                // Re-runs every action's enabler, which turns Program and Edit on or off.
                InvalidateAllActions();
            }
        }

        private void DoEdit(int id)
        {
            Controller.Action("Clients", "ClientEdit", new { Id = id, ViewModel = this }, null, true);
        }

        private void OpenClientProgram()
        {
            // The Program action's enabler keeps this from running while SelectedClient is null.
            Controller.Action("Clients", "ClientProgram", new { Id = SelectedClient.ID, ViewModel = this }, null, true);
        }

        private void DoDelete()
        {
            try
            {
                if (SelectedClient != null)
                {
                    // The callback continues only when the dialog result is Yes; No and Cancel
                    // leave the client alone.
                    Controller.Message("Are you sure you want to remove this client?", "Delete Client?", MessageBoxButtons.YesNoCancel, MessageBoxImages.Question, MessageBoxResults.OK, x =>
                    {
                        // Yes was clicked
                        if (x != null && x.ModelMessageBox != null && x.ModelMessageBox.Result == MessageBoxResults.Yes)
                        {
                            AsyncWorker.Execute(() =>
                            {
                                DeleteClientResponse response = null;
                                // SelectedClient is read when the worker runs, not when the user
                                // confirms.
                                var request = new DeleteClientRequest {ID = SelectedClient.ID};

                                ServiceClient.Call<ICalriRenService>(s => response = s.DeleteClient(request));

                                return response;
                            }, response =>
                            {
                                // A null response, meaning the service call produced nothing, is
                                // reported the same way as a failed delete.
                                if(response == null || !response.Success)
                                {
                                    Controller.Message("Unable to successfully delete client.", "Client Delete Error", MessageBoxButtons.OK, MessageBoxImages.Error);
                                }

                                // The list is reloaded whether or not the delete succeeded.
                                GetClients();
                                
                            }, this);
                        }
                    });
                }
            }

            catch (Exception ex)
            {
                // Only exceptions raised while this method sets up the dialog reach this handler.
                LoggingMediator.Log("Unable to delete Client record." + Environment.NewLine, ex);
            }
        }

        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyChanged("SearchText");
                // Each change to the text starts a new filter run.
                Filter();
            }
        }

        private int _filterRun;

        private void Filter()
        {
            // Each filter is numbered; a worker that completes after a later filter has started
            // is dropped. The worker reads a copy, as a reload refills Clients in place.
            var run = ++_filterRun;
            // An empty or whitespace-only search shows every client and runs synchronously.
            if (!SearchText.IsNullOrWhiteSpace())
            {
                var clients = Clients.ToList();
                AsyncWorker.Execute(() =>
                    {
                        // SearchText is read again when the worker runs, then lowered and trimmed,
                        // so "  Sm " becomes "sm".
                        var search = SearchText.ToLower().Trim();
                        // A row matches if its first name, last name, doctor name or patient
                        // number contains the search text, ignoring case.
                        return clients.Where(s => (s.FirstName.Contains(search, StringComparison.OrdinalIgnoreCase) 
                            || s.LastName.Contains(search, StringComparison.OrdinalIgnoreCase) 
                            || s.DoctorName.Contains(search, StringComparison.OrdinalIgnoreCase)) 
                            || s.PatientNumber.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                    }, response =>
                    {
                        // For example, typing "a" and then "ab" starts run 1 and run 2; if run 1
                        // finishes last, its result is dropped here.
                        if (run != _filterRun) return;
                        FilteredClients.Clear();
                        FilteredClients.AddRange(response);
                    });
            }
            else
            {
                // This branch also advances _filterRun, so any search still pending is discarded
                // once the text is cleared.
                FilteredClients.Clear();
                FilteredClients.AddRange(Clients);
            }
        }
    }
}
