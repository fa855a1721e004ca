using System.Data;
using MySql.Data.MySqlClient;

/// <summary>
/// The CommandType forms of the helper calls that Util and DBmanager make; each runs the text on
/// the connection or transaction it is given and leaves closing it to the caller.
/// </summary>
public static class MySqlHelper
{
    public static int ExecuteNonQuery(MySqlTransaction tnx, CommandType cmdType, string cmdText)
    {
        MySqlCommand cmd = new MySqlCommand(cmdText, tnx.Connection, tnx);
        cmd.CommandType = cmdType;
        return cmd.ExecuteNonQuery();
    }

    public static DataSet ExecuteDataset(MySqlConnection conn, CommandType cmdType, string cmdText)
    {
        MySqlCommand cmd = new MySqlCommand(cmdText, conn);
        cmd.CommandType = cmdType;
        DataSet ds = new DataSet();
        MySqlDataAdapter MyDA = new MySqlDataAdapter(cmd);
        MyDA.Fill(ds);
        return ds;
    }

    public static object ExecuteScalar(MySqlConnection conn, CommandType cmdType, string cmdText)
    {
        MySqlCommand cmd = new MySqlCommand(cmdText, conn);
        cmd.CommandType = cmdType;
        return cmd.ExecuteScalar();
    }
}
