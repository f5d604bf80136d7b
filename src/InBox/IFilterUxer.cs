using System.Collections.Generic;

namespace TelviVia.InBox
{
    /// <summary>
    /// ファイル名等のフィルター
    /// </summary>
    public interface IFilterUxer<T>
    {
        /// <summary>
        /// 引数が合格条件を満たすなら〇
        /// </summary>
        bool CanPass(string candidate);

        /// <summary>
        /// 引数に列挙された候補リストに合格する候補のいずれかが存在するか
        /// </summary>
        bool HasAnyPass(IEnumerable<string> candidates);

        /// <summary>
        /// 合格条件を満たさない引数を除外して、合格する候補だけを返却する
        /// </summary>
        IEnumerable<string> ApplyFilter(IEnumerable<string> candidates);
    }
}
