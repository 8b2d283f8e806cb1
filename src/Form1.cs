/*
 * Updates a device's firmware over a serial port and shows what the device and the chosen update
 * file report about themselves. The constructor lays out the form, writes settings, fills the port
 * list and starts the Transmission watchdog thread. button1_Click parses an update file into
 * ReadInfoFromFile and InfoAboutDeviceFromFile, and toolStripButton1_Click_1 opens the port and
 * starts the Interrogation thread, which sends search frames until the device answers.
 * serialPort1_DataReceived splits incoming bytes into frames and, for each valid one, acts on the
 * static State flags: read info, clear, send the next file packet, reset. The counters
 * nCountConnecting and nCountNotConnecting are shared with the watchdog under locker, and worker
 * threads reach controls through the Invoke helpers SetText, SetTextRichEdit and
 * ClearToolProgress.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using ThreadState = System.Threading.ThreadState;

using Base;
using BaseWinForm;

namespace UpdateGM
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Used with BeginInvoke so that OpenPort and ClosePort run later on the UI thread that
        /// owns the form.
        /// </summary>
        private delegate void InvokeDelegate();
        /// <summary>
        /// Each of these delegates has the signature of one helper below (SetText, SetTextRichEdit,
        /// UpdateForm, SetClickButton, ClearToolProgress), and that helper wraps itself in it to
        /// call itself again through Invoke when it is reached from a worker thread.
        /// </summary>
        private delegate void OnTextOnForm(Label labelForChange, string moreText);
        private delegate void OnTextOnRichEdit(RichTextBox labelForChange, string moreText, bool bAddNewString = true); 
        private delegate void OnUpdateForm(System.Windows.Forms.Form dig);
        private delegate void SetControl(ToolStrip ToolBarForChange);
        private delegate void OnClearStripProgress(System.Windows.Forms.Form dig, ToolStripProgressBar Bar);

        /// <summary>
        /// Set to this form in the constructor. TickFindAdapter and TickDeleteAdapter cast this
        /// field back to Form1 rather than using the argument they are started with.
        /// </summary>
        public static object m_form;
        /// <summary>
        /// Tick count of the Interrogation loop, one tick per 100 ms sleep. A search frame is sent
        /// once it passes 10.
        /// </summary>
        public int m_nCounterSms;
        /// <summary>
        /// While true, the next Interrogation tick restarts the count instead of sending, and the
        /// flag is then set back to false.
        /// </summary>
        public Boolean m_bCounterSms;
        /// <summary>
        /// Controls the do-while in serialPort1_DataReceived. It starts true, and any branch that
        /// finds only an incomplete frame sets it false so that the loop ends and the leftover
        /// bytes wait for the next DataReceived event.
        /// </summary>
        private Boolean m_bExit;
        /// <summary>
        /// Records that a clear was started in master mode. The Reset step then puts State.bMaster
        /// back and re-runs the same frame instead of starting a new search thread.
        /// </summary>
        Boolean bOldStateMaster;

        /// <summary>
        /// Watchdog thread running Transmission. It lives from the constructor until FormClosed
        /// stops or aborts it.
        /// </summary>
        private Thread ThDataTransmission;
        /// <summary>
        /// Holds the newest adapter-list refresh thread. Each device-change message replaces the
        /// reference, and an earlier thread keeps running on its own.
        /// </summary>
        private Thread FindComPort;
        /// <summary>
        /// Runs Interrogation, the search loop. The loop never returns by itself, so every restart
        /// first aborts a live instance or relies on DataReceived aborting it when the device
        /// answers.
        /// </summary>
        private Thread ThSms;
        /// <summary>
        /// Clearing dialog started by LoadData_Click. It is aborted when packet index 1 is reached.
        /// </summary>
        private Thread Popup;
        /// <summary>
        /// Success message started when all packets have been sent. It is also aborted at packet
        /// index 1 of a later load.
        /// </summary>
        private Thread PopupEnd;
        /// <summary>
        /// Address that received frames must carry in byte 2 (0 is also accepted). It is passed by
        /// ref to the ReadData builders, so they can change it. LoadData_Click and the end of the
        /// active search compare it with 253 to choose their path.
        /// </summary>
        public static byte m_byFindAddressDevice = 253;
        /// <summary>
        /// Guards the two link counters and the BytesToRead reads that update them, shared between
        /// serialPort1_DataReceived and Transmission.
        /// </summary>
        private static Object locker = new Object();
        private static Object lockerStopTh = new Object();
        private string m_strVersion = String.Empty;
        /// <summary>
        /// Path of the last update file that parsed correctly. Empty means no usable file, and then
        /// neither checkBox1 nor button1_Click will enable LoadData.
        /// </summary>
        private string m_strPathFile = String.Empty;
        /// <summary>
        /// Always ends with a backslash, set so in the constructor, so file names can be appended
        /// directly.
        /// </summary>
        private string m_strPath_Direct; //Папка программы

        /// <summary>
        /// Valid frames counted since the last watchdog pass. Transmission reads it to choose green
        /// or red and then zeroes it.
        /// </summary>
        private int nCountConnecting;
        /// <summary>
        /// Consecutive watchdog passes (500 ms each) that found no bytes waiting. DataReceived
        /// zeroes it on every event, and above 30 (about 15 s) the watchdog treats the link as
        /// lost.
        /// </summary>
        private int nCountNotConnecting;

        /// <summary>
        /// Writes go to whichever file PathIniFile named last: TypeProgramm.cn first, then 1.ini
        /// from the middle of the constructor.
        /// </summary>
        private CReadAndSaveConfig SaveConfig = new CReadAndSaveConfig();
        // выбор названия прибора
        private DescriptionTypDevice TypeDeviceText;
        /// <summary>
        /// Separate instance from UpdateControl below. Its lockerFindAdapter guards the system port
        /// scan, while the stop flag and its lock are read from UpdateControl, so shutdown code has
        /// to use that same instance.
        /// </summary>
        private Interface Control = new Interface();
        /// <summary>
        /// Last light state chosen by this form. Transmission paints the list red only when this is
        /// not Grey, so a port the user has disconnected is not reported as failing.
        /// </summary>
        public LightComPort Light = LightComPort.Grey;

        /// <summary>
        /// Parses received frames (GetData returns whether the checksum matched) and fills the
        /// outgoing command frames for the update protocol.
        /// </summary>
        private ReadData Data = new ReadData(TypeDeviceGM.GM_Update);

        // Буфер данных пришедших из порта связи
        List<byte> ReadInfo;
        //  Буфер данных пришедших из файла обновления
        List<DataFromFile> ReadInfoFromFile;

        // Запись/чтение файла
        CReadWriteFile ReadWriteFile;

        /// <summary>
        /// Counts Get_Info requests sent. Only the first one writes the log line, and the count
        /// returns to 0 when a plain acknowledgement is sent in the idle state.
        /// </summary>
        private int nCountInfo; // Счетчик чтения информации

        /// <summary>
        /// Owns m_StopProgramm and lockerInterface, which tell the Transmission thread to stop.
        /// </summary>
        Interface UpdateControl = new Interface();

        /// <summary>
        /// Port list plus ArrayOk, the outgoing frame buffer shared by Interrogation, Reboot and
        /// DataReceived. Bytes 1 and 3 of every accepted frame are copied into ArrayOk, so replies
        /// reuse them.
        /// </summary>
        CConfigPort Port;

        /// <summary>
        /// Steps run in order: build controls, adjust layout, work out the program folder, write
        /// settings, list ports, warn if no adapter was found, start the watchdog, maybe launch
        /// UpdateForm.exe, and enable LoadData in Update_Programm mode.
        /// </summary>
        public Form1()
        {
            // Must run first, because every later step reads or changes the controls it creates.
            InitializeComponent();

            // название прибора
            TypeDeviceText = new DescriptionTypDevice();
            // Буфер данных пришедших из порта связи
            ReadInfo = new List<byte>();
            //  Буфер данных пришедших из файла обновления
            ReadInfoFromFile = new List<DataFromFile>();

            // Image 0 is the disconnected icon and image 1 the connected one, the same pairing
            // toolStripButton1_Click_1 uses.
            toolStripButton1.Image = imageList1.Images[0];
            m_form = this;
            // расширяем всё для Win7 (+3)
            groupBox1.Left = groupBox2.Left = groupBox3.Left = groupBox4.Left = (2);
            // groupBox1 grows by its new Left plus 1. With the designer width of 449 it becomes
            // 452, and groupBox2 gets the same value.
            groupBox2.Width = groupBox1.Width = groupBox1.Width + (groupBox1.Left + 1);
            groupBox3.Width = groupBox2.Width;
            groupBox4.Width = groupBox2.Width;
            // With the designer height of 92 the box becomes 90.
            groupBox1.Height = groupBox1.Height - 2;
            // The log box is 20 px narrower than its group box. With 452 that gives 432.
            TextBox.Width = (groupBox3.Width - 20);
            // Overrides the designer's ButtonHighlight colour with black so the notice text can be
            // read.
            Description.ForeColor = Color.FromArgb(0, 0, 0);
            TextBox.ReadOnly = true;

            // Moves the board-version pair in the file box up 10 px (from 45 to 35) and places the
            // value label right after its caption, so it lines up with the software-version row.
            label12.Top = label9.Top = label9.Top - 10;
            label9.Left = label6.Left;
            label12.Left = label9.Right;

            // Same shift for the device box: label10 goes from 46 to 36, and label11 starts where
            // label10 ends.
            label11.Top = label10.Top = label10.Top - 10;
            label11.Left = label10.Right;

            // папка программы
            if (Application.StartupPath[Application.StartupPath.Length - 1] == '\\')
                m_strPath_Direct = Application.StartupPath;
            else
                m_strPath_Direct = Application.StartupPath + '\\';

            // запись в файл тип програмиы
            SaveConfig.PathIniFile(m_strPath_Direct + "TypeProgramm.cn");
            // Reads from the TypeProgramm.cn path set just above. The version, name and type
            // writes that follow go to that same file until PathIniFile switches to 1.ini.
            SaveConfig.ReadTypeProgram();

            // Определение версии программы
            CSettingProgramm.SetVersionProgramm(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // The version is stored first so that GetVersionProgramm, used here and in the title,
            // returns the assembly version.
            SaveConfig.SaveIniFileVersion(CSettingProgramm.GetVersionProgramm());
            
            this.Text = "Загрузчик " + CSettingProgramm.GetVersionProgramm() + "   " + CSettingProgramm.GetNameTypeText(false);
                       
            SaveConfig.SaveIniFileNameProgramm("GМ-Update");
            SaveConfig.SaveIniFileTypeProgramm(TypeDeviceGM.GM_Update.ToString());
            // Element 0 is the program path, so the product name is its file name without
            // extension: ...\Loader.exe gives Loader.
            String[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 0)
            {
                SaveConfig.SaveIniFileProductName(Path.GetFileNameWithoutExtension(args[0]));
            }            
            // File.Delete does nothing if the file is absent in the program folder.
            File.Delete(m_strPath_Direct + "Copy.exe");

            // The port set depends on the program type. GetSystemNameCom fills the list before
            // CountPort and SearchNameComPort are used.
            Port = new CConfigPort(CSettingProgramm.GetTypeProgram());
            Port.GetSystemNameCom();

            String sName = null;
            // Only indexes for which SearchNameComPort returns true add a name. sName is reset
            // each time so a name from an earlier index is never added twice.
            for(int I=0; I<Port.CountPort(); I++)
            {
                sName = null;
                if (Port.SearchNameComPort(I, ref sName) == true)
                {
                    toolStripComboBox1.Items.Add(sName);
                }                
            }
            // проверка PKи выборка их из всех
            if (Port.CountPortPK() > 0) 
                toolStripComboBox1.SelectedIndex = 0;

            // проверка на все порты
            if (CSettingProgramm.bShowAllPort && Port.CountPort() > 0)
                toolStripComboBox1.SelectedIndex = 0;
            // PK
            if (Port.CountPortPK() > 0)
            {
                // The list is reformatted only when at least one adapter port was found.
                Control.ShowListComPort(this, toolStripComboBox1); // отображение списка иеющихся  Com портов
            }
            // DropDownList allows only listed names, so GetNameComPort later always gets an index
            // from the list or -1.
            toolStripComboBox1.DropDownStyle = ComboBoxStyle.DropDownList; // запрет на редактирования этого поля

            SaveConfig.PathIniFile(m_strPath_Direct + "1.ini");
            
            // The notice tells the user that device data and settings are erased and that power
            // must stay on, which is the condition checkBox1 asks them to accept.
            Description.Text = "Данная программа предназначена для обновления \r\nпрограммного обеспечения приборов компании ТехПример. \r\nВ процессе использования данного ПО данные и настройки \r\nприборов будут удалены! Не отключайте питание блока \r\nи не отсоединяйте блок до окончания работы с программой";

            Control.LightListComPort(this, toolStripComboBox1, LightComPort.Grey);
            Path_File.Text = "Путь к файлу обновления";

            toolStripButton1.Image = imageList1.Images[0];

            // проверка есть ли подключенный com порт, проверяем при запуске
            String s = null;
            // Concatenates the info of every port. With no ports s stays null, and IsNullOrEmpty
            // treats that as no adapter found.
            for (int i = 0; i < Port.CountPortInfo(); i++)
            {
                s = s + Port.GetSystemInfoPort(i);
            }
            const string caption = "Адаптер ПК";
            // The warning appears only when not all ports are shown, no adapter info exists and
            // the mode is not Update_Programm. It does not stop startup.
            if ((CSettingProgramm.bShowAllPort==false) && String.IsNullOrEmpty(s) && (CSettingProgramm.GetTypeProgram() != TypeProgramm.Update_Programm))
            {
                // без изменений COMпорты не найдены
                s = "Адаптер ПК не найден";
                System.Windows.Forms.MessageBox.Show(s, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            m_strVersion = CSettingProgramm.GetVersionProgramm();

            // The watchdog thread starts here and runs until FormClosed sets m_StopProgramm.
            ThDataTransmission = new Thread(Transmission);
            // The form is passed as the thread argument, and Transmission casts it back to reach
            // the port, counters and controls.
            ThDataTransmission.Start(this);

            // Starts UpdateForm.exe when it sits next to the program, except in PC_Programm mode.
            // The process is not waited on or tracked.
            if ((CSettingProgramm.GetTypeProgram() != TypeProgramm.PC_Programm) && (File.Exists(m_strPath_Direct + "UpdateForm.exe")))
            {
                Process program1 = new Process();
                program1.StartInfo.FileName = m_strPath_Direct + "UpdateForm.exe";
                program1.Start();
            }

            // In Update_Programm mode LoadData is enabled even without a file, and LoadData_Click
            // then skips its type and board checks.
            if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Update_Programm)
            { LoadData.Enabled = true; } // активная без выбора файла
        }


        //-------------------------------------------------------------------------------------------------
        protected override void WndProc(ref Message m)
        {
            // Standard Windows device-change message and event codes. Only serial-port arrivals
            // and removals are acted on.
            const int WM_DEVICECHANGE = 0x0219;
            const int DBT_DEVICEARRIVAL = 0x8000;
            const int DBT_DEVICE_REMOVECOMPLETE = 0x8004;
            const int DBT_DEVTYP_PORT = 0x0003;
            // Both branches read the header at LParam only after checking WParam, because that
            // pointer refers to a broadcast header only for arrival and removal events.
            if (m.Msg == WM_DEVICECHANGE)
            {
                switch ((int)m.WParam)
                {
                    // A refresh thread is used so the message loop is not blocked while the port
                    // list is scanned and the dialog is shown.
                    case DBT_DEVICEARRIVAL:
                        DEV_BROADCAST_HDR Arrival = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_HDR));

                        if (Arrival.dbch_devicetype == DBT_DEVTYP_PORT)
                        {
                            FindComPort = new Thread(TickFindAdapter);
                            FindComPort.Start(this);
                        }
                        break;

                    case DBT_DEVICE_REMOVECOMPLETE:
                        DEV_BROADCAST_HDR Removal = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_HDR));

                        if (Removal.dbch_devicetype == DBT_DEVTYP_PORT)
                        {
                            FindComPort = new Thread(TickDeleteAdapter);
                            FindComPort.Start(this);
                        }
                        break;
                    default:
                        break;
                };
            }
            // Always called, so every other message, and device changes too, still get the base
            // form handling.
            base.WndProc(ref m);
        }
        //-------------------------------------------------------------------------------------------------
        private void button1_Click(object sender, EventArgs e)
        {
            // Any failure, such as a bad type number in the file, is written to the error file and
            // the form keeps its previous state.
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Hex files (*.enc)|*.enc";
                // Cancelling leaves the current file, labels and LoadData state untouched.
                if (openFile.ShowDialog() != DialogResult.OK)
                    return;
                // сбрасываем предыдущую информацию
                InfoAboutDeviceFromFile.strTypeDevice = String.Empty;
                InfoAboutDeviceFromFile.strVersionSoft = String.Empty;
                InfoAboutDeviceFromFile.strRevisionSoft = String.Empty;
                InfoAboutDeviceFromFile.strValue = String.Empty;

                // Cleared so packets from an earlier file cannot be sent with the new one.
                ReadInfoFromFile.Clear();
                // Декодирую файл и записываю во временный файл
                ReadWriteFile = new CReadWriteFile(openFile.FileName, TypeProgramm.Update_Programm, false);
                // выбираю из файла только нужные данные и кладу их в банк
                ReadWriteFile.ReadTextFile(ref ReadInfoFromFile);

                this.Update();

                // One progress step per packet: a file of 120 packets gives a maximum of 120.
                toolStripProgressBar1.Value = 0;
                toolStripProgressBar1.Maximum = ReadInfoFromFile.Count;
                // если запись не верна
                if (InfoAboutDeviceFromFile.IsEmptyParametr() == true)
                {
                    const string Error = "Файл имеет неверный формат";
                    SetTextRichEdit(TextBox, Error, true);
                    System.Windows.Forms.MessageBox.Show(Error, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Здесь обработка, что не получилось считать из файла данные
                    if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Update_Programm)
                        LoadData.Enabled = true;
                    else
                        LoadData.Enabled = false;
                    // Скажем программе, что мы не получили данных из файла, (что бы не прошиваться)
                    m_strPathFile = Field_Path.Text = String.Empty;
                    label7.Text = String.Empty;
                    label5.Text = String.Empty;
                    return;
                }
                // Определяем путь к файлу
                m_strPathFile = Field_Path.Text = openFile.FileName;
                // Если файл обновления подходит, а мы ознакомились с условиями использования программы
                // выделяем кнопку "обновить"
                if ((checkBox1.Checked == true) && (String.IsNullOrEmpty(m_strPathFile) != true))
                {
                    LoadData.Enabled = true;
                }

                // Запись версии файла обновления в окно лога
                TextBox.AppendText("Файл для обновления " + TypeDeviceText.Name[Convert.ToInt32(InfoAboutDeviceFromFile.strTypeDevice)] + "\r\n");
                TextBox.AppendText("Версия обновления " + InfoAboutDeviceFromFile.strVersionSoft + "\r\n");
                
                label7.Text = TypeDeviceText.Name[Convert.ToInt32(InfoAboutDeviceFromFile.strTypeDevice)];
                // Shown as version.revision: "2" and "5" give 2.5.
                label5.Text = InfoAboutDeviceFromFile.strVersionSoft + "." + InfoAboutDeviceFromFile.strRevisionSoft;

                label12.Text = InfoAboutDeviceFromFile.strVersionHard + "." + InfoAboutDeviceFromFile.strRevisionHard;

                // In Update_Programm mode LoadData is enabled without the checkbox.
                if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Update_Programm)
                    LoadData.Enabled = true;
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void TickFindAdapter(Object form)
        {
            // Runs on a FindComPort thread. It shows a progress dialog, clears and hides the port
            // list, rebuilds it with UpdateList, enables the controls again and hides the dialog.
            try
            {
                // The thread argument is ignored, and the form comes from the static m_form set in
                // the constructor.
                Form1 f = (Form1)m_form;
                DialogMessage dig = new DialogMessage();
                dig.Show();
                dig.Update();
                // The three DialogForm calls set the dialog's button, progress bar and caption
                // before any list change, so the dialog is visible during the scan.
                Control.DialogForm(dig, StatusDialog.show_all, "", dig.button1, null, null);
                Control.DialogForm(dig, StatusDialog.show_rechange, "", null, dig.progressBar1, null);
                Control.DialogForm(dig, StatusDialog.show_info, "Обновления списка 'Адаптеров ПК'", null, null, dig.label1);
                // Clear, disable and hide run before UpdateList so no stale name can be chosen
                // while the list is rebuilt.
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Clear, toolStripComboBox1, toolStripButton1);
                // обновляем дингло бокс
                dig.Update();

                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.Enable_False, toolStripComboBox1, toolStripButton1);
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Visible, toolStripComboBox1, toolStripButton1);
                dig.Update();
                f.UpdateList();
                
                dig.Update();
                // Passing true with Enable_False is the call used here to turn the controls back
                // on after the rebuild.
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, true, null, TypeActionForControl.Enable_False, toolStripComboBox1, toolStripButton1);
                dig.Update();
                Control.DialogForm(dig, StatusDialog.hide_all, "", null, null, null);
            }
            catch (Exception error)
            {
                CError.WriteErrorFile(error);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void TickDeleteAdapter(Object form)
        {
            // Runs the same sequence as TickFindAdapter, started when a port is removed instead of
            // added.
            try
            {
                // Like TickFindAdapter, this uses m_form and not the thread argument.
                Form1 f = (Form1)m_form;
                DialogMessage dig = new DialogMessage();
                dig.Show();
                dig.Update();
                Control.DialogForm(dig, StatusDialog.show_all, "", dig.button1, null, null);
                Control.DialogForm(dig, StatusDialog.show_rechange, "", null, dig.progressBar1, null);
                Control.DialogForm(dig, StatusDialog.show_info, "Обновления списка 'Адаптеров ПК'", null, null, dig.label1);
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Clear, toolStripComboBox1, toolStripButton1);
                // обновляем дингло бокс
                dig.Update();
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.Enable_False, toolStripComboBox1, toolStripButton1);
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Visible, toolStripComboBox1, toolStripButton1);
                dig.Update();
                f.UpdateList();
                dig.Update();
                Control.SetActionControlButton(f.toolStrip1, TypWindows.Form1, true, null, TypeActionForControl.Enable_False, toolStripComboBox1, toolStripButton1);

                dig.Update();

                Control.DialogForm(dig, StatusDialog.hide_all, "", null, null, null);
            }
            catch (Exception error)
            {
                CError.WriteErrorFile(error);
            }
        }
        //-------------------------------------------------------------------------------------------------
        public void UpdateList()
        {
            // проверка список com портов
            String sName = null;
            // The system port scan is serialized on lockerFindAdapter, because both refresh
            // threads call UpdateList and may run at the same time.
            lock (Control.lockerFindAdapter)
            {
                Port.GetSystemNameCom();
            }
            // проверяем наличие виртуального компорта
            for (byte i = 0; i < Port.CountPort(); i++)
            {
                sName = null;
                // проверяем COM порты
                if (Port.SearchNameComPort(i, ref sName) == true)
                {
                    // Names are added through SetActionControlButton rather than directly, because
                    // this runs on a refresh thread, not the UI thread.
                    Control.SetActionControlButton(toolStrip1, TypWindows.Form1, false, sName, TypeActionForControl.ComboBox_AddItem, toolStripComboBox1, toolStripButton1);
                }
            }
            // When adapters exist the list is reformatted and the selection set again through
            // ComboBox_SelectNada.
            if (Port.CountPortPK() > 0)
            {
                Control.ShowListComPort(this, toolStripComboBox1);
                Control.SetActionControlButton(toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_SelectNada, toolStripComboBox1, toolStripButton1);
            }

        }
        //-------------------------------------------------------------------------------------------------
        private void checkBox1_CheckStateChanged(object sender, EventArgs e)
        {
            // Both a parsed file and the checkbox are needed. Example: a file is loaded but the
            // box is unchecked, so LoadData is disabled. This also applies in Update_Programm
            // mode, where the constructor had enabled it.
            if ((checkBox1.Checked == true) && (String.IsNullOrEmpty(m_strPathFile) != true))
            {
                LoadData.Enabled = true;
            }
            else
                LoadData.Enabled = false;
        }
        //-------------------------------------------------------------------------------------------------
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread. It appends the new bytes to ReadInfo and
            // loops until no complete frame is left at the front, acting on State for each frame
            // whose checksum matches.
            try
            {
                // While this stays true the loop goes on to the next frame. Branches that see only
                // part of a frame set it false.
                m_bExit = true; // А вдруг что не пойдет, выйдем из цикла
                int nLen; // длина ответа
                Int32 nBytesToRead = 0;
                // читаем пришедшую информацию
                if (serialPort1 != null && serialPort1.IsOpen == true)
                {
                    // BytesToRead is read and the no-data count zeroed under the watchdog's lock,
                    // so a pass of Transmission cannot count an empty buffer between them.
                    lock (locker)
                    {
                        nBytesToRead = serialPort1.BytesToRead;
                        nCountNotConnecting = 0;
                    }
                }
                // When the port is closed the count stays 0, so nothing is read or added.
                byte[] Received = new byte[nBytesToRead];

                if (serialPort1.IsOpen == true)
                {
                    serialPort1.Read(Received, 0, nBytesToRead);
                }
                for (Int32 i = 0; i < nBytesToRead; i++)
                {
                    ReadInfo.Add(Received[i]);
                }
                // устройство найдено, прием информации начат, закрываем поиск
                if (ThSms.IsAlive == true)
                {
                    SetTextRichEdit(this.TextBox, "Устройство найдено", true);
                    ThSms.Abort();
                }

                do
                {
                    if (ReadInfo.Count > 0)
                    {
                        // Frame checks in order: byte 0 is 170, byte 1 is 50, 0 or 255, byte 2 is
                        // the expected address or 0, and byte 4 is the length. Bytes are waited
                        // for whenever the buffer is too short for the next check.
                        if (ReadInfo[0] == 170)
                        {
                            if (ReadInfo.Count > 1)
                            {
                                if ((ReadInfo[1] == 50) || (ReadInfo[1] == 0) || (ReadInfo[1] == 0xFF))
                                {
                                    if (ReadInfo.Count > 2)
                                    {
                                        if (m_byFindAddressDevice == ReadInfo[2] || ReadInfo[2] == 0)
                                        {
                                            if (ReadInfo.Count > 4)
                                            {
                                                if (ReadInfo[4] >= 0)
                                                {
                                                    // A full frame is nLen + 6 bytes. With byte 4 = 27
                                                    // it is 33 bytes, the same layout the packet sender
                                                    // below builds: five header bytes, nLen bytes from
                                                    // index 5, and the checksum last.
                                                    nLen = (ReadInfo[4]);
                                                    // Если длины для проверка КСС достаточно
                                                    if (nLen + 6 <= ReadInfo.Count)
                                                    {
                                                        byte[] Frame = new byte[nLen + 6];
                                                        Boolean bCrcOk = false; // проверка контрольной суммы из полученной информации
                                                        // считываем массив, проверяем его контрольную сумму
                                                        for (int i = 0; i < nLen + 6; i++)
                                                        {
                                                            Frame[i] = ReadInfo[i];
                                                        }
                                                        // Frames whose second byte is 255 skip GetData, so
                                                        // bCrcOk stays false. Every branch below that sends
                                                        // something is skipped, nCountConnecting is not
                                                        // raised, and the frame is only removed from the
                                                        // buffer.
                                                        if (ReadInfo[1] != 255)
                                                        {
                                                            // В момент очистки и смены ключа связь просто не работает, возникает ошибка
                                                            if (State.nIndexData == 0 && State.bAesSetLoad == true)
                                                            {
                                                                // The pause blocks this event handler, so bytes
                                                                // arriving meanwhile wait in the driver buffer and
                                                                // are read by a later event.
                                                                Thread.Sleep(3000);
                                                            }

                                                            // The checksum result decides every step below. A
                                                            // frame with a bad checksum still counts for the
                                                            // link light but sends nothing.
                                                            bCrcOk = Data.GetData(Frame, TypeDeviceGM.GM_Update);

                                                            // Bytes 1 and 3 of the answer are kept in ArrayOk,
                                                            // so the command built next echoes them. In master
                                                            // mode byte 3 is also passed through IncCounter.
                                                            Port.ArrayOk[1] = Frame[1];
                                                            Port.ArrayOk[3] = Frame[3];
                                                            // обработка, если это первый раз, то после того, как нашлось устройство, запускаю поток чтения информации
                                                            if (State.bFindDeviceAtClear == true)
                                                            {
                                                                if (bCrcOk == true)
                                                                {
                                                                    State.bClearCrc = false;

                                                                    ThSms = new Thread(Interrogation);
                                                                    ThSms.Start(this);

                                                                    State.bFindDeviceAtClear = false;
                                                                    State.bActiveLoad = true;
                                                                }
                                                            }

                                                            // Counted for the watchdog, which turns the light
                                                            // green when this count is non-zero for a 500 ms
                                                            // window.
                                                            if (serialPort1.IsOpen == true)
                                                            {
                                                                lock (locker)
                                                                {
                                                                    nCountConnecting++;
                                                                }
                                                            }
                                                        }

                                                        // With the default address 253 and an active search,
                                                        // a valid frame moves to reading info and marks the
                                                        // load to start as soon as that info has been read.
                                                        if (m_byFindAddressDevice == 253 && State.bActiveLoad == true)
                                                        {
                                                            // при точном совпадении прогрессбар остается на 100, значит считать информацию
                                                            if (bCrcOk == true)
                                                            {
                                                                State.bActiveLoad = false;
                                                                State.bGetInfoSystem = true;
                                                                State.bStartLoad = true;
                                                            }
                                                        }
                                                        // если обновление информации в окне
                                                        if (State.bUpdateInfoOnForm == true)
                                                        {
                                                            if (bCrcOk == true)
                                                            {
                                                                // Version labels are filled only when GetTypeHex
                                                                // returns 0, and "----" is shown otherwise.
                                                                if (InfoAboutDevice.GetTypeHex() == 0) // 0-Bin 1-hex
                                                                {
                                                                    SetText(label4, (InfoAboutDevice.GetProgrammSoft().ToString() + "." + InfoAboutDevice.GetRevisionProgrammSoftString()));
                                                                    SetText(label11, (InfoAboutDevice.GetRevisionHard().ToString() + "." + InfoAboutDevice.GetVersionHardString()));
                                                                }
                                                                else
                                                                {
                                                                    SetText(label4, ("----"));
                                                                    SetText(label11, ("----"));
                                                                }
                                                                // The device's type number is an index into the same
                                                                // name table used for the file, so type 3 in both
                                                                // shows the same name.
                                                                SetText(label2, TypeDeviceText.Name[InfoAboutDevice.GetTypeDevice()]);
                                                                SetTextRichEdit(TextBox, "Информация прочитана", true);
                                                                State.bUpdateInfoOnForm = false;
                                                                // запуск прошивки после чтения информации
                                                                if (State.bStartLoad == true)
                                                                {
                                                                    // LoadData_Click runs on the UI thread through Invoke
                                                                    // with null arguments. Its type and board checks
                                                                    // compare the file with the info just read.
                                                                    Invoke(new EventHandler(LoadData_Click), new object[] { null, null });
                                                                    // Cleared after the call, so the load starts
                                                                    // automatically only once for each info read.
                                                                    State.bStartLoad = false;
                                                                }
                                                                // после перезапуска блока возвращаем управление
                                                                if (State.bCloseConnect == true)
                                                                {
                                                                    Control.SetActionControlButton(toolStrip1, TypWindows.Form1_Button, true, null, TypeActionForControl.Enable_False, null, toolStripButton1, null);
                                                                    Control.SetActionControlButton(toolStrip1, TypWindows.Form1_CheckBox, false, null, TypeActionForControl.Enable_False, null, null, this.checkBox1);
                                                                    State.bCloseConnect = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        // продолжаю опрос
                                                        if (State.bActiveLoad == false && State.bFindDeviceAtClear == false  && 
                                                            State.bReset == false && State.bAesSet == false && 
                                                            State.bClearCrc == false && State.bGetInfoSystem == false &&
                                                            State.bUpdateInfoOnForm == false)
                                                        {
                                                            // хотя нужно использовать еще и перед этим данные значение
                                                            if (bCrcOk == true)
                                                            {
                                                                // ArrayOk and the address are passed by ref, and
                                                                // both may be changed by the builder before the
                                                                // write.
                                                                Data.CrcUpdateOk(ref Port.ArrayOk, ref m_byFindAddressDevice);

                                                                if (serialPort1.IsOpen == true)
                                                                    serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                                                nCountInfo = 0;
                                                            }
                                                        }
                                                        // если нужно обновление, очищаем crc
                                                        if (State.bClearCrc == true)
                                                        {
                                                            if (bCrcOk == true)
                                                            {

                                                                byte[] Ok = new byte[7]; // очищаем crc иначе не обновиться
                                                                SetTextRichEdit(this.TextBox, "Удаление прошивки", true);
                                                                Data.SetDefaultReset(ref Ok, TypeOperationGMUpdate.Clear_Crs);

                                                                // In master mode bytes 1 and 2 come swapped from
                                                                // ArrayOk[2] and ArrayOk[1], and byte 3 is the
                                                                // incremented counter. Otherwise byte 1 is the
                                                                // device address and byte 3 is echoed. Example:
                                                                // ArrayOk[1] = 50 gives Ok[2] = 50.
                                                                Ok[1] = (State.bMaster) ? Port.ArrayOk[2] : m_byFindAddressDevice;
                                                                if (State.bMaster)
                                                                    Ok[2] = Port.ArrayOk[1];
                                                                // Это же соединение, значит счетчик можно увеличить, так мы точно его серединку
                                                                // будем знать какой будет стоять на бою
                                                                if (State.bMaster)
                                                                    Ok[3] = (byte)Data.IncCounter(Port.ArrayOk[3]);
                                                                else
                                                                    Ok[3] = Port.ArrayOk[3];
                                                                // The checksum goes into the last byte and is
                                                                // computed after all other bytes are set, so any
                                                                // change to a header byte has to come before this
                                                                // line.
                                                                Ok[6] = (byte)Data.GetCrc(Ok);

                                                                if (serialPort1.IsOpen == true)
                                                                    serialPort1.Write(Ok, 0, Ok.Length);

                                                                // The next valid answer is treated as the device
                                                                // coming back after the clear, and it restarts the
                                                                // search thread.
                                                                State.bFindDeviceAtClear = true;  

                                                                // In master mode the search is restarted here
                                                                // straight away, and bOldStateMaster lets the later
                                                                // Reset step know this happened.
                                                                if (State.bMaster) // если нужно его включить сразу после очистки                                                                
                                                                {
                                                                    State.bActiveLoad = true;
 
                                                                    bOldStateMaster = true;
                                                                    // поток запроса
                                                                    if ((ThSms != null) && (ThSms.IsAlive == true))
                                                                    {
                                                                        ThSms.Abort();
                                                                    }

                                                                    ThSms = new Thread(Interrogation);
                                                                    ThSms.Start(this);
                                                                }

                                                            }
                                                        }
                                                        // Выполняем сброс устройства
                                                        if (State.bReset == true)
                                                        {
                                                            if (bCrcOk == true)
                                                            {

                                                                byte[] Ok = new byte[7];
                                                                Data.SetDefaultReset(ref Ok, TypeOperationGMUpdate.Reset);

                                                                // Unlike the other commands, Reset always uses the
                                                                // device address and the echoed counter, whatever
                                                                // the master mode.
                                                                Ok[1] = m_byFindAddressDevice;
                                                                Ok[3] = Port.ArrayOk[3];
                                                                Ok[6] = (byte)Data.GetCrc(Ok);

                                                                if (serialPort1.IsOpen == true)
                                                                    serialPort1.Write(Ok, 0, Ok.Length);
                                                                State.bReset = false;
                                                                SetTextRichEdit(this.TextBox, "Перезапуск блока", true);
                                                                ClearToolProgress(this, toolStripProgressBar1);
                                                                // чтобы проверить, просыпается ли его устройство после рестарта, так  как иногда
                                                                // это устройство спит, что бы разбудить опрашиваем его, сразу после ребута
                                                                State.bGetInfoSystem = true;
                                                                State.bCloseConnect = true;
                                                                // поток запроса
                                                                if (bOldStateMaster == false)
                                                                {
                                                                    if ((ThSms != null) && (ThSms.IsAlive == true))
                                                                    {
                                                                        ThSms.Abort();
                                                                    }
                                                                    ThSms = new Thread(Interrogation);
                                                                    ThSms.Start(this);
                                                                }
                                                                else
                                                                {
                                                                    State.bMaster = bOldStateMaster;
                                                                    bOldStateMaster = false;
                                                                    // Inside a do-while, continue goes to the while
                                                                    // test. m_bExit is still true, so the same frame is
                                                                    // processed again, now with bReset false, and
                                                                    // reaches the info request below.
                                                                    continue;
                                                                }
                                                            }
                                                        }
                                                        // Чтение информации
                                                        if (State.bGetInfoSystem == true)
                                                        {
                                                            if (bCrcOk == true)
                                                            {
                                                                // Only the first request writes to the log, so
                                                                // repeated polling does not fill the window.
                                                                nCountInfo++;
                                                                if (nCountInfo == 1)
                                                                {
                                                                    SetTextRichEdit(TextBox, "Чтение информации из устройства", true);
                                                                }
                                                                byte[] Ok = new byte[7];
                                                                Data.SetDefaultReset(ref Ok, TypeOperationGMUpdate.Get_Info);
                                                                Ok[1] = (State.bMaster) ? Port.ArrayOk[2] : m_byFindAddressDevice;
                                                                if (State.bMaster)
                                                                    Ok[2] = Port.ArrayOk[1];
                                                                if (State.bMaster)
                                                                    Ok[3] = (byte)Data.IncCounter(Port.ArrayOk[3]);
                                                                else
                                                                    Ok[3] = Port.ArrayOk[3];
                                                                Ok[6] = (byte)Data.GetCrc(Ok);

                                                                if (serialPort1.IsOpen == true)
                                                                    serialPort1.Write(Ok, 0, Ok.Length);
                                                            }
                                                        }
                                                        // Load step: each valid answer sends the next file
                                                        // packet. Once the index passes the last packet, the
                                                        // state moves on to reset.
                                                        if (State.bAesSet == true)
                                                        {
                                                            if (bCrcOk == true)
                                                            {
                                                                // Example: with 120 packets this branch runs when
                                                                // the index reaches 120. The reset and the end
                                                                // message follow, and continue processes the same
                                                                // frame again so the Reset step runs at once.
                                                                if (State.nIndexData >= ReadInfoFromFile.Count)
                                                                {
                                                                    State.bAesSetLoad = false; // закрыть паузу
                                                                    State.bAesSet = false;

                                                                    State.bReset = true; // Осуществляем сброс устройства
                                                                    PopupEnd = new Thread(ShowPopupEnd);
                                                                    PopupEnd.Start(this);
                                                                    
                                                                    Control.SetActionControlButton(toolStrip1, TypWindows.Form1_CheckBox, false, null, TypeActionForControl.Enable_False, null, null, this.checkBox1);
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    // Index 1 means the first packet has been
                                                                    // acknowledged, so the clearing dialog and any
                                                                    // earlier end message are closed.
                                                                    if (State.nIndexData == 1)
                                                                    {
                                                                        if (Popup.IsAlive == true)
                                                                            Popup.Abort();
                                                                        if ((PopupEnd != null) && (PopupEnd.IsAlive == true))
                                                                            PopupEnd.Abort();
                                                                    }
                                                                    Data.UpdateStripProgressBar(this, toolStripProgressBar1);
                                                                    DataFromFile Packet = ReadInfoFromFile[State.nIndexData];
                                                                    // strByte is a hex count of data bytes: "1A" gives n
                                                                    // = 26, a 33-byte frame, byte 4 = 27, data at 6..31
                                                                    // and the checksum at 32.
                                                                    int n = Convert.ToInt32(Packet.strByte, 16);
                                                                    Byte[] Ok = new byte[n + 7];

                                                                    Ok[0] = 170;
                                                                    Ok[1] = (State.bMaster) ? Port.ArrayOk[2] : m_byFindAddressDevice;
                                                                    // In non-master mode byte 2 is 0, which is also the
                                                                    // value the receive check accepts in place of the
                                                                    // address.
                                                                    Ok[2] = (State.bMaster) ? Port.ArrayOk[1] : (byte)0;
                                                                    Ok[3] = (State.bMaster) ? (byte)Data.IncCounter(Port.ArrayOk[3]) : Port.ArrayOk[3];
                                                                    Ok[4] = (byte)(n + 1);
                                                                    Ok[5] = 251; // команда обновления

                                                                    byte[] buf = new byte[n];
                                                                    // The packet's hex text is converted into n bytes,
                                                                    // which are then copied in after the command byte.
                                                                    Data.HexToInt(Packet.strInfo, ref buf);
                                                                    // переписываем информацию для передачи данных
                                                                    for (int i = 0; i < n; i++)
                                                                    {
                                                                        Ok[(6 + i)] = buf[i];
                                                                    }
                                                                    Ok[n + 6] = (byte)Data.GetCrc(Ok);

                                                                    if (serialPort1.IsOpen == true)
                                                                        serialPort1.Write(Ok, 0, Ok.Length);

                                                                    // Cleared after each packet, so this branch runs
                                                                    // again only once bAesSet is set true again.
                                                                    State.bAesSet = false;
                                                                }
                                                            }
                                                        }

                                                        // Drops exactly the frame just handled. The continue
                                                        // then parses whatever follows it in the buffer.
                                                        if (ReadInfo.Count > 0)
                                                            ReadInfo.RemoveRange(0, nLen + 6);
                                                        continue; // продолжаем проверять что там осталось в входящем буфере
                                                    }
                                                    else
                                                        m_bExit = false;
                                                }
                                                else
                                                    m_bExit = false;
                                            }
                                            else
                                                m_bExit = false;
                                        }
                                        else  // если это полетел пех
                                        {
                                            // на 0-е место наезжаем
                                            if (ReadInfo.Count > 2)
                                            {
                                                // Address did not match. If byte 2 is 170, two bytes
                                                // are dropped so it becomes byte 0: [170, 50, 170,
                                                // ...] becomes [170, ...]. Otherwise three bytes are
                                                // dropped. Either way the loop ends and the rest is
                                                // checked on the next event.
                                                if (ReadInfo[2] == 170)
                                                    ReadInfo.RemoveRange(0, 2);
                                                else
                                                {
                                                    if (ReadInfo[2] != 0)
                                                        ReadInfo.RemoveRange(0, 3);
                                                }
                                            }
                                            // выход из цикла
                                            m_bExit = false;
                                        }
                                    }
                                    else
                                        m_bExit = false;
                                }
                                else
                                {
                                    // Byte 1 is not an accepted value: the frame is skipped by its
                                    // own length when complete. If it is not complete the whole
                                    // buffer is cleared. Example: 6 bytes with byte 4 = 10 need
                                    // 16, so everything is discarded.
                                    if (ReadInfo.Count >= 6)
                                    {
                                        nLen = (ReadInfo[4]);
                                        if (ReadInfo.Count >= 6 + nLen)
                                        {
                                            ReadInfo.RemoveRange(0, nLen + 6);
                                        }
                                        else
                                        {
                                            ReadInfo.Clear();
                                        }
                                    }
                                    else
                                        m_bExit = false;

                                    // With m_bExit still true the loop goes on to the next frame.
                                    // After the too-short case it is false and the loop ends.
                                    continue;
                                }
                            }
                            else
                                m_bExit = false;
                        }
                        else if (ReadInfo.Count > 0)
                        {
                            // A first byte that is not 170 is dropped one at a time, and the loop
                            // scans again until a 170 is at the front.
                            ReadInfo.RemoveAt(0);
                        }
                        else
                            m_bExit = false;
                    }
                    else
                        m_bExit = false;
                }
                while (m_bExit == true);
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            // CheckOnClick has already flipped Checked before this runs, so Checked true means
            // connect and false means disconnect. Called with null arguments, it takes whichever
            // branch the current Checked state gives.
            try
            {
                // если отпустили
                if (toolStripButton1.Checked == true)
                {
                    // проверяем порт
                    if (toolStripComboBox1.SelectedIndex != -1 && Port.GetNameComPort(toolStripComboBox1.SelectedIndex) != null)
                    {
                        // A new SerialPort replaces the designer's instance, so the DataReceived
                        // handler is attached again just below.
                        serialPort1 = new System.IO.Ports.SerialPort(Port.GetNameComPort(toolStripComboBox1.SelectedIndex));

                        // A port just created is never open, so this branch always runs after a
                        // successful lookup.
                        if ((serialPort1 == null) || !serialPort1.IsOpen)
                        {

                            serialPort1.DataReceived += new SerialDataReceivedEventHandler(serialPort1_DataReceived);
                            // The open is posted to the UI queue and runs after this handler
                            // returns. If it fails, OpenPort unchecks the button and calls this
                            // method again to take the disconnect branch.
                            this.BeginInvoke(new InvokeDelegate(OpenPort));
                            
                            Light = LightComPort.Green;
                            
                            // The first valid answers will trigger Get_Info requests, so the
                            // device labels are filled right after connecting.
                            State.bGetInfoSystem = true;

                            toolStripButton1.Image = imageList1.Images[1];
                            toolStripButton1.Text = "Разорвать соединение";
                            SetTextRichEdit(TextBox, "Открытие порта для связи с устройством", true);
                            // Clears the stop flag on UpdateControl, which Transmission checks on
                            // every pass.
                            UpdateControl.m_StopProgramm = false;

                            // поток запроса
                            ThSms = new Thread(Interrogation);
                            ThSms.Start(this);

                            State.bGetInfoSystem = true;

                            // Each new connection starts in master mode, and no clear is marked as
                            // pending.
                            State.bMaster = true;
                            bOldStateMaster = false;
                        }
                    }
                    // если COM порт не выбран или он отсутствует
                    else
                    {
                        // Unchecks the button so its state matches the failed connect, and resets
                        // the light, device index and icon.
                        toolStripButton1.Checked = false;
                        Light = LightComPort.Grey;
                        UpdateControl.LightListComPort(this, toolStripComboBox1, LightComPort.Grey);

                        Data.ResetIndexDevice(); // очищаем индекс устройства, т.к. выбран новый порт (Для корректной работы соединения после его разрыва)

                        State.bGetInfoSystem = false; // ведь ошибка связи

                        toolStripButton1.Image = imageList1.Images[0];
                        toolStripButton1.Text = "Установить соединение";
                        SetTextRichEdit(TextBox, "Закрытие порта связи с устройством", true);
                    }
                }
                // если снова его прижали, закрываем ком порт
                else
                {
                    // Disconnect: grey light, device index reset, info polling stopped, icon and
                    // text back to connect, and the search thread aborted.
                    Light = LightComPort.Grey;
                    UpdateControl.LightListComPort(this, toolStripComboBox1, LightComPort.Grey);
               
                    Data.ResetIndexDevice(); //сбрасываем прибор на конфигурацию по умолчанию
                    
                    State.bGetInfoSystem = false; // ведь ошибка связи

                    toolStripButton1.Image = imageList1.Images[0];
                    toolStripButton1.Text = "Установить соединение";
                    SetTextRichEdit(TextBox, "Закрытие порта связи с устройством", true);

                    if ((ThSms.ThreadState != ThreadState.Stopped) && (ThSms != null) && (ThSms.IsAlive == true))
                    {
                        ThSms.Abort();
                    }

                    serialPort1.Dispose();
                    // Проверяем, открыт ли порт, если  открыт то закрываем его
                    if (serialPort1.IsOpen)
                    {
                        this.BeginInvoke(new InvokeDelegate(ClosePort));  // серийный порт. Закрывет порт
                    }
                }
                // The progress bar is zeroed on every path, connect or disconnect.
                toolStripProgressBar1.Value = 0;
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private static void Interrogation(Object form)
        {
            // Runs on ThSms for as long as that thread lives. It has no exit condition and ends
            // only by Abort.
            Form1 location = (Form1)form;
            location.SetTextRichEdit(location.TextBox, "Поиск устройства.", true);
            // перед этим иницилизируем устройство
            location.Data.ResetIndexDevice(); //сбрасываем прибор на конфигурацию по умолчанию
            while (true)
            {
                //Правила для технологического контроллера
                location.m_nCounterSms++;

                // шлем данные только тогда,  когда нет ответов от устройства в течении 1с
                if (location.m_nCounterSms > 10 && location.m_bCounterSms == false)
                {
                    // данные пришли, шлем данные
                    if ((location.serialPort1.IsOpen == true) && (location.Data.CrcFindDeviceMaster(ref location.Port.ArrayOk, ref m_byFindAddressDevice) == true))
                    {
                        // Sent only when the port is open and CrcFindDeviceMaster reports the
                        // frame was built. The count is reset either way.
                        location.serialPort1.Write(location.Port.ArrayOk, 0, location.Port.ArrayOk.Length);
                    }
                    // обнуляем, так как ждем данные ровно 1с от устройства
                    location.m_nCounterSms = 0;
                }
                // данные с устройства пришли, обнуляем переменную
                else
                {
                    if (location.m_bCounterSms == true)
                        location.m_nCounterSms = 0;
                    location.m_bCounterSms = false; // Как только эта переменная становится равна true — значит данные пришли и мы начинаем заново отсчитывать секунду
                }

                // при обрыве соединения, все останавливается
                if (location.m_nCounterSms > 100)
                {
                    location.m_nCounterSms = 0;
                }
                // The 100 ms sleep is the tick length behind the 10-tick threshold.
                Thread.Sleep(100);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void SetText(Label labelForChange, String moreText)
        {
            // Called from worker threads. Invoke blocks the caller until the UI thread has set the
            // text.
            if (labelForChange.InvokeRequired)
            {
                OnTextOnForm d = new OnTextOnForm(SetText);
                labelForChange.Invoke(d, new object[] { labelForChange, moreText });
            }
            else
            {
                // иначе обращаемся напрямую к элементу (так можно делать из треда, которому принадлежит данный элемент, в нашем случае – это основной тред)
                if (labelForChange.Text.Length > 300)
                    labelForChange.Text = "";
                labelForChange.Text = moreText;
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void SetTextRichEdit(RichTextBox labelForChange, String moreText, Boolean bAddNewString = true)
        {
            // Invoke blocks the caller until the UI thread has changed the log. The bAddNewString
            // flag is passed along unchanged.
            if (labelForChange.InvokeRequired)
            {
                OnTextOnRichEdit d = new OnTextOnRichEdit(SetTextRichEdit);
                labelForChange.Invoke(d, new object[] { labelForChange, moreText, bAddNewString });
 
            }
            else
            {
                // Добавление строки в окно +1
                if (bAddNewString==true)
                {
                    // Every line appended this way ends with CRLF, so the next append starts on a
                    // new line.
                    labelForChange.AppendText(moreText + "\r\n");
                }
                // Изменение текущей строки LastLine
                else
                {
                    try
                    {
                        // Replace mode: the last element of Lines is swapped for the new text, and
                        // the box is rebuilt from the array.
                        int nCount = labelForChange.Lines.Length;
                        String[] InfoLine = labelForChange.Lines;
                        // Добавляем строку, так как она не определялась
                        if (nCount - 1 < 0)
                        {
                            labelForChange.AppendText(moreText + "\r\n");
                        }
                        else
                        {
                            InfoLine[nCount - 1] = moreText;

                            labelForChange.Clear();
                            // Every line except the last is written back with CRLF, and the last
                            // one without it. Example: after this rebuild ends with "X", a later
                            // append of "Y" gives "XY" on the same line.
                            for (int I = 0; I < (nCount - 1); I++)
                            {
                                labelForChange.AppendText(InfoLine[I] + "\r\n");
                            }
                            labelForChange.AppendText(InfoLine[nCount - 1]);
                        }
                    }
                    catch (Exception er)
                    {
                        CError.WriteErrorFile(er);
                    }
                }
            }
        }
        //-------------------------------------------------------------------------------------------------
        private static void Reboot(Object form)
        {
            try
            {
                // 50 writes, 200 ms apart, about 10 s in all. Each write happens only while the
                // port is open, and the frame is rebuilt in ArrayOk by RebootDevice before it is
                // sent.
                for (int i = 0; i < 50; i++)
                {
                    Form1 location = (Form1)form;
                    if (location.serialPort1.IsOpen == true)
                    {
                        location.Data.RebootDevice(ref location.Port.ArrayOk, ref m_byFindAddressDevice);

                        location.serialPort1.Write(location.Port.ArrayOk, 0, location.Port.ArrayOk.Length);
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private static void Transmission(Object form)
        {
            // Watchdog running every 500 ms until the stop flag is set. It works out link health
            // from the two counters and sets the light to green or red.
            try
            {
                // Проверка порта, если 3с нет входящих прерываний, то ошибка
                // Можно по хорошему проверять отправляемое сообщение, но тогда усложняется работа программы
                Boolean bNoConnect;
                Form1 location = (Form1)form;

                while (true)
                {
                    lock (location.UpdateControl.lockerInterface)
                    {
                        // The stop flag is read under lockerInterface, the same lock FormClosed
                        // takes to set it.
                        if (location.UpdateControl.m_StopProgramm == true)
                            break;
                    }

                    if (location.serialPort1 != null && location.serialPort1.IsOpen == true)
                    {
                        // нет ответа, отключаем его подключение
                        if (location.nCountNotConnecting > 30)
                        {
                            if ((location.ThSms != null) && (location.ThSms.IsAlive == false))
                            {
                                location.UpdateControl.LightListComPort(location, location.toolStripComboBox1, LightComPort.Grey);
                                location.Control.SetActionControlButton(location.toolStrip1, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Clear, location.toolStripComboBox1, location.toolStripButton1);

                                // CheckOnClick has not run here, so Checked false makes the click
                                // handler take its disconnect branch.
                                if (location.toolStripButton1.Checked == false)
                                {
                                    location.toolStripButton1_Click_1(null, null); // разрываем обмен
                                    location.Control.SetActionControlButton(location.toolStrip1, TypWindows.Form1_CheckBox, false, null, TypeActionForControl.Enable_False, null, null, location.checkBox1);
                                    location.checkBox1_CheckStateChanged(null, null); // проверка при выборе файла можно ли продолжить обновление
                                }
                                location.Light = LightComPort.Grey;
                                location.nCountNotConnecting = 0;
                                // continue skips the 500 ms sleep, so the next pass follows at
                                // once with the counter at 0.
                                continue;
                            }
                            // While a search thread is still alive, silence is expected. Both
                            // counters start again and no disconnect happens.
                            location.nCountNotConnecting = 0;
                            location.nCountConnecting = 0;
                        }
                        lock (locker)
                        {
                            // An empty driver buffer counts as one silent pass, and any waiting
                            // byte resets the count, as DataReceived also does.
                            if (location.serialPort1.BytesToRead == 0)
                            {
                                location.nCountNotConnecting++;
                            }
                            else
                            {
                                location.nCountNotConnecting = 0;
                            }
                            // bNoConnect true means no valid frame was counted in the last 500 ms
                            // window. The counter is zeroed below to open the next window.
                            bNoConnect = (location.nCountConnecting == 0);
                        }

                        // Проверяем получили ли мы данные
                        if (bNoConnect == true)
                        {
                            // Red only when the user has not already set the light to grey by
                            // disconnecting.
                            if (location.Light != LightComPort.Grey)
                                location.UpdateControl.LightListComPort(location, location.toolStripComboBox1, LightComPort.Red);
                        }
                        else
                        {
                            location.UpdateControl.LightListComPort(location, location.toolStripComboBox1, LightComPort.Green);
                        }
                        lock (locker)
                        {
                            // Zeroed under the lock so frames counted by DataReceived during the
                            // coming 500 ms belong to the next pass.
                            location.nCountConnecting = 0;
                        }
                    }
                    Thread.Sleep(500); //.5с и снова проверять
                }
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void OpenPort()
        {
            try
            {
                // Runs on the UI thread through BeginInvoke, after the connect handler has already
                // started the search thread.
                serialPort1.Open();
            }
            catch (Exception er)
            {
                // порт занят или пропал: разрываем соединение и сообщаем об ошибке
                toolStripButton1.Checked = false;
                toolStripButton1_Click_1(null, null);
                CError.WriteErrorFile(er);
            }
        }
        //-------------------------------------------------------------------------------------------------
        public void ClosePort()
        {
            // Both buffers are discarded before Close, so bytes left from the last exchange are
            // dropped, not kept for a later open.
            serialPort1.DiscardInBuffer();
            serialPort1.DiscardOutBuffer();
            serialPort1.Close();
        }
        //-------------------------------------------------------------------------------------------------
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Order: set the stop flag, wait for the search and watchdog threads, abort whichever
            // are still alive, then close the port. Errors are logged without stopping the close.
            try
            {
                //Флаг говорил о том, что нужно завершить поток.
                lock (UpdateControl.lockerInterface)
                    UpdateControl.m_StopProgramm = true;
                // Дождемся отработки окончания одного цикла
                int nCounter = 0;
                // Busy-wait with no sleep. It ends when the search thread has stopped, or after
                // more than 10,000,000 spins once Transmission is sleeping or has ended.
                // Interrogation has no stop check, so unless it was already aborted elsewhere, the
                // counter path ends this wait and the thread is aborted below.
                while (true)
                {
                    if (ThSms == null)
                        break;
                    if (((ThSms.ThreadState & ThreadState.Stopped) != 0) || ((nCounter > 10000000) && ((ThDataTransmission.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0)))
                        break;
                    nCounter++;
                }

                nCounter = 0;
                while (true)
                {
                    if (ThDataTransmission == null)
                        break;
                    // The watchdog normally ends after its next check of the stop flag. Otherwise
                    // this wait gives up after the count, once the thread is exactly in its sleep.
                    if (((ThDataTransmission.ThreadState & ThreadState.Stopped) != 0) || ((nCounter > 10000000) && (ThDataTransmission.ThreadState == ThreadState.WaitSleepJoin)))
                        break;
                    nCounter++;
                }
                // Потоки Останавливаем
                if ((ThSms != null) && (ThSms.IsAlive == true))
                {
                    ThSms.Abort();
                }
                if ((ThDataTransmission != null) && (ThDataTransmission.IsAlive == true))
                {
                    ThDataTransmission.Abort();
                }
                // Порт закрываем
                if (serialPort1 != null && serialPort1.IsOpen == true)
                {
                    // FormClosed runs on the UI thread: the port is closed here, before the form goes.
                    ClosePort();
                }
            }
            catch (Exception er)
            {
                CError.WriteErrorFile(er, false);
            }
        }


        /// <summary>
        /// Starts a load. It is called by the button and also through Invoke from DataReceived once
        /// device info has been read after a master-mode search.
        /// </summary>
        private void LoadData_Click(object sender, EventArgs e)
        {
            // Outside Update_Programm mode the file must match the device's type and board
            // revision. Example: file type "4" and device type 4 go on, while type 5 shows the
            // message and stops.
            if (CSettingProgramm.GetTypeProgram() != TypeProgramm.Update_Programm)
            {
                // Convert.ToInt32 throws on a non-numeric string. On the Invoke path that
                // exception reaches the catch in serialPort1_DataReceived.
                if (Convert.ToInt32(InfoAboutDeviceFromFile.strTypeDevice) != InfoAboutDevice.GetTypeDevice())
                {
                    const string message = "Тип прибора из файла и тип из устройства не совпадают";
                    System.Windows.Forms.MessageBox.Show(message);
                    return;
                }
                if (Convert.ToInt32(InfoAboutDeviceFromFile.strVersionHard) != InfoAboutDevice.GetRevisionHard())
                {
                    const string message = "Тип версии платы из файла и тип из устройства не совпадают";
                    System.Windows.Forms.MessageBox.Show(message);
                    return;
                }             
            }
        
            // Packet index restarts at 0 for every load, and the sending branch uses it to pick
            // the next packet.
            State.nIndexData = 0;
            // если форма обновления
            if (m_byFindAddressDevice != 253)
                State.bClearCrc = true;
            else 
            {
                if (State.bMaster == true)
                    State.bClearCrc = true;
                else
                {
                    State.bAesSetLoad = true;
                    State.bAesSet = true; // начальная прошивка
                    Popup = new Thread(ShowPopup);
                    Popup.Start(this);
                }
            }
            // Cleared so the controls are not given back until a new Reset step sets it again.
            State.bCloseConnect = false;
            // Disabled while loading. checkBox1, button1_Click or the constructor enable it again.
            LoadData.Enabled = false;
        }

        /// <summary>
        /// The dialog is created and repainted on this thread. The loop runs for i = 0 to 4, 5
        /// passes of 500 ms, about 2.5 s, unless index 1 aborts the thread sooner.
        /// </summary>
        private static void ShowPopup(Object form)
        {
            Form1 f = (Form1)form;
            Boolean bShow = true;
            int i = 0;
            DialogMessage dig = new DialogMessage();
            dig.Show();
            dig.Update();
            f.Control.DialogForm(dig, StatusDialog.show_all, "", dig.button1, null, null);
            f.Control.DialogForm(dig, StatusDialog.show_rechange, "", null, dig.progressBar1, null);
            f.Control.DialogForm(dig, StatusDialog.show_info, "Очистка флеш памяти", null, null, dig.label1);
            while (bShow == true)
            {
                if (i >= 4)
                    bShow = false;
                dig.Update();
                Thread.Sleep(500);
                i++;
            }
        }

        private static void ShowPopupEnd(Object form)
        {
            // The message box blocks its own PopupEnd thread until it is closed, or until the next
            // load aborts that thread at packet index 1.
            const string message = "Прошивка обновлена успешно.\nПроисходит запуск прибора после обновления.";
            System.Windows.Forms.MessageBox.Show(message, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);         
        }

        private void ClearToolProgress(System.Windows.Forms.Form dig, ToolStripProgressBar Bar)
        {
            // Marshals through the form so the progress bar, owned by the UI thread, is zeroed
            // there. Invoke blocks the worker until this is done.
            if (dig.InvokeRequired)
            {
                OnClearStripProgress d = new OnClearStripProgress(ClearToolProgress);
                dig.Invoke(d, new object[] { dig, Bar });
            }
            else
            {
                Bar.Value = 0;
            }
        }
 
        public void UpdateForm(System.Windows.Forms.Form dig)
        {
            // Invoke blocks the caller until the UI thread has repainted the given form.
            if (dig.InvokeRequired)
            {
                OnUpdateForm d = new OnUpdateForm(UpdateForm);
                dig.Invoke(d, new object[] { dig });
            }
            else
            {
                dig.Update();
            }
        }

        public void SetClickButton(ToolStrip ToolBarForChange)
        {
            // Runs the connect/disconnect handler on the toolbar's thread. Which branch runs
            // depends on the button's current Checked state.
            if (ToolBarForChange.InvokeRequired)
            {
                SetControl d = new SetControl(SetClickButton);
                ToolBarForChange.Invoke(d, new object[] { ToolBarForChange });
            }
            else
            {
                toolStripButton1_Click_1(null, null);
            }
        }



    }
}
