// One test a job, through Form1 as Program starts it.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Base;
using Xunit;

namespace UpdateGM.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, never in parallel.
    /// </summary>
    [Collection("Form1")]
    public class JobTests
    {
        /// <summary>
        /// Resolved from App.Folder four levels up; every test that uses the sample file depends on
        /// this path.
        /// </summary>
        public static readonly string Sample = Path.GetFullPath(Path.Combine(App.Folder, "../../../../stubs/sample.enc"));

        public static string UpdateFile(string strFrom, string strTo)
        {
            // Each copy gets a new GUID name, so no two tests share an edited file.
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".enc");
            // Replace changes every occurrence. For example, UpdateFile("Value=1", "") removes the
            // Value key from the header.
            File.WriteAllText(strPath, File.ReadAllText(Sample).Replace(strFrom, strTo));
            return strPath;
        }

        [Fact]
        public void Start_ShowsTitle_SavesSettings_ListsAdapters()
        {
            using (Link Link = new Link(false))
            using (App App = new App())
            {
                // The window title is expected to be "Загрузчик", the assembly version and the
                // user-mode name, the same name GetNameTypeText(false) returns.
                string strVersion = typeof(Form1).Assembly.GetName().Version.ToString();
                Assert.Equal("Загрузчик " + strVersion + "   Пользовательский режим", App.Read(() => App.Form.Text));
                string strSettings = File.ReadAllText(App.Settings);
                // The settings file must contain each key=value text. "ProductName=" checks only
                // that the key exists.
                foreach (string strKey in new[] { "Version=" + strVersion, "NameProgramm=GМ-Update", "TypeProgramm=GM_Update", "ProductName=", "Mode=User_Programm" })
                    Assert.Contains(strKey, strSettings);
                // The Link's port must be listed, and no /dev/ttyS port may appear, since show-all
                // is off by default.
                Assert.Contains(Link.Port, App.Ports);
                Assert.DoesNotContain(App.Ports, p => p.StartsWith("/dev/ttyS"));
                // The first port is selected. The flash button stays disabled while there is no
                // file and no confirmation.
                Assert.Equal(0, App.Read(() => App.Get<ToolStripComboBox>("toolStripComboBox1").SelectedIndex));
                Assert.False(App.Read(() => App.Get<Button>("LoadData").Enabled));
            }
        }

        [Fact]
        public void Start_UpdateMode_EnablesFlashAtOnce()
        {
            // In update mode, flashing is enabled with no file chosen and nothing confirmed.
            using (new Link(false))
            using (App App = new App("Update_Programm"))
                Assert.True(App.Read(() => App.Get<Button>("LoadData").Enabled));
        }

        [Fact]
        public void Start_WithoutAdapter_SaysSo()
        {
            // Started before App, so a thread is ready to answer the message box that start-up
            // raises when no adapter exists.
            Thread Answer = new Thread(() => Assert.Equal("Адаптер ПК не найден", App.AnswerMessageBox()));
            Answer.Start();
            using (App App = new App())
                Assert.Empty(App.Ports);
            Answer.Join();
        }

        [Fact]
        public void ChooseFile_ShowsFileInfo()
        {
            using (new Link(false))
            using (App App = new App())
            {
                // Label texts must match the sample file's header.
                App.ChooseFile(Sample);
                Assert.Equal("ГМ-1", App.Text("label7"));
                Assert.Equal("2.01", App.Text("label5"));
                Assert.Equal("1.0", App.Text("label12"));
                Assert.Contains("Файл для обновления ГМ-1\r\nВерсия обновления 2", App.Log);
                Assert.Equal(Sample, App.Read(() => App.Get<TextBox>("Field_Path").Text));
            }
        }

        [Fact]
        public void ChooseFile_WrongFormat_IsRefused()
        {
            using (new Link(false))
            using (App App = new App())
            {
                // Confirming first shows that a refused file keeps the flash button off even with
                // the box checked.
                App.Do(() => App.Get<CheckBox>("checkBox1").CheckState = CheckState.Checked);
                Thread Answer = new Thread(() => Assert.Equal("Файл имеет неверный формат", App.AnswerMessageBox()));
                Answer.Start();
                // Without the Value key, the header counts as incomplete by
                // InfoAboutDeviceFromFile.IsEmptyParametr.
                App.ChooseFile(UpdateFile("Value=1", ""));
                Answer.Join();
                Assert.Contains("Файл имеет неверный формат", App.Log);
                Assert.False(App.Read(() => App.Get<Button>("LoadData").Enabled));
                Assert.Equal("", App.Read(() => App.Get<TextBox>("Field_Path").Text));
            }
        }

        [Fact]
        public void Confirm_EnablesFlashOnlyWithAFile()
        {
            using (new Link(false))
            using (App App = new App())
            {
                // Reads the button state on the UI thread each time it is called.
                Func<bool> Flash = () => App.Read(() => App.Get<Button>("LoadData").Enabled);
                App.Do(() => App.Get<CheckBox>("checkBox1").CheckState = CheckState.Checked);
                // Confirmation alone does not enable flashing; a file is needed too. Unchecking
                // the box disables it again.
                Assert.False(Flash());
                App.ChooseFile(Sample);
                Assert.True(Flash());
                App.Do(() => App.Get<CheckBox>("checkBox1").CheckState = CheckState.Unchecked);
                Assert.False(Flash());
            }
        }

        [Fact]
        public void AdapterPlugged_RefreshesList()
        {
            using (new Link(false))
            using (App App = new App())
            {
                string strPort;
                // A second adapter appears while the program runs. The list must pick it up, be
                // re-enabled, and drop the port once the adapter is disposed.
                using (Link Plugged = new Link(false))
                {
                    strPort = Plugged.Port;
                    App.WaitFor(() => Array.IndexOf(App.Ports, strPort) >= 0, "the plugged adapter in the list");
                    App.WaitFor(() => App.Read(() => App.Get<ToolStripComboBox>("toolStripComboBox1").Enabled), "the list enabled again");
                }
                App.WaitFor(() => Array.IndexOf(App.Ports, strPort) < 0, "the unplugged adapter gone from the list");
            }
        }

        [Fact]
        public void Connect_ReadsDeviceInfo_Disconnect_ClosesPort()
        {
            using (Link Link = new Link())
            using (App App = new App())
            {
                App.ConnectToDevice();
                // The log must hold these steps as one contiguous block, in exactly this order.
                Assert.Contains("Открытие порта для связи с устройством\r\nПоиск устройства.\r\nУстройство найдено\r\nЧтение информации из устройства\r\nИнформация прочитана", App.Log);
                Assert.Equal("ГМ-1", App.Text("label2"));
                Assert.Equal("1.05", App.Text("label4"));
                Assert.Equal("1.00", App.Text("label11"));
                // The light changes asynchronously, so it is waited for rather than read at once.
                App.WaitFor(() => App.Light == Color.LightGreen, "the green light");

                // A second Connect toggles the connection off and closes the port.
                App.Connect();
                App.WaitLog("Закрытие порта связи с устройством");
                Assert.False(App.Read(() => App.Get<SerialPort>("serialPort1").IsOpen));
                Assert.Equal(Color.LightGray, App.Light);
            }
        }

        [Fact]
        public void Connect_PortGone_SaysSoAndStaysDisconnected()
        {
            using (Link Link = new Link(false))
            using (App App = new App())
            {
                // The port is removed before connecting. After the error message is answered, the
                // button must be back to its first text, unchecked, with the grey light.
                Link.Unplug();
                App.Connect();
                App.AnswerMessageBox();
                App.WaitLog("Закрытие порта связи с устройством");
                Assert.Equal("Установить соединение", App.Read(() => App.Get<ToolStripButton>("toolStripButton1").Text));
                Assert.False(App.Read(() => App.Get<ToolStripButton>("toolStripButton1").Checked));
                Assert.Equal(Color.LightGray, App.Light);
            }
        }

        /// <summary>
        /// Shared flashing scenario. strMode chooses the state the device starts in, and bErase
        /// tells whether an erase step is expected in the log.
        /// </summary>
        void Flash(string strMode, bool bErase)
        {
            using (Link Link = new Link(true, strMode))
            using (App App = new App())
            {
                App.ConnectToDevice();
                App.ChooseFile(Sample);
                App.Do(() => App.Get<CheckBox>("checkBox1").CheckState = CheckState.Checked);
                App.Click("LoadData");
                // The success message box must be answered before the device restart is logged.
                Assert.StartsWith("Прошивка обновлена успешно.", App.AnswerMessageBox());
                App.WaitLog("Перезапуск блока");
                App.WaitFor(() => App.Text("label4") == "2.01", "the new version read from the device");
                App.WaitFor(() => App.Visible("DialogMessage") == null, "the erase dialog gone", 3);
                Thread.Sleep(1000); // the device's next frames have come: Form1 parses again the frame it kept at its break
                // Counts matches only after the restart: the device information must be read
                // exactly once more, not twice.
                Assert.Single(Regex.Matches(App.Log.Substring(App.Log.IndexOf("Перезапуск блока")), "Информация прочитана"));
                // The device's own output must confirm the new firmware; on failure the assertion
                // message lists all of that output.
                Assert.True(Link.DeviceSaid("firmware 2.01 of 64 bytes"), string.Join("\n", Link.DeviceOutput));
                // An erase is expected only when the device starts outside its loader.
                Assert.Equal(bErase, App.Log.Contains("Удаление прошивки"));
                App.WaitFor(() => App.Read(() => App.Get<ToolStripButton>("toolStripButton1").Enabled), "the connect button enabled");
                // After flashing, the confirmation box must be cleared again.
                Assert.False(App.Read(() => App.Get<CheckBox>("checkBox1").Checked));
            }
        }

        [Fact]
        public void Flash_FromApplication_ErasesSendsAllAndResets() => Flash("", true);

        [Fact]
        public void Flash_DeviceInLoader_SendsWithoutErase() => Flash("loader", false);

        [Theory]
        [InlineData("TypeDevice=1", "TypeDevice=2", "Тип прибора из файла и тип из устройства не совпадают")]
        [InlineData("VersionHard=1", "VersionHard=2", "Тип версии платы из файла и тип из устройства не совпадают")]
        public void Flash_OtherDeviceOrBoard_IsRefused(string strFrom, string strTo, string strMessage)
        {
            using (Link Link = new Link())
            using (App App = new App())
            {
                App.ConnectToDevice();
                App.ChooseFile(UpdateFile(strFrom, strTo));
                App.Do(() => App.Get<CheckBox>("checkBox1").CheckState = CheckState.Checked);
                // BeginInvoke keeps the test thread free to answer the message box that the click
                // raises.
                App.Form.BeginInvoke((Action)(() => App.Get<Button>("LoadData").PerformClick()));
                Assert.Equal(strMessage, App.AnswerMessageBox());
                // Waits long enough for any erase or data to have reached the device before
                // checking.
                Thread.Sleep(1000);
                Assert.DoesNotContain("Удаление прошивки", App.Log);
                // Neither data nor an erase command may reach the device after a refusal.
                Assert.False(Link.DeviceSaid("Data") || Link.DeviceSaid("erased"));
            }
        }

        [Fact]
        public void Watchdog_DeviceGone_LightRedThenGreyAndListCleared()
        {
            using (Link Link = new Link())
            using (App App = new App())
            {
                App.ConnectToDevice();
                App.WaitFor(() => App.Light == Color.LightGreen, "the green light");
                // Once the device stops answering, the light must first turn red, then grey with
                // the port list emptied.
                Link.StopDevice();
                App.WaitFor(() => App.Light == Color.Red, "the red light", 3);
                App.WaitFor(() => App.Light == Color.LightGray && App.Ports.Length == 0, "the grey light and an empty list", 25);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // closed while the device is searched for
        public void Close_EndsThreads(bool bDevice)
        {
            App App;
            using (new Link(bDevice))
            using (App = new App())
            {
                // With no device, Connect keeps searching, which the red light shows.
                App.Connect();
                if (bDevice)
                    App.WaitLog("Информация прочитана");
                else
                {
                    App.WaitFor(() => App.Light == Color.Red, "the red light");
                    Thread.Sleep(250); // between two rounds of Transmission, which ends at its next round
                }
            }
            // Both threads must have ended once App is disposed, whether a device answered or not.
            Assert.False(App.Get<Thread>("ThDataTransmission").IsAlive);
            Assert.False(App.Get<Thread>("ThSms").IsAlive);
        }

        [Fact]
        public void Start_RunsUpdateForm()
        {
            using (new Link(false))
            {
                // Runs Launcher.exe under mono in the application folder and captures its standard
                // output.
                ProcessStartInfo Info = new ProcessStartInfo("mono", "Launcher.exe");
                Info.WorkingDirectory = App.Folder;
                Info.UseShellExecute = false;
                Info.RedirectStandardOutput = true;
                using (Process Program = Process.Start(Info))
                {
                    // Only the first output line matters, so the process is killed right after
                    // reading it.
                    string strLine = Program.StandardOutput.ReadLine();
                    Program.Kill();
                    Assert.Equal("UpdateForm: Launcher " + typeof(Form1).Assembly.GetName().Version, strLine);
                }
            }
        }
    }
}
