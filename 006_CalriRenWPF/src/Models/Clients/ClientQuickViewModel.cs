using System;
using CODE.Framework.Wpf.Mvvm;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>
    /// Row model for one client in the client list (the fields of ClientQuickInformation).
    /// </summary>
    public class ClientQuickViewModel : ViewModel
    {
        public int ID { get; set; } = -1;
        public string PatientNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string DoctorName { get; set; } = string.Empty;
        public DateTime DateModified { get; set; }
    }
}
