/*
 * Maps the exact English command names to Command values; lookups are case-sensitive, and a name
 * missing from the table, including None, yields false.
 */
using System.Collections.Generic;

namespace TelviVia.AutoTest.Command.Definition
{
    /// <summary>
    /// The static field initializer runs before TryParse can first read _map, so declaring the
    /// field after the method does not matter.
    /// </summary>
    public static class CommandParserUxer
    {
        /// <summary>
        /// 文字列に対応するEnumを返します。
        /// </summary>
        /// <param name="commandStr"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool TryParse(string commandStr, out CommandEnumUxer.Command command) => _map.TryGetValue(commandStr, out command);

        /// <summary>
        /// Enum <=> 文字列 の変換マップ。
        /// </summary>
        private static readonly Dictionary<string, CommandEnumUxer.Command> _map = new Dictionary<string, CommandEnumUxer.Command>
        {
            // テスト用コマンド。
            { "Sleep", CommandEnumUxer.Command.Sleep },
            { "SetText", CommandEnumUxer.Command.SetText },
            { "PushButton", CommandEnumUxer.Command.PushButton },
            { "TryDbMoshimoshi", CommandEnumUxer.Command.TryDbMoshimoshi },
        };
    }
}
