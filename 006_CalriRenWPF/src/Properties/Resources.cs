// The practitioner app's message box headers, print folder and report file names.
namespace CalriRen.WPF.Properties
{
    /// <summary>
    /// Each member is an expression-bodied property that returns a fixed literal, so a read
    /// involves no lookup and always gives the same text.
    /// </summary>
    internal static class Resources
    {
        internal static string MessageHeader_AppDataMigration => "Database Migration";
        /// <summary>
        /// Header of the message DoCopy shows when no pair is ticked.
        /// </summary>
        internal static string MessageHeader_CopyError => "Copy Error";
        internal static string MessageHeader_DeleteDevice => "Delete Device";
        internal static string MessageHeader_DeleteError => "Delete Error";
        /// <summary>
        /// Header of the confirmation that DoDelete shows before removing pairs.
        /// </summary>
        internal static string MessageHeader_DeleteFrequency => "Delete Frequency Pair";
        internal static string MessageHeader_DeleteProtocol => "Delete Protocol";
        internal static string MessageHeader_DiscardChanges => "Discard Changes?";
        internal static string MessageHeader_ExportPrescription => "Export Prescription";
        internal static string MessageHeader_ExportProtocol => "Export Protocol";
        internal static string MessageHeader_ImportPrescription => "Import Prescription";
        internal static string MessageHeader_ImportProtocol => "Import Protocol";
        internal static string MessageHeader_ReportError => "Report Error";
        internal static string MessageHeader_RestoreDatabase => "Restore Database";
        /// <summary>
        /// Header of the prompt DoCancel shows when closing with unsaved changes; Yes runs the
        /// save.
        /// </summary>
        internal static string MessageHeader_SaveChanges => "Save Changes?";
        /// <summary>
        /// Header that AddFrequencyPair uses when no pair matches the edit.
        /// </summary>
        internal static string MessageHeader_SaveError => "Save Error";
        internal static string MessageHeader_ServiceError => "Service Error";

        /// <summary>Folder under the temp folder that printed reports are written to.</summary>
        internal static string PrintFolder => "CalriRen Reports";

        internal static string ReportName_Detail => "ProtocolDetail";
        internal static string ReportName_List => "ProtocolList";
        internal static string ReportName_Prescription => "Prescription";
        internal static string ReportName_Program => "ClientProtocols";
    }
}
