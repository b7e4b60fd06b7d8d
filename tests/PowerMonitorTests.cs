/*
 * Checks PowerMonitor against real state changes made through coredll's SetSystemPowerState,
 * collecting the reported states in order.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ScanTest;
using Xunit;

namespace Tests
{
    public class PowerMonitorTests
    {
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        static extern int SetSystemPowerState(string name, int flags, int options);

        [Fact]
        public void PowerMonitorReportsOnAndUnattendedInTheirOrder()
        {
            List<int> states = new List<int>();
            // Exit is static, so it is cleared before a monitor is made.
            PowerMonitor.Exit = false;
            PowerMonitor monitor = new PowerMonitor();
            // The handler runs off the test thread, so the list is locked both here and at the
            // assertion.
            monitor.PmNotify += (sender, e) => { lock (states) states.Add(e.pmstate); };
            Thread.Sleep(1000); // PowerMonitor registers on its own thread
            SetSystemPowerState("unattended", PowerMonitor.PM_STATE_UNATTENDED, 0);
            SetSystemPowerState("on", PowerMonitor.PM_STATE_ON, 0);
            // Suspend is requested too, yet the expected list holds only unattended and on, in
            // that order.
            SetSystemPowerState("suspend", PowerMonitor.PM_STATE_SUSPEND, 0);
            Thread.Sleep(1000);
            PowerMonitor.Exit = true;
            lock (states)
                Assert.Equal(new[] { PowerMonitor.PM_STATE_UNATTENDED, PowerMonitor.PM_STATE_ON }, states);
        }
    }
}
