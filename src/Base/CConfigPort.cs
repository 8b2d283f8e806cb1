/*
 * Lists the machine's serial ports, sorts them and marks each one as a PC adapter unless it is the
 * computer's own port. Callers then count adapters, describe them and map list positions back to
 * port names. GetSystemNameCom must run first, because it fills m_strPorts and m_bAdapter
 * together, index for index, and every other method reads that pair. Until it runs, both are
 * empty, every count is zero and every lookup fails. SearchNameComPort decides which ports are
 * listed: adapters only, or all ports when CSettingProgramm.bShowAllPort is set.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Win32;

namespace Base
{
    /// <summary>
    /// Список COM портов. Адаптер ПК - любой порт, кроме собственного порта компьютера:
    /// в Windows его устройство в HKLM\HARDWARE\DEVICEMAP\SERIALCOMM начинается с \Device\Serial,
    /// в других системах его путь начинается с /dev/ttyS.
    /// </summary>
    public class CConfigPort
    {
        // Короткий кадр, который отправляет программа
        public byte[] ArrayOk = new byte[7];

        /// <summary>
        /// Parallel arrays: m_bAdapter[k] tells whether m_strPorts[k] is an adapter. Only
        /// GetSystemNameCom rebuilds them, and it always rebuilds both together.
        /// </summary>
        private string[] m_strPorts = new string[0];
        private List<bool> m_bAdapter = new List<bool>();

        // Режим программы на выбор адаптеров не влияет
        public CConfigPort(TypeProgramm Type)
        {
        }
        //-------------------------------------------------------------------------------------------------
        public void GetSystemNameCom()
        {
            m_strPorts = SerialPort.GetPortNames();
            // The ordinal sort gives an order that does not depend on culture or on the order
            // GetPortNames returns. For example, "COM10" sorts before "COM2".
            Array.Sort(m_strPorts, StringComparer.Ordinal);
            // The flags are cleared before the refill so they stay aligned one-to-one with the new
            // port array.
            m_bAdapter.Clear();
            foreach (string strPort in m_strPorts)
                m_bAdapter.Add(!IsSystemPort(strPort));
        }
        //-------------------------------------------------------------------------------------------------
        private static bool IsSystemPort(string strPort)
        {
            // Outside Windows only the path decides. "/dev/ttyS0" is the computer's own port,
            // while "/dev/ttyUSB0" counts as an adapter.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return strPort.StartsWith("/dev/ttyS", StringComparison.Ordinal);
            // In SERIALCOMM the value names are device names and the value data are port names.
            // The device behind a port tells whether the port is built in.
            using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                // With no key, no port can be shown to be built in, so every port counts as an
                // adapter.
                if (Key == null)
                    return false;
                foreach (string strDevice in Key.GetValueNames())
                {
                    // The port name is compared with the value data, ignoring case. The first
                    // matching value decides the result.
                    if (String.Equals(Key.GetValue(strDevice) as string, strPort, StringComparison.OrdinalIgnoreCase))
                        return strDevice.StartsWith(@"\Device\Serial", StringComparison.OrdinalIgnoreCase);
                }
            }
            // A port that no SERIALCOMM value names is treated as an adapter.
            return false;
        }
        //-------------------------------------------------------------------------------------------------
        public int CountPort()
        {
            return m_strPorts.Length;
        }
        //-------------------------------------------------------------------------------------------------
        public int CountPortPK()
        {
            // Counts the true flags, that is, the adapters. bShowAllPort does not affect this
            // count.
            return m_bAdapter.FindAll(b => b).Count;
        }
        //-------------------------------------------------------------------------------------------------
        public int CountPortInfo()
        {
            return CountPortPK();
        }
        //-------------------------------------------------------------------------------------------------
        // Текст об i-м адаптере ПК
        public string GetSystemInfoPort(int i)
        {
            // n counts the adapters seen so far, and i is zero-based among adapters only. With
            // COM1 (built in), COM3 and COM4, i = 1 returns COM4. An i out of range returns an
            // empty string.
            int n = -1;
            for (int nPort = 0; nPort < m_strPorts.Length; nPort++)
            {
                if (m_bAdapter[nPort] && ++n == i)
                    return "Адаптер ПК: " + m_strPorts[nPort] + "\r\n";
            }
            return String.Empty;
        }
        //-------------------------------------------------------------------------------------------------
        // true и имя порта, если порт i показывается в списке
        public bool SearchNameComPort(int i, ref string sName)
        {
            // Rejects indices out of range and, unless all ports are shown, ports that are not
            // adapters. On false, sName is left unchanged.
            if (i < 0 || i >= m_strPorts.Length || (!m_bAdapter[i] && !CSettingProgramm.bShowAllPort))
                return false;
            sName = m_strPorts[i];
            return true;
        }
        //-------------------------------------------------------------------------------------------------
        // Имя index-го порта в списке, null за концом списка
        public string GetNameComPort(int index)
        {
            // index is decremented only when SearchNameComPort accepts a port, because of the
            // short-circuit &&. So it counts down over listed ports only. With COM1 (built in) and
            // COM3, and show-all off, index 0 gives COM3.
            string sName = null;
            for (int i = 0; i < m_strPorts.Length; i++)
            {
                if (SearchNameComPort(i, ref sName) && index-- == 0)
                    return sName;
            }
            return null;
        }
    }
}
