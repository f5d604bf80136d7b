/*
 * Decides from the command-line arguments whether the program runs in UI test mode.
 */
using System.Linq;
using TelviVia.AutoTest.Command.Alias.Loader;
using TelviVia.AutoTest.Command.Alias;
using TelviVia.AutoTest.Command.Definition;
using TelviVia.AutoTest.Script.Load;
using TelviVia.AutoTest.Script.Parse;
using TelviVia.AutoTest.Script.Storage;
using TelviVia.Commons;

namespace TelviVia.AutoTest.Core
{
    public static class StepTestRunnerUxer
    {
        /// <summary>
        /// mainの起動パラメタでモード判定。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool IsModeByArgs(string[] args)
        {
            // Each argument is lowercased with the current culture before the comparison, so
            // --UITest and --uitest both switch the mode on, and an empty array gives false.
            return args.Any(m => m.ToLower() == KIDOU_PARA_UITEST);
        }

        /// <summary>
        /// UIテストモードの起動パラメタ。
        /// </summary>
        private const string KIDOU_PARA_UITEST = "--uitest";
    }
}
