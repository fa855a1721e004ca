/*
 * Runs a timer-driven sync between a source MySQL server and a local database. load reads path
 * settings, starts two timers and wires a BackgroundWorker to getBackup. A 500 ms timer starts a
 * run whenever any .txt file sits at the top of the base directory, and a 72-second timer purges
 * week-old DataLog files and starts a run once the Updatedate stored in global_appsetup has
 * passed. A run calls a stored procedure on the source server for a date range, then for each
 * replicated table downloads a zip, extracts its .sql file and pipes it into the local mysql
 * client, finishing with sp_restore. The IsBusy checks stop either timer from starting a second
 * run while one is in progress.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using System.Diagnostics;
using MySql.Data.MySqlClient;

public class MySqlBackup
{
    public void load()
    {
        try
        {
            // Trigger files are looked for here, so dropping any .txt file into the base directory
            // requests a run.
            msgDirectory = AppDomain.CurrentDomain.BaseDirectory + "/";

                txtPath = Util.getApp("txtPath");
                txtTempPath = Util.getApp("txtTempPath");
                txtApplication = Util.getApp("txtApplication");

                // 72000 ms is 72 seconds between schedule checks.
                timer.Interval = 72000;
                timer.Elapsed += new ElapsedEventHandler(time_Elapsed);                
                timer.Enabled = true;
                timer.Start();

                timer1.Interval = 500;
                timer1.Elapsed += new ElapsedEventHandler(time2_Elapsed);
                timer1.Enabled = true;
                timer1.Start();
            
            // load attaches this handler each time it is called, so a second call would make each
            // run execute getBackup twice.
            bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
            dlLog.GeneralLog("Service Started");
        }
        catch (Exception ex)
        {
            dlLog.GeneralLog(ex.ToString());
        }
    }
    private void time2_Elapsed(object sender, ElapsedEventArgs e)
    {
        //if there's message, execute process
        string[] allMsgFile = Directory.GetFiles(msgDirectory, "*.txt", SearchOption.TopDirectoryOnly);

        if (allMsgFile.Length > 0)
        {
            foreach (string curFile in allMsgFile)
            {
                // Trigger files are deleted even when the worker is busy, so a request that
                // arrives during a run is discarded rather than queued.
                File.Delete(curFile);
            }
            if (!bwWork.IsBusy)
            {
                bwWork.RunWorkerAsync();
            }
     
        }
    }

    private void time_Elapsed(object sender, ElapsedEventArgs e)
    {
        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "/DataLog");
        FileInfo[] files = dir.Exists ? dir.GetFiles("*.txt") : new FileInfo[0];
        foreach (FileInfo fi in files)
        {
            // Age is measured from the creation time, so only files created more than 7 days ago
            // are removed.
            if (DateTime.UtcNow - fi.CreationTimeUtc > TimeSpan.FromDays(7))
            {
                File.Delete(fi.FullName);
            }
        }

        // Both sides are formatted with the same zero-padded, most-significant-first pattern, so
        // the string comparison follows time order; the query yields "1" once NOW() is later than
        // Updatedate.
        string isTimeElapsed = Util.exeScalar("SELECT IF(DATE_FORMAT(NOW(),'%Y-%m-%d %H:%i:%s')>DATE_FORMAT(Updatedate,'%Y-%m-%d %H:%i:%s'),1,0) aa FROM global_appsetup WHERE OptionType='BackupApplication'; ");
        if (isTimeElapsed == "1")
           {
               dlLog.GeneralLog("Enter");
               if (!bwWork.IsBusy)
            {
                bwWork.RunWorkerAsync();
            }
            // The next due time moves to now plus the BackupInterval_Hour setting, e.g. 6 gives
            // about six hours later; this happens even when the worker was busy, so that slot is
            // skipped rather than retried.
            Util.ExecuteDML("Update global_appsetup set Updatedate=DATE_ADD(NOW(),INTERVAL " + Util.GetInt(Util.getApp("BackupInterval_Hour")) + " HOUR) WHERE OptionType='BackupApplication' ");
           }
    }
    void bwWork_DoWork(object sender, DoWorkEventArgs e)
    {
        getBackup();
    }
    void getBackup()
    {
        try
        {
            dlLog.GeneralLog("Auto backup started...." + DateTime.Now);
            string appDtFrom;
            try
            {
                // An empty dtFrom setting, or an exception while reading it, starts the range at
                // the same time yesterday.
                appDtFrom = Util.getApp("dtFrom");
                if (appDtFrom == "")
                    this.dtFrom = DateTime.Now.AddDays(-1).ToString();
                else
                    this.dtFrom = appDtFrom;
            }
            catch
            {
                this.dtFrom = DateTime.Now.AddDays(-1).ToString();
            }
            this.dtTo = DateTime.Now.ToString();

            string connStr = "server=" + Util.getApp("txtSourceIP") + ";user id=" + Util.getApp("txtSourceUsername") + "; password=" + Util.getApp("txtSourcePwd") + ";database=" + Util.getApp("txtSourceDB") + "; port=" + Util.getApp("txtPortNo") + ";pooling=false;Respect Binary Flags=false;";

            // Only the date parts are passed on, so a range from yesterday afternoon to now covers
            // yesterday's and today's dates.
            string strfrom = Util.GetDateTime(dtFrom).ToString("yyyy-MM-dd");
            string strto = Util.GetDateTime(dtTo).ToString("yyyy-MM-dd");

            
            MySqlConnection iconn = new MySqlConnection(connStr);
            MySqlCommand cmd = new MySqlCommand();
            cmd.CommandText = "CALL backup_livedata('" + strfrom + "','" + strto + "')";
            cmd.CommandType = CommandType.Text;
            // CommandTimeout is in seconds, so this allows the procedure up to 600000 seconds.
            cmd.CommandTimeout = 600000;

            cmd.Connection = iconn;
            iconn.Open();
            dlLog.GeneralLog("Database connection validated.");
            cmd.ExecuteNonQuery();
            iconn.Close();

            // Reached only when the procedure call succeeded; any exception above skips the
            // download and restore steps entirely.
            createBackupFile();
        }
        catch (Exception ex) { dlLog.GeneralLog("Error " + ex.ToString()); }
    }

   

    private int _time_in_sec = 0;
    public bool isAutoBackup = false;

    /// <summary>
    /// Uses the empty prefix, so all of this class's messages go to the day's "yyyyMMdd_.txt" file,
    /// and only when logging is enabled.
    /// </summary>
    DataLog dlLog = new DataLog();

    BackgroundWorker bwWork = new BackgroundWorker();
    System.Timers.Timer timer = new System.Timers.Timer();
    System.Timers.Timer timer1 = new System.Timers.Timer();
    string txtPath = "";
    string txtTempPath = "";
    string txtApplication = "";

    /// <summary>
    /// Written by getBackup on the worker thread on each run before they are used.
    /// </summary>
    string dtFrom = "";
    string dtTo = "";

    string msgDirectory = "";
    private void createBackupFile()
    {
        // txtTempPath is joined to file names by plain concatenation, so the setting has to end
        // with a path separator.
        if (!Directory.Exists(txtTempPath))
        {
            Directory.CreateDirectory(txtTempPath);
        }
                try
        {
            DataTable dt = Util.getDT("SELECT TABLE_NAME Tables FROM table_master WHERE AllowReplication=1;");
            foreach (DataRow dr in dt.Rows)
            {
                dlLog.GeneralLog(DateTime.Now.ToString() + " => Execute Start for :" + dr["Tables"].ToString());
                // The extract step runs even after a failed download; it then fails on the missing
                // zip, logs it and returns false, so the table is skipped.
                bool isDownload = downloadFile(dr["Tables"].ToString());
                bool isExtract = extractBackup(dr["Tables"].ToString());
                if (isDownload && isExtract)
                {
                    string sqlstr = File.ReadAllText(txtTempPath + dr["Tables"].ToString() + ".sql");

                    ProcessQuery(sqlstr, dr["Tables"].ToString());
                }
                dlLog.GeneralLog(DateTime.Now.ToString() + " => Execute END for :" + dr["Tables"].ToString());
            }
            // The final restore call runs after the loop regardless of how many tables failed.
            ProcessQuery("call sp_restore();", "");
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Auto backup completed...." + DateTime.Now.ToString());
        }
        catch (Exception ex) { dlLog.GeneralLog(DateTime.Now.ToString() + " => Error occured " + ex.ToString()); }
    }
    /// <summary>
    /// Starts mysql.exe from txtPath with the local_* settings, feeds the SQL text through standard
    /// input and waits for the client to exit.
    /// </summary>
    void ProcessQuery(string input, string table)
    {
        ProcessStartInfo start = new ProcessStartInfo();
        start.FileName = txtPath + "mysql.exe";
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        start.UseShellExecute = false;

        start.Arguments = string.Format(" -h {0} -P {1} -u {2} -p{3} {4}", Util.getApp("local_server"), Util.getApp("local_portno"), Util.getApp("local_userid"), Util.getApp("local_password"), Util.getApp("local_database"));
        start.CreateNoWindow = true;

        Process p = Process.Start(start);
        // stdout is read only to keep its pipe drained, so the client can't block on it
        p.StandardOutput.ReadToEndAsync();
        // Stderr is read asynchronously before any input is written, so a full error pipe cannot
        // stall the client while input is still being sent.
        var errorRead = p.StandardError.ReadToEndAsync();
        p.StandardInput.WriteLine(input);
        // Closing stdin signals end of input, so the client runs the script and exits instead of
        // waiting for more.
        p.StandardInput.Close();
        p.WaitForExit();

        // Read only after WaitForExit, so errorRead.Result holds the client's complete error
        // output for the log.
        if (p.ExitCode > 0)
        {
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Error occured for : " + table + "  " + errorRead.Result);
        }
        p.Close();
        p.Dispose();
    }
    
    /// <summary>
    /// Sends a GET to CreateZip.aspx under txtPath; true only on HTTP 200, and non-success
    /// responses or connection errors are thrown by GetResponse, logged with prefix "Error" and
    /// turned into false.
    /// </summary>
    private bool executeZIP()
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(txtPath + "CreateZip.aspx");
        bool returnResult;
        try
        {
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            returnResult = response.StatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            DataLog dlLog = new DataLog();
            dlLog.strPrefix = "Error";
            dlLog.GeneralLog(ex.GetBaseException().ToString());
            returnResult = false;
        }
        return returnResult;
    }
    /// <summary>
    /// Stops both timers only; a run already on the worker continues to its end.
    /// </summary>
    public void stop_App()
    {
        timer.Stop();
        timer1.Stop();
    }
    private bool downloadFile(string tbName)
    {
        bool flag;
        try
        {
            // The table name fills both query parameters, and the download is saved as
            // "<table>.zip" in the temp folder for extractBackup to read.
            string curUrl = txtApplication + "createzip.aspx?FileName=" + tbName + "&tbname=" + tbName;
            dlLog.GeneralLog(DateTime.Now.ToString()+" => Downloading  "+ curUrl);
            WebClient client = new WebClient();
            client.DownloadFile(new Uri(curUrl), txtTempPath + tbName + ".zip");
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Download completed " + tbName);
            flag = true;
        }
        catch (Exception ex)
        {
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Download failed " + tbName + " = " + ex.ToString());
            flag = false;
        }
        return flag;
    }
    private bool extractBackup(string tbName)
    {
        bool flag;
        try
        {
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Extract  " + tbName);
            FastZip fastZip = new FastZip();            
            // The empty filter extracts every entry into the temp folder, where createBackupFile
            // then expects "<table>.sql".
            fastZip.ExtractZip(txtTempPath + tbName+".zip", txtTempPath, "");
            // The zip is deleted only after extraction succeeds; on failure it is left in the temp
            // folder.
            File.Delete(txtTempPath + tbName + ".zip");
            dlLog.GeneralLog(DateTime.Now.ToString()+" => Extract completed "+tbName);
            flag = true;
        }
        catch (Exception ex)
        {
            dlLog.GeneralLog(DateTime.Now.ToString() + " => Extract failed " + tbName + " = " + ex.ToString());
            flag = false;
        }
        return flag;
    }
}
