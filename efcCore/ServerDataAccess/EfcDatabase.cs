/*
 * Gives the data access classes four ways to run SQL against one SQLite file: Execute for a
 * statement, ExecuteEach for a batch in one transaction, Scalar for one value and Query for mapped
 * rows. Each pairs Open with Command and disposes both before returning, so no connection outlives
 * a call. The file path is worked out again on every call from DirectoryExt, which reads
 * EFC_DATA_DIR each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using efcCore.Ext;
using Mono.Data.Sqlite;

namespace efcServerDataAccess
{
    /// <summary>
    /// The server's SQLite database, efc.db in the data root (DirectoryExt.GetDataRoot). Each call
    /// opens its own connection; arguments are bound to @p0, @p1 ...
    /// </summary>
    public static class EfcDatabase
    {
        public static string DatabasePath
        {
            // Going through GetDataRoot also creates the data root folder when it is missing, so
            // SQLite has a folder to create efc.db in.
            get { return Path.Combine(DirectoryExt.GetDataRoot(), "efc.db"); }
        }

        /// <summary>
        /// Creates the missing tables and settings from the schema shipped in this assembly.
        /// </summary>
        public static void CreateSchema()
        {
            // GetManifestResourceStream returns null when no resource has this name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using (var stream = typeof(EfcDatabase).Assembly.GetManifestResourceStream("efcServerDataAccess.schema.sql"))
            using (var reader = new StreamReader(stream))
            {
                Execute(reader.ReadToEnd());
            }
        }

        public static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                // Returns the number of rows the statement changed.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs one statement per argument list in a single transaction.
        /// </summary>
        public static void ExecuteEach(string sql, IEnumerable<object[]> argLists)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var args in argLists)
                {
                    using (var command = Command(connection, sql, args))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                // Commit is reached only after every statement has succeeded. If one throws, the
                // transaction is disposed uncommitted and rolled back, so none of the batch is
                // kept. An empty argLists commits an empty transaction.
                transaction.Commit();
            }
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                // ExecuteScalar returns the first column of the first row: null when there is no
                // row, and DBNull.Value when that column is NULL.
                return command.ExecuteScalar();
            }
        }

        public static List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] args)
        {
            var result = new List<T>();
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // read runs while the reader sits on the current row, so it must copy values
                    // out rather than keep the record, which moves on with the next Read.
                    result.Add(read(reader));
                }
            }
            // A query that matches no rows returns an empty list.
            return result;
        }

        private static SqliteConnection Open()
        {
            // Version=3 asks Mono.Data.Sqlite for the SQLite 3 format.
            var connection = new SqliteConnection("Data Source=" + DatabasePath + ";Version=3;");
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // The i-th argument binds to @p followed by i, so the SQL must name its placeholders
            // by argument position. For example, a call passing cabinetID, type, flag, offset and
            // count binds count to @p4. With no arguments, params gives an empty array and nothing
            // is bound.
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return command;
        }
    }
}
