using System.Collections.Generic;

namespace TelviVia.Commons
{
    /// <summary>
    /// プロセス共通の変数
    /// </summary>
    public static class VariableUxer
    {
        /// <summary>
        /// 起動時パラメータ（Mainの引数）
        /// </summary>
        public static List<string> Args { get; set; } = new List<string>();
    }
}
