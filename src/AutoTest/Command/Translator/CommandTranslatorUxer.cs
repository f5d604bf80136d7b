/*
 * Maps Japanese display names to Command values and is the table IniReaderUxer uses to check the
 * left side of each alias line; an unlisted name returns false with command set to None.
 */
using System.Collections.Generic;
using TelviVia.AutoTest.Command.Definition;

namespace TelviVia.AutoTest.Command.Translator
{
    public static class CommandTranslatorUxer
    {
        /// <summary>
        /// 文字列に対応するEnumを返します。
        /// </summary>
        /// <param name="userCommand"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool TryTranslate(string userCommand, out CommandEnumUxer.Command command)
            => _reverseMap.TryGetValue(userCommand, out command);

        /// <summary>
        /// Keys compare ordinally and case-sensitively, so an alias file must spell each display
        /// name exactly as it appears here.
        /// </summary>
        private static readonly Dictionary<string, CommandEnumUxer.Command> _reverseMap = new Dictionary<string, CommandEnumUxer.Command>
        {
            // テスト用コマンド。
            { "寝る", CommandEnumUxer.Command.Sleep },
            { "あああをセット", CommandEnumUxer.Command.SetText },
            { "ボタン押す", CommandEnumUxer.Command.PushButton },
            { "もしもしDB", CommandEnumUxer.Command.TryDbMoshimoshi },
        };
    }
}
