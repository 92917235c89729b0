// Stand-in for Microsoft.ApplicationBlocks.Data, which no package registry serves, over PostgreSQL
// in place of SQL Server. It holds only the two members the providers call: the stored procedure
// is the PostgreSQL function of the same name, and the values are bound to it by position.
using System;
using System.Data;
using System.Text;
using Npgsql;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        /// <summary>
        /// Runs the function and loads its rows into a DataTable, so the reader handed back holds
        /// no open connection.
        /// </summary>
        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            DataTable table = new DataTable();
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = CreateCommand(connection, spName, parameterValues))
            {
                connection.Open();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            }
            return table.CreateDataReader();
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = CreateCommand(connection, spName, parameterValues))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, string spName, object[] parameterValues)
        {
            NpgsqlCommand command = new NpgsqlCommand();
            command.Connection = connection;
            StringBuilder text = new StringBuilder("SELECT * FROM " + spName + "(");
            if (parameterValues != null)
            {
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    text.Append(i == 0 ? "@p" : ", @p").Append(i);
                    command.Parameters.AddWithValue("p" + i, parameterValues[i] ?? DBNull.Value);
                }
            }
            command.CommandText = text.Append(")").ToString();
            return command;
        }
    }
}
