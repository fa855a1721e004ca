/*
 * Each test seeds rows under a fresh lab number, starts Win_MacData's jobs through load(), and
 * polls until a sync flag flips. Pending central tests come down with LIS 6; recent local readings
 * and observations go up to central; old log files are removed.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// The jobs of Win_MacData, each started through load() as the service's OnStart does.
/// </summary>
public class SyncTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each load() starts fresh jobs that Dispose stops
    /// afterwards.
    /// </summary>
    Win_MacData macData = new Win_MacData();

    public void Dispose()
    {
        macData.stop_App();
    }

    [Fact]
    public void PendingCentralTestGoesDownWithLis6()
    {
        string labNo = TestDb.NewLabNo();
        // A quote and a backslash in the name check that the value is carried down unchanged.
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,PName,dtEntry) VALUES (@p0,'101',@p1,NOW())", labNo, "O'Brien \\ Jr");
        // rows the job must leave: a reading already, another status, entered before yesterday
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,Reading,dtEntry) VALUES (@p0,'102','5',NOW())", labNo);
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,STATUS,dtEntry) VALUES (@p0,'103','Done',NOW())", labNo);
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,dtEntry) VALUES (@p0,'104',DATE_ADD(CURRENT_DATE(),INTERVAL -2 DAY))", labNo);

        macData.load();

        // isSync turning 1 on the central row signals the row has been taken down.
        Assert.True(TestDb.WaitFor(() => Convert.ToInt32(TestDb.Central("SELECT isSync FROM mac_data WHERE LabNo=@p0 AND LabObservation_ID='101'", labNo)) == 1, 30));
        Assert.Equal("6", TestDb.Local("SELECT LIS FROM mac_data WHERE LabNo=@p0 AND LabObservation_ID='101'", labNo));
        // dtEntry must be copied as it stands, not replaced by the time of the copy.
        Assert.Equal(TestDb.Central("SELECT dtEntry FROM mac_data WHERE LabNo=@p0 AND LabObservation_ID='101'", labNo), TestDb.Local("SELECT dtEntry FROM mac_data WHERE LabNo=@p0", labNo));
        Assert.Equal("O'Brien \\ Jr", TestDb.Local("SELECT PName FROM mac_data WHERE LabNo=@p0", labNo));
        // Only the 101 row reaches local, and none of the three excluded rows is flagged synced
        // centrally.
        Assert.Equal(1L, TestDb.Local("SELECT COUNT(*) FROM mac_data WHERE LabNo=@p0", labNo));
        Assert.Equal(0L, TestDb.Central("SELECT COUNT(*) FROM mac_data WHERE LabNo=@p0 AND isSync=1 AND LabObservation_ID<>'101'", labNo));
    }

    [Fact]
    public void LocalReadingGoesUpOntoTheCentralRow()
    {
        string labNo = TestDb.NewLabNo();
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,STATUS,isSync,dtEntry) VALUES (@p0,'201','Done',1,NOW())", labNo);
        // The reading 12.5' ends with a quote, doubled in the SQL literal, to check it goes up
        // intact.
        TestDb.Local("INSERT INTO mac_data(LIS,LabNo,LabObservation_ID,Reading,MachineName,machineid,MacDate) VALUES ('6',@p0,'201','12.5''','Cobas','M7',NOW())", labNo);
        // read over six hours ago: not sent
        TestDb.Local("INSERT INTO mac_data(LIS,LabNo,LabObservation_ID,Reading,MacDate) VALUES ('6',@p0,'202','9',DATE_ADD(NOW(),INTERVAL -7 HOUR))", labNo);

        macData.load();

        // IsSyncNew=1 on the local row marks it as sent.
        Assert.True(TestDb.WaitFor(() => Convert.ToInt32(TestDb.Local("SELECT IsSyncNew FROM mac_data WHERE LabNo=@p0 AND LabObservation_ID='201'", labNo)) == 1, 30));
        Assert.Equal("12.5'", TestDb.Central("SELECT Reading FROM mac_data WHERE LabNo=@p0", labNo));
        // Machine name and id travel with the reading onto the existing central row.
        Assert.Equal("Cobas|M7", TestDb.Central("SELECT CONCAT(MachineName,'|',machineid) FROM mac_data WHERE LabNo=@p0", labNo));
        // The 202 row, read seven hours ago, must stay unsent.
        Assert.Equal(0, Convert.ToInt32(TestDb.Local("SELECT IsSyncNew FROM mac_data WHERE LabNo=@p0 AND LabObservation_ID='202'", labNo)));
    }

    [Fact]
    public void LocalObservationGoesUp()
    {
        string labNo = TestDb.NewLabNo();
        TestDb.Local("INSERT INTO mac_observation_bd(LabNo,Machine_Id,Reading,ParamName,dtEntry) VALUES (@p0,'M7','3.2','HB',NOW())", labNo);
        // A seven-hour-old observation must stay behind; the single central row below shows it
        // did.
        TestDb.Local("INSERT INTO mac_observation_bd(LabNo,Reading,dtEntry) VALUES (@p0,'old',DATE_ADD(NOW(),INTERVAL -7 HOUR))", labNo);

        macData.load();

        Assert.True(TestDb.WaitFor(() => Convert.ToInt32(TestDb.Local("SELECT IsSync FROM mac_observation_bd WHERE LabNo=@p0 AND Reading='3.2'", labNo)) == 1, 30));
        Assert.Equal("M7|3.2|HB", TestDb.Central("SELECT CONCAT(Machine_Id,'|',Reading,'|',ParamName) FROM mac_observation_bd WHERE LabNo=@p0", labNo));
        Assert.Equal(1L, TestDb.Central("SELECT COUNT(*) FROM mac_observation_bd WHERE LabNo=@p0", labNo));
    }

    [Fact]
    public void LogsOverSevenDaysOldAreDeleted()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory + "/DataLog/";
        Directory.CreateDirectory(dir);
        File.WriteAllText(dir + "old.txt", "x");
        // Both creation and write times go eight days back, so the file counts as old whichever
        // time the cleanup reads.
        File.SetCreationTimeUtc(dir + "old.txt", DateTime.UtcNow.AddDays(-8));
        File.SetLastWriteTimeUtc(dir + "old.txt", DateTime.UtcNow.AddDays(-8));
        File.WriteAllText(dir + "new.txt", "x");

        macData.load();

        Assert.True(TestDb.WaitFor(() => !File.Exists(dir + "old.txt"), 30));
        // A fresh file in the same folder must survive.
        Assert.True(File.Exists(dir + "new.txt"));
    }
}
