/*
 * Writes timestamped, levelled log lines to the console.
 */
using System;

namespace TelviVia.Commons
{
    /// <summary>
    /// ログ出力（日時とレベル付きでコンソールへ1行ずつ出力する）
    /// </summary>
    public static class LoggerUxer
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            // Each line holds local time to the millisecond, the level in brackets, then the
            // message.
            Console.WriteLine($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{level}] {message}");
        }
    }
}
