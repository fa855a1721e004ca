/*
 * Exercises DataLog's file logs directly: a general log gated by the CreateLog setting, a result
 * log written and read back as a table, a synced log that appends, and the machine parameter file.
 * Files are named by today's date and strPrefix under DataLog or Result in the base directory.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

public class DataLogTests
{
    static string today = DateTime.Now.ToString("yyyyMMdd");
    static string baseDir = AppDomain.CurrentDomain.BaseDirectory;

    static DataTable newTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("LabNo");
        dt.Columns.Add("Reading");
        return dt;
    }

    [Fact]
    public void GeneralLogWritesOnlyWithCreateLog1()
    {
        // Removing the day's file first lets two writes be checked as exactly two lines, showing
        // GeneralLog appends.
        File.Delete(baseDir + "/DataLog/" + today + "_gl.txt");
        new DataLog { strPrefix = "gl" }.GeneralLog("first");
        new DataLog { strPrefix = "gl" }.GeneralLog("second");
        Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(baseDir + "/DataLog/" + today + "_gl.txt"));

        string config = Path.GetTempFileName();
        // A domain whose config holds only CreateLog=0 must write nothing under the nolog prefix.
        File.WriteAllText(config, "<configuration><appSettings><add key=\"CreateLog\" value=\"0\" /></appSettings></configuration>");
        AppDomain noLog = AppDomain.CreateDomain("noLog", null, new AppDomainSetup { ApplicationBase = baseDir, ConfigurationFile = config });
        noLog.DoCallBack(() => new DataLog { strPrefix = "nolog" }.GeneralLog("x"));
        AppDomain.Unload(noLog);
        Assert.False(File.Exists(baseDir + "/DataLog/" + today + "_nolog.txt"));
    }

    [Fact]
    public void ResultLogIsReadBackAndSyncLogAppends()
    {
        DataTable dt = newTable();
        dt.Rows.Add("L1", "4.2");
        // An empty Reading must survive the round trip as its own row.
        dt.Rows.Add("L2", "");
        DataLog log = new DataLog { strPrefix = "res" };
        log.Write_ResultLog(dt);
        DataTable back = log.Read_ResultLog(newTable());
        Assert.Equal(2, back.Rows.Count);
        Assert.Equal("4.2", back.Rows[0]["Reading"]);
        Assert.Equal("L2", back.Rows[1]["LabNo"]);

        // Writing an empty table replaces the earlier result log rather than adding to it, so
        // reading back gives no rows.
        log.Write_ResultLog(newTable());
        Assert.Empty(log.Read_ResultLog(newTable()).Rows);

        string synced = baseDir + "/Result/" + today + "_Syncedres.txt";
        File.Delete(synced);
        log.Sync_Log(dt.Rows[0]);
        log.Sync_Log(dt.Rows[1]);
        // Each row becomes one line of Column:value pairs joined by commas in column order, and
        // each call appends.
        Assert.Equal(new[] { "LabNo:L1,Reading:4.2", "LabNo:L2,Reading:" }, File.ReadAllLines(synced));
    }

    [Fact]
    public void ReadParamReadsTheMachineParamFile()
    {
        string file = baseDir + Util.getApp("MachineParam");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // The blank middle line must be skipped, leaving two rows.
        File.WriteAllLines(file, new[] { "LabNo:HB,Reading:1", "", "LabNo:WBC,Reading:2" });
        DataTable dt = new DataLog().ReadParam(newTable());
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal("WBC", dt.Rows[1]["LabNo"]);
    }
}
