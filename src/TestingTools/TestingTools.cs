/*
 * Appends the string form of any value as a line to a named file in the user's documents folder,
 * optionally preceded by a timestamp line.
 */
using System;
using System.IO;

namespace BeSafePlus.TestingTools
{
    public static class TestingTools
    {
        public static void LogData<T>(T data, string fileName, string fileType = "txt", bool addTimeOfday = false)
        {
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName + $".{fileType}");
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Passing true opens the file in append mode, so repeated calls grow the file
                // rather than overwrite it.
                using (var sw = new StreamWriter(filePath, true))
                {
                    sw.WriteLine($"{(addTimeOfday ? $"---{DateTime.Now}---\n" : "")}{data}");
                }
            }
            catch (Exception e)
            {
                // Write errors are only printed and never reach the caller.
                Console.WriteLine("Error writing to file: " + e.Message);
            }
        }
    }
}
