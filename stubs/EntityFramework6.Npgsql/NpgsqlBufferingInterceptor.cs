// Part of the replacement for the package EntityFramework6.Npgsql: the program was written for SQL Server with
// MultipleActiveResultSets (it lazy-loads navigation properties, and runs further queries, while it iterates
// a query), and a PostgreSQL connection carries one command at a time. Registered by NpgsqlServices, this
// interceptor reads every result of an Npgsql command at once and hands EF an in-memory reader over it, so the
// connection is free again before EF reads the first row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Globalization;

namespace Npgsql
{
    /// <summary>
    /// Once an Npgsql command has run, its reader is swapped for a BufferedReader. That reader's
    /// constructor copies, for each result set, the column names, CLR types, store type names and
    /// all rows, then disposes the original reader. Reads then walk these lists by result index and
    /// row index. Readers of other commands, null results and readers already buffered pass through
    /// unchanged, and the non-query and scalar hooks do nothing.
    /// </summary>
    internal sealed class NpgsqlBufferingInterceptor : IDbCommandInterceptor
    {
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (command is NpgsqlCommand && interceptionContext.Result != null && !(interceptionContext.Result is BufferedReader))
            {
                interceptionContext.Result = new BufferedReader(interceptionContext.Result);
            }
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }

        private sealed class Result
        {
            public string[] Names;
            public Type[] Types;
            public string[] TypeNames;
            public readonly List<object[]> Rows = new List<object[]>();
        }

        private sealed class BufferedReader : DbDataReader
        {
            private readonly List<Result> results = new List<Result>();
            private readonly int recordsAffected;
            private int resultIndex;
            private int rowIndex = -1;
            private bool closed;

            public BufferedReader(DbDataReader reader)
            {
                using (reader)
                {
                    do
                    {
                        var result = new Result { Names = new string[reader.FieldCount], Types = new Type[reader.FieldCount], TypeNames = new string[reader.FieldCount] };
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            result.Names[i] = reader.GetName(i);
                            result.Types[i] = reader.GetFieldType(i);
                            result.TypeNames[i] = reader.GetDataTypeName(i);
                        }
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            result.Rows.Add(row);
                        }
                        results.Add(result);
                    }
                    while (reader.NextResult());
                    recordsAffected = reader.RecordsAffected;
                }
            }

            private Result Current
            {
                get { return results[resultIndex]; }
            }

            private T Get<T>(int ordinal)
            {
                var value = Current.Rows[rowIndex][ordinal];
                return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            public override bool Read()
            {
                return !closed && ++rowIndex < Current.Rows.Count;
            }

            public override bool NextResult()
            {
                rowIndex = -1;
                return !closed && ++resultIndex < results.Count;
            }

            public override void Close()
            {
                closed = true;
            }

            public override int Depth { get { return 0; } }
            public override int FieldCount { get { return Current.Names.Length; } }
            public override bool HasRows { get { return Current.Rows.Count > 0; } }
            public override bool IsClosed { get { return closed; } }
            public override int RecordsAffected { get { return recordsAffected; } }
            public override object this[int ordinal] { get { return GetValue(ordinal); } }
            public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
            public override string GetName(int ordinal) { return Current.Names[ordinal]; }
            /// <summary>
            /// An unknown name gives -1 here, unlike readers following IDataRecord, which throw
            /// IndexOutOfRangeException; the match is case-sensitive only, where Npgsql's reader
            /// falls back to a case-insensitive match.
            /// </summary>
            public override int GetOrdinal(string name) { return Array.IndexOf(Current.Names, name); }
            public override Type GetFieldType(int ordinal) { return Current.Types[ordinal]; }
            public override string GetDataTypeName(int ordinal) { return Current.TypeNames[ordinal]; }
            public override object GetValue(int ordinal) { return Current.Rows[rowIndex][ordinal]; }
            public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
            public override bool GetBoolean(int ordinal) { return Get<bool>(ordinal); }
            public override byte GetByte(int ordinal) { return Get<byte>(ordinal); }
            public override char GetChar(int ordinal) { return Get<char>(ordinal); }
            public override DateTime GetDateTime(int ordinal) { return Get<DateTime>(ordinal); }
            public override decimal GetDecimal(int ordinal) { return Get<decimal>(ordinal); }
            public override double GetDouble(int ordinal) { return Get<double>(ordinal); }
            public override float GetFloat(int ordinal) { return Get<float>(ordinal); }
            public override Guid GetGuid(int ordinal) { return Get<Guid>(ordinal); }
            public override short GetInt16(int ordinal) { return Get<short>(ordinal); }
            public override int GetInt32(int ordinal) { return Get<int>(ordinal); }
            public override long GetInt64(int ordinal) { return Get<long>(ordinal); }
            public override string GetString(int ordinal) { return Get<string>(ordinal); }

            public override int GetValues(object[] values)
            {
                int count = Math.Min(values.Length, FieldCount);
                Array.Copy(Current.Rows[rowIndex], values, count);
                return count;
            }

            public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
            {
                var data = Get<byte[]>(ordinal);
                if (buffer == null)
                {
                    return data.Length;
                }
                int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
                Array.Copy(data, dataOffset, buffer, bufferOffset, count);
                return count;
            }

            public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
            {
                var data = Get<string>(ordinal);
                if (buffer == null)
                {
                    return data.Length;
                }
                int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
                data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
                return count;
            }

            public override IEnumerator GetEnumerator()
            {
                return new DbEnumerator(this);
            }
        }
    }
}
