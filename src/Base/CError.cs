/*
 * Appends each exception except ThreadAbortException to Error.txt in the program's base folder,
 * stamped with the current time, then by default shows its message in an error box.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Запись ошибок в файл Error.txt в папке программы
    /// </summary>
    public static class CError
    {
        private static Object locker = new Object();

        //-------------------------------------------------------------------------------------------------
        public static void WriteErrorFile(Exception er, bool bMessage = true)
        {
            // потоки программы завершаются через Abort, это не ошибка
            if (er is ThreadAbortException)
                return;
            // The message box is shown only after the lock is released, so an open dialog does not
            // hold up other threads writing their errors.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.txt"),
                    DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "\r\n" + er + "\r\n\r\n");
            }
            if (bMessage)
                MessageBox.Show(er.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
