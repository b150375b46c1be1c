using System.ServiceModel;
using CODE.Framework.Services.Contracts;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Shares its contract namespace with ICalriRenService, so names that appear in both, such as
    /// ImportProtocols, are told apart by the interface that exposes them.
    /// </summary>
    [ServiceContract(Namespace = "http://www.yourdomain.com/service")]
    public interface IProtocolImportExportService
    {
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ProtocolExportResponse ExportProtocol(ProtocolExportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ProtocolImportResponse ImportProtocol(ProtocolImportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ClientProtocolExportResponse ExportClientPrescription(ClientProtocolExportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ClientProtocolImportResponse ImportClientPrescription(ClientProtocolImportRequest request);

        /// <summary>
        /// Has the same name as ICalriRenService.ImportProtocols but takes
        /// ImportProtocolsRequest, so a client must bind to this interface to reach this version.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ImportProtocolsResponse ImportProtocols(ImportProtocolsRequest request);
    }
}
