/*
 * Turns protocol data into rendered report bytes, and moves protocols to and from CSV files. Each
 * outcome is wrapped in a response object with a Success flag and FailureInformation text. Each
 * report method validates its request, then collects rows either from the database through
 * connection helpers or directly from the request. It flattens protocols and their frequency pairs
 * into one row per pair, then passes a report name, a ReportParameter list and the rows to
 * ReportGenerator.RenderReport. The client and prescription reports first ask a remote service for
 * the client's expiration date and write it back onto the request's Client before building
 * parameters. Most failures are logged through LoggingMediator and returned as unsuccessful
 * responses instead of propagating.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation.Reports;
using CalriRen.Services.Implementation.Reports.Models;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Holds no fields, so every call stands alone and nothing is shared between requests or
    /// threads through the instance.
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// Builds one row per protocol read from the database, sorted by name, and renders them as
        /// the "ProtocolList" report. The request is only checked for null; none of its contents
        /// are read.
        /// </summary>
        public GetProtocolsListReportResponse GetProtocolListReport(GetProtocolsListReportRequest request)
        {
            // failureInformation is the text the caller gets back, while the more specific
            // errorMessage only goes into the log.
            string failureInformation = "Unable to retrieve Protocol List Report.";
            string errorMessage;
            try
            {
                if (request == null)
                {
                    errorMessage = "Provided Request was NULL.";
                    LoggingMediator.Log(failureInformation + Environment.NewLine + errorMessage, LogEventType.Error);
                    return new GetProtocolsListReportResponse { Success = false, FailureInformation = failureInformation };
                }
            // Collects the flattened rows handed to the renderer. It stays empty if the database
            // returns no protocols, and the report is still rendered in that case.
            var rowData = new List<ProtocolListRow>();

            // Get all protocols
            using (var conn = DatabaseUtilities.ConnectToDataBase())
            using (var command = new SQLiteCommand(conn))
            {
                // The connection must be open before the extension query helper runs on it.
                conn.Open();
                // The lookup has three outcomes: null gives the generic failure text, an
                // unsuccessful response passes its own FailureInformation through, and only a
                // successful one continues. Returning from inside the using blocks still disposes
                // the connection.
                var protocolResponse = conn.GetProtocolsListWithFrequencies();
                if (protocolResponse == null)
                {
                    return new GetProtocolsListReportResponse { Success = false, FailureInformation = failureInformation };
                }

                if (!protocolResponse.Success)
                {
                    return new GetProtocolsListReportResponse { Success = false, FailureInformation = protocolResponse.FailureInformation };
                }

                var protocols = protocolResponse.Protocols;
                // OrderBy is a stable sort, so protocols with equal names keep the order the
                // database returned them in. Each protocol's duration is computed by
                // GetProtocolDuration and then formatted by HourMinuteFormat for display.
                foreach (var p in protocols.OrderBy(s => s.ProtocolName))
                {


                    // IsStandard becomes "P" for standard protocols and an empty string otherwise,
                    // so the report column shows a marker only on standard ones.
                    rowData.Add(
                        new ProtocolListRow
                        {
                            ProtocolID = p.ProtocolCode,
                            ProtocolName = p.ProtocolName,
                            Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(p)),
                            IsStandard = p.IsStandard ? "P" : ""
                        }
                   );
                }
                    // The explicit Close comes before the using blocks dispose the connection, and
                    // only on the normal path.
                    conn.Close();
                }

            // The list report takes no report parameters, so an empty list is passed.
            var parameters = new List<ReportParameter>();
                // "ProtocolList" picks the report definition. The returned bytes become
                // ReportBytes on a successful response.
                var generatedReport = ReportGenerator.RenderReport("ProtocolList", parameters, rowData);
                return new GetProtocolsListReportResponse
                {
                    ReportBytes = generatedReport,
                    Success = true
                };
            }
            catch (Exception ex)
            {
                // Any exception from the database, formatting or rendering is logged with its
                // details, and control falls through to the generic failure return.
                LoggingMediator.Log(failureInformation + Environment.NewLine, ex, LogEventType.Error);
            }
            // Reached only after an exception, because every other path returns inside the try
            // block.
            return new GetProtocolsListReportResponse { Success = false, FailureInformation = failureInformation };
        }


        /// <summary>
        /// Renders one row per frequency pair of each protocol the user marked for printing, as the
        /// "ProtocolDetail" report. Pairs are read fresh from the database by protocol ID, not
        /// taken from the request.
        /// </summary>
        public GetProtocolsDetailReportResponse GetProtocolDetailReport(GetProtocolsDetailReportRequest request)
        {
            string failureInformation = "Unable to retrieve Protocol Detail Report.";
            string errorMessage;
            try
            {
                if (request == null)
                {
                    errorMessage = "Provided Request was NULL.";
                    LoggingMediator.Log(failureInformation + Environment.NewLine + errorMessage, LogEventType.Error);
                    return new GetProtocolsDetailReportResponse { Success = false, FailureInformation = failureInformation };
                }
                // The null and empty checks each log a distinct message but return the same
                // generic text to the caller.
                if (request.Protocols == null)
                {
                    errorMessage = "Provided Protocols List was NULL.";
                    LoggingMediator.Log(failureInformation + Environment.NewLine + errorMessage, LogEventType.Error);
                    return new GetProtocolsDetailReportResponse { Success = false, FailureInformation = failureInformation };
                }
                if (request.Protocols.Count < 1)
                {
                    errorMessage = "Provided Protocols List was empty.";
                    LoggingMediator.Log(failureInformation + Environment.NewLine + errorMessage, LogEventType.Error);
                    return new GetProtocolsDetailReportResponse { Success = false, FailureInformation = failureInformation };
                }

                // Narrows the request list to the entries whose selection flag is set. The element
                // type of request.Protocols decides which flag FilterForPrint reads.
                var protocols = FilterForPrint(request.Protocols);

                // This case is not logged. It returns a message telling the user to tick the Print
                // checkbox, because an unticked list is a user choice rather than a fault.
                if (protocols.Count < 1)
                {
                    return new GetProtocolsDetailReportResponse { Success = false, FailureInformation = "Provided Protocols List had no selected items to print. Make sure you check the Print checkbox." };
                }


                var rowData = new List<ProtocolDetailRow>();
                // One connection is opened once and reused for every protocol's pair lookup in the
                // loop below.
                using (var conn = DatabaseUtilities.ConnectToDataBase())
                {
                    conn.Open();
                    // Sorted by name and then by code. Two protocols both named "A" with codes
                    // "B2" and "B1" come out as B1 and then B2.
                    foreach (var p in protocols.OrderBy(x => x.ProtocolName).ThenBy(y => y.ProtocolCode))
                    {
                        // Pairs are fetched by the protocol's database ID, so the report reflects
                        // stored data even if the request carries other values.
                        var frequencyPairs = conn.GetFrequencyPairsByProtocolID(p.ID);
                        // If the lookup or its pair list is null, the protocol adds no rows at
                        // all, not even the placeholder row below.
                        if (frequencyPairs != null && frequencyPairs.FrequencyPairs != null)
                        {
                            // The total duration is computed once per protocol and copied onto
                            // each of its rows, so every row in a group carries the same
                            // TotalDuration.
                            var duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(frequencyPairs.FrequencyPairs));
                            // Protocols with pairs get one row per pair. Protocols with an empty
                            // pair list get a single placeholder row, so they still appear in the
                            // report.
                            if (frequencyPairs.FrequencyPairs.Count > 0)
                            {
                                // Pairs are emitted in ascending Sequence order, whatever order
                                // the database returned them in.
                                foreach (var pair in frequencyPairs.FrequencyPairs.OrderBy(x => x.Sequence))
                                {
                                    // Type is blank for standard protocols and "User" for the
                                    // rest, which is the reverse of the list report, where
                                    // standard protocols are the ones marked. Mode is always
                                    // "Auto".
                                    rowData.Add(
                                      new ProtocolDetailRow
                                      {
                                          ProtocolCode = p.ProtocolCode,
                                          ProtocolName = p.ProtocolName,
                                          Type = p.IsStandard ? "" : "User",
                                          Sequence = pair.Sequence.ToString(),
                                          Waveshape = pair.Waveshape.ToWaveshapeString(),
                                          Frequency1 = pair.Frequency1.ToString(),
                                          Frequency2 = pair.Frequency2.ToString(),
                                          Current = pair.Current.ToString(),
                                          Duration = pair.Duration.ToString(),
                                          Polarity = pair.Polarity.ToPolarityString(),
                                          Mode = "Auto",
                                          TotalDuration = duration
                                      }
                                  );
                                }
                            }
                            else
                            {
                                // The placeholder keeps the protocol's code, name and type but
                                // blanks every pair column. TotalDuration is the literal "0"
                                // rather than a formatted duration.
                                rowData.Add(
                                         new ProtocolDetailRow
                                         {
                                             ProtocolCode = p.ProtocolCode,
                                             ProtocolName = p.ProtocolName,
                                             Type = p.IsStandard ? "" : "User",
                                             Sequence = string.Empty,
                                             Waveshape = string.Empty,
                                             Frequency1 = string.Empty,
                                             Frequency2 = string.Empty,
                                             Current = string.Empty,
                                             Duration = string.Empty,
                                             Polarity = string.Empty,
                                             Mode = string.Empty,
                                             TotalDuration = "0"
                                         }
                                     );
                            }
                        }
                    }
                    conn.Close();
                }

                // The detail report takes no parameters, so an empty list is passed.
                var parameters = new List<ReportParameter>();
                // "ProtocolDetail" picks the report definition, rendered from the rows built
                // above.
                var generatedReport = ReportGenerator.RenderReport("ProtocolDetail", parameters, rowData);
                return new GetProtocolsDetailReportResponse
                {
                    ReportBytes = generatedReport,
                    Success = true
                };
            }
            catch (Exception ex)
            {
                // The exception is logged with its details, and the method then returns the
                // generic failure below.
                LoggingMediator.Log(failureInformation + Environment.NewLine, ex, LogEventType.Error);
            }
            // Reached only after an exception, because all other paths return earlier.
            return new GetProtocolsDetailReportResponse { Success = false, FailureInformation = failureInformation };
        }




        /// <summary>
        /// Builds the "ProtocolUsage" report straight from the request's entries without touching
        /// the database. Unlike the other report methods, its validation failures are returned to
        /// the caller without being logged.
        /// </summary>
        public GetProtocolUsageReportResponse GetProtocolUsageReport(GetProtocolUsageReportRequest request)
        {
            // The validation checks sit inside the try, so an exception anywhere in the method
            // ends in the same "Unable to print Usage report." response.
            try
            {
                if (request == null) return new GetProtocolUsageReportResponse() { Success = false, FailureInformation = "Provided Request was NULL." };
                if (request.Protocols == null) return new GetProtocolUsageReportResponse() { Success = false, FailureInformation = "Provided Protocols List was NULL." };
                if (request.Protocols.Count < 1) return new GetProtocolUsageReportResponse() { Success = false, FailureInformation = "Provided Protocols List was empty." };

                // The filtered list is used only to check that at least one entry is marked. The
                // rows below are built from request.Protocols.
                var protocols = FilterForPrint(request.Protocols);
                if (protocols.Count < 1) return new GetProtocolUsageReportResponse() { Success = false, FailureInformation = "Provided Protocols List had no selected items to print. Make sure you check the Print checkbox." };

                var rowData = new List<ProtocolUsageRow>();

                // Rows keep the request's order. Each entry already carries its own pair fields,
                // so each entry yields exactly one row.
                foreach (var x in request.Protocols)
                {
                    // Frequencies use the "N2" format, which gives two decimals and
                    // culture-specific group separators. For example, 7.5 becomes "7.50" and
                    // 1234.5 becomes "1,234.50" under an en-US culture. Type is fixed to "N/A" and
                    // Mode to "Auto".
                    rowData.Add(
                      new ProtocolUsageRow
                      {
                          ProtocolNumber = x.ProtocolNumber,
                          ProtocolCode = x.ProtocolCode,
                          ProtocolName = x.ProtocolName,
                          Type = "N/A",
                          Waveshape = x.Waveshape.ToWaveshapeString(),
                          Frequency1 = x.Frequency1.ToString("N2"),
                          Frequency2 = x.Frequency2.ToString("N2"),
                          Current = x.Current.ToString(),
                          Duration = x.Duration.ToString(),
                          Polarity = x.Polarity.ToPolarityString(),
                          Mode = "Auto",
                          Instr2 = x.Instr2,
                          StartTime = x.StartTime,
                          EndTime = x.StopTime,
                          Status = x.Status,
                          Voltage = x.Voltage.ToString(),
                          Minutes = x.Minutes,
                          PairSequence = x.Sequence.ToString()
                      }
                  );
                }

                // The usage report takes no parameters, so an empty list is passed.
                var parameters = new List<ReportParameter>();
                var generatedReport = ReportGenerator.RenderReport("ProtocolUsage", parameters, rowData);
                // Success depends on the rendered length. An empty result gives Success false with
                // no FailureInformation set.
                return new GetProtocolUsageReportResponse
                {
                    Success = generatedReport.Length > 0,
                    ReportBytes = generatedReport
                };
            }
            catch (Exception ex)
            {
                // Logs the exception under a usage-specific message, then falls through to the
                // failure response below.
                LoggingMediator.Log("Unable to Print Usage Report." + Environment.NewLine, ex, LogEventType.Error);
            }
            // Reached only after an exception, because all other paths return inside the try.
            return new GetProtocolUsageReportResponse() { Success = false, FailureInformation = "Unable to print Usage report." };
        }

        /// <summary>
        /// Renders the "ClientPrescription" report for a client and every protocol in the request.
        /// It also writes the client's expiration date and the total duration back onto the request
        /// object.
        /// </summary>
        public GetProtocolsPrescriptionReportResponse GetProtocolPrescriptionReport(GetProtocolsPrescriptionReportRequest request)
        {
            string failureInformation = "Unable to retrieve Protocol Prescription Report.";
            // These four checks run before the try, so each logs its own reason and returns the
            // generic text without reaching the catch block.
            if (request == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Request was NULL.", LogEventType.Error);
                return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Protocols == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was NULL.", LogEventType.Error);
                return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Protocols.Count == 0)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was empty.", LogEventType.Error);
                return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Client == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Client was NULL.", LogEventType.Error);
                return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            try
            {
                // No print filtering happens here, so every protocol in the request goes into the
                // report.
                var protocols = request.Protocols;
                if (!protocols.Any())
                {
                    return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = "Please select at least one protocol to print." };
                }

                // expireResponse starts as null and is set only inside the lambda passed to
                // ServiceClient.Call. If that lambda never assigns a response, the null check
                // below reports a communication failure.
                GetExpirationResponse expireResponse = null;
                var expireRequest = new GetExpirationRequest { ID = request.Client.ID };
                ServiceClient.Call<ICalriRenService>(s => expireResponse = s.GetExpiration(expireRequest));
                if (expireResponse == null)
                {
                    return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                }
                // A service-side failure is replaced by this method's generic text. The service's
                // own reason is not passed on.
                if (!expireResponse.Success)
                {
                    return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
                }
                // This changes the caller's Client object. The fetched date then feeds the
                // expirationDate report parameter.
                request.Client.ScriptExpires = expireResponse.ExpirationDate;
                // request.Duration is replaced by the total across all protocols, and the same
                // value is used for both maximumRunTime and duration below.
                request.Duration = Utilities.GetProtocolsDuration(request.Protocols);

                var rowData = new List<ClientProtocolProgramRow>();
                var reportParameters = new List<ReportParameter>();

                using (var conn = DatabaseUtilities.ConnectToDataBase())
                {
                    conn.Open();

                    // Flatten data
                    foreach (var protocol in protocols)
                    {
                        // A protocol whose Frequencies list is null adds no rows, and no
                        // placeholder row is emitted for it.
                        var pairs = protocol.Frequencies;
                        // The protocol's own position is turned into text once and copied onto
                        // each of its pair rows, so the report can group pairs under their
                        // protocol.
                        var sequence = protocol.Sequence.ToString();
                        if (pairs != null)
                        {
                            // Protocols keep the request's order, while pairs within each protocol
                            // are ordered by Sequence.
                            foreach (var pair in pairs.OrderBy(x => x.Sequence))
                            {
                                // Active is always "Y". Duration here is the whole protocol's
                                // formatted duration, so every pair row of one protocol shows the
                                // same value.
                                rowData.Add(new ClientProtocolProgramRow
                                {
                                    ID = pair.ID.ToString(),
                                    Active = "Y",
                                    ProtocolSequence = sequence,
                                    ProtocolName = protocol.ProtocolName,
                                    Sequence = pair.Sequence.ToString(),
                                    Waveshape = pair.Waveshape.ToWaveshapeString(),
                                    Freq1 = pair.Frequency1.ToString(),
                                    Freq2 = pair.Frequency2.ToString(),
                                    Current = pair.Current.ToString(),
                                    Polarity = pair.Polarity.ToPolarityString(),
                                    Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(protocol)),
                                    Mode = "Auto",
                                    Note = protocol.Note
                                });
                            }
                        }
                    }
                    // The client's details and report flags are packed into
                    // ProgramReportParameters and turned into the report's parameter list.
                    // isSummary is always true for this report.
                    reportParameters = Utilities.CreateProgramReportParameters(new ProgramReportParameters
                    {
                        clientID = request.Client.ID,
                        clientFirstName = request.Client.FirstName,
                        clientLastName = request.Client.LastName,
                        address = request.Client.Address,
                        city = request.Client.City,
                        state = request.Client.State,
                        zip = request.Client.ZipCode,
                        homePhone = request.Client.HomePhone,
                        workPhone = request.Client.WorkPhone,
                        cellPhone = request.Client.CellPhone,
                        note = request.Note,
                        doctor = request.Client.DoctorName,
                        email = request.Client.Email,
                        maximumRunTime = request.Duration,
                        expirationDate = request.Client.ScriptExpires,
                        isSummary = true,
                        showClient = request.ShowClient,
                        patientReport = request.PatientReport,
                        duration = request.Duration
                    });

                    conn.Close();
                }

                // Rendering happens inside the response initializer, so a rendering exception is
                // still caught below.
                return new GetProtocolsPrescriptionReportResponse
                {
                    Success = true,
                    ReportBytes = ReportGenerator.RenderReport("ClientPrescription", reportParameters, rowData)
                };
            }
            catch (Exception ex)
            {
                // The log entry carries a fixed prefix ahead of the failure text and the
                // exception.
                LoggingMediator.Log("CalriRen 3.0:\r\n" + failureInformation + Environment.NewLine, ex, LogEventType.Error);
                return new GetProtocolsPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
        }

        /// <summary>
        /// Renders the "ClientProtocols" report, one row per frequency pair. It differs from the
        /// prescription report in three ways: how the expiration date is found, per-pair durations,
        /// and a caller-chosen summary flag.
        /// </summary>
        public GetClientProtocolsReportResponse GetClientProtocolsReport(GetClientProtocolsReportRequest request)
        {
            string failureInformation = "Unable to retrieve Client Protocol Report.";
            // output is created up front but filled and returned only on success. Every failure
            // path builds a new response instead.
            var output = new GetClientProtocolsReportResponse();
            try
            {
                if (request == null)
                {
                    LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Request was NULL.", LogEventType.Error);
                    return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
                }
                if (request.Protocols == null)
                {
                    LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was NULL.", LogEventType.Error);
                    return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
                }
                if (request.Protocols.Count == 0)
                {
                    LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was empty.", LogEventType.Error);
                    return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
                }
                if (request.Client == null)
                {
                    LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Client was NULL.", LogEventType.Error);
                    return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
                }
                var protocols = request.Protocols;
                if (!protocols.Any())
                {
                    return new GetClientProtocolsReportResponse { Success = false, FailureInformation = "Please select at least one protocol to print." };
                }
                // Only a patient report whose client has no expiration date takes today's date
                // without calling the service. For example, PatientReport true with a null date
                // gets today. PatientReport false, or a date already present, goes to the service,
                // which then overwrites any existing date.
                if (request.PatientReport && !request.Client.ScriptExpires.HasValue)
                {
                    request.Client.ScriptExpires = DateTime.Today;
                }
                else
                {
                    // expireResponse stays null unless the lambda assigns it, and a null result is
                    // reported as a communication failure.
                    GetExpirationResponse expireResponse = null;
                    var expireRequest = new GetExpirationRequest { ID = request.Client.ID };
                    ServiceClient.Call<ICalriRenService>(s => expireResponse = s.GetExpiration(expireRequest));
                    if (expireResponse == null)
                    {
                        return new GetClientProtocolsReportResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                    }
                    if (!expireResponse.Success)
                    {
                        return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
                    }
                    request.Client.ScriptExpires = expireResponse.ExpirationDate;
                }
                // The total duration across all protocols overwrites request.Duration before it is
                // copied into the parameters.
                request.Duration = Utilities.GetProtocolsDuration(request.Protocols);
                var rowData = new List<ClientProtocolProgramRow>();
                var reportParameters = new List<ReportParameter>();


                using (var conn = DatabaseUtilities.ConnectToDataBase())
                {
                    conn.Open();
                    // Flatten data
                    foreach (var protocol in protocols)
                    {
                        // A protocol with null Frequencies contributes no rows.
                        var pairs = protocol.Frequencies;
                        var sequence = protocol.Sequence.ToString();
                        if (pairs != null)
                        {
                            foreach (var pair in pairs.OrderBy(x => x.Sequence))
                            {
                                // Duration here is each pair's own duration formatted by
                                // HourMinuteFormat, not the protocol total used by the
                                // prescription reports.
                                rowData.Add(new ClientProtocolProgramRow
                                {
                                    ID = pair.ID.ToString(),
                                    Active = "Y",
                                    ProtocolSequence = sequence,
                                    ProtocolName = protocol.ProtocolName,
                                    Sequence = pair.Sequence.ToString(),
                                    Waveshape = pair.Waveshape.ToWaveshapeString(),
                                    Freq1 = pair.Frequency1.ToString(),
                                    Freq2 = pair.Frequency2.ToString(),
                                    Current = pair.Current.ToString(),
                                    Polarity = pair.Polarity.ToPolarityString(),
                                    Duration = Utilities.HourMinuteFormat(pair.Duration),
                                    Mode = "Auto",
                                    Note = protocol.Note
                                }
                                );
                            }
                        }
                    }
                    // isSummary comes from the request here, unlike the prescription report, which
                    // always passes true.
                    reportParameters = Utilities.CreateProgramReportParameters(new ProgramReportParameters
                    {
                        clientID = request.Client.ID,
                        clientFirstName = request.Client.FirstName,
                        clientLastName = request.Client.LastName,
                        address = request.Client.Address,
                        city = request.Client.City,
                        state = request.Client.State,
                        zip = request.Client.ZipCode,
                        homePhone = request.Client.HomePhone,
                        workPhone = request.Client.WorkPhone,
                        cellPhone = request.Client.CellPhone,
                        email = request.Client.Email,
                        note = request.Note,
                        doctor = request.Client.DoctorName,
                        maximumRunTime = request.Duration,
                        expirationDate = request.Client.ScriptExpires,
                        isSummary = request.IsSummary,
                        showClient = request.ShowClient,
                        patientReport = request.PatientReport,
                        duration = request.Duration
                    });
                    conn.Close();
                }
                // No rows means every protocol had a null or empty Frequencies list. Throwing
                // routes this into the catch block, so it is logged and returned as the generic
                // failure.
                if (rowData.Count == 0)
                {
                    throw new Exception("Cannot generate report as dataset is empty.");
                }

                // The report is rendered only after the row check, so RenderReport never receives
                // an empty row list from this method.
                output.ReportBytes = ReportGenerator.RenderReport("ClientProtocols", reportParameters, rowData);
                output.Success = true;
                return output;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("CalriRen 3.0:\r\n" + failureInformation + Environment.NewLine, ex, LogEventType.Error);
            }
            return new GetClientProtocolsReportResponse { Success = false, FailureInformation = failureInformation };
        }

        /// <summary>
        /// Renders the "PatientPrescription" report with only three parameters. Its failure text
        /// matches the protocol prescription report, so the log prefix is what tells them apart.
        /// </summary>
        public GetPatientPrescriptionReportResponse GetPatientPrescriptionReport(GetPatientPrescriptionReportRequest request)
        {
            string failureInformation = "Unable to retrieve Protocol Prescription Report.";
            // These checks run outside the try. Each logs its specific reason and returns the
            // generic text.
            if (request == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Request was NULL.", LogEventType.Error);
                return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Protocols == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was NULL.", LogEventType.Error);
                return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Protocols.Count == 0)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Protocols List was empty.", LogEventType.Error);
                return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            if (request.Client == null)
            {
                LoggingMediator.Log(failureInformation + Environment.NewLine + "Provided Client was NULL.", LogEventType.Error);
                return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }
            try
            {
                var protocols = request.Protocols;
                if (!protocols.Any())
                {
                    return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = "Please select at least one protocol to print." };
                }
                // A client with no expiration date gets today's date without any service call. A
                // client that already has a date gets it replaced by the one the service returns.
                if (!request.Client.ScriptExpires.HasValue)
                {
                    request.Client.ScriptExpires = DateTime.Today;
                }
                else
                {
                    // expireResponse remains null unless the lambda assigns it, which leads to the
                    // communication-failure response below.
                    GetExpirationResponse expireResponse = null;
                    var expireRequest = new GetExpirationRequest { ID = request.Client.ID };
                    ServiceClient.Call<ICalriRenService>(s => expireResponse = s.GetExpiration(expireRequest));
                    if (expireResponse == null)
                    {
                        return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                    }
                    if (!expireResponse.Success)
                    {
                        return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
                    }
                    request.Client.ScriptExpires = expireResponse.ExpirationDate;
                }
                // The total duration across all protocols overwrites request.Duration and later
                // becomes the Duration parameter.
                request.Duration = Utilities.GetProtocolsDuration(request.Protocols);
                var rowData = new List<ClientProtocolProgramRow>();
                var reportParameters = new List<ReportParameter>();

                using (var conn = DatabaseUtilities.ConnectToDataBase())
                {
                    conn.Open();

                    // Flatten data
                    foreach (var protocol in protocols)
                    {
                        // A protocol with null Frequencies adds no rows. Unlike the client
                        // protocols report, an empty row list is still rendered here.
                        var pairs = protocol.Frequencies;
                        var sequence = protocol.Sequence.ToString();
                        if (pairs != null)
                        {
                            foreach (var pair in pairs.OrderBy(x => x.Sequence))
                            {
                                // Duration on each row is the whole protocol's formatted duration,
                                // repeated on every pair row of that protocol.
                                rowData.Add(new ClientProtocolProgramRow
                                {
                                    ID = pair.ID.ToString(),
                                    Active = "Y",
                                    ProtocolSequence = sequence,
                                    ProtocolName = protocol.ProtocolName,
                                    Sequence = pair.Sequence.ToString(),
                                    Waveshape = pair.Waveshape.ToWaveshapeString(),
                                    Freq1 = pair.Frequency1.ToString(),
                                    Freq2 = pair.Frequency2.ToString(),
                                    Current = pair.Current.ToString(),
                                    Polarity = pair.Polarity.ToPolarityString(),
                                    Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(protocol)),
                                    Mode = "Auto",
                                    Note = protocol.Note
                                });
                            }
                        }
                    }
                    // The parameters are built directly rather than through
                    // CreateProgramReportParameters. ExpirationDate uses the current culture's
                    // short date format, with " / / " as the fallback when no date is set.
                    reportParameters = new List<ReportParameter>
                    {
                        new ReportParameter("ExpirationDate",  request.Client.ScriptExpires.HasValue ? request.Client.ScriptExpires.Value.ToShortDateString() : " / / "),
                        new ReportParameter("ClientID", request.Client.ID.ToString()),
                        new ReportParameter("Duration", request.Duration)
                    };
                    conn.Close();
                }

                // Rendering happens inside the initializer, so a rendering exception is caught and
                // logged below.
                return new GetPatientPrescriptionReportResponse
                {
                    Success = true,
                    ReportBytes = ReportGenerator.RenderReport("PatientPrescription", reportParameters, rowData)
                };
            }
            catch (Exception ex)
            {
                // The "Patient" prefix separates these log entries from the protocol prescription
                // report, which uses the same failure text.
                LoggingMediator.Log("CalriRen 3.0 Patient\r\n" + failureInformation + Environment.NewLine, ex, LogEventType.Error);
                return new GetPatientPrescriptionReportResponse { Success = false, FailureInformation = failureInformation };
            }

        }

        /// <summary>
        /// Returns only the entries marked for printing. ProtocolInformation entries are kept when
        /// IsSelect is set and ClientProtocolInformation entries when IsPrint is set, in their
        /// original order. For example, three entries with flags true, false, true give a two-item
        /// list of the first and third. Any other element type gets the same list instance back,
        /// unfiltered.
        /// </summary>
        private List<T> FilterForPrint<T>(List<T> protocols)
        {
            // A Nullable element type is unwrapped to its underlying type before comparison.
            // Reference types pass through unchanged.
            var t = typeof(T);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                t = t.GenericTypeArguments[0];
            }
            // The type test and the pattern match together pick the branch and give a typed view
            // of the list for reading its flag.
            if (t == typeof(ProtocolInformation) && protocols is List<ProtocolInformation> pis)
            {
                var selected = new List<ProtocolInformation>();
                foreach (var p in pis)
                {
                    if (p.IsSelect)
                    {
                        selected.Add(p);
                    }
                }
                // Each kept item is converted back to T so the result matches the method's generic
                // return type.
                return selected.Select(v => (T)Convert.ChangeType((v), t)).ToList();
            }
            else if (t == typeof(ClientProtocolInformation) && protocols is List<ClientProtocolInformation> cpis)
            {
                var selected = new List<ClientProtocolInformation>();
                foreach (var p in cpis)
                {
                    if (p.IsPrint)
                    {
                        selected.Add(p);
                    }
                }
                // Same conversion back to T as the branch above, for the client protocol entries.
                return selected.Select(v => (T)Convert.ChangeType((v), t)).ToList();
            }
            else
            {
                // Unrecognised element types are returned as the same list object, so later
                // changes to the result also change the caller's list.
                return protocols;
            }
        }

        /// <summary>
        /// Reads protocols from the CSV file at request.FilePath. A false result from ReadCsv
        /// passes its failure text through unchanged. A null request throws inside the try and ends
        /// as the generic failure.
        /// </summary>
        public GetProtocolsFromCsvResponse GetProtocolsFromCsv(GetProtocolsFromCsvRequest request)
        {
            var failureInformation = "Failed to retrieve Protocols from Csv.";
            try
            {
                // ReadCsv reports success through its return value and hands back both the failure
                // text and the parsed protocols as out parameters.
                if (!CsvUtilities.ReadCsv(request.FilePath, out string failure, out var protocols))
                {
                    return new GetProtocolsFromCsvResponse { Success = false, FailureInformation = failure };
                }
                return new GetProtocolsFromCsvResponse { Success = true, Protocols = protocols };
            }
            catch (Exception ex)
            {
                // Only exceptions reach this log; a plain read failure returns ReadCsv's message
                // without logging.
                LoggingMediator.Log("\r\nCalriRen 3.0:\r\n" + failureInformation + Environment.NewLine, ex, LogEventType.Error);
                return new GetProtocolsFromCsvResponse { Success = false, FailureInformation = failureInformation };
            }
        }

        /// <summary>
        /// Writes the request's protocols to request.FilePath, passing IncludeFrequencyPairs on to
        /// WriteCsv. On success the same path is echoed back in the response.
        /// </summary>
        public SaveProtocolsToCsvResponse SaveProtocolsToCsv(SaveProtocolsToCsvRequest request)
        {
            var failureInformation = "Failed to save Protocols to Csv.";
            try
            {
                // A false result from WriteCsv passes its failure text through without logging,
                // while exceptions go to the catch below.
                if (!CsvUtilities.WriteCsv(request.FilePath, request.Protocols, request.IncludeFrequencyPairs, out string failure))
                {
                    return new SaveProtocolsToCsvResponse { Success = false, FailureInformation = failure };
                }
                return new SaveProtocolsToCsvResponse { Success = true, FilePath = request.FilePath };
            }
            catch (Exception ex)
            {
                // The exception is logged with the generic failure text, and that text is returned
                // instead of the exception's details.
                LoggingMediator.Log("\r\nCalriRen 3.0:\r\n" + failureInformation + Environment.NewLine, ex, LogEventType.Error);
                return new SaveProtocolsToCsvResponse { Success = false, FailureInformation = failureInformation };
            }
        }
    }
}
