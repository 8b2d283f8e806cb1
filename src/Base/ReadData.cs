using System;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Команды загрузчику (байт 5 кадра)
    /// </summary>
    public enum TypeOperationGMUpdate
    {
        Get_Info = 1,
        Clear_Crs = 2,
        Reset = 3
    }

    /// <summary>
    /// Информация, которую сообщил прибор (ответ на команду 1)
    /// </summary>
    public static class InfoAboutDevice
    {
        internal static int nTypeDevice;
        internal static int nVersionSoft;
        internal static int nRevisionSoft;
        internal static int nVersionHard;
        internal static int nRevisionHard;
        internal static int nTypeHex;

        public static int GetTypeDevice() { return nTypeDevice; }
        public static int GetProgrammSoft() { return nVersionSoft; }
        public static string GetRevisionProgrammSoftString() { return nRevisionSoft.ToString("D2"); }
        // Номер версии платы: его Form1 сравнивает с VersionHard из файла и пишет до точки
        public static int GetRevisionHard() { return nVersionHard; }
        // Ревизия платы: после точки
        public static string GetVersionHardString() { return nRevisionHard.ToString("D2"); }
        public static int GetTypeHex() { return nTypeHex; } // 0-Bin 1-hex
    }

    /// <summary>
    /// Состояние обмена с прибором
    /// </summary>
    public static class State
    {
        public static int nIndexData;       // номер следующего пакета из файла
        public static bool bMaster;         // прибор в программе (не в загрузчике)
        public static bool bGetInfoSystem;  // запросить информацию
        public static bool bUpdateInfoOnForm;
        public static bool bFindDeviceAtClear;
        public static bool bClearCrc;       // удалить прошивку
        public static bool bActiveLoad;
        public static bool bStartLoad;
        public static bool bCloseConnect;
        public static bool bReset;
        public static bool bAesSet;         // можно отправить следующий пакет
        public static bool bAesSetLoad;     // идет загрузка пакетов
    }

    /// <summary>
    /// Кадры обмена с прибором: [0]=170, [1], [2] адреса, [3] счетчик, [4] L (команда и данные),
    /// [5] команда, данные, CRC-8 (полином 0x31). Адрес ПК 50, прибор отвечает с адреса 253.
    /// </summary>
    public class ReadData
    {
        private const byte byHeader = 170;
        private const byte byAddressPC = 50;
        private const byte byAddressDevice = 253;
        private const byte byCommandFind = 0;
        private const byte byCommandOk = 4;
        private const byte byCommandData = 251;

        private byte m_byFindAddress = byAddressDevice;
        private byte m_byCounter;
        private delegate void OnProgressBar(Form form, ToolStripProgressBar Bar);

        public ReadData(TypeDeviceGM Type)
        {
        }
        //-------------------------------------------------------------------------------------------------
        public void ResetIndexDevice()
        {
            m_byFindAddress = byAddressDevice;
            m_byCounter = 0;
        }
        //-------------------------------------------------------------------------------------------------
        // Кадр поиска прибора; адрес прибора остается в байте 2
        public bool CrcFindDeviceMaster(ref byte[] Frame, ref byte byAddress)
        {
            byAddress = m_byFindAddress;
            SetFrame(ref Frame, byAddressPC, byAddress, m_byCounter, byCommandFind);
            m_byCounter = (byte)IncCounter(m_byCounter);
            return true;
        }
        //-------------------------------------------------------------------------------------------------
        // Ответ "ок" на кадр прибора
        public void CrcUpdateOk(ref byte[] Frame, ref byte byAddress)
        {
            SetFrame(ref Frame, Frame[1], byAddress, Frame[3], byCommandOk);
        }
        //-------------------------------------------------------------------------------------------------
        public void SetDefaultReset(ref byte[] Frame, TypeOperationGMUpdate Operation)
        {
            SetFrame(ref Frame, byAddressDevice, 0, 0, (byte)Operation);
            Frame[6] = 0;
        }
        //-------------------------------------------------------------------------------------------------
        // Команда перезапуска прибору byAddress
        public void RebootDevice(ref byte[] Frame, ref byte byAddress)
        {
            SetFrame(ref Frame, byAddressPC, byAddress, m_byCounter, (byte)TypeOperationGMUpdate.Reset);
            m_byCounter = (byte)IncCounter(m_byCounter);
        }
        //-------------------------------------------------------------------------------------------------
        private void SetFrame(ref byte[] Frame, byte by1, byte by2, byte byCounter, byte byCommand)
        {
            Frame[0] = byHeader;
            Frame[1] = by1;
            Frame[2] = by2;
            Frame[3] = byCounter;
            Frame[4] = 1;
            Frame[5] = byCommand;
            Frame[6] = (byte)GetCrc(Frame);
        }
        //-------------------------------------------------------------------------------------------------
        public int IncCounter(int nCounter)
        {
            return (nCounter + 1) & 255;
        }
        //-------------------------------------------------------------------------------------------------
        // CRC-8, полином 0x31, начальное 0, старшим битом вперед, по всем байтам кроме последнего
        public int GetCrc(byte[] Frame)
        {
            byte byCrc = 0;
            for (int i = 0; i < Frame.Length - 1; i++)
            {
                byCrc ^= Frame[i];
                for (int j = 0; j < 8; j++)
                    byCrc = (byte)((byCrc & 0x80) != 0 ? (byCrc << 1) ^ 0x31 : byCrc << 1);
            }
            return byCrc;
        }
        //-------------------------------------------------------------------------------------------------
        public void HexToInt(string strHex, ref byte[] Buf)
        {
            for (int i = 0; i < Buf.Length; i++)
                Buf[i] = Convert.ToByte(strHex.Substring(2 * i, 2), 16);
        }
        //-------------------------------------------------------------------------------------------------
        // Прогресс = число отправленных пакетов
        public void UpdateStripProgressBar(Form form, ToolStripProgressBar Bar)
        {
            if (form.InvokeRequired)
                form.Invoke(new OnProgressBar(UpdateStripProgressBar), new object[] { form, Bar });
            else
                Bar.Value = Math.Min(State.nIndexData, Bar.Maximum);
        }
        //-------------------------------------------------------------------------------------------------
        // false при неверной CRC
        public bool GetData(byte[] Frame, TypeDeviceGM Type)
        {
            if (Frame[Frame.Length - 1] != GetCrc(Frame))
                return false;
            // ответ на запрос информации: тип, версия, ревизия, версия и ревизия платы, тип hex, режим;
            // ответ, о котором не просили, ничего не меняет
            if (Frame[5] == (byte)TypeOperationGMUpdate.Get_Info && Frame[4] >= 8 && State.bGetInfoSystem)
            {
                InfoAboutDevice.nTypeDevice = Frame[6];
                InfoAboutDevice.nVersionSoft = Frame[7];
                InfoAboutDevice.nRevisionSoft = Frame[8];
                InfoAboutDevice.nVersionHard = Frame[9];
                InfoAboutDevice.nRevisionHard = Frame[10];
                InfoAboutDevice.nTypeHex = Frame[11];
                State.bMaster = (Frame[12] == 1); // 1 - программа, 0 - загрузчик
                State.bUpdateInfoOnForm = true;
                State.bGetInfoSystem = false;
            }
            // прибор принял пакет
            if (Frame[5] == byCommandData && State.bAesSetLoad)
            {
                State.nIndexData++;
                State.bAesSet = true;
            }
            return true;
        }
    }
}
