/*
 * Exports protocols or client prescriptions to encrypted files and imports them back, either
 * returning them to the caller or inserting them into a local SQLite database. The export methods
 * check the request, pick a key from the request's CryptographyType, renumber and validate
 * frequency pairs, reset database identifiers to -1, serialize to JSON, encrypt, and write to a
 * file whose extension is forced to ccpres or ccprot. The import methods reverse this: they check
 * the extension and that the file exists, read it, decrypt with _key and then _icareKey
 * (ImportProtocols uses _key only), deserialize, validate, and then either build new unsaved
 * objects or insert protocol and pair rows, renaming duplicate names and reassigning duplicate
 * codes. Single-file methods log through LoggingMediator and report problems as Success=false with
 * FailureInformation instead of throwing. ImportProtocols collects a message for each failing file
 * and keeps going.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CalriRen.Security;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Data.SQLite;
using System.IO;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Holds no instance fields, only constants, so each call depends only on its request, the
    /// files and the database.
    /// </summary>
    public class ProtocolImportExportService : IProtocolImportExportService
    {
        /// <summary>
        /// The file extension that will be used for Export and Import of Protocols.
        /// </summary>
        public const string ImportExportFileExtension = "ccprot";

        /// <summary>
        /// The file extension that will be used for Export and Import of Prescriptions.
        /// </summary>
        public const string ImportExportPrescriptionFileExtension = "ccpres";

        /// <summary>
        /// The key for CalriRen
        /// </summary>
        private const string _key = "<ENCRYPTION_KEY>";

        /// <summary>
        /// The key for iCare and Mobile
        /// </summary>
        private const string _icareKey = "<ICARE_ENCRYPTION_KEY>";

        /// <summary>
        /// Exports a Client Prescription to a file.
        /// </summary>
        public ClientProtocolExportResponse ExportClientPrescription(ClientProtocolExportRequest request)
        {
            // This generic message goes to the log and is also the FailureInformation the caller
            // sees, except where a more specific message is chosen below.
            string failure = "Unable to export Client Prescription";
            if (request == null)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided Request was NULL.", LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            // A Count below 1 covers an empty list. This is the one early failure that returns
            // wording meant for the user.
            if (request.Protocols == null || request.Protocols.Count < 1)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided Protocol List was NULL or Empty.", LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = "Please select at least one Protocol to export." };
            }
            // A null client, or one whose ID is 0 or negative, is rejected before any protocol is
            // touched.
            if (request.Client == null || request.Client.ID < 1)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided Client was NULL or had no ID.", LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            if (request.FilePath.IsNullOrWhiteSpace())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path was NULL or WhiteSpace.", LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            // The key starts empty, so a CryptographyType other than the two handled values leaves
            // it empty and fails the check below.
            string key = string.Empty;
            if (request.CryptographyType == CryptographyType.CalriRen)
            {
                key = _key;
            }
            else if (request.CryptographyType == CryptographyType.ICareOrMobile)
            {
                key = _icareKey;
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                LoggingMediator.Log($"\r\n{failure}\r\nCryptography Key was NULL or WhiteSpace.", LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            // Sequence is assigned from list position before validation, so the third protocol in
            // the caller's list gets Sequence 3. The OrderBy below therefore keeps the caller's
            // order.
            int sequence = 1;
            foreach (var protocol in request.Protocols)
            {
                protocol.Sequence = sequence;
                // The validator returns a pair whose Key is success and whose Value is the reason.
                // The reason goes only to the log, and the caller gets the protocol name.
                var result = Utilities.ValidClientProtocol(protocol);
                if (!result.Key)
                {
                    LoggingMediator.Log($"{failure}\r\n{result.Value}", LogEventType.Error);
                    return new ClientProtocolExportResponse() { Success = false, FailureInformation = $"\r\nUnable to export Protocol '{protocol.ProtocolName}' as it was invalid." };
                }
                sequence++;
            }
            // Only the success path returns this object. Every failure returns a new response.
            var response = new ClientProtocolExportResponse();
            try
            {
                // The protocols and pairs are changed in place, so the caller's objects come back
                // with IDs of -1, renumbered sequences and cleared flags even if a later step
                // fails.
                var orderedProtocols = request.Protocols.OrderBy(x => x.Sequence);
                foreach (var protocol in orderedProtocols)
                {
                    // This null check is inside the try. A missing pair list stops the whole
                    // export rather than skipping that protocol.
                    if (protocol.Frequencies == null)
                    {
                        LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{protocol.ProtocolName}' had NULL Frequency Pairs.", LogEventType.Error);
                        return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
                    }
                    int sequenceCount = 1;
                    // Pairs are walked in their stored Sequence order and renumbered 1..n, which
                    // closes gaps: sequences 2, 5, 9 become 1, 2, 3. The failure message shows the
                    // renumbered value.
                    var orderedFrequencies = protocol.Frequencies.OrderBy(y => y.Sequence);
                    foreach (var frequency in orderedFrequencies)
                    {
                        frequency.Sequence = sequenceCount;
                        if (!Utilities.ValidClientFrequencyPair(frequency).Key)
                        {
                            var ffailure = $"{failure}\r\nInvalid Frequency Pair found, for Protocol: '{protocol.ProtocolName}'.\r\nFrequency Pair Sequence #: '{frequency.Sequence}'.";
                            LoggingMediator.Log($"\r\n{ffailure}", LogEventType.Error);
                            return new ClientProtocolExportResponse() { Success = false, FailureInformation = ffailure };
                        }
                        // Database keys are cleared to -1 before serialization, so the file holds
                        // no row, client or protocol identifiers from this database.
                        frequency.ID = -1;
                        frequency.ClientID = -1;
                        frequency.ProtocolID = -1;
                        sequenceCount++;
                    }
                    // SequenceCheck returns an empty or whitespace string when the pairs pass, and
                    // a description otherwise. It runs after the renumbering, so it sees 1..n.
                    string secCheck = Utilities.SequenceCheck(protocol.Frequencies);
                    if (!secCheck.IsNullOrWhiteSpace())
                    {
                        LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{protocol.ProtocolName}': " + secCheck + ".", LogEventType.Error);
                        return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
                    }
                    // Identifiers and the state flags are reset, and DateModified is stamped with
                    // local time, so the exported copy reads as a fresh record.
                    protocol.ID = -1;
                    protocol.ClientID = -1;
                    protocol.ProtocolID = -1;
                    protocol.Deleted = false;
                    protocol.Edited = false;
                    protocol.IsPrint = false;
                    protocol.DateModified = DateTime.Now;
                }
                if (!FileUtilities.MakeDirectoryPathwayAvailable(Path.GetDirectoryName(request.FilePath)))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nUnable to make directory pathway available.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
                }
                // The file holds the client together with the protocols as one
                // PrescriptionInformation object. ImportClientPrescription looks for the literal
                // "Client" property to recognise this layout.
                var prescription = new PrescriptionInformation() { Client = request.Client, Protocols = request.Protocols };
                string json = JsonHelper.SerializeToRestJson(prescription);
                // A wrong or missing extension is replaced: 'C:\x\rx.txt' becomes 'C:\x\rx.ccpres'
                // and 'rx' becomes 'rx.ccpres'. request.FilePath is overwritten, so the caller can
                // read back the path that was actually written.
                if (Path.GetExtension(request.FilePath).Replace(".", string.Empty).ToLower() != ImportExportPrescriptionFileExtension.ToLower())
                {
                    request.FilePath = Path.ChangeExtension(request.FilePath, ImportExportPrescriptionFileExtension);
                }
                // Only the encrypted text is written. The plain JSON is kept in memory for the
                // failure log below.
                string encryptedJson = Cryptography.Encrypt(json, key);
                File.WriteAllText(request.FilePath, encryptedJson);
                // File.WriteAllText throws on most I/O errors, and those reach the catch. This
                // check covers a write that returned without a file appearing.
                if (!File.Exists(request.FilePath))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nFailed to write JSON to File.\r\nProvided pathway: " + request.FilePath + "\r\nJSON string: " + json, LogEventType.Error);
                    return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
                }
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions from serialization, encryption or file access are logged in full, but
                // the caller gets only the generic message.
                LoggingMediator.Log($"\r\n{failure}", ex, LogEventType.Error);
                return new ClientProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
        }

        /// <summary>
        /// Exports a Protocol to a file.
        /// </summary>
        public ProtocolExportResponse ExportProtocol(ProtocolExportRequest request)
        {
            // Follows the same steps as ExportClientPrescription, but no client is needed,
            // ValidProtocol and ValidFrequencyPair are used, and the file holds only the protocol
            // list with the ccprot extension.
            string failure = "Unable to export protocol";
            if (request == null)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided Request was NULL.", LogEventType.Error);
                return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            if (request.Protocols == null || request.Protocols.Count < 1)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided Protocol List was NULL or Empty.", LogEventType.Error);
                return new ProtocolExportResponse() { Success = false, FailureInformation = "Please select at least one Protocol to export." };
            }
            if (request.FilePath.IsNullOrWhiteSpace())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path was NULL or WhiteSpace.", LogEventType.Error);
                return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
            // The same key choice as in the client export: any other CryptographyType leaves the
            // key empty and ends the export.
            string key = string.Empty;
            if (request.CryptographyType == CryptographyType.CalriRen)
            {
                key = _key;
            }
            else if (request.CryptographyType == CryptographyType.ICareOrMobile)
            {
                key = _icareKey;
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                LoggingMediator.Log($"\r\n{failure}\r\nCryptography Key was NULL or WhiteSpace.", LogEventType.Error);
                return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
            }

            var response = new ProtocolExportResponse();
            // This loop runs before the try, so an exception raised while validating reaches the
            // caller instead of becoming a failure response. Protocol sequences are not assigned
            // here.
            foreach (var protocol in request.Protocols)
            {
                var result = Utilities.ValidProtocol(protocol);
                if (!result.Key)
                {
                    LoggingMediator.Log($"{failure}{Environment.NewLine}{result.Value}", LogEventType.Error);
                    return new ProtocolExportResponse() { Success = false, FailureInformation = $"\r\nUnable to export Protocol '{protocol.ProtocolName}' as it was invalid." };
                }
            }

            try
            {
                foreach (var protocol in request.Protocols)
                {
                    if (protocol.FrequencyPairs == null)
                    {
                        LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{protocol.ProtocolName}' had NULL Frequency Pairs.", LogEventType.Error);
                        return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
                    }
                    // Pairs are renumbered 1..n in their current list order, without sorting
                    // first. A list whose sequences read 3, 1, 2 is written as 1, 2, 3 in that
                    // same order.
                    int sequence = 1;
                    foreach (var frequency in protocol.FrequencyPairs)
                    {
                        frequency.Sequence = sequence;
                        if (!Utilities.ValidFrequencyPair(frequency).Key)
                        {
                            var ffailure = $"{failure}{Environment.NewLine}Invalid Frequency Pair found, for Protocol: '{protocol.ProtocolName}'.{Environment.NewLine}Frequency Pair Sequence #: '{frequency.Sequence}'.";
                            LoggingMediator.Log($"\r\n{ffailure}", LogEventType.Error);
                            return new ProtocolExportResponse() { Success = false, FailureInformation = ffailure };
                        }
                        // Only the pair's own ID is cleared here. Its other links are written as
                        // they stand.
                        frequency.ID = -1;
                        sequence++;
                    }
                    string secCheck = Utilities.SequenceCheck(protocol.FrequencyPairs);
                    if (!secCheck.IsNullOrWhiteSpace())
                    {
                        LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{protocol.ProtocolName}': " + secCheck + ".", LogEventType.Error);
                        return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
                    }

                    // IsStandard and IsSelect are cleared in the file. ImportProtocol and
                    // StandardImport set IsStandard again from the import request.
                    protocol.ID = -1;
                    protocol.IsStandard = false;
                    protocol.IsSelect = false;
                    protocol.DateModified = DateTime.Now;
                }
                if (!FileUtilities.MakeDirectoryPathwayAvailable(Path.GetDirectoryName(request.FilePath)))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nUnable to make directory pathway available.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
                }
                // The list itself is serialized, so the file's root is a JSON array, which both
                // protocol import methods read as List<ProtocolInformation>.
                string json = JsonHelper.SerializeToRestJson(request.Protocols);
                // The extension is forced the same way as in the client export, using ccprot.
                if (Path.GetExtension(request.FilePath).Replace(".", string.Empty).ToLower() != ImportExportFileExtension.ToLower())
                {
                    request.FilePath = Path.ChangeExtension(request.FilePath, ImportExportFileExtension);
                }
                string encryptedJson = Cryptography.Encrypt(json, key);
                File.WriteAllText(request.FilePath, encryptedJson);
                if (!File.Exists(request.FilePath))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nFailed to write JSON to File.\r\nProvided pathway: " + request.FilePath + "\r\nJSON string: " + json, LogEventType.Error);
                    return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
                }
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log($"{Environment.NewLine}{failure}", ex, LogEventType.Error);
                return new ProtocolExportResponse() { Success = false, FailureInformation = failure };
            }
        }

        /// <summary>
        /// Imports a Client Prescription, as specified by a file.
        /// </summary>
        public ClientProtocolImportResponse ImportClientPrescription(ClientProtocolImportRequest request)
        {
            // Unlike the exports, this method has no request null check and no key choice. The key
            // is found by trial during decryption.
            string failure = "Unable to import protocol";
            if (request.FilePath.IsNullOrWhiteSpace())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path was NULL or WhiteSpace.", LogEventType.Error);
                return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
            // The extension must be ccpres, ignoring case and the dot: 'a.CCPRES' passes and
            // 'a.ccprot' is refused.
            if (Path.GetExtension(request.FilePath).Replace(".", string.Empty).ToLower() != ImportExportPrescriptionFileExtension.ToLower())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path had an incorrect extension: " + request.FilePath + $"\r\nExpecting extension: '.{ImportExportPrescriptionFileExtension}'", LogEventType.Error);
                return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
            // ClientID is the client that every imported protocol and pair is assigned to, so 0 or
            // negative is refused. It is logged at Information level.
            if (request.ClientID < 1)
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided ClientID was invalid: {request.ClientID}\r\nExpecting ClientID > 0.", LogEventType.Information);
                return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
            var response = new ClientProtocolImportResponse();
            try
            {
                // The file checks sit inside the try, so read errors turn into a failure response
                // instead of an exception.
                if (!File.Exists(request.FilePath))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nProvided import path was not found.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                string encryptedString = File.ReadAllText(request.FilePath);
                if (encryptedString.IsNullOrWhiteSpace())
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nProvided file did not contain a valid Protocol.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                // Import does not know which key wrote the file, so it tries the CalriRen key
                // first and the iCare/Mobile key second. An empty or whitespace result counts as a
                // failed decrypt with that key.
                string decryptedString = Cryptography.Decrypt(encryptedString, _key);
                if (decryptedString.IsNullOrWhiteSpace())
                {
                    decryptedString = Cryptography.Decrypt(encryptedString, _icareKey);
                }
                if (decryptedString.IsNullOrWhiteSpace())
                {
                    LoggingMediator.Log($"\r\nFailed to decrypt provided prescription file.", LogEventType.Error);
                    return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                // This is a plain-text check before deserializing. Decrypted JSON without the
                // "Client" property, such as a bare protocol array, is refused with a message
                // asking for a newer export.
                if (!decryptedString.Contains("\"Client\""))
                {
                    return new ClientProtocolImportResponse() { Success = false, FailureInformation = "Unable to import outdated prescriptions. Please use the latest software to export your prescription." };
                }
                // The List constructor throws ArgumentNullException when Protocols is null. The
                // catch turns that into the generic failure.
                PrescriptionInformation prescription = JsonHelper.DeserializeFromRestJson<PrescriptionInformation>(decryptedString);
                List<ClientProtocolInformation> protocols = new List<ClientProtocolInformation>(prescription.Protocols);
                // Set before the client check, but the failure path below returns a new response,
                // so the caller sees this client only on success.
                response.Client = prescription.Client;
                // The file's client must exist and have ScriptExpires. For patient imports, its
                // own ID must also be positive, even though it is replaced with request.ClientID
                // later.
                if (prescription.Client == null || !prescription.Client.ScriptExpires.HasValue || (request.IsPatient && prescription.Client.ID < 1))
                {
                    return new ClientProtocolImportResponse() { Success = false, FailureInformation = "Prescription had invalid Client information." };
                }
                // Dates outside the SqlDateTime range (1753-01-01 to 9999-12-31) are replaced with
                // now. For example, a default DateTime of year 1 becomes the current local time.
                if (prescription.Client.DateCreated <= (DateTime)SqlDateTime.MinValue || prescription.Client.DateCreated >= (DateTime)SqlDateTime.MaxValue)
                {
                    prescription.Client.DateCreated = DateTime.Now;
                }
                if (prescription.Client.DateModified <= (DateTime)SqlDateTime.MinValue || prescription.Client.DateModified >= (DateTime)SqlDateTime.MaxValue)
                {
                    prescription.Client.DateModified = DateTime.Now;
                }
                // Nothing is added to this list in this method, so ImportInformation is built from
                // an empty list.
                var information = new List<string>();
                // The connection is open for the whole protocol loop and the patient update. The
                // protocol work below is done on in-memory objects.
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    foreach (var protocol in protocols)
                    {
                        // The import validator is used here, not the one used for export. Its
                        // reason goes to the log only.
                        var result = Utilities.ValidClientProtocolImport(protocol);
                        if (!result.Key)
                        {
                            LoggingMediator.Log($"\r\n{failure}{Environment.NewLine}{result.Value}", LogEventType.Error);
                            return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        // The file's protocol is copied into a new object and reset into an
                        // unsaved record owned by request.ClientID. Edited is assigned twice, and
                        // the later assignment wins, so it ends false.
                        var newProtocol = new ClientProtocolInformation();
                        Mapper.Map(protocol, newProtocol);
                        newProtocol.Edited = true;
                        newProtocol.ID = -1;
                        newProtocol.IsPrint = false;
                        newProtocol.Deleted = false;
                        newProtocol.Edited = false;
                        newProtocol.ClientID = request.ClientID;
                        newProtocol.ProtocolID = -1;
                        newProtocol.DateModified = DateTime.Now;
                        // Only the lower bound is checked for the protocol's DateCreated. A date
                        // above SqlDateTime.MaxValue is kept.
                        if (newProtocol.DateCreated <= (DateTime)SqlDateTime.MinValue)
                        {
                            newProtocol.DateCreated = DateTime.Now;
                        }
                        // The pairs that Mapper.Map placed on newProtocol are assigned to the
                        // target client before validation, so the validator sees the final
                        // ClientID. Sequences are not renumbered, so SequenceCheck sees the
                        // numbering from the file.
                        foreach (var frequency in newProtocol.Frequencies)
                        {
                            frequency.ClientID = request.ClientID;
                            var fResult = Utilities.ValidClientFrequencyPairImport(frequency);
                            if (!fResult.Key)
                            {
                                var ffailure = $"\r\n{failure}\r\nInvalid Frequency Pair found, for Protocol: '{newProtocol.ProtocolName}'.\r\nFrequency Pair Sequence #: '{frequency.Sequence}'.";
                                // The validator's reason is added to the returned message only
                                // when it is non-empty.
                                if (!string.IsNullOrWhiteSpace(fResult.Value))
                                {
                                    ffailure += "\r\nIssue: " + fResult.Value;
                                }
                                LoggingMediator.Log($"\r\n{ffailure}", LogEventType.Error);
                                return new ClientProtocolImportResponse() { Success = false, FailureInformation = ffailure };
                            }
                            frequency.Edited = true;
                            frequency.ID = -1;
                        }
                        string secCheck = Utilities.SequenceCheck(newProtocol.Frequencies);
                        if (!secCheck.IsNullOrWhiteSpace())
                        {
                            LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{newProtocol.ProtocolName}': " + secCheck + ".", LogEventType.Error);
                            return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        // The prepared protocols are returned to the caller. This method does not
                        // insert them into the database.
                        response.Protocols.Add(newProtocol);
                    }
                    // For patient imports, the file's prescription, with its own Protocols list
                    // rather than the copies in response.Protocols, is sent to the service with
                    // its client ID replaced by request.ClientID.
                    if (request.IsPatient)
                    {
                        UpdatePatientClientResponse clientResp = null;
                        UpdatePatientClientRequest clientReq = new UpdatePatientClientRequest() { Prescription = prescription };
                        clientReq.Prescription.Client.ID = request.ClientID;
                        // clientResp stays null unless the callback runs and assigns it. A null
                        // result is reported as a communication failure.
                        ServiceClient.Call<ICalriRenService>(s => { clientResp = s.UpdatePatientClient(clientReq); });
                        if (clientResp == null)
                        {
                            LoggingMediator.Log($"\r\nSaving Protocols for Patient failed. Response was NULL.", LogEventType.Information);
                            return new ClientProtocolImportResponse() { Success = false, FailureInformation = "Unable to communicate with the service." };
                        }
                        if (!clientResp.Success)
                        {
                            // The service's failure text is logged, but the caller gets the
                            // generic message.
                            LoggingMediator.Log($"\r\nSaving Protocols for Patient failed, with error: " + clientResp.FailureInformation, LogEventType.Information);
                            return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                    }
                }

                response.ImportInformation = information.ToDotPointList();
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log($"\r\n{failure}", ex, LogEventType.Error);
                return new ClientProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
        }

        /// <summary>
        /// Imports a Protocol, as specified by a file.
        /// </summary>
        public ProtocolImportResponse ImportProtocol(ProtocolImportRequest request)
        {
            string failure = "Unable to import protocol";
            // Built before the checks because the loop adds to AlreadyExists and Protocols on this
            // object. Early failures still return new responses.
            var response = new ProtocolImportResponse();

            if (request.FilePath.IsNullOrWhiteSpace())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path was NULL or WhiteSpace.", LogEventType.Error);
                return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
            // Same extension rule as the prescription import, but for ccprot.
            if (Path.GetExtension(request.FilePath).Replace(".", string.Empty).ToLower() != ImportExportFileExtension.ToLower())
            {
                LoggingMediator.Log($"\r\n{failure}\r\nProvided File Path had an incorrect extension: " + request.FilePath + $"\r\nExpecting extension: '.{ImportExportFileExtension}'", LogEventType.Error);
                return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
            try
            {
                if (!File.Exists(request.FilePath))
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nProvided import path was not found.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                string encryptedString = File.ReadAllText(request.FilePath);
                if (encryptedString.IsNullOrWhiteSpace())
                {
                    LoggingMediator.Log($"\r\n{failure}\r\nProvided file did not contain a valid Protocol.\r\nProvided pathway:" + request.FilePath, LogEventType.Error);
                    return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                // The same two-key trial as ImportClientPrescription: empty or whitespace output
                // from _key sends the text to _icareKey.
                string decryptedString = Cryptography.Decrypt(encryptedString, _key);
                if (decryptedString.IsNullOrWhiteSpace())
                {
                    decryptedString = Cryptography.Decrypt(encryptedString, _icareKey);
                }
                if (decryptedString.IsNullOrWhiteSpace())
                {
                    LoggingMediator.Log($"\r\nFailed to decrypt provided Protocol file.", LogEventType.Error);
                    return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                // UpdateToCurrentFormat rewrites the decrypted JSON text before it is
                // deserialized, so the file's layout must be readable after that rewrite.
                decryptedString = Utilities.UpdateToCurrentFormat(decryptedString);
                List<ProtocolInformation> protocols = JsonHelper.DeserializeFromRestJson<List<ProtocolInformation>>(decryptedString);
                // A null list ends the import with the generic message and no log entry.
                if (protocols == null)
                {
                    return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                }
                var information = new List<string>();
                // Protocols are validated and inserted one at a time on this connection with no
                // enclosing transaction here, so if a later protocol fails, the ones before it
                // stay inserted.
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    foreach (var protocol in protocols)
                    {
                        var result = Utilities.ValidProtocol(protocol);
                        if (!result.Key)
                        {
                            LoggingMediator.Log($"\r\n{failure}{Environment.NewLine}{result.Value}", LogEventType.Error);
                            return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        // A name lookup that returns a protocol with an ID other than -1 counts as
                        // a duplicate.
                        var getResp = ProtocolExtensions.GetProtocolByName(connection, new GetProtocolByNameRequest() { ProtocolName = protocol.ProtocolName });
                        if (getResp != null && getResp.Protocol != null && getResp.Protocol.ID != -1)
                        {
                            // For standard imports, an existing name is skipped rather than
                            // failing. A file whose protocols all exist still returns Success with
                            // AlreadyExists true and nothing inserted.
                            if (request.StandardImport)
                            {
                                response.AlreadyExists = true;
                                continue;
                                /* ^ The reason for this is to prevent multiple copies of the standard Protocols in the database*/
                            }
                            // For ordinary imports, a new name is derived from the existing one.
                            // An empty result ends the import without a log entry.
                            var uniqueProtocolName = Utilities.UniqueProtocolName(getResp.Protocol.ProtocolName);
                            if (uniqueProtocolName.IsNullOrWhiteSpace())
                            {
                                return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                            }
                            protocol.ProtocolName = uniqueProtocolName;
                            information.Add($"Protocol had a duplicate name. Renamed Protocol to: '{uniqueProtocolName}.'");
                        }
                        // Adding a unique code if code already exists
                        if (ProtocolExtensions.ProtocolCodeExists(connection, protocol))
                        {
                            // If no next code is available, the protocol keeps its clashing code
                            // and the insert is still tried. StandardImport fails in this case
                            // instead.
                            var code = ProtocolExtensions.GetNextProtocolCode(connection);
                            if (code.Key)
                            {
                                protocol.ProtocolCode = code.Value;
                            }
                        }
                        // ProtocolFullName.Trim throws when the full name is null. The catch turns
                        // that into the generic failure.
                        var newProtocol = new ProtocolInformation();
                        Mapper.Map(protocol, newProtocol);
                        newProtocol.ID = -1;
                        newProtocol.ProtocolName = newProtocol.ProtocolName.Trim();
                        newProtocol.ProtocolFullName = newProtocol.ProtocolFullName.Trim();
                        // IsStandard comes from the request, not from the file. ClonedFromID is
                        // reset to 0 so the copy has no link to a source row.
                        newProtocol.IsStandard = request.StandardImport;
                        newProtocol.IsSelect = false;
                        newProtocol.ClonedFromID = 0;
                        newProtocol.DateModified = DateTime.Now;
                        if (newProtocol.DateCreated <= (DateTime)SqlDateTime.MinValue)
                        {
                            newProtocol.DateCreated = DateTime.Now;
                        }
                        // Pairs are validated and their IDs cleared, but they are not renumbered.
                        // SequenceCheck then judges the file's own numbering.
                        foreach (var frequency in newProtocol.FrequencyPairs)
                        {
                            if (!Utilities.ValidFrequencyPair(frequency).Key)
                            {
                                var ffailure = $"{failure}\r\nInvalid Frequency Pair found, for Protocol: '{newProtocol.ProtocolName}'.\r\nFrequency Pair Sequence #: '{frequency.Sequence}'.";
                                LoggingMediator.Log($"\r\n{ffailure}", LogEventType.Error);
                                return new ProtocolImportResponse() { Success = false, FailureInformation = ffailure };
                            }
                            frequency.ID = -1;
                        }
                        string secCheck = Utilities.SequenceCheck(newProtocol.FrequencyPairs);
                        if (!secCheck.IsNullOrWhiteSpace())
                        {
                            LoggingMediator.Log($"\r\n{failure}\r\nProtocol '{newProtocol.ProtocolName}': " + secCheck + ".", LogEventType.Error);
                            return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        // The insert does not hand back the new row ID here, so the protocol is
                        // read back by its trimmed name to learn its ID.
                        var saveResp = ProtocolExtensions.InsertProtocolRecords(connection, new List<ProtocolInformation>() { newProtocol }, out _);
                        if (saveResp == null || !saveResp.Success)
                        {
                            LoggingMediator.Log($"\r\n{failure}\r\nUnable to successfully insert Protocol, and thus Protocol '{newProtocol.ProtocolName}' was not imported.", LogEventType.Error);
                            return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        var insertedResp = ProtocolExtensions.GetProtocolByName(connection, new GetProtocolByNameRequest() { ProtocolName = newProtocol.ProtocolName.Trim() });
                        if (insertedResp.Protocol == null || insertedResp.Protocol.ID < 1)
                        {
                            LoggingMediator.Log($"\r\n{failure}\r\nUnable to successfully retrieve Protocol after insert. Protocol '{newProtocol.ProtocolName}' was not imported.", LogEventType.Error);
                            return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                        }
                        // Each pair is linked to the new row before the pairs are inserted. If
                        // that insert fails, the protocol row is deleted so no protocol is left
                        // without its pairs.
                        if (newProtocol.FrequencyPairs.Count > 0)
                        {
                            foreach (var frequency in newProtocol.FrequencyPairs)
                            {
                                frequency.ProtocolID = insertedResp.Protocol.ID;
                            }
                            var pairsResp = FrequencyPairExtensions.InsertFrequencyPairRecords(connection, newProtocol.FrequencyPairs, out _);
                            if (pairsResp == null || !pairsResp.Success)
                            {
                                ProtocolExtensions.DeleteProtocolRecord(connection, insertedResp.Protocol.ID, out _);
                                LoggingMediator.Log($"\r\n{failure}\r\nUnable to successfully insert frequency pairs, and thus Protocol '{insertedResp.Protocol.ProtocolName}' was not imported.", LogEventType.Error);
                                return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
                            }
                        }
                        // Standard imports are inserted but not returned in Protocols. Ordinary
                        // imports return the row as read back from the database.
                        if (!request.StandardImport)
                        {
                            response.Protocols.Add(insertedResp.Protocol);
                        }
                    }
                }

                // Holds the rename notes added above, one for each renamed protocol.
                response.ImportInformation = information.ToDotPointList();
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log($"\r\n{failure}", ex, LogEventType.Error);
                return new ProtocolImportResponse() { Success = false, FailureInformation = failure };
            }
        }
        
        /// <summary>
        /// Imports Protocols from one more many runtime Files. Do not use this method for Standard Imports. Use ImportProtocol instead.
        /// </summary>
        public ImportProtocolsResponse ImportProtocols(ImportProtocolsRequest request)
        {
            // A failing file does not fail the call. Its reason is recorded in the information
            // dictionary under its path or the protocol name, and the loop moves on to the next
            // file.
            string failure = "Unable to import protocols.";
            var response = new ImportProtocolsResponse();
            // Only a null list is refused. An empty list returns Success with no information.
            if (request.RuntimeFiles == null)
            {
                return new ImportProtocolsResponse() { Success = false, FailureInformation = "No Protocols were provided." };
            }
            try
            {
                var information = new Dictionary<string, string>();
                // Counts from 1 and is used as the key only when a file has no path, for example
                // 'File at import position 3'.
                int listPos = 0;
                foreach (var runtimeFile in request.RuntimeFiles)
                {
                    listPos++;
                    // Every file is echoed back, including skipped ones. FullyImported, set at the
                    // end of the loop body, tells the caller which ones succeeded.
                    response.RuntimeFiles.Add(runtimeFile);
                    if (runtimeFile.FilePath.IsNullOrWhiteSpace())
                    {
                        LogInformation($"File at import position {listPos}", "FilePath was empty.", information);
                        continue;
                    }
                    // This is an exact, case-sensitive comparison with '.ccprot', so 'a.CCPROT' is
                    // skipped here even though ImportProtocol accepts it.
                    if (!Path.GetExtension(runtimeFile.FilePath).Equals($".{ImportExportFileExtension}"))
                    {
                        LogInformation(runtimeFile.FilePath, "Provided File Path had an incorrect extension: " + runtimeFile.FilePath + $"\r\nExpecting extension: '.{ImportExportFileExtension}'.", information);
                        continue;
                    }
                    if (!File.Exists(runtimeFile.FilePath))
                    {
                        LogInformation(runtimeFile.FilePath, $"Provided import path '{runtimeFile.FilePath}' was not found.", information);
                        continue;
                    }
                    string encryptedString = File.ReadAllText(runtimeFile.FilePath);
                    if (encryptedString.IsNullOrWhiteSpace())
                    {
                        LogInformation(runtimeFile.FilePath, "Provided file did not contain a valid Protocol.", information);
                        continue;
                    }
                    // Only the CalriRen key is tried here, with no iCare/Mobile fallback as in
                    // ImportProtocol. A file written with the other key is recorded as a decrypt
                    // failure and the loop moves on to the next file.
                    string decryptedString = Cryptography.Decrypt(encryptedString, _key);
                    if (decryptedString.IsNullOrWhiteSpace())
                    {
                        LogInformation(runtimeFile.FilePath, "Failed to decrypt provided Protocol file.", information);
                        continue;
                    }
                    // The same format rewrite and deserialization as in ImportProtocol. A null
                    // list is recorded and the file is skipped.
                    decryptedString = Utilities.UpdateToCurrentFormat(decryptedString);
                    List<ProtocolInformation> protocols = JsonHelper.DeserializeFromRestJson<List<ProtocolInformation>>(decryptedString);
                    if (protocols == null)
                    {
                        LogInformation(runtimeFile.FilePath, "Unable to deserialise to Protocol.", information);
                        continue;
                    }
                    // Each file gets its own local connection, opened here and disposed after
                    // StandardImport returns.
                    using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                    {
                        connection.Open();
                        // A false result leaves FullyImported unset. Protocols from that file that
                        // were inserted before the failure stay in the database and in
                        // runtimeFile.Protocols.
                        if (!StandardImport(connection, runtimeFile, protocols, request, information))
                        {
                            continue;
                        }
                    }
                    runtimeFile.FullyImported = true;
                }
                // Each entry is a KeyValuePair, so it is appended as '[key, value]', for example
                // '\r\n[C:\a.ccprot, Failed to decrypt provided Protocol file.]'.
                foreach (var info in information)
                {
                    response.ImportInformation += $"\r\n{info}";
                }
                // Success only means the loop finished without an exception. Even if every file
                // was skipped, the result is still true.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log($"\r\n{failure}", ex, LogEventType.Error);
                return new ImportProtocolsResponse() { Success = false, FailureInformation = failure };
            }
        }

        /// <summary>
        /// Performs a standard import on runtime files.
        /// </summary>
        private static bool StandardImport(SQLiteConnection connection, RuntimeFileImportInformation runtimeFile, List<ProtocolInformation> protocols, ImportProtocolsRequest request, Dictionary<string, string> information)
        {
            // Stops at the first protocol that fails and returns false. The protocols handled
            // before it are already inserted and recorded on runtimeFile.
            foreach (var protocol in protocols)
            {
                var result = Utilities.ValidProtocol(protocol);
                if (!result.Key)
                {
                    LogInformation(protocol.ProtocolName, $"Invalid Protocol: {result.Value}.", information);
                    return false;
                }
                var getResp = ProtocolExtensions.GetProtocolByName(connection, new GetProtocolByNameRequest() { ProtocolName = protocol.ProtocolName });
                if (getResp != null && getResp.Protocol != null && getResp.Protocol.ID != -1)
                {
                    // Unlike ImportProtocol, which skips a duplicate standard protocol, this path
                    // fails the rest of the file.
                    if (request.StandardImport)
                    {
                        LogInformation(protocol.ProtocolName, "Duplicate Standard Protocol.", information);
                        return false;
                        /* ^ The reason for this is to prevent multiple copies of the standard Protocols in the database*/
                    }
                    var uniqueProtocolName = Utilities.UniqueProtocolName(getResp.Protocol.ProtocolName);
                    if (uniqueProtocolName.IsNullOrWhiteSpace())
                    {
                        LogInformation(protocol.ProtocolName, "Unable to create unique protocol name.", information);
                        return false;
                    }
                    // The note is logged under the old name, before the protocol is renamed.
                    LogInformation(protocol.ProtocolName, $"Duplicate name detected. Renamed this new Protocol to: '{uniqueProtocolName}'", information);
                    protocol.ProtocolName = uniqueProtocolName;
                }
                // Adding a unique code if code already exists
                if (ProtocolExtensions.ProtocolCodeExists(connection, protocol))
                {
                    // A clashing code that cannot be replaced fails the file here, unlike in
                    // ImportProtocol.
                    var code = ProtocolExtensions.GetNextProtocolCode(connection);
                    if (code.Key)
                    {
                        protocol.ProtocolCode = code.Value;
                    }
                    else
                    {
                        LogInformation(protocol.ProtocolName, "Unable to retrieve next available Protocol Code.", information);
                        return false;
                    }
                }
                // The copy is what gets inserted as the protocol row. The pairs inserted later are
                // taken from the source protocol object.
                var newProtocol = new ProtocolInformation();
                Mapper.Map(protocol, newProtocol);
                newProtocol.ID = -1;
                newProtocol.ProtocolName = newProtocol.ProtocolName.Trim();
                newProtocol.ProtocolFullName = newProtocol.ProtocolFullName.Trim();
                newProtocol.IsStandard = request.StandardImport;
                newProtocol.ClonedFromID = 0;
                newProtocol.DateModified = DateTime.Now;
                if (newProtocol.DateCreated <= (DateTime)SqlDateTime.MinValue)
                {
                    newProtocol.DateCreated = DateTime.Now;
                }
                // Validates the pairs on the copy and clears their IDs. The result is logged under
                // the protocol name.
                if (!ValidateProtocol(newProtocol, information))
                {
                    return false;
                }
                // SequenceCheck runs on the source protocol's pairs, and the check first tests for
                // null.
                string secCheck = Utilities.SequenceCheck(protocol.FrequencyPairs);
                if (secCheck != null && !secCheck.IsNullOrWhiteSpace())
                {
                    LogInformation(protocol.ProtocolName, $"Protocol '{protocol.ProtocolName}': " + secCheck + ".", information);
                    return false;
                }
                var saveResp = ProtocolExtensions.InsertProtocolRecords(connection, new List<ProtocolInformation>() { newProtocol }, out _);
                if (saveResp == null || !saveResp.Success)
                {
                    LogInformation(protocol.ProtocolName, $"Unable to successfully insert Protocol '{protocol.ProtocolName}'. It was not imported.", information);
                    return false;
                }
                // Read back by the trimmed name, which matches the name stored on the copy, to
                // learn the new row's ID.
                var insertedResp = ProtocolExtensions.GetProtocolByName(connection, new GetProtocolByNameRequest() { ProtocolName = protocol.ProtocolName.Trim() });
                if (insertedResp.Protocol == null || insertedResp.Protocol.ID < 1)
                {
                    // A row that was found but has an ID below 1 is deleted before the failure is
                    // reported.
                    if (insertedResp.Protocol != null)
                    {
                        ProtocolExtensions.DeleteProtocolRecord(connection, insertedResp.Protocol.ID, out _);
                    }
                    LogInformation(protocol.ProtocolName, $"Unable to successfully retrieve Protocol after insert. Protocol '{protocol.ProtocolName}' was not imported.", information);
                    return false;
                }
                // The source protocol's pairs are given the new row ID through SetFrequencies and
                // then inserted. A failure here leaves the protocol row already inserted.
                if (protocol.FrequencyPairs.Count > 0)
                {
                    SetFrequencies(protocol, insertedResp.Protocol.ID);
                    var pairsResp = FrequencyPairExtensions.InsertFrequencyPairRecords(connection, protocol.FrequencyPairs, out _);
                    if (pairsResp == null || !pairsResp.Success)
                    {
                        LogInformation(protocol.ProtocolName, $"Unable to successfully insert frequency pairs for Protocol '{insertedResp.Protocol.ProtocolName}'. It was not imported.", information);
                        return false;
                    }
                }
                // Records the source protocol object, with its possibly renamed name and new code,
                // not the row read back from the database.
                runtimeFile.Protocols.Add(protocol);
            }
            return true;
        }

        /// <summary>
        /// Entries are keyed by file path or protocol name; a repeated key gets its message appended.
        /// </summary>
        private static void LogInformation(string key, string errorMessage, Dictionary<string, string> info)
        {
            // Two calls with key 'P1' and messages 'a' then 'b' leave 'a\r\nb', so one file or
            // protocol keeps all of its messages under a single entry.
            info[key] = info.TryGetValue(key, out var earlier) ? earlier + "\r\n" + errorMessage : errorMessage;
        }

        /// <summary>
        /// Returns false at the first invalid pair, logging its Sequence under the protocol name.
        /// Pairs before it have already had their IDs set to -1.
        /// </summary>
        private static bool ValidateProtocol(ProtocolInformation protocol, Dictionary<string, string> information)
        {
            foreach (var frequency in protocol.FrequencyPairs)
            {
                if (!Utilities.ValidFrequencyPair(frequency).Key)
                {
                    LogInformation(protocol.ProtocolName, $"Invalid Frequency Pair found, for Protocol: '{protocol.ProtocolName}'.\r\nFrequency Pair Sequence #: '{frequency.Sequence}'.", information);
                    return false;
                }
                frequency.ID = -1;
            }
            return true;
        }

        /// <summary>
        /// Assigns the given protocol row ID to every pair. A null FrequencyPairs list makes the
        /// loop throw.
        /// </summary>
        internal static void SetFrequencies(ProtocolInformation protocol, int id)
        {
            foreach (var frequency in protocol.FrequencyPairs)
            {
                frequency.ProtocolID = id;
            }
        }
    }
}
