using System;
using System.ServiceModel;
using Torritix.Common.Map;

namespace Torritix.Toad.Communication
{
    public static class ToadExtCommandChannelManager
    {
        /// <summary>
        /// The address at which the running Toad of that id serves IToadExtCommandContract.
        /// </summary>
        public static Uri GetAddress(ToadAppId toadAppId)
        {
            return new Uri(string.Format("net.tcp://localhost:{0}/Toad/{1}/{2}/ExtCommands", Port,
                Uri.EscapeDataString(toadAppId.Edition), toadAppId.ShortVersion.ToString(2)));
        }

        public static NetTcpBinding CreateBinding()
        {
            // Only this machine's loopback is used, so the channel runs without transport security.
            return new NetTcpBinding(SecurityMode.None);
        }

        /// <summary>
        /// Runs the operation over a new channel to the Toad of that id and closes the channel; a
        /// Toad that is not running makes the operation throw.
        /// </summary>
        public static T RunOperation<T>(Func<IToadExtCommandContract, T> funcOperation, ToadAppId toadAppId)
        {
            var channelFactory = new ChannelFactory<IToadExtCommandContract>(CreateBinding(),
                new EndpointAddress(GetAddress(toadAppId)));

            try
            {
                IToadExtCommandContract itoadExtCommandContract = channelFactory.CreateChannel();
                T tResult = funcOperation(itoadExtCommandContract);

                ((IClientChannel) itoadExtCommandContract).Close();
                channelFactory.Close();

                return tResult;
            }
            catch
            {
                // A faulted factory cannot be closed, only aborted.
                channelFactory.Abort();
                throw;
            }
        }

        private const int Port = 47113;
    }
}
