/*
 * Describes a result record carrying a success flag, a process exit code and a message, each one
 * readable and writable through the interface.
 */
namespace TelviVia.Batch.Interface
{
    /// <summary>
    /// 処理成否とコード結果
    /// </summary>
    public interface IFuncResultDto
    {
        /// <summary>処理の成否を返却する</summary>
        bool Succeeded
        {
            get;
            set;
        }

        /// <summary>プロセスの終了コードを返却する</summary>
        int ExitCode
        {
            get;
            set;
        }

        /// <summary>処理結果のメッセージを返却する</summary>
        string ResultMessage { 
            get; 
            set;
        }
    }
}
