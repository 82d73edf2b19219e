/*
 * Static helpers that read a whole stream into bytes or text, read and write files, and send log
 * messages to ProblemHandler.
 */
using System;
using System.IO;
using System.Text;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{

    internal class Utilities
    {
        private Utilities()
        {
        }
        
        /// <summary>
        /// Rewinds to position 0 first, so the stream must support seeking. It reads in 1024-byte
        /// chunks and copies into a larger array each time. For example, 2500 bytes are read as
        /// 1024, 1024 and 452, then a read of 0 ends the loop with 2500 bytes. When close is true,
        /// the finally block closes the stream even if reading fails.
        /// </summary>
        public static byte[] StreamToBytes(Stream readableStream, bool close)
        {
            try
            {
                readableStream.Seek(0, SeekOrigin.Begin);
                byte[] retBytes = new byte[0];

                int readLen = 0;
                do
                {
                    const int bufferSize = 1024;
                    byte[] fragments = new byte[bufferSize];
                    readLen = readableStream.Read(fragments, 0, fragments.Length);
                    if (readLen > 0)
                    {
                        byte[] current = retBytes;
                        retBytes = new byte[current.Length + readLen];
                        Array.Copy(current, 0, retBytes, 0, current.Length);
                        // Copies only readLen bytes, since the new array is exactly readLen longer
                        // than the old one.
                        Array.Copy(fragments, 0, retBytes, current.Length, retBytes.Length - current.Length);
                    }
                } while (readLen > 0);

                return retBytes;
            }
            finally
            {
                if (close)
                    readableStream.Close();
            }
        }

        /// <summary>
        /// Reads from the start with StreamReader's default UTF-8 decoding, which also honors a
        /// byte-order mark; the stream is closed only when close is true.
        /// </summary>
        public static string StreamToString(Stream readableStream, bool close)
        {
            readableStream.Seek(0, SeekOrigin.Begin);
            try
            {
                StreamReader reader  = new StreamReader(readableStream);
                return reader.ReadToEnd();
            }
            finally
            {
                if (close)
                    readableStream.Close();
            }
        }

        public static byte[] ReadFile(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                return Utilities.StreamToBytes(fs, true);
        }

        /// <summary>
        /// Creates the parent folder if needed, truncates any existing file and buffers the whole
        /// source stream in memory; close applies to the source stream, not the file.
        /// </summary>
        public static void SaveFile(string filename, Stream stream, bool close)
        {
            string dirName = System.IO.Path.GetDirectoryName(filename);
            if (!Directory.Exists(dirName)) Directory.CreateDirectory(dirName);
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = Utilities.StreamToBytes(stream, close);
                fs.Write(buffer, 0, buffer.Length);
            }
        }
        
        /// <summary>
        /// Overwrites the file with the content as UTF-8 without a byte-order mark, and opens it
        /// with no sharing while writing.
        /// </summary>
        public static void WriteToFile(string filename, string content)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] buffer = Encoding.UTF8.GetBytes(content);
                fs.Write(buffer, 0, buffer.Length);
            }
        }
        
        /// <summary>
        /// Uses the same two flags as the error reports in CreateArchiveThread.
        /// </summary>
        public static void Log(string message)
        {
            ProblemHandler.ReportProblem(message, true, false);
        }
    }
}
