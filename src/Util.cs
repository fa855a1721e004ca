/*
 * Static helpers for the service. They read and write appSettings, run MySQL statements against
 * the database named by the ConnectionString setting, convert loosely typed values, and translate
 * between hex text, bytes and characters. Most query helpers open their own connection for each
 * call and release it before returning. The overloads that take a transaction or a connection
 * leave opening, committing and closing to the caller. Scalar results come back through GetString,
 * and the Get* converters turn null, DBNull and blank values into a default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.Configuration;
using System.Data.Odbc;

    public static class Util
    {
        #region "ASCII Characters"
        /// <summary>
        /// ASCII control bytes, kept as byte constants so they can be compared directly against
        /// bytes read from a device stream.
        /// </summary>
        public const byte ENQ = 0x05;
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;

        public const byte EOT = 0x04;
        public const byte ETX = 0x03;
        public const byte ETB = 0x17;
        public const byte STX = 0x02;
        public const byte NEWLINE = 0x0a;

        /// <summary>
        /// Single-byte arrays, ready to hand to a write call that takes a buffer, so the byte does
        /// not have to be wrapped at each call site.
        /// </summary>
        public static byte[] ACK_BUFF = { ACK };
        public static byte[] ENQ_BUFF = { ENQ };
        public static byte[] NAK_BUFF = { NAK };
        public static byte[] EOT_BUFF = { EOT };
        #endregion



        /// <summary>
        /// Returns "1" when the count query finds at least one active row matching the trimmed,
        /// escaped user name and password with that RoleId, and "0" otherwise. The count string
        /// from exeScalar goes through GetInt, so an empty result also gives "0".
        /// </summary>
        public static string ValidateLogin(String Username, string Password)
        {
            int result = GetInt(exeScalar("SELECT count(*) FROM f_login WHERE username='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Username.Trim()) + "' AND PASSWORD='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Password.Trim()) + "' AND `RoleId`='177' AND active=1;"));

            if (result > 0)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }

        #region "Config App"

        public static string getConString()
        {
            // Reads the "ConnectionString" key. A missing key gives an empty string, because
            // getApp passes the value through GetString.
            return getApp("ConnectionString");
        }
        public static string getApp(String str)
        {
            // AppSettings returns null for a key that is absent, and GetString maps that, or a
            // blank value, to "".
            return GetString(ConfigurationManager.AppSettings[str]);
        }
        /// <summary>
        /// Writes the setting into the service's .exe.config and reloads appSettings, as the
        /// section that ConfigurationManager.AppSettings returns is read-only.
        /// </summary>
        public static void setApp(string strKey, string strValue)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(strKey);
            config.AppSettings.Settings.Add(strKey, strValue);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        #endregion

        #region "Functions"

        public static string getHash()
        {
            // Guid.ToString() gives 36 characters in 8-4-4-4-12 groups. Dropping the four hyphens
            // leaves a 32-character lowercase hex string that is new on each call.
            return GetString(Guid.NewGuid()).Replace("-", "");
        }

        #endregion

        #region "MySql"

        public static MySqlConnection GetMySqlCon()
        {
            // The connection is returned unopened, and the caller must open, close and dispose it.
            return new MySqlConnection(getConString());
        }


        /// <summary>
        /// Runs one statement on a connection of its own. Open is called before the try, so if
        /// connecting fails there is nothing to close, and the exception goes straight to the
        /// caller.
        /// </summary>
        public static void exeQuery(string qstr)
        {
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

        /// <summary>
        /// Commits only when at least one row changed; if nothing changed it rolls back and returns
        /// false. If the command throws, the connection is closed, which rolls the transaction back,
        /// and the exception reaches the caller.
        /// </summary>
        public static bool ExecuteDML(string strQuery)
        {
            MySqlConnection myConnection = GetMySqlCon();
            if (myConnection.State == ConnectionState.Closed)
            {
                myConnection.Open();
            }
            MySqlTransaction myTrans = myConnection.BeginTransaction();

            int rowAffected;
            try
            {
                rowAffected = MySqlHelper.ExecuteNonQuery(myTrans, CommandType.Text, strQuery);
            }
            catch
            {
                myConnection.Dispose();
                throw;
            }
            if (rowAffected > 0)
            {
                myTrans.Commit();
                myTrans.Dispose();
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
                return true;
            }

            myTrans.Rollback();
            myTrans.Dispose();

            if (myConnection.State == ConnectionState.Open)
            {
                myConnection.Close();
                myConnection.Dispose();
            }
            return false;
        }

        /// <summary>
        /// The adapter opens and closes its own connection from the connection string. Each result
        /// set the query returns becomes one table in the DataSet.
        /// </summary>
        public static DataSet getDS(String qstr)
        {
            DataSet ds = new DataSet();

            MySqlDataAdapter MyDA = new MySqlDataAdapter(qstr, getConString());
            MyDA.Fill(ds);
            return ds;
        }

        /// <summary>
        /// Returns only the first result set. A statement that returns no result set leaves the
        /// DataSet with no tables, and Tables[0] then throws.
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
        /// Runs on the transaction's own connection and enlists in it. The caller keeps ownership
        /// and must commit or roll back and close afterwards.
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
        /// Returns the first column of the first row as text. No rows or a NULL value give "",
        /// because ExecuteScalar's null or DBNull goes through GetString.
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
                Str = GetString(cmd.ExecuteScalar());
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
        /// Same result rules as exeScalar, but it runs inside the caller's transaction and leaves
        /// the connection open.
        /// </summary>
        public static string exeScalarTnx(MySqlTransaction tnx, string qstr)
        {


            MySqlCommand cmd = new MySqlCommand();

            cmd.CommandText = qstr;

            cmd.Connection = tnx.Connection;
            cmd.Transaction = tnx;
            cmd.CommandType = CommandType.Text;

            return GetString(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Uses the connection the caller passes in. Fill opens a closed connection and closes it
        /// again, but leaves an already open connection open.
        /// </summary>
        public static DataTable getDT(String qstr, MySqlConnection Conn)
        {
            DataSet ds = new DataSet();

            MySqlDataAdapter MyDA = new MySqlDataAdapter(qstr, Conn);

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
        /// The connection must already be open, and it stays open afterwards for the caller to
        /// reuse or close.
        /// </summary>
        public static void exeQuery(string qstr, MySqlConnection conn)
        {
            MySqlCommand cmd = new MySqlCommand();

            cmd.CommandText = qstr;
            cmd.CommandType = CommandType.Text;
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
        }

        #endregion

        #region "conversion Functions"

        /// <summary>
        /// Null, DBNull and whitespace-only values give 0. Any other value's text is parsed in the
        /// current culture, so text like "abc" or "1.5" throws FormatException, and a value past
        /// Int32's range throws OverflowException.
        /// </summary>
        public static int GetInt(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? 0 : int.Parse(obj.ToString());
        }

        public static long GetLong(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? 0 : long.Parse(obj.ToString());
        }

        public static Decimal GetDecimal(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? 0 : Decimal.Parse(obj.ToString());
        }

        public static float GetFloat(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? 0 : float.Parse(obj.ToString());
        }

        public static double GetDouble(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? 0 : double.Parse(obj.ToString());
        }

        /// <summary>
        /// Blank or null values give the earliest DateTime instead of throwing. Other text is
        /// parsed with the current culture's date rules.
        /// </summary>
        public static DateTime GetDateTime(Object obj)
        {
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? GetMinDateTime() : DateTime.Parse(obj.ToString());
        }

        public static DateTime GetMinDateTime()
        {
            // Parsing with the invariant culture yields midnight on the first day of year one,
            // which equals DateTime.MinValue.
            return DateTime.Parse("01/jan/0001", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetString(Object obj)
        {
            // A value that is only whitespace becomes "". Any other value is returned as
            // ToString() gives it, so leading and trailing spaces are kept.
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? "" : obj.ToString();
        }

        public static Boolean GetBoolean(Object obj)
        {
            // Boolean.Parse accepts only "True" or "False", in any case, so "1" or "yes" throws
            // FormatException.
            return (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == string.Empty) ? false : Boolean.Parse(obj.ToString());
        }

        #endregion




        #region "Machine Functions"

        public static bool isNumeric(String val)
        {
            Double Num;
            // NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
            // whitespace, but not thousands separators. The decimal separator comes from the
            // current culture, so "1.5" may fail where a comma is expected.
            return Double.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out Num);
        }

        public static String HexString2Ascii(String hexString)
        {
            hexString = hexString.Replace(" ", "");

            var strBuilder = new StringBuilder();


            // Digits are consumed two at a time, and the bound i <= Length - 2 ignores a trailing
            // odd digit. For example, "41 42" becomes "4142" and decodes to "AB", and "414" also
            // gives "A".
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {

                strBuilder.Append((char)int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
            }

            return strBuilder.ToString();
        }

        public static String ConvertToHex(string asciiString)
        {
            String hex = "";
            foreach (char c in asciiString)
            {
                // Each character code is written as at least two lowercase hex digits and
                // uppercased at the end. For example, "AB" gives "4142", and a character above
                // 0xFF takes more than two digits.
                hex += String.Format("{0:x2}", (int)c);
            }
            return hex.ToUpper();
        }

        public static byte[] HexStringToByteArray(String s)
        {
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            // An odd number of digits makes the last Substring run past the end and throw
            // ArgumentOutOfRangeException.
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        public static String ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }

        public static string getLabNo_To_Machine(String LabNo)
        {
            // Removes the four characters at positions 2 to 5, then the character now at position
            // 4, which was at position 8 before. For example, "ABCDEFGHIJ" becomes "ABGHIJ" and
            // then "ABGHJ". Input shorter than nine characters throws.
            string Str = LabNo.Remove(2, 4);
            Str = Str.Remove(4, 1);
            return Str;
        }

        public static string getMachine_To_LabNo(String MachineCode)
        {
            return MachineCode;
        }

        #endregion
    }
