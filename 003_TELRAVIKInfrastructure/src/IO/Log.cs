/*
 * Appends a timestamped line to log.txt in a fixed subfolder of the machine-wide application data
 * folder, creating the folder on first use. Any exception, such as missing write rights, is caught
 * and ignored, so a logging failure never reaches the caller.
 */
using System;
using System.IO;

namespace TELRAVIK.Infrastructure.IO
{
    public static class Log
    {
        public static void Write(string text)
        {
            try
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                path = Path.Combine(path, "NutriSmart");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = Path.Combine(path, "log.txt");

                using (StreamWriter w = File.AppendText(path))
                {
                    // The timestamp is DateTime.Now written in the current culture's default
                    // format.
                    w.WriteLine("{0} - {1}", DateTime.Now, text);
                    w.Close();
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
