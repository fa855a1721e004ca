/*
 * Writes and reads line-based text files under the application base directory, naming each by the
 * current date as yyyyMMdd plus strPrefix, so one prefix maps to one file per day. GeneralLog
 * appends free text to the DataLog folder only when the "CreateLog" setting is "1".
 * Write_ResultLog rewrites today's Result file with one "Column:value,Column:value" line per row,
 * and Read_ResultLog and ReadParam parse that same format back into a caller-supplied DataTable.
 * Sync_Log appends single rows to a separate "_Synced" file. Errors are swallowed, except in
 * Write_ResultLog, which passes the message to GeneralLog under the prefix "Exception".
 */
using System;
using System.Data;
using System.IO;

/// <summary>
/// Summary description for DataLog
/// </summary>
public class DataLog
{
    /// <summary>
    /// Part of every file name; with the empty default a log goes to "yyyyMMdd_.txt".
    /// </summary>
    private string _strPrefix = "";
    public string strPrefix
    {
        get { return _strPrefix; }
        set { _strPrefix = value; }
    }
    public void GeneralLog(string exp)
    {
        try
        {
            // Any other value, including a missing setting, makes the call a no-op.
            if (Util.getApp("CreateLog") == "1")
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/DataLog"))
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/DataLog");

                string currentFile = AppDomain.CurrentDomain.BaseDirectory + "/DataLog/" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + _strPrefix + ".txt";
                // Both branches write exactly one line; the else branch creates the file first so
                // the first line of a day starts a new file.
                if (File.Exists(currentFile))
                {
                    StreamWriter wr1 = File.AppendText(currentFile);
                    wr1.WriteLine(exp);
                    wr1.Close();
                    wr1.Dispose();
                }
                else
                {
                    FileStream fs = File.Create(currentFile);
                    StreamWriter wr1 = new StreamWriter(fs);
                    wr1.WriteLine(exp);
                    wr1.Close();
                    wr1.Dispose();
                    fs.Close();
                }
            }
        }
        catch
        { }
    }
    /// <summary>
    /// The existing file for today is deleted first, so the file afterwards holds only this table;
    /// an empty table therefore leaves no file at all.
    /// </summary>
    public void Write_ResultLog(DataTable dt)
    {
        string currentFile;
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result"))
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result");
            currentFile = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + _strPrefix + ".txt";
            if (File.Exists(currentFile))
                File.Delete(currentFile);
            if (dt.Rows.Count == 0)
            {
                return;
            }
            else
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string Line = "";
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // The first column gets no leading comma; e.g. columns Id and Name with
                        // values 1 and A give the line "Id:1,Name:A".
                        if (Line == "")
                            Line = dc.ColumnName + ":" + dr[dc].ToString();
                        else
                            Line = Line + "," + dc.ColumnName + ":" + dr[dc].ToString();
                    }
                    if (File.Exists(currentFile))
                    {
                        StreamWriter wr1 = File.AppendText(currentFile);
                        wr1.WriteLine(Line);
                        wr1.Close();
                        wr1.Dispose();
                    }
                    else
                    {
                        FileStream fs = File.Create(currentFile);
                        StreamWriter wr1 = new StreamWriter(fs);
                        wr1.WriteLine(Line);
                        wr1.Close();
                        wr1.Dispose();
                        fs.Close();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DataLog dlLog = new DataLog();
            dlLog.strPrefix = "Exception";
            dlLog.GeneralLog(ex.Message);
        }
    }
    /// <summary>
    /// dt must already have columns named as in the file, because each field is assigned by its
    /// column name; rows are appended to the existing contents of dt, and the same table is
    /// returned.
    /// </summary>
    public DataTable Read_ResultLog(DataTable dt)
    {
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result"))
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result");
            string currentFile = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + _strPrefix + ".txt";
            if (File.Exists(currentFile))
            {
                string[] lines = System.IO.File.ReadAllLines(currentFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim() != "")
                    {
                        string[] ser = lines[i].Split(',');
                        DataRow dr = dt.NewRow();
                        for (int j = 0; j < ser.Length; j++)
                        {
                            // Only the text before the first ':' and the text between the first
                            // and second ':' are used, so "Id:1" sets column Id to "1", while a
                            // value containing ':' is cut at that character.
                            dr[ser[j].Split(':')[0]] = ser[j].Split(':')[1];
                        }
                        dt.Rows.Add(dr);
                        // Accepting after each add marks every loaded row Unchanged, so a failure
                        // on a later line keeps the rows already added, and dt is still returned
                        // by the swallowed catch.
                        dt.AcceptChanges();
                    }
                }
            }
        }
        catch
        { }
        return dt;
    }
    /// <summary>
    /// Appends and never deletes, so the day's "yyyyMMdd_Synced&lt;prefix&gt;.txt" file grows with
    /// each call; there is no underscore between "Synced" and the prefix.
    /// </summary>
    public void Sync_Log(DataRow dr)
    {
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result"))
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result");
            string currentFile = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + System.DateTime.Now.ToString("yyyyMMdd") + "_Synced" + _strPrefix + ".txt";

            string Line = "";
            foreach (DataColumn dc in dr.Table.Columns)
            {
                if (Line == "")
                    Line = dc.ColumnName + ":" + dr[dc].ToString();
                else
                    Line = Line + "," + dc.ColumnName + ":" + dr[dc].ToString();
            }
            if (File.Exists(currentFile))
            {
                StreamWriter wr1 = File.AppendText(currentFile);
                wr1.WriteLine(Line);
                wr1.Close();
                wr1.Dispose();
            }
            else
            {
                FileStream fs = File.Create(currentFile);
                StreamWriter wr1 = new StreamWriter(fs);
                wr1.WriteLine(Line);
                wr1.Close();
                wr1.Dispose();
                fs.Close();
            }
        }
        catch
        { }
    }
    /// <summary>
    /// Reads a file whose path is the "MachineParam" setting appended directly to the base
    /// directory, so the setting needs its own leading separator; the file name has no date part,
    /// and parsing matches Read_ResultLog.
    /// </summary>
    public DataTable ReadParam(DataTable dt)
    {
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result"))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result");
            }
            string currentFile = AppDomain.CurrentDomain.BaseDirectory + Util.getApp("MachineParam");
            if (File.Exists(currentFile))
            {
                string[] lines = System.IO.File.ReadAllLines(currentFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim() != "")
                    {
                        string[] ser = lines[i].Split(',');
                        DataRow dr = dt.NewRow();
                        for (int j = 0; j < ser.Length; j++)
                        {
                            dr[ser[j].Split(':')[0]] = ser[j].Split(':')[1];
                        }
                        dt.Rows.Add(dr);
                        dt.AcceptChanges();
                    }
                }
            }
        }
        catch
        { }
        return dt;
    }
}
