// Part of the stand-in for the portal host (see README.md, "Stand-ins"): the host's own storage,
// the PostgreSQL tables of Host.sql, reached with the connection string the data provider uses.
using System.Configuration;
using System.Data;
using Npgsql;

namespace DotNetNuke.Data
{
    public static class HostData
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.AppSettings["SiteSqlServer"]; }
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i] ?? System.DBNull.Value);
            return command;
        }

        /// <summary>Runs sql with its values as the parameters @p0, @p1, ... and returns the rows.</summary>
        public static DataTable Table(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                var table = new DataTable();
                using (var reader = Command(connection, sql, values).ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                return Command(connection, sql, values).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                return Command(connection, sql, values).ExecuteScalar();
            }
        }
    }
}
