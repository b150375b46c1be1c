/*
 * Fills a read-only note view from a ClientNoteInformation, using empty text and no date when the
 * note is null, and adds a Close action that closes the view.
 */
using System;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;

namespace CalriRen.WPF.Models.ClientNote
{
    /// <summary>
    /// Shows one client note, read-only.
    /// </summary>
    public class ClientNoteDisplayViewModel : BaseViewModel
    {
        public ClientNoteDisplayViewModel(ClientNoteInformation note)
        {
            Note = note?.Note ?? string.Empty;
            DateCreated = note?.DateCreated;
            // The title shows the creation time only when it is known. The / in the pattern prints
            // the current culture's date separator.
            FormTitle = DateCreated.HasValue ? $"Note: {DateCreated:yyyy/MM/dd HH:mm}" : "Note";
            Actions.Add(new ViewAction("Close", false, (a, o) => DoClose(this), standardIcon: StandardIcons.Close));
        }

        public string Note { get; }
        public DateTime? DateCreated { get; }
    }
}
