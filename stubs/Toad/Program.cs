// Stand-in for the Toad application (a host program that is not rebuilt): started with an edition
// and a short version, it registers its executable for that id as Toad's installation would, serves
// IToadExtCommandContract at the id's address and prints each command it receives, until it is
// ended (Ctrl+C).
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using Torritix.Common.Communication;
using Torritix.Common.Map;
using Torritix.Toad.Communication;
using Torritix.Toad.Interprocess;

namespace Toad
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class Program : IToadExtCommandContract
    {
        public static void Main(string[] asArgs)
        {
            var toadAppId = new ToadAppId(asArgs[0], new Version(asArgs[1]));

            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(ToadProcess.GetRegistryKeyName(toadAppId)))
            {
                registryKey.SetValue(ToadProcess.RegistryValueName_ExecutablePath, Assembly.GetExecutingAssembly().Location);
            }

            using (var serviceHost = new ServiceHost(new Program()))
            {
                serviceHost.AddServiceEndpoint(typeof(IToadExtCommandContract), ToadExtCommandChannelManager.CreateBinding(),
                    ToadExtCommandChannelManager.GetAddress(toadAppId));
                serviceHost.Open();

                Console.WriteLine("Toad {0} is listening at {1}", toadAppId, ToadExtCommandChannelManager.GetAddress(toadAppId));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void StartDBCommand(EnumToadExtCommands enumToadExtCommands, string sConnectionString, string sDbName)
        {
            Console.WriteLine("{0}: connection '{1}', database '{2}'", enumToadExtCommands, sConnectionString, sDbName);
        }
    }
}
