/*
 * Callback contracts that callers implement: IWrpWatchCB goes to WrpEngine.Subscribe, IWrpRqCB
 * goes to WrpEngine.AddRq with a context object, and IWrpStdPage receives a message with its
 * service and response object.
 */
using com.omnesys.omne.omtp.data;

namespace OmneWrapDotNet
{
    public interface IWrpStdPage
    {
        void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage);
    }
    public interface IWrpWatchCB
    {
        void Notify(WrpMsg oReadMsg, string sAdminSocket);
    }
    public interface IWrpRqCB
    {
        void Notify(WrpRequest oRq, WrpMsg oMsg, object oContext);
    }
}
