// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper, which cannot be had here. The database
// server it was written for is replaced by PostgreSQL: each stored procedure is a PostgreSQL
// function of the same name, called with the values in the order given, through Npgsql.
using System.Data;
using Npgsql;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, string spName, object[] parameterValues)
        {
            var names = new string[parameterValues.Length];
            var command = new NpgsqlCommand("", connection);
            for (int i = 0; i < parameterValues.Length; i++)
            {
                names[i] = "@p" + i;
                command.Parameters.AddWithValue("p" + i, parameterValues[i] ?? System.DBNull.Value);
            }
            command.CommandText = "SELECT * FROM " + spName + "(" + string.Join(", ", names) + ")";
            return command;
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = CreateCommand(connection, spName, parameterValues))
                    return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = CreateCommand(connection, spName, parameterValues))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>The connection closes when the reader is closed.</summary>
        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            var connection = new NpgsqlConnection(connectionString);
            try
            {
                connection.Open();
                return CreateCommand(connection, spName, parameterValues).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
