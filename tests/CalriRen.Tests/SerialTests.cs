/*
 * Tests Communications against a serial device reached in two ways. DeviceStandInFixture starts
 * one process per class that serves COM7 with serial 12345, battery 3.1V at 80% and two usage
 * records. AsDevice opens a private COM9 pty pair and answers each command from a reply function
 * given by the test. On skips port discovery by writing the port name into Communications through
 * reflection. Text flattens a ProtocolsResponse into one string, so a whole read-back can be
 * checked with one assert.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CalriRen.Serial;
using Xunit;

namespace CalriRen.Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/DeviceStandIn, copied beside the tests by the project reference) once for
    /// the class; it makes a socat pseudo-terminal pair linked as COM7 in the working folder.
    /// </summary>
    public sealed class DeviceStandInFixture : IDisposable
    {
        /// <summary>
        /// Collects every stdout line of the process. The output handler runs on another thread, so
        /// all access takes a lock on the list itself, including the test asserts.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        private readonly Process _process;

        public DeviceStandInFixture()
        {
            // Relative names resolve against this folder, so the links socat makes here are the
            // ones the tests open by bare name.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Environment.CurrentDirectory };
            // ArgumentList passes each element as one argument, so the usage text with its spaces
            // stays whole. GetProtocolsReadsBackProgramsPairsAndUsage expects the first record on
            // program 1 as "Completed 45m 3.1V 250101 0900-250101 0945" and the second on program
            // 2 as "Stopped 10m 3.0V 250102 1000-250102 1010".
            foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "DeviceStandIn.dll"), "--port", "COM7", "--serial", "12345", "--battery", "3.1", "--charge", "80",
                "--usage", "1,2,45m,3.1V,250101 0900,250101 0945;2,1,10m,3.0V,250102 1000,250102 1010" }) start.ArgumentList.Add(a);
            // Set either by the "ready" line or by end of output (null Data), so a process that
            // dies early does not hold the constructor for the full 30 seconds.
            var ended = new ManualResetEventSlim();
            _process = new Process { StartInfo = start };
            // Read all along, or the stand-in blocks on a full pipe.
            _process.OutputDataReceived += (s, e) => { lock (Lines) { if (e.Data != null) Lines.Add(e.Data); } if (e.Data == null || e.Data.StartsWith("ready")) ended.Set(); };
            _process.Start();
            _process.BeginOutputReadLine();
            // Checking Lines tells a real "ready" apart from the end of output, since both set the
            // event.
            Assert.True(ended.Wait(30000) && Lines.Any(l => l.StartsWith("ready")), "device stand-in did not start (socat installed?)");
        }

        /// <summary>
        /// SIGTERM, so socat stops too and removes its links.
        /// </summary>
        public static void Stop(Process process)
        {
            // Process.Kill sends SIGKILL on Unix, which cannot be caught, so the kill command is
            // used to send SIGTERM.
            Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
            // The result of the 5 second wait is ignored, so a process still running after it is
            // left behind.
            process.WaitForExit(5000);
        }

        public void Dispose() => Stop(_process);
    }

    /// <summary>
    /// The fixture is shared by every test in the class, and test parallelization is off for the
    /// assembly, so the tests take turns on the one COM7 device.
    /// </summary>
    public class SerialTests : TestRoot, IClassFixture<DeviceStandInFixture>
    {
        private readonly DeviceStandInFixture _device;

        public SerialTests(DeviceStandInFixture device) => _device = device;

        /// <summary>
        /// ManualDevice and FindDevice only take ports SerialPort.GetPortNames() lists, and it never lists COM names on
        /// Linux, so the port is set directly.
        /// </summary>
        private static Communications On(string port)
        {
            var communications = new Communications();
            // If the field is renamed, GetField returns null and SetValue throws a
            // NullReferenceException before any test body runs.
            typeof(Communications).GetField("_comPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(communications, port);
            return communications;
        }

        /// <summary>
        /// Two programs with three and two pairs. The second has no Line2, so it reads back as
        /// "Pain/".
        /// </summary>
        private static List<ProtocolModel> Programs() =>
        [
            new ProtocolModel { Line1 = "Sleep", Line2 = "Evening", FrequencyPairs =
            {
                new FrequencyPairModel { Sequence = 1, Waveshape = "Square", Freq1 = 12.50m, Freq2 = 3.25m, Current = 100, Duration = 180, Polarity = "Positive" },
                new FrequencyPairModel { Sequence = 2, Waveshape = "Triangle", Freq1 = 40m, Freq2 = 1.1m, Current = 200, Duration = 300, Polarity = "Alternating" },
                new FrequencyPairModel { Sequence = 3, Waveshape = "Square", Freq1 = 7.83m, Freq2 = 0.50m, Current = 50, Duration = 60, Polarity = "Negative" },
            } },
            new ProtocolModel { Line1 = "Pain", FrequencyPairs =
            {
                new FrequencyPairModel { Sequence = 1, Waveshape = "Sine", Freq1 = 100.00m, Freq2 = 2.00m, Current = 300, Duration = 120, Polarity = "Positive" },
                new FrequencyPairModel { Sequence = 2, Waveshape = "Square", Freq1 = 60.25m, Freq2 = 9.99m, Current = 150, Duration = 240, Polarity = "Negative" },
            } },
        ];

        /// <summary>
        /// Renders each program as "number line1/line2: pairs; usage" and joins programs with " |
        /// ". The pair part is formatted invariantly, so decimals always print with a point, for
        /// example "1.1 S 12.50 3.25 100 180 P".
        /// </summary>
        private static string Text(ProtocolsResponse response) => string.Join(" | ", response.Protocols.Select(p => $"{p.Number} {p.Line1}/{p.Line2}: "
            + string.Join(", ", p.FrequencyPairs.Select(f => FormattableString.Invariant($"{f.Number}.{f.Sequence} {f.Waveshape} {f.Freq1} {f.Freq2} {f.Current} {f.Duration} {f.Polarity}")))
            + string.Concat(p.Usage.Select(u => $"; {u.Status} {u.Duration} {u.Voltage} {u.StartTime}-{u.EndTime}"))));

        /// <summary>
        /// The test plays the device on a second socat pair linked as COM9: each command gets replies(command); where
        /// that is null, S and the unlock answer as serial 1 and other commands get no answer.
        /// </summary>
        private static void AsDevice(Func<string, string> replies, Action<Communications> job)
        {
            // The unique temp name keeps the device end of separate runs apart. The COM9 link
            // itself sits in the working folder.
            var end = Path.Combine(Path.GetTempPath(), "calriren-fake-" + Guid.NewGuid().ToString("N"));
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link=COM9 pty,raw,echo=0,link={end}");
            // Polls for at most 100 × 50 ms = 5 s until both links exist. After that it goes on
            // anyway, and Open then fails.
            for (int i = 0; i < 100 && !(File.Exists(end) && File.Exists("COM9")); i++) Thread.Sleep(50);
            using var stop = new CancellationTokenSource();
            // The short ReadTimeout makes ReadTo give up every 100 ms, so the loop gets to see the
            // cancellation.
            using var device = new SerialPort(end) { ReadTimeout = 100 };
            device.Open();
            using var listening = new ManualResetEventSlim();
            var player = Task.Run(() =>
            {
                listening.Set();
                while (!stop.IsCancellationRequested)
                {
                    try
                    {
                        // ReadTo leaves the "\r" out of the returned command.
                        var command = device.ReadTo("\r");
                        // The defaults apply only where replies gives null. For example, "S" then
                        // answers "1\r\nOK", while a test that answers "!" commands itself
                        // replaces the unlock reply.
                        var reply = replies(command) ?? (command == "S" ? "1\r\nOK" : command == "!=MCT1" ? "\r\nOK" : null);
                        if (reply != null) device.Write(reply);
                    }
                    catch (TimeoutException) { }
                }
            });
            // The job starts once the player reads, so a late first reply cannot answer a later command.
            listening.Wait();
            // The finally stops the player and SIGTERMs socat even when the job's assert throws.
            // player.Wait can last up to one ReadTimeout.
            try { job(On("COM9")); }
            finally { stop.Cancel(); player.Wait(); DeviceStandInFixture.Stop(socat); }
        }

        [Fact]
        public void UnlockReadsTheSerialNumberAndUnlocks()
        {
            var communications = On("COM7");
            Assert.True(communications.Unlock());
            // Matches the --serial argument the fixture passes.
            Assert.Equal("12345", communications.SerialNumber);
        }

        [Fact]
        public void SendProtocolsWritesProgramsAndExpiryWithProgress()
        {
            var communications = On("COM7");
            var status = new List<string>();
            communications.StatusUpdated += (s, e) => status.Add(e);

            var sent = communications.SendProtocols(Programs(), new DateTime(2026, 12, 31));

            Assert.True(sent.Success, sent.FailureInformation);
            // The order is exact, and the "(1/2)" counts come from the position in Programs().
            Assert.Equal(new[] { "Clearing old protocols. This may take some time...", "Protocols cleared. Attempting to establish serial connection.",
                "Sending protocol Sleep (1/2)...", "Sending protocol Pain (2/2)..." }, status);
            lock (_device.Lines) Assert.Contains("X=261231 ->  | OK", _device.Lines);
        }

        [Fact]
        public void GetProtocolsReadsBackProgramsPairsAndUsage()
        {
            var communications = On("COM7");
            // Sends first, so the device holds Programs() before they are read back.
            Assert.True(communications.SendProtocols(Programs(), DateTime.Today.AddDays(30)).Success);

            var read = communications.GetProtocols();

            Assert.True(read.Success, read.FailureInformation);
            // Values come back as parsed device text and not as the sent decimals: 40m prints as
            // 40.00, 1.1m as 1.10, and waveshapes as single letters.
            Assert.Equal("1 Sleep/Evening: 1.1 S 12.50 3.25 100 180 P, 1.2 T 40.00 1.10 200 300 A, 1.3 S 7.83 0.50 50 60 N; Completed 45m 3.1V 250101 0900-250101 0945"
                + " | 2 Pain/: 2.1 S 100.00 2.00 300 120 P, 2.2 S 60.25 9.99 150 240 N; Stopped 10m 3.0V 250102 1000-250102 1010", Text(read));
        }

        [Fact]
        public void GetVoltageReadsTheBattery()
        {
            var voltage = On("COM7").GetVoltage();
            Assert.True(voltage.Success, voltage.FailureInformation);
            Assert.Equal("Battery voltage is 3.1V. Battery is charged to 80%.", voltage.Voltage);
        }

        [Fact]
        public void UnlockFailsWhenTheDeviceRefusesTheSerialNumber()
        {
            // Every command starting with '!' gets "??" instead of OK, while S still gets its
            // default answer.
            AsDevice(c => c.StartsWith('!') ? "\r\n??" : null, communications => Assert.False(communications.Unlock()));
        }

        [Fact]
        public void GetVoltageFailsWithoutVoltageAndCharge()
        {
            AsDevice(c => c == "B" ? "\r\n??" : null, communications => Assert.False(communications.GetVoltage().Success));
        }

        [Fact]
        public void GetProtocolsFailsOnAnEmptyUnitOrAReplyWithoutOk()
        {
            // A G reply holding only OK means the unit has no programs.
            AsDevice(c => c == "G" ? "\r\nOK" : null, communications => Assert.Equal("Unit has no current programs.", communications.GetProtocols().FailureInformation));
            // The G reply is valid, but the D reply lacks its closing OK, so the whole read fails.
            AsDevice(c => c == "G" ? "[01] <line1>A\r\nOK" : c == "D" ? "[1] 1 S 1.00 2.00 3 4 P A\r\n" : null,
                communications => Assert.Equal("Failed to retrieve protocols!", communications.GetProtocols().FailureInformation));
        }

        [Fact]
        public void GetProtocolsSkipsMalformedPairsAndUsageWithoutOk()
        {
            // Of the D lines, only the first survives. The second lacks a field, the third has "x"
            // as a frequency, and the fourth names program 3, which does not exist. J has no OK,
            // so no usage is attached and no "; ..." parts appear.
            AsDevice(c => c switch
            {
                "G" => "[01] <line1>A<line2>B\r\n[02] <line1>C\r\nOK",
                "D" => "[1] 1 S 1.00 2.00 3 4 P A\r\n[1] 2 S 1.00 2.00 3 4 P\r\n[1] 3 S x 2.00 3 4 P A\r\n[3] 1 S 1.00 2.00 3 4 P A\r\nOK",
                "J" => "(1) [1] 2 5m 3.0V (250101 0900) (250101 0905)\r\n",
                _ => null,
            }, communications => Assert.Equal("1 A/B: 1.1 S 1.00 2.00 3 4 P | 2 C/: ", Text(communications.GetProtocols())));
        }

        [Fact]
        public void GetProtocolsReadsPointDecimalsInACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as the decimal separator, so a culture-bound parse would misread
            // "12.50". Text formats invariantly, so the assert shows how the value was parsed.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AsDevice(c => c switch { "G" => "[01] <line1>A\r\nOK", "D" => "[1] 1 S 12.50 3.25 3 4 P A\r\nOK", _ => null },
                    communications => Assert.Equal("1 A/: 1.1 S 12.50 3.25 3 4 P", Text(communications.GetProtocols())));
            }
            finally
            {
                // CurrentCulture belongs to this thread, so it is restored for whatever runs on
                // the thread next.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
