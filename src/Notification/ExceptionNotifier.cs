/*
 * Shows exceptions to the user as modal message boxes, one per exception, each with the same
 * caption.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Toad.SSMSAddin.Utils;

namespace Torritix.Toad.SSMSAddin.Notification
{
    public static class ExceptionNotifier
    {
        public static void ShowMessage(Exception exception)
        {
            MessageBox.Show(exception.Message, Constants.AppName_ToadEdition);
        }

        /// <summary>
        /// Shows each inner exception of a faulted task.
        /// </summary>
        public static void ShowTaskExceptions(Task task)
        {
            // Exception is null unless the task faulted; Flatten unwraps nested aggregates so
            // every leaf exception gets its own box.
            foreach (Exception exceptionInner in task.Exception.Flatten().InnerExceptions)
            {
                ShowMessage(exceptionInner);
            }
        }
    }
}
