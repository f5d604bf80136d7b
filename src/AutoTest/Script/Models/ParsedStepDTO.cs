/*
 * Holds one step after parsing: the raw number and text, plus the command and argument list that
 * ParseTryUxer derived from them.
 */
using System.Collections.Generic;
using TelviVia.AutoTest.Command.Definition;

namespace TelviVia.AutoTest.Script.Models
{
    public class ParsedStepDTO
    {
        /// <summary>
        /// ステップ番号。
        /// </summary>
        public string StepNo
        {
            // StepNo reads through Raw, so a ParsedStepDTO built with a null raw throws when
            // StepNo is read.
            get => Raw.StepNo;
        }

        /// <summary>
        /// コマンド。
        /// </summary>
        public CommandEnumUxer.Command Command { get; set; }

        /// <summary>
        /// 関数の引数。
        /// </summary>
        public List<string> Parameters { get; set; }

        /// <summary>
        /// スクリプトファイルから読み込んだ情報。
        /// </summary>
        public StepDTO Raw { get; }

        public ParsedStepDTO(StepDTO raw)
        {
            Raw = raw;
        }
    }
}
