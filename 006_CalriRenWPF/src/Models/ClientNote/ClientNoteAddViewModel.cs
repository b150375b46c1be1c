using System;
using System.Collections.Generic;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Properties;

namespace CalriRen.WPF.Models.ClientNote
{
    /// <summary>
    /// Adds a note to a client. Opened from the client edit screen, the note goes to that screen and is
    /// stored with the client; opened with only a client ID (from the programming panel), it is stored
    /// at once with SaveClientNotes.
    /// </summary>
    public class ClientNoteAddViewModel : BaseEditViewModel
    {
        private readonly ClientEditViewModel _parent;
        private string _note = string.Empty;

        public ClientNoteAddViewModel(ClientEditViewModel parent, int clientID) : this(clientID)
        {
            _parent = parent;
        }

        public ClientNoteAddViewModel(int clientID)
        {
            ClientID = clientID;
            FormTitle = "Add Note";
            Actions.Add(new ViewAction("Save", false, (a, o) => DoSave(), (a, o) => HasChanges, standardIcon: StandardIcons.Save));
            Actions.Add(new ViewAction("Close", false, (a, o) => DoClose(this), standardIcon: StandardIcons.Close));
        }

        private void DoSave()
        {
            if (Note.IsNullOrWhiteSpace())
            {
                Controller.Message("Please enter a note.", "Invalid input");
                return;
            }
            DateCreated = DateTime.Now;
            if (_parent != null)
            {
                _parent.AddNote(this);
                DoClose(this);
                return;
            }

            SaveClientNoteResponse response = null;
            var note = new ClientNoteInformation();
            CODE.Framework.Core.Utilities.Mapper.Map(this, note);
            ServiceClient.Call<ICalriRenService>(s => response = s.SaveClientNotes(new SaveClientNoteRequest { Notes = new List<ClientNoteInformation> { note } }));
            HandleSaveResponse(response);
        }

        public int ID { get; set; } = -1;
        public int ClientID { get; set; }
        public DateTime? DateCreated { get; set; }

        /// <summary>
        /// New notes are stored by the client save only when flagged Edited.
        /// </summary>
        public bool Edited { get; set; } = true;

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                FieldHasChanged();
            }
        }
    }
}
