/*
 * Database and config helpers that mirror Util but connect through the "ConnectionString_local"
 * setting. They use Util for value conversion and for writing settings. Each query helper either
 * opens and closes a connection of its own or works inside a transaction owned by the caller. The
 * transactional scalar call also writes its SQL to a log before running it.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Configuration;

    /// <summary>
    /// The class has only static members, so the public constructor never needs to be called.
    /// </summary>
    public sealed class Util_local
    {
        public Util_local()
        {

        }

        #region "Config App"

        public static string getConString()
        {
            // Selects the second database. Every helper below that builds a connection or adapter
            // reads this key instead of Util's "ConnectionString".
            return getApp("ConnectionString_local");
        }
        public static string getApp(String str)
        {
            // Unlike Util.getApp, the raw value is returned, so a missing key gives null rather
            // than "".
            return ConfigurationManager.AppSettings[str];
        }
        public static void setApp(string strKey, string strValue)
        {
            // Writes through Util, so both classes share the same .exe.config file and the
            // refreshed appSettings section.
            Util.setApp(strKey, strValue);
        }

        #endregion

        #region "Functions"

        public static string getHash()
        {
            return Util.GetString(Guid.NewGuid()).Replace("-", "");
        }

        #endregion

        #region "MySql"
        public static MySqlConnection GetMySqlCon()
        {
            return new MySqlConnection(getConString());
        }


        public static void exeQuery(string qstr)
        {
            // Each call opens and closes its own connection to the local database. A failure to
            // open throws before the try block.
            MySqlConnection conn = new MySqlConnection(getConString());

            MySqlCommand cmd = new MySqlCommand();

            cmd.CommandText = qstr;
            cmd.CommandType = CommandType.Text;
            cmd.Connection = conn;
            conn.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }


        public static DataSet getDS(String qstr)
        {
            DataSet ds = new DataSet();

            MySqlDataAdapter MyDA = new MySqlDataAdapter(qstr, getConString());
            MyDA.Fill(ds);
            return ds;
        }

        /// <summary>
        /// Returns the first result set. A query with no result set makes Tables[0] throw.
        /// </summary>
        public static DataTable getDT(String qstr)
        {
            DataSet ds = new DataSet();

            MySqlDataAdapter MyDA = new MySqlDataAdapter(qstr, getConString());

            MyDA.Fill(ds);
            if (ds != null)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the transaction's connection, and the caller decides whether to commit and when to
        /// close.
        /// </summary>
        public static void exeTnx(MySqlTransaction tnx, string qstr)
        {

            MySqlCommand cmd = new MySqlCommand();
            cmd.CommandText = qstr;

            cmd.Connection = tnx.Connection;
            cmd.Transaction = tnx;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// No rows or a NULL value give "". The connection is closed even if the query throws.
        /// </summary>
        public static string exeScalar(String qstr)
        {

            MySqlConnection conn = new MySqlConnection(getConString());

            MySqlCommand cmd = new MySqlCommand();

            cmd.CommandText = qstr;
            cmd.CommandType = CommandType.Text;
            cmd.Connection = conn;
            conn.Open();
            String Str = "";
            try
            {
                Str = Util.GetString(cmd.ExecuteScalar());
            }
            finally
            {
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return Str;
        }

        /// <summary>
        /// Logs the statement under the "sql" prefix before running it. No row or a NULL gives "".
        /// </summary>
        public static string exeScalarTnx(MySqlTransaction tnx, string qstr)
        {

            DataLog dLog = new DataLog();
            dLog.strPrefix = "sql";
            dLog.GeneralLog(qstr + ";");

            MySqlCommand cmd = new MySqlCommand();

            cmd.CommandText = qstr;

            cmd.Connection = tnx.Connection;
            cmd.Transaction = tnx;
            cmd.CommandType = CommandType.Text;

            return Util.GetString(cmd.ExecuteScalar());
        }

        #endregion

    }
