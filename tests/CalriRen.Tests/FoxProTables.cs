/*
 * Writes a dBASE-style table file byte by byte. It writes a 32-byte header, then one 32-byte
 * descriptor for each comma-separated column name, then a 0x0D terminator, then one fixed-width
 * record for each row.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CalriRen.Tests
{
    /// <summary>
    /// Writes a FoxPro table (.dbf): every field 40 characters of text, typed D, L, N or C by its first value.
    /// </summary>
    static class FoxProTables
    {
        public static void Write(string folder, string table, string columns, params object[][] rows)
        {
            var names = columns.Split(',');
            using var w = new BinaryWriter(File.Create(Path.Combine(folder, table + ".dbf")));
            // The int 3 fills the version byte and three zero bytes, and the row count follows as
            // a four-byte int. With three columns the header length is 33 + 96 = 129 and the
            // record length is 1 + 120 = 121.
            w.Write(3); w.Write(rows.Length); w.Write((short)(33 + 32 * names.Length)); w.Write((short)(1 + 40 * names.Length)); w.Write(new byte[20]);
            for (var i = 0; i < names.Length; i++)
            {
                // The type comes from the first non-null value down the column, so an all-null
                // column is typed C.
                var type = rows.Select(r => i < r.Length ? r[i] : null).FirstOrDefault(v => v != null) switch { DateTime => 'D', bool => 'L', string or null => 'C', _ => 'N' };
                w.Write(Encoding.ASCII.GetBytes(names[i].PadRight(11, '\0'))); w.Write((byte)type); w.Write(new byte[4]); w.Write((byte)40); w.Write(new byte[15]);
            }
            w.Write((byte)13);
            foreach (var row in rows)
            {
                // A space marks the record as not deleted.
                w.Write((byte)' ');
                for (var i = 0; i < names.Length; i++)
                {
                    var text = (i < row.Length ? row[i] : null) switch { DateTime d => d.ToString("yyyyMMdd"), bool b => b ? "T" : "F", var v => Convert.ToString(v, CultureInfo.InvariantCulture) };
                    w.Write(Encoding.ASCII.GetBytes(text.PadRight(40)));
                }
            }
        }
    }
}
