// Stand-in for the device that 003's Communications drives over a serial port: answers its commands on a pseudo-terminal.
// Start it in the folder where Communications runs (needs Debian's socat: apt-get install -y socat):
//   dotnet run --project stubs/DeviceStandIn -- --port COM7 --serial 12345 --battery 3.1 --charge 80 --usage "1,2,45m,3.1V,250101 0900,250101 0945"
// --port COM<n> runs `socat -d -d pty,raw,echo=0,link=COM<n> pty,raw,echo=0,link=<temp>` and opens <temp>, so that
// new SerialPort("COM<n>") opens the other end. "ready" is printed once it listens; Ctrl-C or SIGTERM stops it and its socat.
// --battery (volts) and --charge (percent) make the B reply; without them B answers ??.
// --usage: records joined by ';', each "program,status,duration,voltage,start,end" (status 2 = completed).
// Every reply ends with CR LF then OK (or ?? for a refused command). S locks the device until !=MCT<serial>.
// Frequencies arrive without a point and are read as hundredths (12.50 Hz = 1250), and D reports them with two decimals.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CalriRen.DeviceStandIn
{
    /// <summary>
    /// The device's memory: programs with their frequency pairs, clock, expiry and lock state.
    /// </summary>
    public class Device
    {
        private class DeviceProgram
        {
            public string Line1 = string.Empty;
            public string Line2 = string.Empty;
            public SortedDictionary<int, string[]> Pairs = new SortedDictionary<int, string[]>();
        }

        private readonly string _serial;
        private readonly string _battery;
        private readonly string _charge;
        private readonly List<string[]> _usage;
        private readonly SortedDictionary<int, DeviceProgram> _programs = new SortedDictionary<int, DeviceProgram>();
        private DeviceProgram _current;
        private bool _unlocked;

        public DateTime? Clock { get; private set; }
        public DateTime? Expiry { get; private set; }

        public Device(string serial, string battery, string charge, List<string[]> usage)
        {
            _serial = serial;
            _battery = battery;
            _charge = charge;
            _usage = usage;
        }

        /// <summary>
        /// Reply text before the closing CR LF OK, or null when the command is refused (??).
        /// </summary>
        public string Answer(string command)
        {
            if (command == "S")
            {
                _unlocked = false;
                return _serial;
            }
            if (command.StartsWith("!=MCT"))
            {
                _unlocked = command.Substring(5) == _serial;
                return _unlocked ? string.Empty : null;
            }
            if (!_unlocked) return null;

            Match m;
            if (command.StartsWith("Q="))
            {
                // yyMMdd, day of week (Sunday = 0), HHmm, seconds.
                var text = command.Substring(2);
                if (text.Length != 13 || !DateTime.TryParseExact(text.Substring(0, 6) + text.Substring(7), "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var clock)
                    || text[6] - '0' != (int)clock.DayOfWeek) return null;
                Clock = clock;
                return string.Empty;
            }
            if (command.StartsWith("X="))
            {
                if (!DateTime.TryParseExact(command.Substring(2), "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry)) return null;
                Expiry = expiry;
                return string.Empty;
            }
            if (command.StartsWith("K=") || command.StartsWith("G="))
            {
                if (command.Substring(2) != _serial) return null;
                // K erases the frequency pairs, G= the programs themselves.
                if (command[0] == 'K') foreach (var p in _programs.Values) p.Pairs.Clear();
                else _programs.Clear();
                _current = null;
                return string.Empty;
            }
            if ((m = Regex.Match(command, @"^M(\d+)$")).Success)
            {
                var number = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                if (number < 1) return null;
                _programs[number] = _current = new DeviceProgram();
                return string.Empty;
            }
            if ((m = Regex.Match(command, @"^G(\d+)=(.*)$")).Success)
            {
                // Two display lines of 16 characters each.
                var text = m.Groups[2].Value;
                if (text.Length > 32 || !_programs.TryGetValue(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), out var program)) return null;
                program.Line1 = text.Substring(0, Math.Min(16, text.Length)).Trim();
                program.Line2 = text.Length > 16 ? text.Substring(16).Trim() : string.Empty;
                return string.Empty;
            }
            if ((m = Regex.Match(command, @"^T(\d+)=(.*)$")).Success)
            {
                // waveshape, freq1, freq2, current, duration, polarity, flag
                var f = m.Groups[2].Value.Split(',');
                if (_current == null || f.Length != 7 || f[0].Length != 1 || f[5].Length != 1
                    || !f.Skip(1).Take(4).All(x => Regex.IsMatch(x, @"^\d+$"))) return null;
                f[1] = (int.Parse(f[1], CultureInfo.InvariantCulture) / 100m).ToString("0.00", CultureInfo.InvariantCulture);
                f[2] = (int.Parse(f[2], CultureInfo.InvariantCulture) / 100m).ToString("0.00", CultureInfo.InvariantCulture);
                _current.Pairs[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)] = f;
                return string.Empty;
            }
            switch (command)
            {
                case "G":
                    return string.Join("\r\n", _programs.Select(p => $"[{p.Key:D2}] <line1>{p.Value.Line1}<line2>{p.Value.Line2}"));
                case "D":
                    return string.Join("\r\n", _programs.SelectMany(p => p.Value.Pairs.Select(s => $"[{p.Key}] {s.Key} {string.Join(" ", s.Value)}")));
                case "J":
                    return string.Join("\r\n", _usage.Select((u, i) => $"({i + 1}) [{u[0]}] {u[1]} {u[2]} {u[3]} ({u[4]}) ({u[5]})"));
                case "B":
                    return string.IsNullOrEmpty(_battery) || string.IsNullOrEmpty(_charge) ? null : $"{_battery}V {_charge}%";
            }
            return null;
        }
    }

    public static class Program
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        // Held so the signal handlers are not collected.
        private static PosixSignalRegistration[] _signals;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
            options.TryGetValue("serial", out var serial);
            options.TryGetValue("port", out var port);
            if (string.IsNullOrWhiteSpace(serial) || string.IsNullOrEmpty(port))
            {
                Console.Error.WriteLine("usage: DeviceStandIn --port COM<n> --serial <sn> [--battery <volts> --charge <percent>] [--usage \"p,status,duration,voltage,start,end;...\"]");
                return 2;
            }
            var usage = new List<string[]>();
            if (options.TryGetValue("usage", out var usageText))
            {
                foreach (var record in usageText.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var fields = record.Split(',').Select(x => x.Trim()).ToArray();
                    if (fields.Length != 6 || fields.Take(4).Any(x => x.Length == 0 || x.Contains(' ')))
                    {
                        Console.Error.WriteLine($"bad usage record '{record}': program,status,duration,voltage,start,end (first four without spaces)");
                        return 2;
                    }
                    usage.Add(fields);
                }
            }
            options.TryGetValue("battery", out var battery);
            options.TryGetValue("charge", out var charge);
            var device = new Device(serial, battery, charge, usage);

            var pty = Path.Combine(Path.GetTempPath(), $"calriren-device-{Environment.ProcessId}");
            var start = new ProcessStartInfo("socat");
            foreach (var a in new[] { "-d", "-d", $"pty,raw,echo=0,link={port}", $"pty,raw,echo=0,link={pty}" }) start.ArgumentList.Add(a);
            var socat = Process.Start(start);
            var waited = Stopwatch.StartNew();
            while (!File.Exists(pty) && !socat.HasExited && waited.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(50);
            if (!File.Exists(pty))
            {
                Console.Error.WriteLine("socat did not make the pseudo-terminal pair");
                if (!socat.HasExited) socat.Kill();
                return 1;
            }
            // SIGTERM lets socat remove its links.
            void Stop() { if (!socat.HasExited) { kill(socat.Id, 15); socat.WaitForExit(2000); } }
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            _signals = [PosixSignalRegistration.Create(PosixSignal.SIGINT, c => Stop()), PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => Stop())];

            using var stream = new FileStream(pty, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Console.WriteLine($"ready: {port} serial {serial}");
            var command = new StringBuilder();
            var input = new byte[1024];
            while (true)
            {
                int read;
                try
                {
                    read = stream.Read(input, 0, input.Length);
                }
                catch (IOException ex)
                {
                    Console.Error.WriteLine($"pseudo-terminal closed: {ex.Message}");
                    return 1;
                }
                if (read == 0)
                {
                    System.Threading.Thread.Sleep(20);
                    continue;
                }
                foreach (char c in Encoding.ASCII.GetString(input, 0, read))
                {
                    // Each command ends with CR; a stray LF is ignored.
                    if (c == '\n') continue;
                    if (c != '\r')
                    {
                        command.Append(c);
                        continue;
                    }
                    var body = device.Answer(command.ToString());
                    var reply = body == null ? "\r\n??" : body + "\r\nOK";
                    stream.Write(Encoding.ASCII.GetBytes(reply));
                    stream.Flush();
                    Console.WriteLine($"{command} -> {reply.Replace("\r\n", " | ")}");
                    command.Clear();
                }
            }
        }
    }
}
