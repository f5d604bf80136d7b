/*
 * Converts one raw step into a parsed step: it checks the step number, splits the signature with
 * FunctionTryUxer, then looks up the function name in the alias table that CommandAliasUxer holds,
 * and the first failing check sets the message and returns false. Only alias names resolve, not
 * the English enum names, so with the alias line 寝る = nap the text nap(1000) becomes Sleep with
 * the single parameter 1000.
 */
using System.Collections.Generic;
using TelviVia.AutoTest.Command.Alias;
using TelviVia.AutoTest.Command.Definition;
using TelviVia.AutoTest.Script.Models;
using TelviVia.AutoTest.Script.Parse.Function;

namespace TelviVia.AutoTest.Script.Parse
{
    public static class ParseTryUxer
    {
        /// <summary>
        /// パース処理。
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="parsed"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool TryParse(StepDTO raw, out ParsedStepDTO parsed, out string resultMessage)
        {
            // エラー時のメッセージ。
            resultMessage = string.Empty;
            // エラー時の変換パラメタオブジェクト。
            parsed = new ParsedStepDTO(raw);

            // ステップ番号が設定されていなければエラー。
            if (string.IsNullOrEmpty(raw.StepNo))
            {
                resultMessage = $"UIテストステップ：ステップ番号が指定されていません。";
                return false;
            }

            // シグネチャを関数名と引数リストに変換。
            if (!FunctionTryUxer.TryFunction(raw.StepText, out string functionName, out List<string> parameters, out string resultMessage2))
            {
                resultMessage = $"UIテストステップ：ステップ情報のシグネチャの変換に失敗しました。[エラー内容:{resultMessage2}]";
                return false;
            }

            // 関数名をコマンドに変換。
            if (!CommandAliasUxer.TryTranslate(functionName, out CommandEnumUxer.Command command))
            {
                resultMessage = $"UIテストステップ：ステップ情報の関数（機能）名が未登録です。[関数（機能）名:{functionName}]";
                return false;
            }

            // コマンドに変換できたので、変換パラメタオブジェクトを設定。
            parsed.Command = command;
            // Command and Parameters are set only on success; a false result still returns a
            // parsed object with Raw set, Command None and Parameters null.
            parsed.Parameters = parameters;
            // 正常終了。
            return true;
        }
    }
}
