using System.ServiceProcess;

namespace ws_ScheduleService
{
    /// <summary>
    /// Registers at run time as "ws_SchedulerService", the name ProjectInstaller installs it under.
    /// </summary>
    public class SchedulerService : ServiceBase
    {
        Win_MacData objMacData = new Win_MacData();
        MySqlBackup objBackup = new MySqlBackup();

        public SchedulerService()
        {
            this.ServiceName = "ws_SchedulerService";
        }

        protected override void OnStart(string[] args)
        {
            objMacData.load();
            objBackup.load();
        }

        protected override void OnStop()
        {
            objMacData.stop_App();
            objBackup.stop_App();
        }
    }
}
