// Stand-in for what Windows does and Mono does not: raise SerialPort.DataReceived, broadcast
// WM_DEVICECHANGE when a serial port comes or goes, and end a window with the thread that made it.
// Runs UpdateGM.exe's Main in this process and, on background threads, raises DataReceived
// (SerialPort's internal OnDataReceived) for every open SerialPort field of the open forms while
// bytes wait, one call at a time; watches the serial ports and the open forms.
// Usage, in UpdateGM.exe's folder: mono Launcher.exe
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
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
            Thread Watcher = new Thread(WatchPortsAndWindows);
            Watcher.IsBackground = true;
            Watcher.Start();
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

        // About twice a second: for each serial port that appeared or went, WM_DEVICECHANGE
        // (DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE, a DEV_BROADCAST_HDR of device type port)
        // to each open form's WndProc on the form's own thread; each open form whose creating
        // thread has ended is hidden and disposed, as Windows destroys it.
        // Mono hides a window only when the thread whose queue it is in handles its unmapping, so
        // such a window is first moved to the queue of this thread.
        public static void WatchPortsAndWindows()
        {
            const int WM_DEVICECHANGE = 0x0219;
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo WndProc = typeof(Control).GetMethod("WndProc", Flags);
            Type Hwnd = typeof(Control).Assembly.GetType("System.Windows.Forms.Hwnd");
            MethodInfo ObjectFromHandle = Hwnd.GetMethod("ObjectFromHandle", Flags);
            PropertyInfo Queue = Hwnd.GetProperty("Queue", Flags);
            PropertyInfo QueueThread = Queue.PropertyType.GetProperty("Thread", Flags);
            IntPtr Broadcast = Marshal.AllocHGlobal(12);
            Marshal.Copy(new[] { 12, 3, 0 }, 0, Broadcast, 3);
            object OwnQueue = null;
            string[] Known = SerialPort.GetPortNames();
            while (true)
            {
                Thread.Sleep(500);
                try
                {
                    string[] Ports = SerialPort.GetPortNames();
                    List<int> Changes = Ports.Except(Known).Select(p => 0x8000).Concat(Known.Except(Ports).Select(p => 0x8004)).ToList();
                    Known = Ports;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (!form.IsHandleCreated)
                            continue;
                        object Window = ObjectFromHandle.Invoke(null, new object[] { form.Handle });
                        if (!((Thread)QueueThread.GetValue(Queue.GetValue(Window))).IsAlive)
                        {
                            OwnQueue = OwnQueue ?? Queue.GetValue(ObjectFromHandle.Invoke(null, new object[] { new Control().Handle }));
                            Queue.SetValue(Window, OwnQueue);
                            form.Hide();
                            form.Dispose();
                            continue;
                        }
                        foreach (int Change in Changes)
                            form.BeginInvoke((MethodInvoker)(() => WndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_DEVICECHANGE, (IntPtr)Change, Broadcast) })));
                    }
                }
                catch (Exception)
                {
                    // a form closed while it was looked at: look again
                }
            }
        }
    }
}
