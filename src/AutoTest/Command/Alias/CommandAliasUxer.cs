/*
 * Holds the shared alias table that turns script function names into commands; TryTranslate
 * returns false for every name until SetAleiasDic has stored a table.
 */
using System.Collections.Generic;
using TelviVia.AutoTest.Command.Definition;

namespace TelviVia.AutoTest.Command.Alias
{
    public class CommandAliasUxer
    {
        private static Dictionary<string, CommandEnumUxer.Command> _reverseMap = new Dictionary<string, CommandEnumUxer.Command>();
        public static void SetAleiasDic(Dictionary<string, CommandEnumUxer.Command> dic)
        {
            // Keeps a reference to the caller's dictionary rather than a copy, so later changes to
            // it show up in lookups.
            _reverseMap = dic;
        }

        /// <summary>
        /// 文字列に対応するEnumを返します。
        /// </summary>
        /// <param name="userCommand"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool TryTranslate(string userCommand, out CommandEnumUxer.Command command)
            => _reverseMap.TryGetValue(userCommand, out command);
    }
}
