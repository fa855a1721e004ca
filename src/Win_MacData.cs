/*
 * Copies lab-reading rows between two MySQL databases: the one reached through Util and the one
 * reached through Util_local. Three BackgroundWorkers each run once at load and are restarted by
 * their timer on every tick while idle. Each pass reads pending rows from one side and writes each
 * row to the other side. It then marks the source row as synced, so it is not picked up again.
 * Worker 1 moves mac_data from Util's database to the local one. Worker 2 sends readings back and
 * then prunes old log files. Worker 3 copies local mac_observation_bd rows to Util's database.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.IO;
using MySql.Data.MySqlClient;
using System.Data;
using System.ComponentModel;
using System.Timers;

public class Win_MacData
{
    #region "Declarations"

    BackgroundWorker bwWork = new BackgroundWorker();
    BackgroundWorker bwWork_2 = new BackgroundWorker();
    BackgroundWorker bwWork_3 = new BackgroundWorker();
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handlers run off the
    /// caller's thread.
    /// </summary>
    System.Timers.Timer timer1 = new System.Timers.Timer();
    System.Timers.Timer timer2 = new System.Timers.Timer();
    System.Timers.Timer timer3 = new System.Timers.Timer();
    MySqlConnection _objCon = Util.GetMySqlCon();
    DataLog Errorlog = new DataLog();

    #endregion

    #region "Events"

    public void load()
    {
        // Interval is in milliseconds. A missing or blank SyncInterval becomes 0, and setting
        // Interval to 0 throws ArgumentException, so load stops before any worker starts.
        timer1.Interval = Util.GetInt(Util.getApp("SyncInterval"));
        timer1.Elapsed += new ElapsedEventHandler(time_Elapsed);
        timer1.Enabled = true;
        timer1.Start();


        #region Both-way OP and IPD

        timer2.Interval = Util.GetInt(Util.getApp("SyncInterval"));
        timer2.Elapsed += new ElapsedEventHandler(time_Elapsed2);
        timer2.Enabled = true;
        timer2.Start();

        #endregion


        timer3.Interval = Util.GetInt(Util.getApp("SyncInterval"));
        timer3.Elapsed += new ElapsedEventHandler(time_Elapsed3);
        timer3.Enabled = true;
        timer3.Start();

        // Each worker gets one pass right away, so syncing begins without waiting for the first
        // timer tick.
        bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
        bwWork.RunWorkerAsync();


        #region Both-way
        bwWork_2.DoWork += new DoWorkEventHandler(bwWork2_DoWork);
        bwWork_2.RunWorkerAsync();

        #endregion

        bwWork_3.DoWork += new DoWorkEventHandler(bwWork3_DoWork);
        bwWork_3.RunWorkerAsync();
    }

    #region "Functions"

    private void bwWork3_DoWork(object sender, DoWorkEventArgs e)
    {
        SyncBdTwoToSix();
    }

    private void bwWork2_DoWork(object sender, DoWorkEventArgs e)
    {
        SyncMacdataTwoToSix();
        DataDelete();
    }

    private void bwWork_DoWork(object sender, DoWorkEventArgs e)
    {
        Mac_dataSixToTwo();
    }

    private void time_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Calling RunWorkerAsync while a pass is still running throws InvalidOperationException. A
        // tick that arrives during a long pass is simply skipped.
        if (!bwWork.IsBusy)
        {
            bwWork.RunWorkerAsync();
        }

    }

    private void time_Elapsed2(object sender, ElapsedEventArgs e)
    {
        if (!bwWork_2.IsBusy)
        {
            bwWork_2.RunWorkerAsync();
        }

    }

    private void time_Elapsed3(object sender, ElapsedEventArgs e)
    {
        if (!bwWork_3.IsBusy)
        {
            bwWork_3.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Only the timers stop. A worker pass that is already running finishes, and nothing restarts
    /// it.
    /// </summary>
    public void stop_App()
    {
        timer1.Stop();
        timer2.Stop();
        timer3.Stop();
    }

    /// <summary>
    /// Every row value goes through here before it is spliced into a quoted SQL literal, so quotes
    /// and backslashes in readings or names do not end the literal early. Null and DBNull become an
    /// empty string, and a date MySQL's yyyy-MM-dd HH:mm:ss whatever the machine's culture.
    /// </summary>
    private static string SqlText(object value)
    {
        return MySql.Data.MySqlClient.MySqlHelper.EscapeString(value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value));
    }

    #endregion

    #region "Opd and Ipd"

    private void SyncBdTwoToSix()
    {
        DataLog dLog = new DataLog();
        StringBuilder MainStr = new StringBuilder();

        DataTable DTopd1 = new DataTable();

        try
        {
            // The read covers the last six hours of unsynced rows in ID order. If it throws,
            // DTopd1 stays the empty table made above, and the loop below does nothing.
            DTopd1 = Util_local.getDT(" SELECT * FROM machost_modern.mac_observation_bd WHERE dtEntry>=DATE_ADD(NOW(),INTERVAL -6 HOUR) AND IsSync=0 ORDER BY ID+1;");
        }
        catch (Exception ex)
        {
            Errorlog.GeneralLog(" Syncmac_data Error:" + ex.Message);
        }

        try
        {
            foreach (DataRow rowopd1 in DTopd1.Rows)
            {
                MainStr = new StringBuilder();
                MainStr.AppendLine(" INSERT INTO machost_modern.mac_observation_bd(LabNo,Machine_Id,Machine_ParamID,Reading,mic,dtEntry, `Type`,ParamName,Interpretation)");
                MainStr.AppendLine(" Values ('" + SqlText(rowopd1["LabNo"]) + "','" + SqlText(rowopd1["Machine_Id"]) + "','" + SqlText(rowopd1["Machine_ParamID"]) + "','" + SqlText(rowopd1["Reading"]) + "','" + SqlText(rowopd1["mic"]) + "',NOW(),'" + SqlText(rowopd1["Type"]) + "','" + SqlText(rowopd1["ParamName"]) + "','" + SqlText(rowopd1["Interpretation"]) + "'); ");

                dLog.strPrefix = "Done_3_1"; dLog.GeneralLog("Query_SyncBdTwoToSix :: " + MainStr.ToString());

                // The row is first inserted into Util's database with a fresh NOW() entry time,
                // and only then marked IsSync=1 locally. If the mark fails, the catch ends the
                // pass, and the row is read and inserted again on the next tick.
                Util.exeQuery(MainStr.ToString());

                MainStr = new StringBuilder();
                MainStr.AppendLine(" UPDATE machost_modern.mac_observation_bd SET IsSync=1 WHERE ID=" + rowopd1["ID"].ToString() + " ");

                dLog.strPrefix = "Done_3_2"; dLog.GeneralLog("Query_SyncBdTwoToSix :: " + MainStr.ToString());

                Util_local.exeQuery(MainStr.ToString());
            }
        }
        catch (Exception ex)
        {
            dLog.strPrefix = "Error_SyncBdTwoToSix";
            dLog.GeneralLog("Error_SyncBdTwoToSix...." + DateTime.Now.ToString() + " " + ex.GetBaseException());
        }
    }

    #endregion

    #region "Op dataTransfer"

    #region "6 to 2 Sync"

    private void Mac_dataSixToTwo() //Six->Two
    {

        DataTable dt_Mac_data = new DataTable();
        DataLog dLog = new DataLog();
        try
        {
            // The date string is midnight at the start of the previous day in yyyyMMddHHmmss form.
            // Only rows still waiting for a reading, with STATUS 'Receive' and isSync 0, are
            // taken.
            dt_Mac_data = Util.getDT("  SELECT * FROM mac_data WHERE dtEntry>=DATE_FORMAT(DATE_ADD(CURRENT_DATE(),INTERVAL -1 DAY),'%Y%m%d000000') AND isSync = 0 AND Reading='' and STATUS='Receive'  ; ");
        }
        catch (Exception ex)
        {
            Errorlog.GeneralLog(" Syncmac_data Error:" + ex.Message);
        }

        try
        {
            String Query;
            foreach (DataRow dr in dt_Mac_data.Rows)
            {
                // The copy is tagged LIS '6'. That is the value SyncMacdataTwoToSix filters on
                // when it later reads the finished readings back from the local table.
                Query = " INSERT INTO mac_data(LIS,LabNo,LabObservation_ID,Reading,machineid,RerunReason,reading1,machineid1,RerunReason1,reading2,machineid2,RerunReason2,reading3,machineid3,RerunReason3,dtEntry,PName,Age,DOB,Gender,MachineName,Test_id,BarcodeNo,LedgerTransactionNo,InvestigationName,LabObservationName,Temprature,VialID,isSync) " +
                         " VALUES ('6', '" + SqlText(dr["LabNo"]) + "','" + SqlText(dr["LabObservation_ID"]) + "','" + SqlText(dr["Reading"]) + "','" + SqlText(dr["machineid"]) + "', '" + SqlText(dr["RerunReason"]) + "', '" + SqlText(dr["reading1"]) + "', '" + SqlText(dr["machineid1"]) + "', '" + SqlText(dr["RerunReason1"]) + "','" + SqlText(dr["reading2"]) + "','" + SqlText(dr["machineid2"]) + "','" + SqlText(dr["RerunReason2"]) + "','" + SqlText(dr["reading3"]) + "','" + SqlText(dr["machineid3"]) + "','" + SqlText(dr["RerunReason3"]) + "','" + SqlText(dr["dtEntry"]) + "','" + SqlText(dr["PName"]) + "','" + SqlText(dr["Age"]) + "','" + SqlText(dr["DOB"]) + "' ,'" + SqlText(dr["Gender"]) + "','" + SqlText(dr["MachineName"]) + "','" + SqlText(dr["Test_id"]) + "','" + SqlText(dr["BarcodeNo"]) + "','" + SqlText(dr["LedgerTransactionNo"]) + "','" + SqlText(dr["InvestigationName"]) + "','" + SqlText(dr["LabObservationName"]) + "','" + SqlText(dr["Temprature"]) + "','" + SqlText(dr["VialID"]) + "','" + SqlText(dr["isSync"]) + "'  )";

                dLog.strPrefix = "Done_2_1"; dLog.GeneralLog("Query_Mac_dataSixToTwo :: " + Query);

                // The insert goes to the local database first, and only then is the source row in
                // Util's database marked. An exception ends the pass, and the remaining rows wait
                // for the next tick.
                Util_local.exeQuery(Query);

                Query = " UPDATE mac_data SET IsSync=1 WHERE ID=" + dr["ID"].ToString();
                dLog.strPrefix = "Done_2_2"; dLog.GeneralLog("Query_Mac_dataSixToTwo :: " + Query);
                Util.exeQuery(Query);

            }

        }
        catch (Exception ex)
        {
            dLog.strPrefix = "Error_Mac_dataSixToTwo";
            dLog.GeneralLog("Error_Mac_dataSixToTwo...." + DateTime.Now.ToString() + " " + ex.GetBaseException());
        }
    }

    #endregion

    #region "2 to 6 Sync"

    private void SyncMacdataTwoToSix() //Two->Six
    {
        DataLog dLog = new DataLog();

        DataTable dt_reading_Op = new DataTable();
        try
        {
            // The read takes rows from the last six hours that came from the insert above (LIS=6),
            // now carry a reading, and have not yet been sent back, oldest MacDate first.
            dt_reading_Op = Util_local.getDT(" SELECT * FROM mac_data  WHERE MacDate>=DATE_ADD(NOW(),INTERVAL -6 HOUR) AND LIS=6 AND reading<>'' AND IsSyncNew=0 order by MacDate ; ");
        }
        catch (Exception ex)
        {
            Errorlog.GeneralLog(" Syncmac_data Error:" + ex.Message);
        }

        try
        {
            String str;
            foreach (DataRow dr in dt_reading_Op.Rows)
            {
                // The update matches by labno and LabObservation_ID, not by ID. It therefore
                // changes every matching row in Util's database, and a match count of zero is not
                // an error, so the local row is still marked.
                str = " UPDATE mac_data SET MacDate=NOW(),Reading='" + SqlText(dr["Reading"]) + "',MachineName='" + SqlText(dr["MachineName"]) + "',MachineID='" + SqlText(dr["MachineID"]) + "' WHERE labno='" + SqlText(dr["labno"]) + "' AND `LabObservation_ID`='" + SqlText(dr["LabObservation_ID"]) + "' ";

                dLog.strPrefix = "Done_1_1"; dLog.GeneralLog("Query_SyncMacdataTwoToSix:: " + str);

                Util.exeQuery(str);


                str = " UPDATE mac_data SET IsSyncNew=1 WHERE ID=" + dr["ID"].ToString() + " ";

                dLog.strPrefix = "Done_1_2"; dLog.GeneralLog("Query_SyncMacdataTwoToSix:: " + str);

                Util_local.exeQuery(str);
            }
        }
        catch (Exception ex)
        {
            dLog.strPrefix = "Error_SyncMacdataTwoToSix";
            dLog.GeneralLog("Error_SyncMacdataTwoToSix...." + DateTime.Now.ToString() + " " + ex.GetBaseException());
        }
    }

    #endregion

    #region "Temp Data delete"

    private void DataDelete()
    {
        DataLog dLog = new DataLog();
        try
        {
            // Only .txt files directly inside the DataLog folder under the service's base
            // directory are examined. If the folder does not exist, GetFiles throws and the error
            // is logged.
            var FilesPath = System.AppDomain.CurrentDomain.BaseDirectory + "/DataLog";

            var dir = new DirectoryInfo(FilesPath);

            FileInfo[] files = dir.GetFiles("*.txt");
            foreach (FileInfo f in files)
            {
                // Age is measured from the file's creation time in UTC, and anything older than
                // seven days is removed. Deletion happens once per worker 2 pass, after the
                // reading sync.
                if (DateTime.UtcNow - f.CreationTimeUtc > TimeSpan.FromDays(7))
                {
                    File.Delete(f.FullName);
                    dLog.strPrefix = "LogDelete"; dLog.GeneralLog("LogDelete ==> " + DateTime.Now.ToString() + " " + f.FullName);
                }
            }


        }
        catch (Exception ex)
        {
            dLog.strPrefix = "Error_DataDelete";
            dLog.GeneralLog("Error :: " + DateTime.Now.ToString() + " " + ex.GetBaseException());
        }
    }

    #endregion

    #endregion

    #endregion
}
