/*
 * Converts lists of ProtocolInformation to and from CSV files with CsvHelper, in one of two row
 * shapes: one row per protocol, or one row per frequency pair with its protocol's columns
 * repeated. ReadCsv groups pair rows back into protocols by ID, building each protocol on first
 * sight and attaching valid pairs to it. WriteCsv flattens protocols into rows of the chosen
 * shape. Both methods report through a bool and an out error string, and both treat any non-blank
 * error as failure in their finally blocks: a failed read empties the list, and a failed write
 * deletes the file.
 */
using CODE.Framework.Core.Utilities;
using CsvHelper;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CalriRen.Services.Implementation
{
    public static class CsvUtilities
    {
        #region Read Csv

        /// <summary>
        /// Returns true only when the error text is blank at the end. The text starts as whatever
        /// CanReadFile reported, and every later problem is appended to it.
        /// </summary>
        public static bool ReadCsv(string filePath,
                                   out string error,
                                   out List<ProtocolInformation> protocols)
        {
            var result = false;
            protocols = new List<ProtocolInformation>();

            // An unreadable file returns false before the try, so the finally block is skipped and
            // protocols stays an empty list.
            if (!FileUtilities.CanReadFile(filePath, out error))
            {
                return result;
            }

            try
            {
                // Maps each ID to the same instance already added to protocols, so later rows with
                // that ID attach pairs to one object while the list keeps first-seen order.
                // Example: rows with IDs 3, 3, 7 give two protocols, 3 then 7, and protocol 3 can
                // receive two pairs.
                var tempProtocolDictionary = new Dictionary<int, ProtocolInformation>();
                using (var reader = new StreamReader(filePath))
                {
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        // The column count picks the row shape: more than six columns are read as
                        // protocol-plus-frequency rows, anything else as protocol-only rows;
                        // the header is read first so the count is known.
                        if (csv.Read() && csv.ReadHeader() && csv.HeaderRecord.Length > 6)
                        {
                            var csvRows = csv.GetRecords<CsvProtocolAndFrequencyRow>();
                            foreach (var row in csvRows)
                            {
                                var protocolId = row.ID;
                                // Protocol-level columns come only from the first row carrying an
                                // ID; Code, Name and dates on later rows with the same ID are
                                // ignored.
                                if (!tempProtocolDictionary.ContainsKey(protocolId))
                                {
                                    // DateModified is set to the import time, not read from the
                                    // file.
                                    tempProtocolDictionary[protocolId] = new ProtocolInformation
                                    {
                                        ID = protocolId,
                                        ProtocolCode = row.Code,
                                        ProtocolName = row.Name,
                                        IsStandard = row.IsStandard == 1,
                                        DateCreated = Utilities.CalriRenDateParse(row.ProtocolDateCreated),
                                        DateModified = System.DateTime.Now
                                    };
                                    protocols.Add(tempProtocolDictionary[protocolId]);
                                }

                                var frequencyPairInformation = new FrequencyPairInformation
                                {
                                    ID = row.FID,
                                    ProtocolID = protocolId,
                                    Ctop = row.Ctop,
                                    Sequence = row.Sequence,
                                    Waveshape = Utilities.StringToWaveShape(row.Waveshape),
                                    Frequency1 = row.Freq1,
                                    Frequency2 = row.Freq2,
                                    Current = row.Current,
                                    Duration = row.Duration,
                                    Polarity = Utilities.StringToPolarity(row.Polarity),
                                    DateCreated = Utilities.CalriRenDateParse(row.FPDateCreated),
                                    DateModified = System.DateTime.Now
                                };

                                // Key tells whether the pair is valid and Value holds the message.
                                // An invalid pair adds its message to the error, and the finally
                                // block then discards every protocol, so one bad row fails the
                                // whole read.
                                var isValidResult = Utilities.ValidFrequencyPair(frequencyPairInformation);
                                if (!isValidResult.Key)
                                {
                                    error += Environment.NewLine + isValidResult.Value;
                                }
                                else
                                    tempProtocolDictionary[protocolId].FrequencyPairs.Add(frequencyPairInformation);
                            }
                        }
                        else
                        {
                            // In this shape, duplicate IDs collapse into a single protocol with no
                            // frequency pairs.
                            var csvRows = csv.GetRecords<CsvProtocolRow>();
                            foreach (var row in csvRows)
                            {
                                var protocolId = row.ID;

                                if (!tempProtocolDictionary.ContainsKey(protocolId))
                                {
                                    tempProtocolDictionary[protocolId] = new ProtocolInformation
                                    {
                                        ID = protocolId,
                                        ProtocolCode = row.Code,
                                        ProtocolName = row.Name,
                                        IsStandard = row.IsStandard == 1,
                                        DateCreated = Utilities.CalriRenDateParse(row.ProtocolDateCreated),
                                        DateModified = System.DateTime.Now
                                    };
                                    protocols.Add(tempProtocolDictionary[protocolId]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(Environment.NewLine + "Failed to write protocols to Csv.", ex);
                // The exception text is appended after any validation messages already collected,
                // so those messages are kept.
                error += ex.Message;
            }

            finally
            {
                // A non-blank error from validation or from an exception clears the list, so the
                // caller never receives partial results.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    protocols.Clear();
                    result = false;
                    LoggingMediator.Log(Environment.NewLine + "Failed to read protocols from Csv:" + Environment.NewLine + error);
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        #endregion Read Csv

        #region Write Csv

        /// <summary>
        /// Returns true only when no error was recorded and a file exists at filePath afterwards.
        /// If MakeFilePathwayAvailable returns false, nothing is written and the error stays empty,
        /// so the result then depends only on whether a file already exists there.
        /// </summary>
        public static bool WriteCsv(string filePath,
                                    List<ProtocolInformation> protocols,
                                    bool includeFrequencyPairs,
                                    out string error)
        {
            error = string.Empty;
            try
            {
                if (FileUtilities.MakeFilePathwayAvailable(filePath))
                {
                    // Both lookups are built from every defined enum value and use the member name
                    // as text. A pair whose value is not a defined member throws
                    // KeyNotFoundException, which the catch below records as the error.
                    var waveshapeMapping = new Dictionary<WaveShape, string>();
                    var polarityMapping = new Dictionary<Polarity, string>();

                    foreach (WaveShape waveshape in Enum.GetValues(typeof(WaveShape)))
                    {
                        waveshapeMapping.Add(waveshape, waveshape.ToWaveshapeString());
                    }

                    foreach (Polarity polarity in Enum.GetValues(typeof(Polarity)))
                    {
                        polarityMapping.Add(polarity, polarity.ToPolarityString());
                    }

                    // With pairs included, each pair becomes one row. A protocol with no pairs
                    // produces no row and is absent from the file.
                    if (includeFrequencyPairs)
                    {
                        var csvRows = new List<CsvProtocolAndFrequencyRow>();
                        foreach (var protocol in protocols)
                        {
                            // The same date pattern is used for the protocol and pair dates; on
                            // import it goes through CalriRenDateParse.
                            var protocolDateCreated = protocol.DateCreated.ToString("yyyy/MM/dd HH:mm");
                            // Each pair row repeats its protocol's columns; ReadCsv's grouping by
                            // ID reverses this.
                            foreach (var frequencyPair in protocol.FrequencyPairs)
                            {
                                csvRows.Add(new CsvProtocolAndFrequencyRow
                                {
                                    ID = protocol.ID,
                                    Code = protocol.ProtocolCode,
                                    Name = protocol.ProtocolName,
                                    IsStandard = protocol.IsStandard ? 1 : 0,
                                    ProtocolDateCreated = protocolDateCreated,
                                    FID = frequencyPair.ID,
                                    Ctop = frequencyPair.Ctop,
                                    Sequence = frequencyPair.Sequence,
                                    Waveshape = waveshapeMapping[frequencyPair.Waveshape],
                                    Freq1 = frequencyPair.Frequency1,
                                    Freq2 = frequencyPair.Frequency2,
                                    Current = frequencyPair.Current,
                                    Duration = frequencyPair.Duration,
                                    Polarity = polarityMapping[frequencyPair.Polarity],
                                    FPDateCreated = frequencyPair.DateCreated.ToString("yyyy/MM/dd HH:mm")
                                });
                            }
                        }

                        // All rows are built before the file is opened, so a mapping failure
                        // throws before anything is written. StreamWriter replaces any existing
                        // file at this path.
                        using (var writer = new StreamWriter(filePath))
                        {
                            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                            {
                                csv.WriteRecords(csvRows);
                            }
                        }
                    }
                    else
                    {
                        // In this shape, frequency pairs are not written at all.
                        var csvRows = new List<CsvProtocolRow>();
                        foreach (var protocol in protocols)
                        {
                            var protocolDateCreated = protocol.DateCreated.ToString("yyyy/MM/dd HH:mm");
                            csvRows.Add(new CsvProtocolRow
                            {
                                ID = protocol.ID,
                                Code = protocol.ProtocolCode,
                                Name = protocol.ProtocolName,
                                IsStandard = protocol.IsStandard ? 1 : 0,
                                ProtocolDateCreated = protocolDateCreated
                            });
                        }

                        using (var writer = new StreamWriter(filePath))
                        {
                            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                            {
                                csv.WriteRecords(csvRows);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(Environment.NewLine + "Failed to write protocols to Csv.", ex);
                // Assignment replaces the empty error with the exception message, which the
                // finally block treats as failure.
                error = ex.Message;
            }

            finally
            {
                // On failure the file is deleted so that no partial CSV remains. A failed delete
                // is only logged, and the method still returns false because the error is set.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        LoggingMediator.Log(Environment.NewLine + "Unable to delete failed Csv Write file: " + filePath + ".", ex);
                    }
                }
            }

            return string.IsNullOrWhiteSpace(error) && File.Exists(filePath);
        }

        #endregion Write Csv
    }
}
