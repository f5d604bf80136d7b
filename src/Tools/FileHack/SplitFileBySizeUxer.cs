/*
 * Cuts a file into fixed-size parts, with the size given in kilobytes, named name.001, name.002
 * and so on beside the source, in the form MergeSplitFilesUxer reads back. TuckIntoMain matches
 * the /filesplit arguments, checks that the size is an integer and prints the outcome, while Try
 * does the split and catches any exception into a message.
 */
using System;
using System.IO;

namespace TelviVia.Tools.FileHack
{
    public static class SplitFileBySizeUxer
    {
        /// <summary>
        /// メイン処理への取込。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool TuckIntoMain(string[] args)
        {
            // パタン：ファイル分割。
            if (args.Length != 3) return false;
            if (args[0].ToLower() != "/filesplit") return false;
            var inputFilePath = args[1];
            // int.TryParse only checks that the size is an integer; zero or negative values are
            // passed on to Try.
            if(!int.TryParse(args[2], out int sizeKB))
            {
                Console.WriteLine("分割サイズ（KB）が数値でありません。[分割サイズ:" + args[2] + "]");
                return false;
            }
            if (!Try(inputFilePath, sizeKB,out var resultMessage))
            {
                Console.WriteLine("ファイル分割に失敗しました。[エラー内容:" + resultMessage + "]");
                return false;
            }
            Console.WriteLine("ファイル分割が成功しました。");
            return true;
        }

        /// <summary>
        /// ファイル分割。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sizeKB"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool Try(string filePath, int sizeKB, out string resultMessage)
        {
            try
            {
                // sizeKB must be above 0 and at most 2,097,151 for the byte count to fit in an
                // int; a negative size makes the buffer allocation throw, which is reported as a
                // failure.
                int partSize = sizeKB * 1024;
                string directory = Path.GetDirectoryName(filePath);
                string fileNameOnly = Path.GetFileName(filePath);
                int index = 1;

                using (FileStream source = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // One buffer of the full part size is allocated, so memory use grows with the
                    // size chosen.
                    byte[] buffer = new byte[partSize];
                    int bytesRead;

                    // Each part holds exactly what one Read returned; when reads fill the buffer,
                    // a 2,500-byte file with sizeKB 1 becomes parts of 1,024, 1,024 and 452 bytes,
                    // and index ends at 4. With sizeKB 0 the buffer is empty, Read returns 0, no
                    // part is written, and the loop below then deletes old parts from .001 on.
                    while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Names match what MergeSplitFilesUxer looks for (name.001, name.002,
                        // ...), and existing parts with the same names are overwritten; parts
                        // left from an earlier split into more parts are deleted below.
                        string partName = $"{fileNameOnly}.{index:D3}";
                        string partPath = Path.Combine(directory, partName);

                        using (FileStream part = new FileStream(partPath, FileMode.Create, FileAccess.Write))
                        {
                            part.Write(buffer, 0, bytesRead);
                            index++;
                        }
                    }
                }
                // Deletion starts at the first number not written and stops at the first number
                // that does not exist, so a gap in old parts leaves later ones in place.
                for (int stale = index; File.Exists(Path.Combine(directory, $"{fileNameOnly}.{stale:D3}")); stale++)
                    File.Delete(Path.Combine(directory, $"{fileNameOnly}.{stale:D3}"));

                resultMessage = $"分割成功：{index - 1}個のパートに分割されました。";
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "分割失敗: " + ex.Message;
                return false;
            }
        }
    }
}
