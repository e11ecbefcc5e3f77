using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using Torritix.Common.Communication;
using Torritix.Common.Map;
using Torritix.Toad.Communication;
using Torritix.Toad.Interprocess;
using Torritix.Toad.SSMSAddin.Communication;
using Xunit;

namespace Torritix.Toad.SSMSAddin.Tests
{
    public class ToadTests
    {
        /// <summary>
        /// Not a static field: this class's lambdas use the add-in's embedded assembly, which only
        /// resolves once the add-in has started.
        /// </summary>
        private static string ToadPath
        {
            get
            {
                // First throws if the test assembly has no ToadPath metadata.
                return typeof(ToadTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .First(attributePar => attributePar.Key == "ToadPath").Value;
            }
        }

        public ToadTests()
        {
            AddinHost.EnsureStarted();
        }

        [Fact]
        public void StartToad_StartsTheRegisteredToad_AndYieldsFalseWhenNoneIsRegistered()
        {
            // ToadStarter.ToadAppId is static and shared with the other tests, so the configured
            // id is kept and restored in finally.
            ToadAppId toadAppIdConfigured = ToadStarter.ToadAppId;
            var toadAppId = new ToadAppId("Test", new Version(1, 0));

            try
            {
                ToadStarter.ToadAppId = toadAppId;
                // No registry key exists yet for this id, so starting yields false; Result blocks
                // until the task ends.
                Assert.False(ToadStarter.StartToad().Result);

                // As Toad's installation registers it.
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(ToadProcess.GetRegistryKeyName(toadAppId)))
                {
                    registryKey.SetValue(ToadProcess.RegistryValueName_ExecutablePath, ToadPath);
                }

                Assert.True(ToadStarter.StartToad().Result);
                // The started Toad serves its id.
                Assert.True(Retry(() => ToadExtCommandChannelManager.RunOperation(itoadExtCommandContractPar =>
                    {
                        ((IClientChannel) itoadExtCommandContractPar).Open();
                        // Opening succeeds only once the started process has opened its service
                        // host; until then it throws and Retry tries again.
                        return true;
                    }, toadAppId)));
            }
            finally
            {
                ToadStarter.ToadAppId = toadAppIdConfigured;
                EndToadProcesses();
                // Passing false keeps the delete from throwing when the key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(ToadProcess.GetRegistryKeyName(toadAppId), false);
            }
        }

        [Fact]
        public void RunOperation_SendsTheDatabaseCommandToTheRunningToad_AndFailsWhenNoneRuns()
        {
            var toadAppId = new ToadAppId("Test", new Version(2, 0));
            Func<IToadExtCommandContract, bool> funcStartDBCommand = itoadExtCommandContractPar =>
                {
                    itoadExtCommandContractPar.StartDBCommand(EnumToadExtCommands.SchemaCompare, "Data Source=SRV1", "Sales");
                    return true;
                };

            // Nothing serves this id yet, so the call throws.
            Assert.ThrowsAny<Exception>(() => ToadExtCommandChannelManager.RunOperation(funcStartDBCommand, toadAppId));

            var processStartInfo = new ProcessStartInfo(ToadPath, "Test 2.0")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };

            using (Process processToad = Process.Start(processStartInfo))
            {
                try
                {
                    // The line is printed only after the service host is open, so once it is read
                    // the channel can be used without retrying.
                    Assert.StartsWith("Toad Test/2.0 is listening", processToad.StandardOutput.ReadLine());
                    Assert.True(ToadExtCommandChannelManager.RunOperation(funcStartDBCommand, toadAppId));
                    Assert.Equal("SchemaCompare: connection 'Data Source=SRV1', database 'Sales'", processToad.StandardOutput.ReadLine());
                }
                finally
                {
                    processToad.Kill();
                    processToad.WaitForExit();
                    Registry.CurrentUser.DeleteSubKeyTree(ToadProcess.GetRegistryKeyName(toadAppId), false);
                }
            }
        }

        private static bool Retry(Func<bool> funcAttempt)
        {
            // Up to 60 attempts, 500 ms apart, about 30 seconds in all; the filter lets the
            // exception of the 60th failure propagate.
            for (int nAttempt = 1; ; nAttempt++)
            {
                try
                {
                    return funcAttempt();
                }
                catch (Exception) when (nAttempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Ends the Toad stand-ins that the add-in started, found by their command line.
        /// </summary>
        private static void EndToadProcesses()
        {
            foreach (Process process in Process.GetProcesses())
            {
                // The command line is read from Linux's /proc; where that file is missing the text
                // is empty, so the process is left alone.
                string sCommandLine = File.Exists("/proc/" + process.Id + "/cmdline") ? File.ReadAllText("/proc/" + process.Id + "/cmdline") : "";

                if (sCommandLine.Contains(ToadPath))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}
