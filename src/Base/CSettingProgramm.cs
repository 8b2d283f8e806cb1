/*
 * Keeps settings shared by all windows in the static CSettingProgramm, and loads and saves them
 * through CReadAndSaveConfig, an INI reader and writer limited to the [Programm] section.
 * PathIniFile must be called first. ReadTypeProgram then sets the mode and the show-all-ports
 * flag, falling back to User_Programm when Mode is missing or not a defined name. Every read or
 * write opens the file anew. Saving rewrites the whole file and keeps all other lines: the key is
 * replaced where it stands, or inserted right under the section header. The section is appended if
 * it is absent. Section and key names are compared ignoring case; values are kept verbatim.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Base
{
    /// <summary>
    /// Режим работы программы, читается из ключа Mode файла TypeProgramm.cn
    /// </summary>
    public enum TypeProgramm
    {
        User_Programm,   // обычный режим
        Update_Programm, // "Прошить" доступна сразу
        PC_Programm      // UpdateForm.exe не запускается
    }

    /// <summary>
    /// Тип программы, записывается в ключ TypeProgramm
    /// </summary>
    public enum TypeDeviceGM
    {
        GM_Update
    }

    /// <summary>
    /// Настройки программы, общие для всех окон
    /// </summary>
    public static class CSettingProgramm
    {
        /// <summary>
        /// Empty until SetVersionProgramm is called.
        /// </summary>
        private static string m_strVersion = String.Empty;
        /// <summary>
        /// The mode stays User_Programm until ReadTypeProgram runs.
        /// </summary>
        private static TypeProgramm m_Type = TypeProgramm.User_Programm;
        // 1 в ShowAllPort: в списке все порты, а не только адаптеры ПК
        public static bool bShowAllPort;

        //-------------------------------------------------------------------------------------------------
        public static void SetVersionProgramm(string strVersion)
        {
            m_strVersion = strVersion;
        }
        //-------------------------------------------------------------------------------------------------
        public static string GetVersionProgramm()
        {
            return m_strVersion;
        }
        //-------------------------------------------------------------------------------------------------
        internal static void SetTypeProgram(TypeProgramm Type)
        {
            // Being internal, the mode can only be set from this assembly, as ReadTypeProgram
            // does.
            m_Type = Type;
        }
        //-------------------------------------------------------------------------------------------------
        public static TypeProgramm GetTypeProgram()
        {
            return m_Type;
        }
        //-------------------------------------------------------------------------------------------------
        // Название режима для заголовка окна; bName = true: имя режима как в файле настроек
        public static string GetNameTypeText(bool bName)
        {
            if (bName)
                return m_Type.ToString();
            switch (m_Type)
            {
                case TypeProgramm.Update_Programm:
                    return "Режим обновления";
                case TypeProgramm.PC_Programm:
                    return "Режим ПК";
                // Covers User_Programm and any value outside the enum.
                default:
                    return "Пользовательский режим";
            }
        }
    }

    /// <summary>
    /// Файл настроек (INI): секция [Programm], ключи Mode, ShowAllPort, Version, NameProgramm,
    /// TypeProgramm, ProductName. При записи ключа остальные строки файла сохраняются.
    /// </summary>
    public class CReadAndSaveConfig
    {
        /// <summary>
        /// Compared ignoring case with each trimmed line, and written exactly as it stands.
        /// </summary>
        private const string strSection = "[Programm]";
        private string m_strPathFile = String.Empty;

        //-------------------------------------------------------------------------------------------------
        public void PathIniFile(string strPath)
        {
            // Only the path is stored; nothing is read or written until a key is used.
            m_strPathFile = strPath;
        }
        //-------------------------------------------------------------------------------------------------
        public void ReadTypeProgram()
        {
            TypeProgramm Type;
            // Enum.TryParse also accepts numbers: "1" gives Update_Programm, while "7" parses but
            // is undefined, so IsDefined rejects it. An empty string, from a missing file or key,
            // fails TryParse. The match on names is case-sensitive.
            if (!Enum.TryParse(ReadKey("Mode"), out Type) || !Enum.IsDefined(typeof(TypeProgramm), Type))
                Type = TypeProgramm.User_Programm;
            CSettingProgramm.SetTypeProgram(Type);
            // Only exactly "1" turns the flag on; "true" or "yes" leave it off.
            CSettingProgramm.bShowAllPort = (ReadKey("ShowAllPort") == "1");
        }
        //-------------------------------------------------------------------------------------------------
        public void SaveIniFileVersion(string strVersion)
        {
            SaveKey("Version", strVersion);
        }
        //-------------------------------------------------------------------------------------------------
        public void SaveIniFileNameProgramm(string strName)
        {
            SaveKey("NameProgramm", strName);
        }
        //-------------------------------------------------------------------------------------------------
        public void SaveIniFileTypeProgramm(string strType)
        {
            SaveKey("TypeProgramm", strType);
        }
        //-------------------------------------------------------------------------------------------------
        public void SaveIniFileProductName(string strName)
        {
            SaveKey("ProductName", strName);
        }
        //-------------------------------------------------------------------------------------------------
        // Номер строки ключа в секции [Programm], -1 если его нет; nSection - строка секции
        private static int FindKey(List<string> Lines, string strKey, out int nSection)
        {
            // nSection stays -1 when the file has no [Programm] header.
            nSection = -1;
            for (int i = 0; i < Lines.Count; i++)
            {
                string s = Lines[i].Trim();
                // Any line starting with '[' is a section header. The first header after
                // [Programm] ends the search, so a key in a later section, or in a second
                // [Programm] section, is not found.
                if (s.StartsWith("["))
                {
                    if (nSection >= 0)
                        break;
                    if (String.Equals(s, strSection, StringComparison.OrdinalIgnoreCase))
                        nSection = i;
                }
                else if (nSection >= 0 && s.Contains("=") &&
                         String.Equals(s.Substring(0, s.IndexOf('=')).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            // Also returned when the key exists only outside the section. In that case nSection
            // still tells SaveKey where the section is. Inside the section, lines without '=' are
            // ignored and the first matching key wins.
            return -1;
        }
        //-------------------------------------------------------------------------------------------------
        private string ReadKey(string strKey)
        {
            // A missing file reads as an empty string, just like a missing key.
            if (!File.Exists(m_strPathFile))
                return String.Empty;
            List<string> Lines = new List<string>(File.ReadAllLines(m_strPathFile));
            int nSection;
            int nLine = FindKey(Lines, strKey, out nSection);
            if (nLine < 0)
                return String.Empty;
            // The value is everything after the first '=', trimmed. For example, "Mode =
            // PC_Programm" gives "PC_Programm".
            return Lines[nLine].Substring(Lines[nLine].IndexOf('=') + 1).Trim();
        }
        //-------------------------------------------------------------------------------------------------
        private void SaveKey(string strKey, string strValue)
        {
            List<string> Lines = new List<string>();
            // With no file, the list starts empty, so the first save creates a file holding the
            // section and the key.
            if (File.Exists(m_strPathFile))
                Lines.AddRange(File.ReadAllLines(m_strPathFile));
            int nSection;
            int nLine = FindKey(Lines, strKey, out nSection);
            if (nLine >= 0)
                Lines[nLine] = strKey + "=" + strValue;
            else
            {
                // A missing section is appended at the end of the file.
                if (nSection < 0)
                {
                    Lines.Add(strSection);
                    nSection = Lines.Count - 1;
                }
                // New keys go directly under the header, so later keys end up above earlier ones.
                // Saving Version and then NameProgramm into an empty file gives "[Programm]", then
                // the "NameProgramm=" line, then the "Version=" line.
                Lines.Insert(nSection + 1, strKey + "=" + strValue);
            }
            // The whole file is rewritten from the edited list of lines.
            File.WriteAllLines(m_strPathFile, Lines.ToArray());
        }
    }
}
