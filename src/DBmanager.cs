/*
 * Static helpers read app settings and build MySQL connections from the "ConnectionString_local"
 * setting, while the instance methods run raw query text and return a DataTable, a single value as
 * a string, or a success flag. Every query method opens its own connection, runs one command and
 * closes it before returning, so calls share no connection state. ExecuteDML wraps its statement
 * in a transaction and commits only when at least one row was affected.
 */
using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;
using System.Text;
/// <summary>
/// Summary description for DBmanager
/// </summary>
public class DBmanager
{
    /// <summary>
    /// AppSettings yields null for a missing key, so an absent "ConnectionString_local" entry
    /// reaches the MySqlConnection constructor as null.
    /// </summary>
    public static string getConString()
    {
        return getApp("ConnectionString_local");
    }
    public static string getApp(string str)
    {
        return ConfigurationManager.AppSettings[str];
    }
    public static void setApp(string strKey, string strValue)
    {
        Util.setApp(strKey, strValue);
    }
    /// <summary>
    /// A fresh GUID per call, with hyphens removed from its string form, so repeated calls give
    /// different values.
    /// </summary>
    public static string getHash()
    {
        return Util.GetString(Guid.NewGuid()).Replace("-", "");
    }
    /// <summary>
    /// Returned unopened; the caller must open, close and dispose it.
    /// </summary>
    public static MySqlConnection GetMySqlCon()
    {
        return new MySqlConnection(getConString());
    }
    public static string exeScalar(string qstr)
    {
        MySqlConnection sqlcon = new MySqlConnection(DBmanager.getConString());
        MySqlCommand sqlcmd = new MySqlCommand();
        sqlcmd.CommandText = qstr;
        sqlcmd.CommandType = CommandType.Text;

        // Open happens outside the try, so only failures of the query itself reach the finally
        // block.
        sqlcmd.Connection = sqlcon;
        sqlcon.Open();
        string s = "";
        try
        {
            s = Util.GetString(sqlcmd.ExecuteScalar());
        }
        finally
        {
            // Close and Dispose run only while the connection is still open, whether the scalar
            // call succeeded or threw.
            if (sqlcon.State == ConnectionState.Open)
            {
                sqlcon.Close();
                sqlcon.Dispose();
            }
        }

        return s;
    }

    /// <summary>
    /// Only the first result set is kept; extra SELECTs in strQuery run, but their tables are
    /// dropped.
    /// </summary>
    public DataTable GetDataTable(string strQuery)
    {
        MySqlConnection sqlConnection = Util.GetMySqlCon();
        if (sqlConnection.State == System.Data.ConnectionState.Closed)
            sqlConnection.Open();
        DataTable dataTable = MySqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, strQuery).Tables[0];

        if (sqlConnection.State == System.Data.ConnectionState.Open)
            sqlConnection.Close();
        if (sqlConnection != null)
        {
            sqlConnection.Dispose();
            sqlConnection = null;
        }

        return dataTable;
    }

    public string ExecuteScalar(string strQuery)
    {
        MySqlConnection sqlConnection = Util.GetMySqlCon();
        if (sqlConnection.State == System.Data.ConnectionState.Closed)
            sqlConnection.Open();
        string obj = Util.GetString(MySqlHelper.ExecuteScalar(sqlConnection, CommandType.Text, strQuery));

        if (sqlConnection.State == System.Data.ConnectionState.Open)
            sqlConnection.Close();
        if (sqlConnection != null)
        {
            sqlConnection.Dispose();
            sqlConnection = null;
        }

        return obj;
    }

    /// <summary>
    /// Returns true only when the statement reports more than zero affected rows; e.g. an UPDATE
    /// whose WHERE matches no row returns 0, is rolled back and yields false.
    /// </summary>
    public bool ExecuteDML(string strQuery)
    {
        MySqlConnection sqlConnection = Util.GetMySqlCon();
        if (sqlConnection.State == System.Data.ConnectionState.Closed)
        {
            sqlConnection.Open();
        }
        MySqlTransaction myTrans = sqlConnection.BeginTransaction();

        int Result;
        try
        {
            Result = MySqlHelper.ExecuteNonQuery(myTrans, CommandType.Text, strQuery);
        }
        catch
        {
            sqlConnection.Dispose();
            throw;
        }
        if (Result > 0)
        {
            myTrans.Commit();
            myTrans.Dispose();
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return true;
        }
        else
        {
            myTrans.Rollback();
            myTrans.Dispose();
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return false;
        }
    }
}
