/*
    PG-ID    : RetCodeUxer.cs
    処理概要  : 終了コードリスト
*/
namespace TelviVia.Commons
{
    /// <summary>
    /// Exit codes shared by the batch tools. Only 0 means success, and every failure has its own
    /// negative value from -1 to -24. Scripts and schedulers test these numbers, so existing values
    /// must never be renumbered or reused, and a new code should take the next free negative
    /// number.
    /// </summary>
    public static class RetCodeUxer
    {
        /// <summary>
        /// 終了コードの内容
        /// </summary>
        public enum RetCode
        {
            /// <summary>処理成功</summary>
            Success = 0,

            /// <summary>ファイルバックアップ処理でエラーが発生</summary>
            FileBackupError = -1,

            /// <summary>クリーンアップ処理でエラーが発生</summary>
            CleanupError = -2,

            /// <summary>開始日時未指定のエラー</summary>
            StartDateError = -3,

            /// <summary>DB接続エラー</summary>
            DbConnectError = -4,

            /// <summary>SqlFolderPath未指定エラー</summary>
            SqlFolderPathNoSetting = -5,

            /// <summary>Sqlファイル読込エラー</summary>
            SqlFileLoadError = -6,

            /// <summary>Csvファイル名パターン未指定エラー</summary>
            CsvFileNamePatternsNotSetting = -7,

            /// <summary>INIファイル項目数エラー</summary>
            IniFileItemCountError = -8,

            /// <summary>DB削除INSERT例外エラー</summary>
            DeleteBeforeInsertException = -9,

            /// <summary>CsvをDBにInsert処理で例外が発生</summary>
            InsertDbFromCsvFilesError = -10,

            /// <summary>CsvをDB登録処理で例外がした</summary>
            CsvToDbException = -11,

            /// <summary>削除対象フォルダ未設定</summary>
            FileDeleteFolderPathNotSetting = -12,

            /// <summary>削除対象フォルダ存在せず</summary>
            FileDeleteFolderPathNotExist = -13,

            /// <summary>削除対象ファイル名パターン未設定</summary>
            FileDeleteFileNamePatternNotSetting = -14,

            /// <summary>パターンファイル列挙処理でエラー</summary>
            FileDeletePatternFilesError = -15,

            /// <summary>Sftpオブジェクト生成エラー</summary>
            SftpObjectCreateError = -16,

            /// <summary>ファイルレスポンスでエラーを返却</summary>
            SftpUploadError = -17,

            /// <summary>入力フォルダパス存在せずエラー</summary>
            SftpInFolderPathNotExist = -18,

            /// <summary>CSVファイル名パターン未設定エラー</summary>
            SftpCsvFileNamePatternsNotSetting = -19,

            /// <summary>ダウンロード例外発生時のエラー</summary>
            SftpDownloadException = -20,

            /// <summary>パターンファイルのマッチしたファイルを削除処理でエラー</summary>
            SftpDeleteMatchingFilesError = -21,

            /// <summary>パターンファイルのマッチしたファイルをダウンロードエラー</summary>
            SftpMatchFilesDownloadError = -22,

            /// <summary>接続試験エラー</summary>
            SftpTestConnectError = -23,

            /// <summary>起動エラー（引数、設定ファイル、ステップ定義、ツールスイッチ）</summary>
            BatchStartError = -24
        }
    }
}
