// Stand-in for UpdateForm.exe, the maker's separate update program that UpdateGM starts from its
// folder. It prints the product and version it reads from TypeProgramm.cn in the folder it runs in.
using System;
using System.IO;
using System.Linq;

namespace UpdateForm
{
    static class Program
    {
        static void Main()
        {
            string[] Lines = File.ReadAllLines("TypeProgramm.cn");
            Func<string, string> Key = k => Lines.Where(l => l.StartsWith(k + "=")).Select(l => l.Substring(k.Length + 1)).FirstOrDefault();
            Console.WriteLine("UpdateForm: " + Key("ProductName") + " " + Key("Version"));
        }
    }
}
