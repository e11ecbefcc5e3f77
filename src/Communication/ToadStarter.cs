/*
 * Launches the Toad process on a background task and reports a failed launch to the user on the
 * main thread. ToadAppId must be assigned first, because its getter throws while it still holds
 * the default value. StartToad passes that id as task state to StartToadImpl. A continuation then
 * checks the result: a false result shows a message box, and an exception from the task goes to
 * ExceptionNotifier. Both notifications are posted through MainThreadHelper.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Common.Map;
using Torritix.Common.Threading;
using Torritix.Toad.Interprocess;
using Torritix.Toad.SSMSAddin.Notification;
using Torritix.Toad.SSMSAddin.Utils;

namespace Torritix.Toad.SSMSAddin.Communication
{
    public static class ToadStarter
    {
        public static ToadAppId ToadAppId
        {
            get
            {
                // default(ToadAppId) serves as the "not set" marker, so assigning the default
                // value back makes the property throw again.
                if (s_toadAppId==default(ToadAppId))
                {
                    throw new InvalidOperationException("ToadStarter.ToadAppId is not initialized before using");
                }

                return s_toadAppId;
            }
            set { s_toadAppId = value; }
        }

        public static Task<bool> StartToad()
        {
            Task<bool> tsStartToad = null;
            
            try
            {
                // The task is created cold so the continuation is attached before it can run.
                // ToadAppId is read here, so an unset id throws inside this try, is shown by
                // ExceptionNotifier, and null is returned.
                tsStartToad = new Task<bool>(StartToadImpl, ToadAppId);
                tsStartToad.ContinueWith(tsStartToadPar =>
                                         {
                                             string sMessage = null;
                                             Exception exceptionUnexpected = null;

                                             try
                                             {
                                                 // Reading Result rethrows a fault from StartToadImpl
                                                 // wrapped in an AggregateException, which the catch
                                                 // below keeps for display.
                                                 if (!tsStartToadPar.Result)
                                                 {
                                                     sMessage = string.Join(Constants.TextDelimiter_Blank,
                                                                            new string[] {
                                                                                             "Couldn't to start",
                                                                                             Constants.AppName_ToadEdition
                                                                                         });
                                                 }
                                             }
                                             catch (Exception excepUnexpec)
                                             {
                                                 exceptionUnexpected = excepUnexpec;
                                             }

                                             // Neither notification is shown directly from the
                                             // continuation. Both are queued to the main thread
                                             // with BeginInvoke.
                                             if (sMessage != null)
                                             {
                                                 MainThreadHelper.BeginInvoke<string>(
                                                     sMessagePar=>
                                                         MessageBox.Show(sMessagePar, Constants.AppName_ToadEdition),
                                                     System.Windows.Threading.DispatcherPriority.Normal, sMessage);
                                             }
                                             else if (exceptionUnexpected != null)
                                             {
                                                 MainThreadHelper.BeginInvoke<Exception>(
                                                     ExceptionNotifier.ShowMessage,
                                                     System.Windows.Threading.DispatcherPriority.Normal,
                                                     exceptionUnexpected
                                                     );
                                             }
                                         }
                    );

                tsStartToad.Start();
            }
            catch (Exception exceptionIter)
            {
                ExceptionNotifier.ShowMessage(exceptionIter);
            }

            // Callers get the launch task itself, not the continuation, so its result can arrive
            // before any message is shown. Null comes back when setup threw.
            return tsStartToad;

        }
        
        private static bool StartToadImpl(object oParams)
        {
            return ToadProcess.StartToadProcess((ToadAppId) oParams);
        }

        private static ToadAppId s_toadAppId = default(ToadAppId);
    }
}
