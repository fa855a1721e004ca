/*
 * Helpers the tests use to seed and read the two databases and to wait on background jobs. Each
 * call opens its own connection, binds values by position as @p0, @p1 and so on, and returns the
 * first column of the first row. The assembly attribute turns off parallel runs, since tests share
 * both databases, the log folder and the config.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests' own SQL, values as parameters, on the central (Util) or the local (Util_local) database.
/// </summary>
static class TestDb
{
    public static object Central(string sql, params object[] values)
    {
        return Run(Util.getConString(), sql, values);
    }

    public static object Local(string sql, params object[] values)
    {
        return Run(Util_local.getConString(), sql, values);
    }

    static object Run(string conString, string sql, object[] values)
    {
        using (MySqlConnection conn = new MySqlConnection(conString))
        {
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            // Statements with no result set, such as INSERT, give null.
            return cmd.ExecuteScalar();
        }
    }

    public static bool WaitFor(Func<bool> done, int seconds)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!done())
        {
            // Checked only after a failed poll, so done() runs at least once even with zero
            // seconds, and the wait can overrun by one 250 ms sleep plus a poll.
            if (sw.Elapsed.TotalSeconds > seconds)
                return false;
            Thread.Sleep(250);
        }
        return true;
    }

    public static string NewLabNo()
    {
        // T plus twelve hex digits of a new GUID, so rows left by earlier runs don't match.
        return "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }
}
