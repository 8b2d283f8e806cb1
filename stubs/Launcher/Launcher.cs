// Stand-in for what Windows does and Mono's SerialPort does not: raise DataReceived.
// Runs UpdateGM.exe's Main in this process and, on a background thread, raises DataReceived
// (SerialPort's internal OnDataReceived) for every open SerialPort field of the open forms while
// bytes wait, one call at a time. Usage, in UpdateGM.exe's folder: mono Launcher.exe
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Launcher
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Assembly Programm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateGM.exe"));
            Thread Pump = new Thread(RaiseDataReceived);
            Pump.IsBackground = true;
            Pump.Start();
            Programm.EntryPoint.Invoke(null, null);
        }

        public static void RaiseDataReceived()
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo OnDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", Flags, null,
                new[] { typeof(SerialDataReceivedEventArgs) }, null);
            object Args = typeof(SerialDataReceivedEventArgs).GetConstructor(Flags, null, new[] { typeof(SerialData) }, null)
                .Invoke(new object[] { SerialData.Chars });
            while (true)
            {
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        foreach (FieldInfo Field in form.GetType().GetFields(Flags).Where(f => f.FieldType == typeof(SerialPort)))
                        {
                            SerialPort Port = (SerialPort)Field.GetValue(form);
                            if (Port != null && Port.IsOpen && Port.BytesToRead > 0)
                                OnDataReceived.Invoke(Port, new[] { Args });
                        }
                    }
                }
                catch (Exception)
                {
                    // a form or port closed while it was looked at: look again
                }
                Thread.Sleep(10);
            }
        }
    }
}
