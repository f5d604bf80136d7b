/*
 * Loads the rows of one CSV file into a database through a DbUxer connection, in one of two modes
 * named by the InsertProcessingMode INI value. In row-by-row mode the file is parsed by
 * CsvUxer.ImportFromCsv and each record's header-to-value pairs become SQL parameters. An optional
 * count query then skips records that already exist, and an optional insert statement runs for
 * each record. In bulk mode the whole file goes to con.BeginTextImport under the SQL name read
 * from the SqlNameInsertBulk INI key. A failure returns false at once with a reason in
 * resultMessage, which stays empty on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TelviVia.Commons;
using TelviVia.IO.Database;
using TelviVia.IO.File;

namespace TelviVia.Exchange
{
    /// <summary>
    /// CSVとDBの同期を行うクラス
    /// </summary>
    public static class CsvDbSyncUxer
    {
        /// <summary>
        ///  INIキー：挿入時の処理モード
        /// </summary>
        private const string INI_KEY_INSERT_PROCESSING_MODE = "InsertProcessingMode";

        /// <summary>
        /// INI値：挿入時の処理モード（バルク挿入）
        /// </summary>
        private const string INI_VALUE_INSERT_PROCESSING_MODE_BULK = "Bulk";

        /// <summary>
        /// INI値：挿入時の処理モード（行単位挿入）
        /// </summary>
        private const string INI_VALUE_INSERT_PROCESSING_MODE_ROW_BY_ROW = "RowByRow";

        /// <summary>
        /// INIキー：バルク挿入SQLファイル名
        /// </summary>
        private const string INI_KEY_SQL_NAME_INSERT_BULK = "SqlNameInsertBulk";


        /// <summary>
        /// CSVファイルの読み込みDBに挿入する処理を行う。
        /// </summary>
        /// <param name="iniDic">INI辞書</param>
        /// <param name="con">DB接続UXERのインスタンス</param>
        /// <param name="csvFilePath">CSVファイルパス</param>
        /// <param name="dupCheckSql">重複チェック用SQL（指定しない場合は重複チェックを行わない）</param>
        /// <param name="insertSqlName">DB挿入用SQLファイル名（指定しない場合はDB挿入を行わない）</param>
        /// <param name="resultMessage">失敗時の理由メッセージ（成功時は空文字）</param>
        /// <param name="encodingType">CSVファイル読み込み時に使用するエンコーディング名（指定しない場合はUTF-8（BOMなし）を使用）</param>
        /// <returns>true:読み込み等成功,false:失敗（resultMessageに理由が入る）</returns>
        public static bool InsertDbFromCsvFiles(
            Dictionary<string, string> iniDic,
            DbUxer con,
            string csvFilePath,
            string dupCheckSql,
            string insertSqlName,
            out string resultMessage,
            EncodingUxer.EncodingType encodingType = EncodingUxer.EncodingType.Utf8WithoutBom
        )
        {
            // Receives the error text of each CsvUxer or DbUxer call in turn; only the message of
            // the call that failed is copied into resultMessage.
            string csvErrMsg = string.Empty;
            resultMessage = string.Empty;



            // INIから挿入モード取得
            string riyoMode = DictionaryUxer.GetValueOrDefault<string, string>(
                iniDic,
                INI_KEY_INSERT_PROCESSING_MODE,
                INI_VALUE_INSERT_PROCESSING_MODE_ROW_BY_ROW
            );

            // 挿入モードチェック
            string[] riyoModeList = {
                INI_VALUE_INSERT_PROCESSING_MODE_BULK,
                INI_VALUE_INSERT_PROCESSING_MODE_ROW_BY_ROW
            };
            // Spaces are trimmed before both checks and the list check ignores case, so " bulk "
            // is accepted and then takes the bulk branch below; a missing key means RowByRow.
            riyoMode = riyoMode.Trim();
            if (!riyoModeList.Contains(riyoMode, StringComparer.OrdinalIgnoreCase))
            {
                resultMessage = $"挿入モードの値が不正です。[InsertProcessingMode:{riyoMode}]";
                return false;
            }

            // 行単位挿入モードの場合
            if (riyoMode.ToUpper() == INI_VALUE_INSERT_PROCESSING_MODE_ROW_BY_ROW.ToUpper())
            {

                List<Dictionary<string, string>> csvRecords;
                // A file with only a header line, or with no lines, yields an empty list, so the
                // loop below runs zero times and the method returns true without touching the
                // database.
                if (!CsvUxer.ImportFromCsv(csvFilePath, out csvRecords, out csvErrMsg, encodingType))
                {
                    resultMessage = csvErrMsg;
                    return false;
                }
                LoggerUxer.Info($"[CSV件数:{csvRecords.Count}]");


                if (string.IsNullOrEmpty(dupCheckSql))
                {
                    LoggerUxer.Info("重複チェックSQLが未指定のため重複チェックは行いません。");
                }
                else
                {
                    LoggerUxer.Info($"重複チェックを行います。[SQLファイル:{dupCheckSql}]");
                }

                // Records are handled in file order and the first failure ends the method; this
                // method issues no rollback for records inserted before that point.
                foreach (var record in csvRecords)
                {

                    // Parameter names are the CSV header texts and every value stays a string,
                    // boxed as object, so the SQL files must use the header names and no type
                    // conversion happens here.
                    var sqlParams = record.ToDictionary(
                        kvp => kvp.Key,
                        kvp => (object)kvp.Value
                    );


                    // =====================
                    // 重複チェック
                    // =====================
                    if (!string.IsNullOrEmpty(dupCheckSql))
                    {
                        // The query must return exactly one row whose first value is a count: 0
                        // lets the record through, 2 skips it, and zero rows or two rows end the
                        // method with false.
                        if (!con.ExecuteQuery(dupCheckSql, sqlParams, out var dt, out csvErrMsg))
                        {
                            resultMessage = $"重複チェックエラー：{csvErrMsg}";
                            return false;
                        }

                        if (dt.Count != 1)
                        {
                            resultMessage = $"重複チェックで取得件数エラーです。[取得件数:{dt.Count}]";
                            return false;
                        }

                        // The first value is turned to text and parsed as int, so a count returned
                        // as the number 0 or the text "0" both work, while decimal text such as
                        // "1.0" fails.
                        if (!int.TryParse(dt[0].Values.ElementAt(0).ToString(), out int dupCount))
                        {
                            resultMessage = $"重複チェックで取得値（件数）が数値ではありません。[取得値:{dt[0].Values.ElementAt(0)}]";
                            return false;
                        }

                        if (dupCount > 0)
                        {
                            LoggerUxer.Info($"重複レコードのため、飛ばします。[該当件数:{dupCount}]");
                            continue; // 次のレコードへ
                        }

                        LoggerUxer.Info("重複チェックにて重複レコードは見つかりませんでした。");
                    }

                    // =====================
                    // 挿入
                    // =====================
                    if (!string.IsNullOrEmpty(insertSqlName))
                    {
                        // With no insert SQL name the records are only checked and logged, so the
                        // method can run as a pure duplicate check.
                        LoggerUxer.Info($"[DB挿入SQL名:{insertSqlName}]");

                        // The affected count is only logged; a statement that inserts zero rows
                        // still counts as success.
                        if (!con.ExecuteNonQuery(insertSqlName, sqlParams, out var affected, out csvErrMsg))
                        {
                            resultMessage = csvErrMsg;
                            return false;
                        }

                        LoggerUxer.Info($"[DB挿入件数:{affected}]");
                    }
                    else
                    {
                        LoggerUxer.Info("DB挿入SQL名が未指定のためDB挿入は行いません。");
                    }

                }
                return true;
            }
            // バルク挿入モードの場合
            else
            {
                LoggerUxer.Info("バルク挿入が指定されました。");


                // In bulk mode the insertSqlName argument is overwritten by the INI value and
                // dupCheckSql is not used, so no per-record duplicate check takes place.
                insertSqlName = DictionaryUxer.GetValueOrDefault<string, string>(
                    iniDic,
                    INI_KEY_SQL_NAME_INSERT_BULK,
                    string.Empty
                );
                if (string.IsNullOrEmpty(insertSqlName))
                {
                    resultMessage = $"バルク挿入SQLファイル名が指定されていません。[キー:{INI_KEY_SQL_NAME_INSERT_BULK}]";
                    return false;
                }

                LoggerUxer.Info($"[DBバルク挿入SQL名:{insertSqlName}]");
                // The connection receives the file path and encoding directly; ImportFromCsv is
                // not called in this mode, so its header and column-count checks are not applied
                // here.
                if (!con.BeginTextImport(insertSqlName, csvFilePath, out int result, out csvErrMsg, encodingType))
                {
                    resultMessage = csvErrMsg;
                    return false;
                }
                LoggerUxer.Info($"[DBバルク挿入件数:{result}]");

            }

            return true;

        }
    }
}
