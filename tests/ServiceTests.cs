/*
 * Checks that the service's run-time name matches the installer's and that the built executable
 * starts and stops under mono-service. Start is detected by "Service Started" in the day's log
 * under the working directory; stop is a plain kill of the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using ws_ScheduleService;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void ServiceStartsUnderItsInstalledNameAndStops()
    {
        // Installers[1] is taken as the ServiceInstaller; the cast throws if the order differs.
        ServiceInstaller installer = (ServiceInstaller)new ProjectInstaller().Installers[1];
        Assert.Equal(installer.ServiceName, new SchedulerService().ServiceName);

        // mono-service takes the working directory as the service's folder: a new one, for its own DataLog
        string dir = Path.Combine(Path.GetTempPath(), TestDb.NewLabNo());
        Directory.CreateDirectory(dir);
        ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:svc.lock \"" + AppDomain.CurrentDomain.BaseDirectory + "/ws_ScheduleService.exe\"");
        start.WorkingDirectory = dir;
        start.UseShellExecute = false;
        Process service = Process.Start(start);

        string log = dir + "/DataLog/" + DateTime.Now.ToString("yyyyMMdd") + "_.txt";
        bool started = TestDb.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Service Started"), 30);
        // Killing before asserting means the service is stopped even when start was never seen.
        Process.Start("kill", service.Id.ToString()).WaitForExit();
        Assert.True(started);
        // The process must exit within 20 seconds of the kill.
        Assert.True(service.WaitForExit(20000));
        Directory.Delete(dir, true);
    }
}
