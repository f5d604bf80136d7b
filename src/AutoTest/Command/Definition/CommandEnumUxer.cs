/*
 * Lists the commands a test step can name; None is first, so it is the default of an unset Command
 * field.
 */
namespace TelviVia.AutoTest.Command.Definition
{
    public class CommandEnumUxer
    {
        /// <summary>
        /// ユーザーが設定できるUIコマンドの列挙型。
        /// </summary>
        public enum Command
        {
            None,
            // テスト用コマンド。
            Sleep,
            SetText,
            PushButton,
            TryDbMoshimoshi,
        }
    }
}
