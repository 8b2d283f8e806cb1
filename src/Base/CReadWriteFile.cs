/*
 * Reads an update file line by line. Header lines "Key=value" go into the static fields of
 * InfoAboutDeviceFromFile, and records in Intel HEX layout become a list of DataFromFile. Each
 * record is checked for odd length, hex digits, length byte and checksum. Data records keep their
 * length and bytes as hex text, and an end record stops reading. The first malformed record
 * empties the list and clears strTypeDevice, so IsEmptyParametr then reports the file as unusable.
 * ReadTextFile does not reset the static header fields, so a key missing from a file leaves the
 * earlier value in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Base
{
    /// <summary>
    /// Названия приборов по коду типа
    /// </summary>
    public class DescriptionTypDevice
    {
        public string[] Name = { "Неизвестный прибор", "ГМ-1", "ГМ-2", "ГМ-3" };
    }

    /// <summary>
    /// Одна запись данных файла обновления
    /// </summary>
    public class DataFromFile
    {
        public string strByte;  // число байт данных (hex)
        public string strInfo;  // байты данных (hex)
    }

    /// <summary>
    /// Заголовок файла обновления
    /// </summary>
    public static class InfoAboutDeviceFromFile
    {
        /// <summary>
        /// Filled by ReadTextFile from the header keys of the same name; an empty string means the
        /// key has not been read.
        /// </summary>
        public static string strTypeDevice = String.Empty;
        public static string strVersionSoft = String.Empty;
        public static string strRevisionSoft = String.Empty;
        public static string strVersionHard = String.Empty;
        public static string strRevisionHard = String.Empty;
        public static string strValue = String.Empty;

        //-------------------------------------------------------------------------------------------------
        public static bool IsEmptyParametr()
        {
            // VersionHard and RevisionHard are not required. The header counts as complete with
            // type, software version, software revision and Value alone.
            return String.IsNullOrEmpty(strTypeDevice) || String.IsNullOrEmpty(strVersionSoft) ||
                   String.IsNullOrEmpty(strRevisionSoft) || String.IsNullOrEmpty(strValue);
        }
    }

    /// <summary>
    /// Чтение файла обновления: строки заголовка "Ключ=значение", затем записи :LLAAAATT[данные]CC
    /// (раскладка Intel HEX; тип 00 - данные, 01 - конец). Данные передаются прибору как есть.
    /// </summary>
    public class CReadWriteFile
    {
        private string m_strPathFile;

        // Режим программы и флаг на чтение файла обновления не влияют
        public CReadWriteFile(string strPathFile, TypeProgramm Type, bool bFlag)
        {
            // Only the path is stored; the file is read again on every ReadTextFile call.
            m_strPathFile = strPathFile;
        }
        //-------------------------------------------------------------------------------------------------
        public void ReadTextFile(ref List<DataFromFile> ListData)
        {
            // ReadAllLines throws if the file is missing or unreadable, and nothing here catches
            // it.
            foreach (string strLine in File.ReadAllLines(m_strPathFile))
            {
                // Trimming lets indented lines and lines with trailing spaces parse the same as
                // plain ones.
                string s = strLine.Trim();
                if (s.StartsWith(":"))
                {
                    // A record is ':' followed by hex byte pairs. For example, ":02000000AABB99"
                    // has 15 characters and gives (15-1)/2 = 7 bytes.
                    byte[] Record = new byte[(s.Length - 1) / 2];
                    // An odd length means ':' plus whole byte pairs. Five bytes is the minimum:
                    // length, two address bytes, type and checksum.
                    bool bGood = (s.Length % 2 == 1) && Record.Length >= 5;
                    byte bySum = 0;
                    for (int i = 0; bGood && i < Record.Length; i++)
                    {
                        // The loop stops at the first pair that is not hex. bySum is a byte, so
                        // the sum wraps modulo 256. In the example, 02+AA+BB = 0x167 wraps to
                        // 0x67, and 0x67+0x99 wraps to 0.
                        bGood = byte.TryParse(s.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, null, out Record[i]);
                        bySum += Record[i];
                    }
                    // длина записи и контрольная сумма (сумма всех байт записи = 0)
                    if (!bGood || Record[0] + 5 != Record.Length || bySum != 0)
                    {
                        // испорченный файл: неверный формат
                        ListData.Clear();
                        // Records already added are dropped and later lines are not read. With the
                        // type cleared, IsEmptyParametr returns true.
                        InfoAboutDeviceFromFile.strTypeDevice = String.Empty;
                        return;
                    }
                    // Type 1 ends the data, and nothing after it is read, including header keys.
                    if (Record[3] == 1)
                        break;
                    // Records of other types pass the checks but are skipped.
                    if (Record[3] == 0)
                    {
                        DataFromFile Data = new DataFromFile();
                        // The data starts at character 9, after ':' and the four header bytes (8
                        // characters), and takes 2 × length characters. In the example, strByte is
                        // "02" and strInfo is "AABB".
                        Data.strByte = s.Substring(1, 2);
                        Data.strInfo = s.Substring(9, 2 * Record[0]);
                        ListData.Add(Data);
                    }
                }
                else if (s.Contains("="))
                {
                    // Splits at the first '=', so the value may contain '=' itself. Unknown keys
                    // are ignored, and key names are case-sensitive.
                    string strValue = s.Substring(s.IndexOf('=') + 1).Trim();
                    switch (s.Substring(0, s.IndexOf('=')).Trim())
                    {
                        case "TypeDevice": InfoAboutDeviceFromFile.strTypeDevice = strValue; break;
                        case "VersionSoft": InfoAboutDeviceFromFile.strVersionSoft = strValue; break;
                        case "RevisionSoft": InfoAboutDeviceFromFile.strRevisionSoft = strValue; break;
                        case "VersionHard": InfoAboutDeviceFromFile.strVersionHard = strValue; break;
                        case "RevisionHard": InfoAboutDeviceFromFile.strRevisionHard = strValue; break;
                        case "Value": InfoAboutDeviceFromFile.strValue = strValue; break;
                    }
                }
            }
        }
    }
}
