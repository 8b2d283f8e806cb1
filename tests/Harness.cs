// Test helpers: Form1 started as Program starts it, on its own UI thread, with DataReceived raised
// and the serial ports and windows watched the way the launcher does it; the socat link and the
// device stand-in; dialogs answered as a user answers them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Base;
using UpdateGM;
using Xunit;

namespace UpdateGM.Tests
{
    public sealed class App : IDisposable
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static string Settings => Path.Combine(Application.StartupPath, "TypeProgramm.cn");
        public Form1 Form;
        readonly Thread Ui;

        static App()
        {
            foreach (ThreadStart Job in new ThreadStart[] { Launcher.Program.RaiseDataReceived, Launcher.Program.WatchPortsAndWindows })
            {
                Thread Worker = new Thread(Job);
                Worker.IsBackground = true;
                Worker.Start();
            }
            // the folder the program is started from: no UpdateForm.exe there
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UpdateGM.Tests")).FullName;
        }

        public App(string strMode = "User_Programm")
        {
            File.WriteAllText(Settings, "[Programm]\r\nMode=" + strMode + "\r\n");
            // the watcher has taken in the ports that the test before or this one plugged or unplugged
            Thread.Sleep(1000);
            // each test is a fresh start of the program, whose state the earlier tests left behind
            foreach (FieldInfo Field in typeof(State).GetFields())
                Field.SetValue(null, Field.FieldType == typeof(int) ? (object)0 : false);
            Ui = new Thread(() => Application.Run(Form = new Form1()));
            Ui.SetApartmentState(ApartmentState.STA);
            Ui.IsBackground = true; // a program that does not close fails its test and leaves the others running
            Ui.Start();
            WaitFor(() => Form != null && Form.IsHandleCreated, "the main window");
        }

        public T Get<T>(string strName) => (T)typeof(Form1).GetField(strName, Flags).GetValue(Form);
        public void Do(Action Action) => Form.Invoke(Action);
        public R Read<R>(Func<R> Func) => (R)Form.Invoke(Func);
        public void Click(string strName) => Do(() => Get<Button>(strName).PerformClick());
        public void Connect() => Do(() => Get<ToolStripButton>("toolStripButton1").PerformClick());
        public void ConnectToDevice()
        {
            Connect();
            WaitLog("Информация прочитана");
        }
        public string Log => Read(() => Get<RichTextBox>("TextBox").Text);
        public string Text(string strLabel) => Read(() => Get<Label>(strLabel).Text);
        public System.Drawing.Color Light => Read(() => Get<ToolStripComboBox>("toolStripComboBox1").BackColor);
        public string[] Ports => Read(() => Get<ToolStripComboBox>("toolStripComboBox1").Items.Cast<string>().ToArray());

        public void WaitLog(string strLine, int nSeconds = 20) => WaitFor(() => Log.Contains(strLine), "\"" + strLine + "\" in the log:\n" + Log, nSeconds);

        public static void WaitFor(Func<bool> Condition, string strWhat, int nSeconds = 20)
        {
            for (DateTime End = DateTime.Now.AddSeconds(nSeconds); !Condition(); Thread.Sleep(50))
                Assert.True(DateTime.Now < End, "timed out waiting for " + strWhat);
        }

        public static Form Visible(string strType)
        {
            while (true)
                try { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == strType && f.Visible); }
                catch (InvalidOperationException) { } // the list changed while it was read: read it again
        }

        static Form OpenForm(string strType)
        {
            Form Found = null;
            WaitFor(() => (Found = Visible(strType)) != null, strType);
            return Found;
        }

        static IEnumerable<Control> All(Control Parent) => Parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        // Reads the open message box and presses its OK, as a user does; returns its text
        public static string AnswerMessageBox()
        {
            Form Box = OpenForm("MessageBoxForm");
            string strText = (string)Box.GetType().GetField("msgbox_text", Flags).GetValue(Box);
            Box.Invoke((Action)(() => All(Box).OfType<Button>().First().PerformClick()));
            return strText;
        }

        // "..." answered with a file: its name typed in the dialog, then Open
        public void ChooseFile(string strPath)
        {
            Form.BeginInvoke((Action)(() => Get<Button>("button1").PerformClick()));
            Form Dialog = OpenForm("DialogForm");
            Dialog.Invoke((Action)(() =>
            {
                All(Dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = strPath;
                All(Dialog).OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick();
            }));
            WaitFor(() => !Dialog.Visible, "the file dialog to close");
            Read(() => 0); // the click handler has run
        }

        public void Dispose()
        {
            if (Ui.IsAlive)
                Form.BeginInvoke((Action)Form.Close);
            Assert.True(Ui.Join(30000), "the program did not close");
        }
    }

    // A socat pty pair linked as /dev/ttyUSB<N>, with the device stand-in on its far end
    public sealed class Link : IDisposable
    {
        public readonly string Port;
        readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly Process Socat;
        Process Device;
        public readonly List<string> DeviceOutput = new List<string>();

        public Link(bool bDevice = true, string strMode = "")
        {
            int n = 10;
            while (File.Exists("/dev/ttyUSB" + n))
                n++;
            Port = "/dev/ttyUSB" + n;
            Directory.CreateDirectory(Dir);
            Socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + Dir + "/device");
            App.WaitFor(() => File.Exists(Port) && File.Exists(Dir + "/device"), "the socat link");
            if (bDevice)
            {
                ProcessStartInfo Info = new ProcessStartInfo("mono", Path.Combine(App.Folder, "Device.exe") + " " + Dir + "/device " + strMode);
                Info.UseShellExecute = false;
                Info.RedirectStandardOutput = true;
                Device = Process.Start(Info);
                Device.OutputDataReceived += (s, e) => { lock (DeviceOutput) if (e.Data != null) DeviceOutput.Add(e.Data); };
                Device.BeginOutputReadLine();
            }
        }

        public bool DeviceSaid(string strText) { lock (DeviceOutput) return DeviceOutput.Any(l => l.Contains(strText)); }

        public void StopDevice()
        {
            Device.Kill();
            Device.WaitForExit();
        }

        // the adapter pulled out: its end of the link is gone, its name is left behind
        public void Unplug()
        {
            Socat.Kill();
            Socat.WaitForExit();
        }

        public void Dispose()
        {
            if (Device != null && !Device.HasExited)
                StopDevice();
            if (!Socat.HasExited)
                Unplug();
            File.Delete(Port);
            Directory.Delete(Dir, true);
        }
    }
}
