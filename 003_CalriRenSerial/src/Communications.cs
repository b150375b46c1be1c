/*
 * Talks to a device over a serial port using short text commands, each ended by a carriage return
 * and answered by text that GetString waits on until a line starting with OK or ?? arrives.
 * FindDevice probes every port in parallel, and ManualDevice records a port in _comPort. The
 * command methods then call Unlock, which opens the port, reads the serial number with S, answers
 * with !=MCT plus that number and closes the port again. Each command then opens its own
 * SerialPort on _comPort and sends through SendString, which picks a timeout from the command's
 * first letter. SendProtocols chains SetTime, SetExpirationDate, Unlock and ClearProtocols before
 * writing protocols.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalriRen.Serial
{
    /// <summary>
    /// _comPort, _serialNumber and IsPortValid are the state shared between calls. Any method that
    /// talks to the device needs _comPort set first, either by ManualDevice or by FindDevice.
    /// </summary>
    public class Communications
    {
        #region Events
        /// <summary>
        /// Raised only by SendProtocols, with progress text meant for display.
        /// </summary>
        public event EventHandler<string>? StatusUpdated;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a subscriber removed on
        /// another thread between the check and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnStatusUpdated(string status)
        {
            EventHandler<string>? handler = StatusUpdated;
            if (handler == null) return;
            handler(this, status);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Pause in milliseconds after a failed handshake attempt, both in the probe tasks and in
        /// Unlock, before the next try.
        /// </summary>
        private int _delay = 100;

        /// <summary>
        /// Culture code built from the US English entry through ContractUtilities. Custom date
        /// formats use the current culture's calendar, so SetTime, SetExpirationDate and
        /// SendProtocols set it on the thread before formatting dates.
        /// </summary>
        public string DefaultCulture
        {
            get
            {
                return ContractUtilities.GetCultureCode(Cultures.English_UnitedStates);
            }
        }

        /// <summary>
        /// Holds 'COM' plus the port number, e.g. port 3 gives 'COM3'. ManualDevice fills it, and
        /// resets it to empty when no such port exists.
        /// </summary>
        private string _comPort = string.Empty;
        /// <summary>
        /// Returns the port name held in _comPort, e.g. 'COM3', or empty.
        /// </summary>
        public virtual string PortNumber
        {
            get
            {
                return _comPort;
            }
        }

        /// <summary>
        /// True if a device with <see cref="SerialNumber"/> is found.
        /// </summary>
        public bool IsPortValid { get; set; }

        /// <summary>
        /// True if port exists and is open.
        /// </summary>
        public bool IsPortOpen { get; set; }

        /// <summary>
        /// Set by Unlock after a successful handshake and by the port probe. ClearProtocols sends
        /// it with both K= and G=.
        /// </summary>
        private string _serialNumber = string.Empty;
        /// <summary>
        /// Returns the unique serial number of the device.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
        }
        #endregion

        #region CalriRen.Serial Commands
        /// <summary>
        /// Identify the device that is plugged into the computer.
        /// </summary>
        public void FindDevice()
        {
            // Cleared first, so it stays false unless the probe ends in a ManualDevice call whose
            // unlock succeeds.
            IsPortValid = false;
            MultiSerialPortCheck();
        }

        /// <summary>
        /// Attempt to read serial number using ```S```
        /// On success, test unlock sucess with ```!=MCT[serialnumber]```.
        /// </summary>
        private void MultiSerialPortCheck()
        {
            //Identify all available serial ports.
            var portNames = SerialPort.GetPortNames();

            //Setup cancellation token source for ending other tasks when a serial connection succeeds.
            var cts = new CancellationTokenSource();
            // One task per port name. With an empty port list no task starts and WaitAll returns
            // at once.
            List<Task> tasks = [];

            // Written by whichever probe task completes both handshake steps, and read only after
            // WaitAll has returned.
            string? serialNumber = null;
            string? foundPort = null;
            foreach (var portName in portNames)
            {
                //Create thread for each available serial port.
                Task task = Task.Factory.StartNew((o) =>
                {
                    // The token source arrives as the task state, not as a cancellation token. A
                    // task therefore only notices cancellation at the top of each attempt, never
                    // in the middle of an exchange.
                    string port = portName ?? string.Empty;
                    var cancellationTokenSource = (CancellationTokenSource)o;
                    int count = 0;
                    // Up to five attempts per port. The using declaration below disposes the port
                    // at the end of each pass, including on continue, so every retry opens the
                    // port afresh. A missing OK at either step costs one attempt and a _delay
                    // pause, while a port that will not open ends the task at once.
                    while (count < 5)
                    {
                        using SerialPort serialPort = new SerialPort(port);
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        if (serialPort.IsOpen)
                        {
                            return;
                        }
                        try
                        {
                            // Opening can fail, for instance when another program holds the port.
                            // That port is then given up without retrying.
                            serialPort.Open();
                        }
                        catch (Exception)
                        {
                            return;
                        }

                        // Handshake step one: S asks for the serial number, and the reply must
                        // contain OK.
                        string response = SendString("S", serialPort);
                        if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Thread.Sleep(_delay);
                            count++;
                            continue;
                        }

                        // The serial number is the first line of the trimmed reply. For example,
                        // '12345\r\nOK' splits at '\n' into '12345\r', which trims to '12345'.
                        string sn = response.Trim().Replace(@"\r\n", "|").Split('\n')[0].Trim();
                        Thread.Sleep(_delay);

                        // Step two echoes the number back after !=MCT. Only an OK here counts as a
                        // found device.
                        response = SendString("!=MCT" + sn, serialPort);
                        if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Thread.Sleep(_delay);
                            count++;
                            continue;
                        }

                        serialNumber = sn;
                        foundPort = port;
                        // Cancelling tells the other tasks to stop at their next attempt. A task
                        // already mid-exchange finishes that attempt first.
                        cancellationTokenSource.Cancel();
                        return;
                    }
                }, cts);

                tasks.Add(task);
            }

            try
            {
                //Wait for all tasks to return.
                Task.WaitAll([.. tasks]);
                // The port name must be 'COM' followed by a positive integer, e.g. 'COM4' gives 4.
                // Any other name is treated as not found.
                if (!string.IsNullOrWhiteSpace(serialNumber) && !string.IsNullOrWhiteSpace(foundPort) && int.TryParse(foundPort.Replace("COM", string.Empty), out var foundPortValue) && foundPortValue > 0)
                {
                    // ManualDevice repeats the handshake through Unlock and sets _comPort and
                    // IsPortValid. Its message and return value are discarded, so an unlock
                    // failure there only leaves IsPortValid false.
                    _serialNumber = serialNumber;
                    //Create serial port instance so we don't use auto port finding.
                    ManualDevice(foundPortValue, out _);
                    return;
                }

                // Reached only when no port passed both steps. PORT and S/N show whatever values
                // earlier calls left behind.
                LoggingMediator.Log(Environment.NewLine
                    + "Find Device Details:"
                    + Environment.NewLine
                    + " - PORT: "
                    + _comPort
                    + Environment.NewLine
                    + " - S/N: "
                    + SerialNumber,
                    LogEventType.Information);
            }
            catch (Exception ex)
            {
                // A task that throws makes WaitAll raise an AggregateException, which lands here
                // and leaves _comPort and _serialNumber as they were.
                LoggingMediator.Log("\r\nFailed awaiting Auto port unlocking tasks.", ex, LogEventType.Error);
            }
        }

        /// <summary>
        /// Uses the provided ```<paramref name=port/>``` to open a serial connection.
        /// </summary>
        /// <param name="port"></param>
        /// <returns>True if the connection is successful.</returns>
        public bool ManualDevice(int port, out string message)
        {
            message = string.Empty;
            IsPortValid = false;
            // Set before the lookup so that Unlock talks to this port.
            _comPort = $"COM{port}";

            // Uses an exact, case-sensitive match against the names the system reports.
            if (SerialPort.GetPortNames().Any(ports => ports.Equals(_comPort)))
            {
                if (Unlock())
                {
                    IsPortValid = true;
                    return true;
                }
                else
                {
                    // On this path _comPort keeps the new name while IsPortValid stays false.
                    message = $"Device on serial port {port} did not respond."
                        + $"{Environment.NewLine}This may not be a CalriRen Device."
                        + $"{Environment.NewLine}Please make sure your CalriRen device is plugged in and turned on.";
                    return false;
                }
            }
            else
            {
                message = $"No serial port found for port {port}."
                    + $"{Environment.NewLine}Please select a different serial port.";

                // Cleared so later commands do not target a port that does not exist.
                _comPort = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Reads the serial number with ```S```, then sends a ```!=MCT[serialnumber]``` to the current COM port.
        /// </summary>
        /// <returns>
        /// True if string is returned with the text ```OK```.
        /// </returns>
        public bool Unlock()
        {
            // Runs the same two-step handshake as the probe, with up to five attempts on _comPort.
            // Each pass opens and disposes its own port, so the port is closed again by the time
            // Unlock returns, and the caller can open a new SerialPort on the same name.
            int count = 0;
            while (count < 5)
            {
                using SerialPort sp = new SerialPort(_comPort);
                if (sp.IsOpen)
                {
                    return false;
                }
                try
                {
                    sp.Open();
                }
                catch (Exception)
                {
                    // An open failure returns false at once, without using the remaining attempts.
                    return false;
                }
                
                string response = SendString("S", sp);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    Thread.Sleep(_delay);
                    count++;
                    continue;
                }

                // Parsed as in the probe, taking the first line of the trimmed reply.
                string sn = response.Trim().Replace(@"\r\n", "|").Split('\n')[0].Trim();
                Thread.Sleep(_delay);

                response = SendString("!=MCT" + sn, sp);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    LoggingMediator.Log("Unlock - No 'OK'", LogEventType.Information);
                    Thread.Sleep(_delay);
                    count++;
                    continue;
                }

                // Kept for ClearProtocols, which sends it with K= and G=.
                _serialNumber = sn;
                return true;
            }
            // Reached after five failed attempts, each followed by a _delay pause.
            return false;
        }

        /// <summary>
        /// Sends ```B``` to the current COM port to retrieve battery voltage.
        /// </summary>
        /// <returns></returns>
        public VoltageResponse GetVoltage()
        {
            //First unlock the device.
            if (!Unlock())
            {
                return new VoltageResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to unlock device!"
                };
            }

            // Unlock has already closed its own port, so a new one is opened here. An open failure
            // throws to the caller, since only SendString catches exceptions.
            using (var sp = new SerialPort(_comPort))
            {
                sp.Open();
                string response = SendString("B", sp);
                sp.Close();

                // Nulls and every OK are removed before splitting on single spaces, and exactly
                // two tokens must remain. For example, 'A B\r\nOK' becomes 'A B', which gives the
                // voltage part A and the charge part B. An extra space or a missing value gives
                // the failure response.
                var responseSplit = response.Replace("\0", string.Empty).Replace("OK", string.Empty).Trim().Split(' ');
                if (responseSplit.Length != 2)
                {
                    return new VoltageResponse()
                    {
                        Success = false,
                        FailureInformation = "Failed to retrieve voltage. Please try again!"
                    };
                }

                return new VoltageResponse()
                {
                    Success = true,
                    Voltage = $"Battery voltage is {responseSplit[0]}. Battery is charged to {responseSplit[1]}."
                };
            }
        }

        /// <summary>
        /// Sends ```Q=[yyMMdd][day of week][HHmm]00``` with current time to the current COM port.
        /// </summary>
        /// <returns></returns>
        public BaseComResponse SetTime()
        {
            //First unlock the device.
            if (!Unlock())
            {
                return new BaseComResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to unlock device!"
                };
            }

            // Custom date formats follow the current culture's calendar, so the culture is fixed
            // first. The change stays on the calling thread after the method returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(DefaultCulture);
            using (var sp = new SerialPort(_comPort))
            {
                sp.Open();
                // DateTime.Now already has Local kind, so ToLocalTime leaves the value unchanged.
                var now = DateTime.Now.ToLocalTime();
                string date = now.ToString("yyMMdd");
                string time = now.ToString("HHmm");
                // DayOfWeek gives one digit, with Sunday as 0 through Saturday as 6. The request
                // is therefore Q= plus 13 digits: six for the date, one for the day, four for the
                // time and 00 for the seconds.
                int dayOfWeek = (int)now.DayOfWeek;
                string response = SendString($"Q={date}{dayOfWeek}{time}00", sp);
                sp.Close();

                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new BaseComResponse()
                    {
                        Success = false,
                        FailureInformation = "Failed to set time. Please try again!"
                    };
                }
                else
                {
                    return new BaseComResponse()
                    {
                        Success = true
                    };
                }
            }
        }

        /// <summary>
        /// Sends ```X=[yyMMdd]``` with the provided <paramref name="expirationDate"/>.
        /// </summary>
        /// <param name="expirationDate"></param>
        /// <returns></returns>
        public BaseComResponse SetExpirationDate(DateTime expirationDate)
        {
            //First unlock the device.
            if (!Unlock())
            {
                return new BaseComResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to unlock device!"
                };
            }

            Thread.CurrentThread.CurrentCulture = new CultureInfo(DefaultCulture);
            using (var sp = new SerialPort(_comPort))
            {
                sp.Open();
                // Only the date is sent, as six digits. The time of day in expirationDate is
                // dropped.
                string date = expirationDate.ToString("yyMMdd");
                string response = SendString("X=" + date, sp);
                sp.Close();

                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new BaseComResponse()
                    {
                        Success = false,
                        FailureInformation = "Failed to set expiration date. Please try again!"
                    };
                }
                else
                {
                    return new BaseComResponse()
                    {
                        Success = true
                    };
                }
            }
        }
        
        /// <summary>
        /// Sends ```G``` to the current COM port to retrieve all current protocols.
        /// </summary>
        /// <param name="numberOfFrequencyPairs">
        /// Providing this value allows for faster return of ```D``` command,
        /// which returns most frequency pairs for all current protocols.
        /// </param>
        /// <returns></returns>
        public ProtocolsResponse GetProtocols(int numberOfFrequencyPairs = 0)
        {
            //First unlock the device.
            if (!Unlock())
            {
                return new ProtocolsResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to unlock device!"
                };
            }

            // The result is built up from the G, D and J replies in turn. Each failure path
            // returns a separate response, so the list gathered so far is dropped.
            ProtocolsResponse protocols = new ProtocolsResponse()
            {
                Success = true
            };

            using (var sp = new SerialPort(_comPort))
            {
                sp.Open();
                // G lists the stored protocol names. Its first letter gives it the 60 s timeout in
                // SendString.
                string response = SendString("G", sp);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ProtocolsResponse()
                    {
                        Success = false,
                        FailureInformation = "Failed to retrieve protocols!"
                    };
                }

                // Only the closing line's OK is removed, so names holding "OK" stay whole.
                response = response.Replace("\0", string.Empty).Replace("\r\nOK", string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(response))
                {
                    return new ProtocolsResponse()
                    {
                        Success = false,
                        FailureInformation = "Unit has no current programs."
                    };
                }
                // Splitting at '[' gives one piece per protocol. Any text before the first '['
                // forms its own piece.
                string[] protocolSplit = response.Split('[');

                foreach (string protocol in protocolSplit)
                {
                    string[] subString = protocol.Split([ "<line2>" ], StringSplitOptions.RemoveEmptyEntries);
                    // An empty piece, such as the one before a leading '[', is skipped.
                    if (subString.Length == 0)
                    {
                        continue;
                    }

                    // The split took the '[', so the first four characters hold the two-digit
                    // number, its ']' and the space before <line1>, e.g. "12] " gives 12. A shorter
                    // piece throws, and a failed parse leaves the number as 0.
                    string number = subString[0].Substring(0, 4).Replace("[", "").Replace("]", "");
                    bool result = int.TryParse(number, out int protocolNumber);

                    string line1 = subString[0].Substring(4, subString[0].Length - 4).Replace("<line1>", string.Empty).Trim();
                    string line2 = subString.Length > 1 ? subString[1].Trim() : string.Empty;

                    // The protocol is added even when its number failed to parse, in which case
                    // Number is 0.
                    protocols.Protocols.Add(new ProtocolModel() 
                    {
                        Number = protocolNumber,
                        Line1 = line1,
                        Line2 = line2,
                    });
                }

                // The D timeout grows with the expected pair count; with the default 0, GetString
                // waits one 100 ms poll before data and at most 300 ms while reading.
                response = SendString("D", sp, numberOfFrequencyPairs);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ProtocolsResponse()
                    {
                        Success = false,
                        FailureInformation = "Failed to retrieve protocols!"
                    };
                }

                // Every OK is removed, not only the closing one, before the reply is cut into
                // lines at Environment.NewLine.
                response = response.Replace("\0", string.Empty).Replace("OK", string.Empty).Trim();
                string[] frequencySplit = response.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries);

                foreach (string frequency in frequencySplit)
                {
                    FrequencyPairModel pair = new FrequencyPairModel();

                    string[] pairDetail = frequency.Split([" "], StringSplitOptions.RemoveEmptyEntries);
                    // Only lines of exactly nine space-separated tokens are used: the bracketed
                    // number, sequence, waveshape, two frequencies, current, duration, polarity,
                    // and a ninth token that is ignored. Any token that fails to parse drops the
                    // whole line.
                    if (pairDetail.Length == 9)
                    {
                        string number = pairDetail[0].Replace("[", "").Replace("]", "");
                        bool result = int.TryParse(number, out int protocolNumber);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Number = protocolNumber;

                        result = int.TryParse(pairDetail[1], out var sequence);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Sequence = sequence;

                        pair.Waveshape = pairDetail[2];

                        // The device writes frequencies with a decimal point, so they are parsed
                        // with the invariant culture whatever the machine's regional settings.
                        result = decimal.TryParse(pairDetail[3], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal freq1);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Freq1 = freq1;

                        result = decimal.TryParse(pairDetail[4], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal freq2);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Freq2 = freq2;

                        result = int.TryParse(pairDetail[5], out var current);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Current = current;

                        result = int.TryParse(pairDetail[6], out var duration);
                        if (!result)
                        {
                            continue;
                        }
                        pair.Duration = duration;

                        pair.Polarity = pairDetail[7];

                        // A pair attaches to the first protocol from G that has the same number. A
                        // pair with no match is dropped.
                        var proto = protocols.Protocols.FirstOrDefault(s => s.Number == protocolNumber);
                        if (proto != null)
                        {
                            proto.FrequencyPairs.Add(pair);
                        }
                    }
                }

                // Each J reply line that starts with '(' describes one run. The whole usage block
                // is skipped when the reply lacks the closing OK line, and the protocols still
                // return with Success true.
                response = SendString("J", sp);
                string separator = "\r\n";
                if (response.Contains(separator + "OK", StringComparison.InvariantCultureIgnoreCase))
                {
                    var jResponse = response.Split('\n').Where(s => s.StartsWith("("));

                    foreach (string usage in jResponse) //Note: Each line = 1 time ran
                    {
                        // Tokens are split on single spaces: items[1] is the bracketed protocol
                        // number, items[2] the status code (only '2' means Completed), items[3]
                        // the duration and items[4] the voltage. A line with fewer than five
                        // tokens throws out of GetProtocols.
                        string[] items = usage.Split(' ');
                        string protocolNumber = items[1].Replace("[", string.Empty).Replace("]", string.Empty);
                        string status = items[2] == "2" ? "Completed" : "Stopped";
                        string duration = items[3];
                        string voltage = items[4];

                        //(1) Start time
                        int startOpen = usage.IndexOf("(", usage.IndexOf("]"));
                        // The start time is the first parenthesised text after the first ']', and
                        // the end time is the next one after it. A line without these makes
                        // Substring throw.
                        int startClose = usage.IndexOf(")", startOpen);
                        string startTime = usage.Substring(startOpen + 1, startClose - startOpen - 1).Trim();

                        //(2) End time
                        int endOpen = usage.IndexOf("(", startClose + 1);
                        int endClose = usage.IndexOf(")", endOpen);
                        string endTime = usage.Substring(endOpen + 1, endClose - endOpen - 1).Trim();

                        // Matching is by text: the token '[12]' becomes '12' and finds the
                        // protocol whose Number prints as 12. Runs for unknown numbers are
                        // skipped.
                        var proto = protocols.Protocols.FirstOrDefault(s => s.Number.ToString(CultureInfo.InvariantCulture).Equals(protocolNumber));
                        if (proto is null)
                        {
                            continue;
                        }
                        proto.Usage.Add(new UsageModel()
                        {
                            ProtocolNumber = proto.Number,
                            Status = status,
                            Duration = duration,
                            StartTime = startTime,
                            EndTime = endTime,
                            Voltage = voltage
                        });
                    }
                }

                sp.Close();
                return protocols;
            }
        }

        /// <summary>
        /// Send all provided protocols to the current COM port.
        /// This function also invokes ```ClearProtocols()``` and ```SetTime()```.
        /// </summary>
        /// <param name="protocols"></param>
        /// <param name="expirationDate"></param>
        /// <returns></returns>
        public BaseComResponse SendProtocols(List<ProtocolModel> protocols, DateTime expirationDate)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(DefaultCulture);
            // The order matters. SetTime and SetExpirationDate each unlock and close their own
            // port, then Unlock runs again here and once more inside ClearProtocols. The device
            // therefore sees several handshakes before any protocol is written.
            var setTime = SetTime();
            if (!setTime.Success)
            {
                return setTime;
            }

            var expDate = SetExpirationDate(expirationDate);
            if (!expDate.Success)
            {
                return expDate;
            }

            //First unlock the device.
            if (!Unlock())
            {
                return new BaseComResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to unlock device!"
                };
            }

            OnStatusUpdated("Clearing old protocols. This may take some time...");
            if (!ClearProtocols())
            {
                return new BaseComResponse()
                {
                    Success = false,
                    FailureInformation = "Failed to clear old protocols!"
                };
            }

            OnStatusUpdated("Protocols cleared. Attempting to establish serial connection.");
            // One port stays open for the whole upload. An exception from Open or from the
            // Substring calls below propagates to the caller.
            using (SerialPort sp = new SerialPort(_comPort))
            {
                sp.Open();
                int count = 0;
                foreach (var protocol in protocols)
                {
                    // count is the 1-based position in the list, not protocol.Number, so list
                    // order decides the number used in the M and G requests.
                    count++;
                    OnStatusUpdated($"Sending protocol {protocol.Line1} ({count}/{protocols.Count})...");

                    // SEND NUMBER OF PROTOCOLS OUT TO SEND
                    string request = $"M{count}";
                    string response = SendString(request, sp);
                    if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoggingMediator.Log("\r\nFailed to send protocol '" + protocol.Line1 + "'. Did not receive OK after sending protocol count.\r\nProtocol: " + request, LogEventType.Information);
                        return new BaseComResponse()
                        {
                            Success = false,
                            FailureInformation = "Failed to send protocol '" + protocol.Line1 + "'!"
                        };
                    }

                    //SEND PROTOCOLS OUT CONFIRMING THE FINAL WIDTH OFF STRINGS SUPPORTED (INSTR 1 - 16 Characters, INST 2 = 16 Characters = 32 Characters)
                    request = $"G{count}={protocol.Line1,-16}{protocol.Line2,-16}";
                    // Alignment only pads. Line1 'ABC' becomes 'ABC' followed by 13 spaces, while
                    // a name over 16 characters is sent whole and pushes Line2 along.
                    response = SendString(request, sp);
                    if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoggingMediator.Log("\r\nFailed to send protocol '" + protocol.Line1 + "'. Did not receive OK after sending full padded protocol.\r\nProtocol: " + request, LogEventType.Information);
                        return new BaseComResponse()
                        {
                            Success = false,
                            FailureInformation = "Failed to send protocol '" + protocol.Line1 + "'!"
                        };
                    }

                    foreach (var frequency in protocol.FrequencyPairs)
                    {
                        // Frequencies go out in hundredths with the point removed, e.g. 12.5 becomes "1250".
                        string freq1 = frequency.Freq1.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", string.Empty);
                        string freq2 = frequency.Freq2.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", string.Empty);

                        // Each pair uses its own Sequence after T. Waveshape and Polarity send
                        // only their first character, so an empty value throws. The trailing A is
                        // sent unchanged for every pair.
                        request = $"T{frequency.Sequence}={frequency.Waveshape.Substring(0, 1)},{freq1},{freq2},{frequency.Current},{frequency.Duration},{frequency.Polarity.Substring(0, 1)},A";
                        response = SendString(request, sp);
                        if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase))
                        {
                            LoggingMediator.Log(string.Format(
                                "\r\nFailed to send frequency pair at Sequence '{0}', for Protocol '{1}'. Did not receive OK.\r\nFrequency: {2}", 
                                frequency.Sequence, 
                                protocol.Line1, 
                                request), 
                                LogEventType.Information);
                            return new BaseComResponse()
                            {
                                Success = false,
                                FailureInformation = "Failed to send protocol '" + protocol.Line1 + "'!"
                            };
                        }
                    }
                }
            }

            // On success, FailureInformation carries a completion message.
            return new BaseComResponse()
            {
                Success = true,
                FailureInformation = "All protocols sent to device."
            };
        }

        /// <summary>
        /// Erases all current protocols from the current COM port.
        /// </summary>
        /// <returns></returns>
        public bool ClearProtocols()
        {
            //First unlock the device.
            if (!Unlock())
            {
                return false;
            }

            using (var sp = new SerialPort(_comPort))
            {
                sp.Open();

                // K= and G= both carry the serial number from the last Unlock, and both get the 60
                // s timeout in SendString. A missing OK returns false, and the using block closes
                // the port.
                string response = SendString("K=" + _serialNumber, sp);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase)) return false;

                response = SendString("G=" + _serialNumber, sp);
                if (!response.Contains("OK", StringComparison.InvariantCultureIgnoreCase)) return false;

                sp.Close();
                return true;
            }
        }

        /// <summary>
        /// Sends D, which gets a zero-pair timeout in SendString, then waits one second and drains
        /// the remaining bytes into a local string. It returns true whenever Unlock passed and the
        /// port opened. The text that was read is not returned.
        /// </summary>
        public bool GetFrequencyPairs()
        {
            if (!Unlock())
            {
                return false;
            }

            using SerialPort sp = new(_comPort);
            sp.Open();
            SendString("D", sp);

            Thread.Sleep(1000);

            StringBuilder builder = new StringBuilder();
            while (sp.BytesToRead > 0)
            {
                // Each pass sizes the buffer to the number of bytes waiting at that moment.
                var input = new byte[sp.BytesToRead];
                //Receive
                sp.Read(input, 0, sp.BytesToRead);
                //Convert Bytes to Data

                builder.Append(Encoding.Default.GetString(input));
            }
            var recieved = builder.ToString();

            sp.Close();
            return true;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Standard send function. Sends a string to the serial port and processes the response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sp"></param>
        /// <param name="numberOfFrequencyPairs"></param>
        /// <returns></returns>
        public virtual string SendString(string request, SerialPort sp, int numberOfFrequencyPairs = 0)
        {
            //Timeout default is 200
            try
            {
                // The request is passed as an argument, not as the format string, so braces in
                // protocol names go out as written.
                string formattedRequest = string.Format(new CultureInfo(DefaultCulture), "{0}", request);
                // Timeout in ms is the longest wait for the first byte (plus one 100 ms poll);
                // reading may go on for another 300 ms.
                int timeout = 200;

                // The timeout is chosen by the first character only, so 'G1=...' from
                // SendProtocols and 'G=' from ClearProtocols get the same 60 s as a plain G. An
                // empty request makes Substring throw, and the catch turns that into an empty
                // reply.
                string command = formattedRequest.Substring(0, 1);
                switch (command)
                {
                    case "D":
                        //time in milleseconds = (# of results) * (wait time between bytes) = (#)(100)
                        timeout = numberOfFrequencyPairs * 100;
                        break;
                    case "J": //When skipping to numsets/usage use 3 seconds as it is all done in memory
                        timeout = 3000; //3 seconds
                        break;
                    case "K":
                    case "G":
                        timeout = 1000 * 60; //wait 60 seconds also for clear all protocols
                        break;
                    case "M":
                        timeout = 1000; //wait 1 second for M because it is an EEPROM write
                        break;
                    case "Q":
                        timeout = 1000; //wait 1 second for Q because it is an EEPROM write
                        break;
                    case "T":
                        timeout = 600; //wait 600 milleseconds for T because it is an EEPROM write
                        break;
                    case "B":
                        timeout = 1000; //wait 1 second for B because it is an EEPROM read
                        break;
                    case "!":
                    case "S":
                    case "X":
                        break;

                    // Unknown commands are still sent, with the 200 ms default.
                    default:
                        LoggingMediator.Log(Environment.NewLine + "SendString - Unexpected command: '" + command + "'" + Environment.NewLine + "Request: " + request + Environment.NewLine + "Culture String: " + formattedRequest + Environment.NewLine + "Culture: " + DefaultCulture, LogEventType.Information);
                        break;
                }

                // Every request ends with a carriage return.
                sp.Write(formattedRequest + "\r");
                return GetString(sp, timeout);
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\nPort closed, write interrupted.", ex, LogEventType.Error);
                // Callers test for OK, so an empty reply reads as a failed command.
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the byte stream provided by ```<paramref name="sp"/>```.
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="maxWait"></param>
        /// <returns></returns>
        public static string GetString(SerialPort sp, int maxWait)
        {
            try
            {
                int count = 0;
                // Polls every 100 ms until past maxWait, so a maxWait of 0 still waits one poll.
                while (sp.BytesToRead == 0 && count <= maxWait)
                {
                    Thread.Sleep(100);
                    count += 100;
                }

                // With maxWait 200 the loop checks at 0, 100 and 200 ms. It can therefore sleep up
                // to 300 ms before giving up with an empty string.
                if (sp.BytesToRead == 0) return string.Empty;

                count = 0;
                StringBuilder builder = new StringBuilder();
                var separator = "\r\n";
                // Reading continues until the text holds a line starting with OK or ??, or until
                // maxWait + 300 ms of polls have passed, e.g. 1300 ms for a 1000 ms command.
                var waitLimit = maxWait + 300;
                while (!(builder.ToString().Contains(separator + "OK", StringComparison.InvariantCultureIgnoreCase) || builder.ToString().Contains(separator + "??", StringComparison.InvariantCultureIgnoreCase) || count >= waitLimit))
                {
                    // The buffer has 10000 bytes, but only the waiting count is filled, and the
                    // rest decodes to NUL characters that the Replace strips. More than 10000
                    // waiting bytes makes Read throw, and the catch returns an empty string.
                    var input = new byte[10000];
                    //Receive
                    sp.Read(input, 0, sp.BytesToRead);
                    //Convert Bytes to Data
                    builder.Append(Encoding.Default.GetString(input).Replace("\0", string.Empty));
                    Thread.Sleep(100);
                    count += 100;
                }

                // A reply whose OK or ?? came with the last read is kept.
                if (!(builder.ToString().Contains(separator + "OK", StringComparison.InvariantCultureIgnoreCase) || builder.ToString().Contains(separator + "??", StringComparison.InvariantCultureIgnoreCase)))
                {
                    LoggingMediator.Log($"{Environment.NewLine}GetString - Read OK - MaxWait Reached ({TimeSpan.FromMilliseconds(maxWait)})", LogEventType.Information);
                    return string.Empty;
                }

                // The reply is returned whole, including its OK or ?? line.
                return builder.ToString();
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\nFailed to complete string read.", ex, LogEventType.Error);
                return string.Empty;
            }
        }
        #endregion
    }
}
