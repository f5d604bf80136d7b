/*
 * Splits a step signature of the form name(args) into the function name and a comma-separated
 * argument list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TelviVia.AutoTest.Script.Parse.Function
{
    public class FunctionTryUxer
    {
        /// <summary>
        /// シグネチャを関数名と引数リストに変換です。
        /// </summary>
        /// <param name="input"></param>
        /// <param name="functionName"></param>
        /// <param name="funcArgList"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool TryFunction(string input, out string functionName, out List<string> funcArgList, out string resultMessage)
        {
            functionName = "";
            funcArgList = new List<string>();
            resultMessage = string.Empty;

            // \w+ also matches non-ASCII letters, so Japanese alias names pass, but a space before
            // the parenthesis, or any character other than a letter, digit or underscore in the
            // name, fails the match.
            Match match = Regex.Match(input, @"^(\w+)\((.*?)\)$");
            if (match.Success)
            {
                functionName = match.Groups[1].Value;
                var argsStr = match.Groups[2].Value;
                if (!string.IsNullOrWhiteSpace(argsStr))
                {
                    // Arguments are not trimmed, so SetText(a, b) gives "a" and " b", and a,,b
                    // gives an empty middle argument; empty or blank parentheses give an empty
                    // list.
                    funcArgList.AddRange(argsStr.Split(','));
                }
                return true;
            }

            resultMessage = $"シグネチャ形式が不正です。[シグネチャ:{input}]";
            return false;
        }
    }
}
