// Stand-in for Mono.Data.Sqlite: thin subclasses of Microsoft.Data.Sqlite that accept Mono's "URI=file:PATH" connection strings.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Ms.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(Convert(connectionString)) { }

        public override SqliteCommand CreateCommand()
        {
            using var template = base.CreateCommand();
            return new SqliteCommand { Connection = this, CommandTimeout = template.CommandTimeout, Transaction = template.Transaction };
        }

        /// <summary>
        /// Only the URI=file: form works here. The first nine characters are cut off without a
        /// check, and the rest becomes the file path. Mono's class also accepts Data Source=
        /// strings.
        /// </summary>
        static string Convert(string connectionString) =>
            new Ms.SqliteConnectionStringBuilder { Pooling = false, DataSource = connectionString.Substring("URI=file:".Length) }.ToString();
    }

    public class SqliteCommand : Ms.SqliteCommand
    {
        public new SqliteDataReader ExecuteReader() => new SqliteDataReader(base.ExecuteReader());
        public new SqliteDataReader ExecuteReader(CommandBehavior behavior) => new SqliteDataReader(base.ExecuteReader(behavior));
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
    }

    public class SqliteParameter : Ms.SqliteParameter { }

    public class SqliteDataReader : DbDataReader
    {
        readonly Ms.SqliteDataReader r;
        internal SqliteDataReader(Ms.SqliteDataReader reader) => r = reader;

        public override object this[int ordinal] => r[ordinal];
        public override object this[string name] => r[name];
        public override int Depth => r.Depth;
        public override int FieldCount => r.FieldCount;
        public override bool HasRows => r.HasRows;
        public override bool IsClosed => r.IsClosed;
        public override int RecordsAffected => r.RecordsAffected;
        public override bool Read() => r.Read();
        public override bool NextResult() => r.NextResult();
        public override void Close() => r.Close();
        public override bool GetBoolean(int ordinal) => r.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => r.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => r.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => r.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => r.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => r.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => r.GetDouble(ordinal);
        public override Type GetFieldType(int ordinal) => r.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => r.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => r.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => r.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => r.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => r.GetInt64(ordinal);
        public override string GetName(int ordinal) => r.GetName(ordinal);
        public override int GetOrdinal(string name) => r.GetOrdinal(name);
        public override string GetString(int ordinal) => r.GetString(ordinal);
        public override object GetValue(int ordinal) => r.GetValue(ordinal);
        public override int GetValues(object[] values) => r.GetValues(values);
        public override bool IsDBNull(int ordinal) => r.IsDBNull(ordinal);
        public override IEnumerator GetEnumerator() => r.GetEnumerator();
        protected override void Dispose(bool disposing) { if (disposing) r.Dispose(); base.Dispose(disposing); }
    }
}
