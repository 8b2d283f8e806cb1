// The rules the jobs rest on: frames and CRC, GetData's flags, the update file, the adapter rule,
// the settings file, the actions on the controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Base;
using BaseWinForm;
using Xunit;

namespace UpdateGM.Tests
{
    [Collection("Form1")]
    public class RuleTests
    {
        /// <summary>
        /// xUnit builds a new RuleTests for each test, so this ReadData is never shared between
        /// tests. Static state such as State and InfoAboutDevice is still shared, which is why the
        /// class sits in the serial "Form1" collection.
        /// </summary>
        readonly ReadData Data = new ReadData(TypeDeviceGM.GM_Update);

        /// <summary>
        /// Builds an answer frame by adding one checksum byte after the given bytes. GetCrc gets
        /// the whole array while that last byte is still zero, because it covers every byte but the
        /// last. Example: Frame(170, 50, 253, 0, 1, 0) ends with 148.
        /// </summary>
        static byte[] Frame(params byte[] Bytes)
        {
            byte[] Result = new byte[Bytes.Length + 1];
            Bytes.CopyTo(Result, 0);
            Result[Bytes.Length] = (byte)new ReadData(TypeDeviceGM.GM_Update).GetCrc(Result);
            return Result;
        }

        [Fact]
        public void Crc_IsCrc8Poly31OverAllButTheLastByte()
        {
            // The trailing '?' is the excluded slot, so the checksum covers only the nine digits.
            Assert.Equal(0xA2, Data.GetCrc(Encoding.ASCII.GetBytes("123456789?")));
            // This is the frame CrcFindDeviceMaster builds in the next test, so its 148 is this
            // checksum.
            Assert.Equal(148, Data.GetCrc(new byte[] { 170, 50, 253, 0, 1, 0, 0 }));
        }

        [Fact]
        public void Frames_FindOkAndCommand()
        {
            byte[] Frame = new byte[7];
            byte byAddress = 0;
            // The reset puts the frame counter in byte 3 back to zero, so the first search frame
            // is fully predictable.
            Data.ResetIndexDevice();
            // CrcFindDeviceMaster writes all seven bytes, checksum included, and returns address
            // 253 through the ref parameter.
            Assert.True(Data.CrcFindDeviceMaster(ref Frame, ref byAddress));
            Assert.Equal(new byte[] { 170, 50, 253, 0, 1, 0, 148 }, Frame);
            Assert.Equal(253, byAddress);
            Data.CrcFindDeviceMaster(ref Frame, ref byAddress);
            Assert.Equal(1, Frame[3]); // the counter goes on
            // Only ResetIndexDevice brings the counter back. Otherwise it keeps counting across
            // calls.
            Data.ResetIndexDevice();
            Data.CrcFindDeviceMaster(ref Frame, ref byAddress);
            Assert.Equal(0, Frame[3]);

            Frame = new byte[] { 170, 50, 0, 7, 1, 0, 0 };
            // CrcUpdateOk keeps the counter 7 and byte 4, sets byte 2 to 253 and byte 5 to 4, and
            // replaces the zero last byte with checksum 179.
            Data.CrcUpdateOk(ref Frame, ref byAddress);
            Assert.Equal(new byte[] { 170, 50, 253, 7, 1, 4, 179 }, Frame);

            // SetDefaultReset rewrites the whole frame: 253 moves to byte 1, the counter is 0,
            // byte 5 is 2, and the last byte stays 0.
            Data.SetDefaultReset(ref Frame, TypeOperationGMUpdate.Clear_Crs);
            Assert.Equal(new byte[] { 170, 253, 0, 0, 1, 2, 0 }, Frame);
            // The counter wraps within a byte: 255 gives 0, not 256.
            Assert.Equal(0, Data.IncCounter(255));
        }

        [Fact]
        public void GetData_InfoAnswer_FillsDeviceInfoAndFlags()
        {
            // GetData takes an info answer only while this request flag is set, and clears it once
            // the answer is handled.
            State.bGetInfoSystem = true;
            // Traced layout: bytes 6 to 10 (1, 2, 7, 3, 4) become type, program, revision "07",
            // hardware revision and version "04", padded to two digits. Byte 12 is the mode.
            Assert.True(Data.GetData(Frame(170, 50, 253, 3, 8, 1, 1, 2, 7, 3, 4, 0, 0), TypeDeviceGM.GM_Update));
            Assert.Equal(1, InfoAboutDevice.GetTypeDevice());
            Assert.Equal(2, InfoAboutDevice.GetProgrammSoft());
            Assert.Equal("07", InfoAboutDevice.GetRevisionProgrammSoftString());
            Assert.Equal(3, InfoAboutDevice.GetRevisionHard());
            Assert.Equal("04", InfoAboutDevice.GetVersionHardString());
            Assert.False(State.bMaster); // mode 0: the loader
            Assert.True(State.bUpdateInfoOnForm);
            Assert.False(State.bGetInfoSystem);
            State.bGetInfoSystem = true;
            // The same answer with mode byte 1 sets bMaster.
            Data.GetData(Frame(170, 50, 253, 3, 8, 1, 1, 2, 7, 3, 4, 0, 1), TypeDeviceGM.GM_Update);
            Assert.True(State.bMaster);

            // an answer not asked for changes nothing
            State.bUpdateInfoOnForm = false;
            // The request flag is now false. The frame still passes its checksum and GetData
            // returns true, but the 9s reach neither InfoAboutDevice nor the flags.
            Assert.True(Data.GetData(Frame(170, 50, 253, 3, 8, 1, 9, 9, 9, 9, 9, 0, 0), TypeDeviceGM.GM_Update));
            Assert.Equal(1, InfoAboutDevice.GetTypeDevice());
            Assert.True(State.bMaster);
            Assert.False(State.bUpdateInfoOnForm);
        }

        [Fact]
        public void GetData_DataAnswer_CountedOnceAndOnlyWhileLoading()
        {
            // In this short answer byte 5 is 251. GetData counts it as loaded data only while
            // bAesSetLoad is set.
            byte[] Answer = Frame(170, 50, 253, 3, 1, 251);
            State.nIndexData = 0;
            State.bAesSet = false;
            State.bAesSetLoad = false;
            Assert.True(Data.GetData(Answer, TypeDeviceGM.GM_Update));
            Assert.Equal(0, State.nIndexData);
            Assert.False(State.bAesSet);
            State.bAesSetLoad = true;
            // With loading on, each such answer adds exactly one to nIndexData and sets bAesSet.
            Data.GetData(Answer, TypeDeviceGM.GM_Update);
            Assert.Equal(1, State.nIndexData);
            Assert.True(State.bAesSet);
            // Loading is switched off again so later tests in the collection start without it.
            State.bAesSetLoad = false;
        }

        [Fact]
        public void GetData_BadCrc_IsRefused()
        {
            byte[] Answer = Frame(170, 50, 253, 3, 8, 1, 9, 9, 9, 9, 9, 0, 1);
            // Flipping the lowest bit of the checksum byte leaves the body intact, so only the
            // checksum can cause the refusal.
            Answer[Answer.Length - 1] ^= 1;
            State.bUpdateInfoOnForm = false;
            Assert.False(Data.GetData(Answer, TypeDeviceGM.GM_Update));
            Assert.False(State.bUpdateInfoOnForm);
            Assert.NotEqual(9, InfoAboutDevice.GetTypeDevice());
        }

        static List<DataFromFile> Read(string strPath)
        {
            // The header fields are static, so they are cleared before each read. The asserts then
            // see only what this read set, and the broken-file test can see them stay empty.
            InfoAboutDeviceFromFile.strTypeDevice = InfoAboutDeviceFromFile.strVersionSoft = InfoAboutDeviceFromFile.strRevisionSoft = InfoAboutDeviceFromFile.strValue = "";
            List<DataFromFile> List = new List<DataFromFile>();
            // ReadTextFile adds one DataFromFile per record to the list passed by ref, and fills
            // the static header fields.
            new CReadWriteFile(strPath, TypeProgramm.Update_Programm, false).ReadTextFile(ref List);
            return List;
        }

        [Fact]
        public void UpdateFile_HeaderAndRecords()
        {
            List<DataFromFile> List = Read(JobTests.Sample);
            Assert.False(InfoAboutDeviceFromFile.IsEmptyParametr());
            Assert.Equal(new[] { "1", "2", "01", "1", "0", "1" }, new[] { InfoAboutDeviceFromFile.strTypeDevice, InfoAboutDeviceFromFile.strVersionSoft,
                InfoAboutDeviceFromFile.strRevisionSoft, InfoAboutDeviceFromFile.strVersionHard, InfoAboutDeviceFromFile.strRevisionHard, InfoAboutDeviceFromFile.strValue });
            Assert.Equal(4, List.Count);
            Assert.Equal("10", List[0].strByte);
            // strInfo keeps the record's hex digits as text, 32 of them here.
            Assert.Equal("0102010100101112131415161718191A", List[0].strInfo);
        }

        [Fact]
        public void UpdateFile_BrokenRecord_IsWrongFormat()
        {
            // Altering one record makes the read return no records at all and leaves the header
            // empty, so a bad record rejects the whole file.
            Assert.Empty(Read(JobTests.UpdateFile("191A04", "191A05")));
            Assert.True(InfoAboutDeviceFromFile.IsEmptyParametr());
        }

        [Fact]
        public void ConfigPort_AdaptersAreThePortsButTheMachinesOwn()
        {
            using (Link Link = new Link(false))
            {
                CConfigPort Port = new CConfigPort(TypeProgramm.User_Programm);
                // GetSystemNameCom runs before any lookup by index, which all read the port table
                // it fills.
                Port.GetSystemNameCom();
                string sName = null;
                List<string> Listed = new List<string>();
                // SearchNameComPort returns false for hidden ports, so Listed holds only the shown
                // ones, in index order.
                for (int i = 0; i < Port.CountPort(); i++)
                    if (Port.SearchNameComPort(i, ref sName))
                        Listed.Add(sName);
                Assert.Contains(Link.Port, Listed);
                Assert.DoesNotContain(Listed, p => p.StartsWith("/dev/ttyS"));
                // CountPortPK and GetNameComPort work on that filtered list. GetNameComPort
                // returns null one past its end.
                Assert.Equal(Listed.Count, Port.CountPortPK());
                Assert.Equal(Listed[0], Port.GetNameComPort(0));
                Assert.Null(Port.GetNameComPort(Listed.Count));
                // GetSystemInfoPort also takes the filtered index, and its text includes the port
                // name.
                Assert.Contains(Link.Port, Port.GetSystemInfoPort(Listed.IndexOf(Link.Port)));

                CSettingProgramm.bShowAllPort = true;
                int nListed = 0;
                for (int i = 0; i < Port.CountPort(); i++)
                    nListed += Port.SearchNameComPort(i, ref sName) ? 1 : 0;
                // The flag is turned back off before the assert, so a failing assert cannot leave
                // it set for other tests.
                CSettingProgramm.bShowAllPort = false;
                Assert.Equal(Port.CountPort(), nListed);
            }
        }

        [Fact]
        public void Settings_ReadModeAndShowAllPort_SaveKeepsOtherKeys()
        {
            string strPath = Path.GetTempFileName();
            CReadAndSaveConfig Config = new CReadAndSaveConfig();
            // PathIniFile points the settings at the temporary file, so no real settings file is
            // touched.
            Config.PathIniFile(strPath);
            File.WriteAllText(strPath, "[Other]\r\nVersion=9\r\n[Programm]\r\nMode=PC_Programm\r\nShowAllPort=1\r\nKept=yes\r\n");
            // ReadTypeProgram reads Mode and ShowAllPort from the [Programm] section. The Version
            // key under [Other] does not get in the way.
            Config.ReadTypeProgram();
            Assert.Equal(TypeProgramm.PC_Programm, CSettingProgramm.GetTypeProgram());
            Assert.True(CSettingProgramm.bShowAllPort);
            // Each save inserts its key at the top of [Programm], so the later ProductName ends up
            // before Version. Other sections and unknown keys such as Kept are left as they were.
            Config.SaveIniFileVersion("1.2");
            Config.SaveIniFileProductName("UpdateGM");
            Assert.Equal(string.Join(Environment.NewLine, "[Other]", "Version=9", "[Programm]", "ProductName=UpdateGM", "Version=1.2",
                "Mode=PC_Programm", "ShowAllPort=1", "Kept=yes", ""), File.ReadAllText(strPath));

            // An unknown Mode falls back to User_Programm, and a missing ShowAllPort reads as
            // false, clearing the earlier true.
            File.WriteAllText(strPath, "[Programm]\r\nMode=Nothing\r\n");
            Config.ReadTypeProgram();
            Assert.Equal(TypeProgramm.User_Programm, CSettingProgramm.GetTypeProgram());
            Assert.False(CSettingProgramm.bShowAllPort);
            File.Delete(strPath);
        }

        [Fact]
        public void Error_IsAppendedToErrorFile()
        {
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.txt");
            // The file is deleted first, so its contents come only from this one call.
            File.Delete(strFile);
            CError.WriteErrorFile(new InvalidOperationException("port lost"), false);
            Assert.Contains("System.InvalidOperationException: port lost", File.ReadAllText(strFile));
        }

        [Fact]
        public void Interface_Actions()
        {
            ToolStripComboBox Combo = new ToolStripComboBox();
            ToolStripButton Button = new ToolStripButton();
            ToolStrip Bar = new ToolStrip(Combo, Button);
            CheckBox Check = new CheckBox();
            Check.Checked = true;
            Interface Control = new Interface();
            Control.SetActionControlButton(Bar, TypWindows.Form1, false, "/dev/ttyUSB1", TypeActionForControl.ComboBox_AddItem, Combo, Button);
            // After ComboBox_SelectNada, the selected item is the one just added.
            Control.SetActionControlButton(Bar, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_SelectNada, Combo, Button);
            Assert.Equal("/dev/ttyUSB1", Combo.SelectedItem);
            Control.SetActionControlButton(Bar, TypWindows.Form1, false, null, TypeActionForControl.Enable_False, Combo, Button);
            Assert.False(Combo.Enabled || Button.Enabled);
            // With Form1_Button, only the button changes, and it takes the passed true despite the
            // action's name. The combo stays disabled.
            Control.SetActionControlButton(Bar, TypWindows.Form1_Button, true, null, TypeActionForControl.Enable_False, null, Button);
            Assert.True(Button.Enabled && !Combo.Enabled);
            // With Form1_CheckBox, the passed false goes to Checked on the last argument, not to
            // Enabled.
            Control.SetActionControlButton(Bar, TypWindows.Form1_CheckBox, false, null, TypeActionForControl.Enable_False, null, null, Check);
            Assert.False(Check.Checked);
            Control.SetActionControlButton(Bar, TypWindows.Form1, false, null, TypeActionForControl.ComboBox_Clear, Combo, Button);
            Assert.Equal(0, Combo.Items.Count);
        }
    }
}
