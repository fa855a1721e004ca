/*
 * Checks the MySqlBackup job end to end against both databases. Each test seeds central mac_data
 * rows dated today, yesterday and three days back, starts the job with load(), then polls the
 * local database and the day's log file until the restore shows up. A run is started either by a
 * backup.txt file dropped in the base directory or by the BackupApplication row of global_appsetup
 * being due. Only rows from yesterday on are expected to arrive, marked LIS 6, and the due date is
 * expected to move about a day on.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// MySqlBackup started through load() as the service's OnStart does: central live data from
/// yesterday on is dumped by the createzip.aspx stand-in and restored into local mac_data.
/// </summary>
public class BackupTests
{
    static string baseDir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// The job's log is expected under DataLog in the base directory, named by today's date plus
    /// "_.txt".
    /// </summary>
    static string logFile = baseDir + "/DataLog/" + DateTime.Now.ToString("yyyyMMdd") + "_.txt";

    /// <summary>
    /// Seeds three central rows with fresh lab numbers, already flagged isSync=1, and returns them
    /// as today, yesterday, three days back; assertRestored relies on that order.
    /// </summary>
    static string[] insertCentralRows()
    {
        string today = TestDb.NewLabNo(), yesterday = TestDb.NewLabNo(), older = TestDb.NewLabNo();
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,Reading,isSync,dtEntry) VALUES (@p0,'301','4.4',1,NOW())", today);
        // Yesterday's row sits at midnight, the earliest moment a window from yesterday on still
        // includes.
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,isSync,dtEntry) VALUES (@p0,'302',1,DATE_ADD(CURRENT_DATE(),INTERVAL -1 DAY))", yesterday);
        // Three days back is outside that window, so this row must never reach the local database.
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,isSync,dtEntry) VALUES (@p0,'303',1,DATE_ADD(CURRENT_DATE(),INTERVAL -3 DAY))", older);
        return new string[] { today, yesterday, older };
    }

    /// <summary>
    /// Polls up to the given seconds for both recent rows to appear locally with LIS '6', then
    /// checks the copied Reading, that the old row is absent, and that the log shows a completed
    /// run with no error.
    /// </summary>
    static void assertRestored(string[] labNos, int seconds)
    {
        Assert.True(TestDb.WaitFor(() => Convert.ToInt64(TestDb.Local("SELECT COUNT(*) FROM mac_data WHERE LabNo IN (@p0,@p1) AND LIS='6'", labNos[0], labNos[1])) == 2, seconds));
        Assert.Equal("4.4", TestDb.Local("SELECT Reading FROM mac_data WHERE LabNo=@p0", labNos[0]));
        // MySQL returns COUNT(*) as a long, hence 0L.
        Assert.Equal(0L, TestDb.Local("SELECT COUNT(*) FROM mac_data WHERE LabNo=@p0", labNos[2]));
        // Restored rows can appear before the job logs its end, so the log text gets its own wait.
        Assert.True(TestDb.WaitFor(() => File.ReadAllText(logFile).Contains("Auto backup completed"), 10));
        Assert.DoesNotContain("Error", File.ReadAllText(logFile));
    }

    [Fact]
    public void TxtDroppedInTheServiceFolderRestoresCentralRows()
    {
        // Deleting the log first means the later Contains checks see only this run's lines.
        File.Delete(logFile);
        // Pushing the scheduled run a day ahead leaves the dropped file as the only thing that can
        // start this backup.
        TestDb.Central("UPDATE global_appsetup SET Updatedate=DATE_ADD(NOW(),INTERVAL 1 DAY) WHERE OptionType='BackupApplication'");
        string[] labNos = insertCentralRows();

        // load() must return with the job still watching, since the trigger file is written only
        // afterwards.
        new MySqlBackup().load();
        // An empty backup.txt is the trigger; the job is expected to delete it once taken.
        File.WriteAllText(baseDir + "/backup.txt", "");

        assertRestored(labNos, 60);
        Assert.False(File.Exists(baseDir + "/backup.txt"));
    }

    [Fact]
    public void BackupDueInGlobalAppsetupRunsAndIsRescheduled()
    {
        File.Delete(logFile);
        string[] labNos = insertCentralRows();
        // due since midnight: on a 12-hour clock, or with the month in place of the minutes, any
        // hour but 0 and 12 would compare as not due yet
        TestDb.Central("UPDATE global_appsetup SET Updatedate=CURRENT_DATE() WHERE OptionType='BackupApplication'");

        // No trigger file here: the due Updatedate alone must start the run, hence the longer
        // 150-second wait.
        new MySqlBackup().load();

        assertRestored(labNos, 150);
        // At least 23 hours past now means the next run counts from this run: at 15:00, the old
        // midnight date plus a day is only 9 hours ahead and would fail.
        Assert.Equal(1L, TestDb.Central("SELECT COUNT(*) FROM global_appsetup WHERE OptionType='BackupApplication' AND Updatedate>DATE_ADD(NOW(),INTERVAL 23 HOUR)"));
    }

    [Fact]
    public void BackupDueRunsWithLogsOffAndNoDataLogFolder()
    {
        // Same due start, but with CreateLog 0 and no DataLog folder; the rows must still arrive
        // and the date still move.
        string[] labNos = insertCentralRows();
        TestDb.Central("UPDATE global_appsetup SET Updatedate=CURRENT_DATE() WHERE OptionType='BackupApplication'");
        if (Directory.Exists(baseDir + "/DataLog"))
            Directory.Delete(baseDir + "/DataLog", true);
        string config = Path.GetTempFileName();
        // The Replace only matches the exact text "CreateLog" value="1", so a config written with
        // other spacing would keep logging on.
        File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"CreateLog\" value=\"1\"", "\"CreateLog\" value=\"0\""));
        // A second AppDomain is what lets the job read a different config file from the one this
        // domain uses.
        AppDomain noLog = AppDomain.CreateDomain("noLog", null, new AppDomainSetup { ApplicationBase = baseDir, ConfigurationFile = config });
        noLog.DoCallBack(() => new MySqlBackup().load());

        Assert.True(TestDb.WaitFor(() => Convert.ToInt64(TestDb.Local("SELECT COUNT(*) FROM mac_data WHERE LabNo IN (@p0,@p1)", labNos[0], labNos[1])) == 2, 150));
        Assert.Equal(1L, TestDb.Central("SELECT COUNT(*) FROM global_appsetup WHERE OptionType='BackupApplication' AND Updatedate>DATE_ADD(NOW(),INTERVAL 23 HOUR)"));
        AppDomain.Unload(noLog);
    }

    [Fact]
    public void TableThatFailsToDownloadIsNotRestoredFromAnOldFile()
    {
        // The table is listed centrally but cannot be dumped, while an older .sql file of the same
        // name already in the temp folder holds a row that must not be restored.
        string labNo = TestDb.NewLabNo(), stale = Util.getApp("txtTempPath") + "no_such_table.sql";
        Directory.CreateDirectory(Util.getApp("txtTempPath"));
        File.WriteAllText(stale, "INSERT INTO mac_data(LabNo) VALUES ('" + labNo + "');");
        // Listing the table in table_master is expected to make the job request it, fail, and log
        // "Download failed".
        TestDb.Central("INSERT INTO table_master VALUES ('no_such_table', 1)");
        File.Delete(logFile);
        try
        {
            new MySqlBackup().load();
            File.WriteAllText(baseDir + "/backup.txt", "");

            // File.Exists guards the read because the log was just deleted and may not exist yet.
            Assert.True(TestDb.WaitFor(() => File.Exists(logFile) && File.ReadAllText(logFile).Contains("Auto backup completed"), 60));
            Assert.Contains("Download failed no_such_table", File.ReadAllText(logFile));
            // The stale row staying absent shows a failed download does not fall back to the file
            // already on disk.
            Assert.Equal(0L, TestDb.Local("SELECT COUNT(*) FROM mac_data WHERE LabNo=@p0", labNo));
        }
        finally
        {
            // Runs whether or not the asserts pass, so later runs meet neither the extra table nor
            // the stale file.
            TestDb.Central("DELETE FROM table_master WHERE TABLE_NAME='no_such_table'");
            File.Delete(stale);
        }
    }
}
