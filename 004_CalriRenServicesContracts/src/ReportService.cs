/*
 * Declares the report contract and three enums. Each IReportService operation takes a dedicated
 * request and returns a matching response over POST. The operations cover protocol list, detail,
 * usage and prescription reports, client and patient reports, and reading and writing protocols as
 * CSV.
 */
using System.Collections.Generic;
using System.ServiceModel;
using CODE.Framework.Services.Contracts;

namespace CalriRen.Services.Contracts
{
    [ServiceContract(Namespace = "http://www.yourdomain.com/service")]
    public interface IReportService
    {
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsListReportResponse GetProtocolListReport(GetProtocolsListReportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsDetailReportResponse GetProtocolDetailReport(GetProtocolsDetailReportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolUsageReportResponse GetProtocolUsageReport(GetProtocolUsageReportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsPrescriptionReportResponse GetProtocolPrescriptionReport(GetProtocolsPrescriptionReportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientProtocolsReportResponse GetClientProtocolsReport(GetClientProtocolsReportRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetPatientPrescriptionReportResponse GetPatientPrescriptionReport(GetPatientPrescriptionReportRequest request);

        /// <summary>
        /// GetProtocolsFromCsv and SaveProtocolsToCsv form the CSV read and write pair.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsFromCsvResponse GetProtocolsFromCsv(GetProtocolsFromCsvRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveProtocolsToCsvResponse SaveProtocolsToCsv(SaveProtocolsToCsvRequest request);
    }

    /// <summary>
    /// No values are assigned, so the members number from 0 in declaration order: Gentle is 0 and
    /// Pulse is 3. A default WaveShape is Gentle, and inserting a member shifts the numbers of all
    /// members after it.
    /// </summary>
    public enum WaveShape
    {
        Gentle,
        Mild,
        Sharp,
        Pulse
    }

    /// <summary>
    /// Numbered the same way, Negative is 0, Positive is 1 and Alternating is 2. An unset Polarity
    /// reads as Negative.
    /// </summary>
    public enum Polarity
    {
        Negative,
        Positive,
        Alternating
    }

    /// <summary>
    /// None comes first, so it is 0 and is the default value, which lets an unset report type read
    /// as None.
    /// </summary>
    public enum ReportType
    {
        None,
        List,
        Detail,
        Prescription,
        Programs,
        ProtocolBankList,
        ProtocolBankDetail,
        PrescriptionActual,
        ProgramActual
    }
}
