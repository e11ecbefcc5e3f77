using System.ServiceModel;
using Torritix.Common.Communication;

namespace Torritix.Toad.Communication
{
    /// <summary>
    /// The service that a running Toad application offers to the add-in.
    /// </summary>
    [ServiceContract]
    public interface IToadExtCommandContract
    {
        [OperationContract]
        void StartDBCommand(EnumToadExtCommands enumToadExtCommands, string sConnectionString, string sDbName);
    }
}
