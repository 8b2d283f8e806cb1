// Stand-in for UpdateForm.exe, the maker's separate update program that UpdateGM starts from its
// folder. It prints the product and version it reads from TypeProgramm.cn in its own folder.
using System;
using System.IO;
using System.Linq;

namespace UpdateForm
{
    static class Program
    {
        static void Main()
        {
            // UpdateGM starts it as <folder>\UpdateForm.exe, which Mono keeps in its path as it stands
            string strFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            string[] Lines = File.ReadAllLines(Path.Combine(strFolder, "TypeProgramm.cn"));
            Func<string, string> Key = k => Lines.Where(l => l.StartsWith(k + "=")).Select(l => l.Substring(k.Length + 1)).FirstOrDefault();
            Console.WriteLine("UpdateForm: " + Key("ProductName") + " " + Key("Version"));
        }
    }
}
