/*
 * Loads the alias file from a fixed path by delegating to IniReaderUxer, passing its dictionary
 * and message through unchanged.
 */
using System.Collections.Generic;
using TelviVia.AutoTest.Command.Alias.Ini;
using TelviVia.AutoTest.Command.Definition;

namespace TelviVia.AutoTest.Command.Alias.Loader
{
    public static class CommandAliasLoaderUxer
    {
        /// <summary>
        /// エイリアス定義ファイルのフルパス
        /// </summary>
        public const string COMMAND_ALIAS_FILE_PATH = @".\command_alias.ini";

        /// <summary>
        /// エイリアスのロード処理。
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool Try(out Dictionary<string, CommandEnumUxer.Command> dic, out string resultMessage)
        {
            resultMessage = string.Empty;

            // The relative path resolves against the process's current working directory, not the
            // executable's folder, so where the program is started from decides which file is
            // read.
            if(!IniReaderUxer.Try(COMMAND_ALIAS_FILE_PATH, out dic, out string resultMessage2))
            {
                resultMessage = resultMessage2;
                return false;
            }

            return true;
        }
    }
}
