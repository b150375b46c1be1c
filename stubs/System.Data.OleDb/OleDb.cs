// Stand-in for System.Data.OleDb with the Visual FoxPro OLE DB provider (VFPOLEDB, 32-bit Windows only): reads FoxPro <table>.dbf/.fpt files beside the .dbc for the SELECT forms the data converter sends.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// Connection to a FoxPro database: Data Source names the .dbc file (or the folder of the tables).
    /// </summary>
    public class OleDbConnection : IDisposable
    {
        readonly Dictionary<string, DataTable> _tables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        string _folder;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        /// <summary>
        /// No connection is made, unlike with the real provider: Open only finds the folder holding
        /// the tables, from a Data Source that names either that folder or a file in it, and throws
        /// FileNotFoundException instead of an OleDbException when neither exists.
        /// </summary>
        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            var source = builder.TryGetValue("Data Source", out var value) ? value.ToString() : "";
            if (Directory.Exists(source)) _folder = source;
            else if (File.Exists(source)) _folder = Path.GetDirectoryName(Path.GetFullPath(source));
            else throw new FileNotFoundException("FoxPro database not found: " + source, source);
            State = ConnectionState.Open;
        }

        public void Close()
        {
            // Clearing the cache here means each table is read from disk once per open, so edits
            // made to the files while the connection stays open are not seen; the real provider
            // reads the files for each command.
            _tables.Clear();
            State = ConnectionState.Closed;
        }

        public void Dispose() => Close();

        /// <summary>
        /// Reads (once per open connection) every live record of the named table.
        /// </summary>
        internal DataTable ReadTable(string name)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            if (!_tables.TryGetValue(name, out var table))
            {
                var dbf = FindFile(name + ".dbf") ?? throw new FileNotFoundException("File '" + name + ".dbf' does not exist.");
                _tables[name] = table = FoxProTable.Read(dbf, FindFile(name + ".fpt"));
            }
            return table;
        }

        string FindFile(string fileName) =>
            Directory.EnumerateFiles(_folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only Integer is defined here, with the same value 3 as in the real enum; the other members
    /// of the real OleDbType are absent.
    /// </summary>
    public enum OleDbType
    {
        Integer = 3
    }

    public class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public OleDbType OleDbType { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Parameters bind to the ? placeholders by position; their names are not used.
    /// </summary>
    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            var parameter = new OleDbParameter(parameterName, null) { OleDbType = oleDbType };
            Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new OleDbParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public class OleDbCommand
    {
        static readonly Regex SelectPattern = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex ConditionPattern = new Regex(@"^\s*(\w+)\s*=\s*\?\s*$");

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Runs "select * from t [where a = ? [and b = ?]...]" and returns the matching rows.
        /// </summary>
        internal DataTable Execute()
        {
            // Only "select * from table [where col = ? [and col = ?]...]" is understood, with each
            // ? taking the next parameter by position, and anything else throws
            // NotSupportedException; the real OleDbCommand passes any SQL to the provider. For
            // example, "select * from orders where custid = ? and status = ?" with parameters 7
            // and "open" keeps the rows whose custid equals 7 and whose status equals "open".
            var match = SelectPattern.Match(CommandText ?? "");
            if (!match.Success) throw new NotSupportedException("Unsupported FoxPro command: " + CommandText);
            var source = Connection.ReadTable(match.Groups[1].Value);
            var result = source.Clone();
            var conditions = new List<KeyValuePair<DataColumn, object>>();
            if (match.Groups[2].Success)
            {
                foreach (var part in Regex.Split(match.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    var condition = ConditionPattern.Match(part);
                    if (!condition.Success) throw new NotSupportedException("Unsupported FoxPro condition: " + part);
                    var column = source.Columns[condition.Groups[1].Value] ?? throw new InvalidOperationException("Column '" + condition.Groups[1].Value + "' is not found.");
                    if (conditions.Count >= Parameters.Count) throw new InvalidOperationException("No value given for one or more required parameters.");
                    conditions.Add(new KeyValuePair<DataColumn, object>(column, Parameters[conditions.Count].Value));
                }
            }
            foreach (DataRow row in source.Rows)
            {
                if (conditions.All(c => AreEqual(row[c.Key], c.Value))) result.ImportRow(row);
            }
            return result;
        }

        static bool AreEqual(object field, object value)
        {
            if (field == DBNull.Value || field == null || value == null || value == DBNull.Value) return false;
            if (IsNumber(field) && IsNumber(value)) return Convert.ToDecimal(field) == Convert.ToDecimal(value);
            if (field is DateTime date && value is DateTime other) return date == other;
            if (field is bool flag && value is bool otherFlag) return flag == otherFlag;
            return string.Equals(Convert.ToString(field, CultureInfo.InvariantCulture).Trim(), Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static bool IsNumber(object value) =>
            value is int || value is long || value is short || value is byte || value is decimal || value is double || value is float;
    }

    public class OleDbDataAdapter
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; set; }

        /// <summary>
        /// Adds the result's columns the table lacks and appends the result's rows; returns the row count.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            // The command needs a connection that is already open, because ReadTable throws
            // otherwise; the real DbDataAdapter.Fill opens a closed connection itself and closes
            // it again afterward.
            var result = SelectCommand.Execute();
            foreach (DataColumn column in result.Columns)
            {
                if (!dataTable.Columns.Contains(column.ColumnName)) dataTable.Columns.Add(column.ColumnName, column.DataType);
            }
            foreach (DataRow row in result.Rows)
            {
                var newRow = dataTable.NewRow();
                foreach (DataColumn column in result.Columns) newRow[column.ColumnName] = row[column];
                dataTable.Rows.Add(newRow);
            }
            return result.Rows.Count;
        }
    }

    /// <summary>
    /// Reader of the dBase/FoxPro table format (.dbf) and FoxPro memo files (.fpt).
    /// </summary>
    static class FoxProTable
    {
        class Field
        {
            public string Name;
            public char Type;
            public int Offset, Length, Decimals, NullBit = -1, VarBit = -1;
        }

        public static DataTable Read(string dbfPath, string fptPath)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var data = File.ReadAllBytes(dbfPath);
            var memo = fptPath != null ? File.ReadAllBytes(fptPath) : null;
            var recordCount = BitConverter.ToInt32(data, 4);
            int headerLength = BitConverter.ToUInt16(data, 8), recordLength = BitConverter.ToUInt16(data, 10);
            var encoding = Encoding.GetEncoding(CodePage(data[29]));
            var fields = new List<Field>();
            Field nullFlags = null;
            int offset = 1, bit = 0;
            for (var p = 32; p + 32 <= headerLength && data[p] != 0x0D; p += 32)
            {
                var field = new Field
                {
                    Name = Encoding.ASCII.GetString(data, p, 11).Split('\0')[0].Trim().ToLowerInvariant(),
                    Type = char.ToUpperInvariant((char)data[p + 11]),
                    Offset = offset,
                    Length = data[p + 16],
                    Decimals = data[p + 17]
                };
                offset += field.Length;
                var flags = data[p + 18];
                if ((flags & 0x01) != 0)
                {
                    if (field.Name == "_nullflags") nullFlags = field;
                    continue;
                }
                if (field.Type == 'V' || field.Type == 'Q') field.VarBit = bit++;
                if ((flags & 0x02) != 0) field.NullBit = bit++;
                fields.Add(field);
            }
            var table = new DataTable(Path.GetFileNameWithoutExtension(dbfPath).ToLowerInvariant());
            foreach (var field in fields) table.Columns.Add(field.Name, ColumnType(field));
            for (var r = 0; r < recordCount; r++)
            {
                var start = headerLength + r * recordLength;
                if (start + recordLength > data.Length) break;
                if (data[start] == (byte)'*') continue;
                var row = table.NewRow();
                foreach (var field in fields)
                {
                    var length = field.Length;
                    if (nullFlags != null && IsSet(data, start + nullFlags.Offset, field.NullBit)) continue;
                    if (nullFlags != null && IsSet(data, start + nullFlags.Offset, field.VarBit)) length = data[start + field.Offset + field.Length - 1];
                    row[field.Name] = Value(field, data, start + field.Offset, length, memo, encoding);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        static bool IsSet(byte[] data, int flagsStart, int bit) => bit >= 0 && (data[flagsStart + bit / 8] & (1 << (bit % 8))) != 0;

        static Type ColumnType(Field field)
        {
            switch (field.Type)
            {
                case 'N': case 'F': case 'Y': return typeof(decimal);
                case 'B': return typeof(double);
                case 'I': return typeof(int);
                case 'L': return typeof(bool);
                case 'D': case 'T': return typeof(DateTime);
                case 'G': case 'W': case 'Q': return typeof(byte[]);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Decodes one field as Visual FoxPro reads it: blank numbers are 0, blank logicals false,
        /// blank text and memos empty strings; empty dates have no value (DBNull).
        /// </summary>
        static object Value(Field field, byte[] data, int at, int length, byte[] memo, Encoding encoding)
        {
            var text = field.Type == 'N' || field.Type == 'F' || field.Type == 'D' || field.Type == 'L' ? Encoding.ASCII.GetString(data, at, length).Trim() : null;
            switch (field.Type)
            {
                case 'N':
                case 'F':
                    if (text.Length == 0) return 0m;
                    return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (object)DBNull.Value;
                case 'I': return BitConverter.ToInt32(data, at);
                case 'B': return BitConverter.ToDouble(data, at);
                case 'Y': return BitConverter.ToInt64(data, at) / 10000m;
                case 'L': return text.Length == 1 && "TtYy".Contains(text[0]) ? true : text == "?" ? (object)DBNull.Value : false;
                case 'D':
                    return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (object)DBNull.Value;
                case 'T':
                    var day = BitConverter.ToInt32(data, at);
                    if (day == 0) return DBNull.Value;
                    var seconds = Math.Round(BitConverter.ToInt32(data, at + 4) / 1000.0);
                    return new DateTime(1970, 1, 1).AddDays(day - 2440588).AddSeconds(seconds);
                case 'M':
                case 'G':
                case 'W':
                    var block = length == 4 ? BitConverter.ToInt32(data, at) : int.TryParse(Encoding.ASCII.GetString(data, at, length).Trim(), out var b) ? b : 0;
                    var bytes = ReadMemo(memo, block);
                    return field.Type == 'M' ? encoding.GetString(bytes).TrimEnd('\0') : (object)bytes;
                case 'Q': return data.AsSpan(at, length).ToArray();
                default: return encoding.GetString(data, at, length).TrimEnd(' ', '\0');
            }
        }

        /// <summary>
        /// Reads a memo block: the header gives the block size (big-endian at 6), each block starts
        /// with its type and length (big-endian) before the data.
        /// </summary>
        static byte[] ReadMemo(byte[] memo, int block)
        {
            if (memo == null || block <= 0) return new byte[0];
            var blockSize = BigEndian(memo, 6, 2);
            var start = (long)block * (blockSize == 0 ? 512 : blockSize);
            if (start + 8 > memo.Length) return new byte[0];
            var length = (int)Math.Min(BigEndian(memo, (int)start + 4, 4), memo.Length - start - 8);
            return memo.AsSpan((int)start + 8, length).ToArray();
        }

        static long BigEndian(byte[] data, int at, int count)
        {
            long value = 0;
            for (var i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }

        static int CodePage(byte mark)
        {
            switch (mark)
            {
                case 0x01: return 437;
                case 0x02: return 850;
                case 0x64: return 852;
                case 0x65: return 866;
                case 0xC8: return 1250;
                case 0xC9: return 1251;
                default: return 1252;
            }
        }
    }
}
