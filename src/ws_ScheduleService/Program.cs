/*
 * Runs SchedulerService as the only service this process hosts.
 */
using System.ServiceProcess;

namespace ws_ScheduleService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new SchedulerService() });
        }
    }
}
