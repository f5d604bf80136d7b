/*
 * Loads CSV files into a database for one INI section. Settings are validated in a fixed order:
 * start date, a connection test, SQL loading from SqlFolderPath, then four comma-separated lists
 * that must have equal lengths. Each failure returns at once with its own exit code. Then one
 * DbUxer is opened, and for each CSV pattern and each matching file an optional delete runs before
 * the file's rows are inserted with a duplicate check. Commit happens once, after every file
 * succeeded. GetMinValueByKeyFromCsvFiles supplies per-line earliest dates for the special delete
 * mode.
 */
using TelviVia.Batch.Commons;
using TelviVia.Batch.Interface;
using TelviVia.Commons;
using TelviVia.Exchange;
using TelviVia.IO.Database;
using TelviVia.IO.File;
using System;
using System.Collections.Generic;
using System.IO;
using static TelviVia.Commons.EncodingUxer;

namespace TelviVia.Batch.Exchange
{
    public class CsvToDbStepHandlerUxer
    {
        public FuncCsvToDbByIniResultDto TryFuncCsvToDbByIni(string iniFilePath, string sectionName)
        {
            FuncCsvToDbByIniResultDto funcResult = new FuncCsvToDbByIniResultDto();
            #region INI読込
            // The dictionary is read once and shared by every later step, including the DB helpers
            // that take it whole.
            var iniDic = TelviVia.Ini.IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);
            // The start date is resolved first because the plain pre-insert delete binds it as
            // START_DATE. A bad launch argument or offset stops the step with StartDateError.
            if (!CommonUxer.TryGetStartDate(iniDic, out System.DateTime startDate, out string resultMessage))
            {
                string exceptionMsg = "開始日の取得に失敗しました。[エラー内容:" + resultMessage + "]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.StartDateError;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            #endregion
            #region DB接続確認
            // A separate connection test runs before any SQL loading or file access, so bad
            // connection settings fail early with DbConnectError.
            if (!DbUxer.TestConnectByDic(iniDic, out resultMessage))
            {
                string exceptionMsg = "DB接続確認で失敗しました。[エラー内容:" + resultMessage + "]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.DbConnectError;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            LoggerUxer.Info("DB接続確認が成功しました。[プロバイダ名:" + iniDic.GetValueOrDefault("DbProviderName", string.Empty)
                + "]");
            // A successful test may still carry a message, which is logged as information only
            // when it is non-empty.
            if (!string.IsNullOrEmpty(resultMessage))
            {
                LoggerUxer.Info(resultMessage);
            }
            #endregion
            #region SQLフォルダ[全体]
            string sqlFolderPath = iniDic.GetValueOrDefault("SqlFolderPath", string.Empty);
            if (string.IsNullOrEmpty(sqlFolderPath))
            {
                string exceptionMsg = "設定ファイルにSQLフォルダパスが設定されていません。[キー:SqlFolderPath]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.SqlFolderPathNoSetting;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            // The SQL texts are loaded from the folder once, before any CSV file is processed. The
            // loader's message is logged even on success.
            if (!DbUxer.TryLoadSqlFromText(sqlFolderPath, out resultMessage))
            {
                string exceptionMsg = "SQLのロードに失敗しました。[フォルダパス:SQL,エラー内容:" + resultMessage;
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.SqlFileLoadError;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            LoggerUxer.Info(resultMessage);
            #endregion
            #region INI -> 変数
            #region CSVファイル
            string csvFileNamePatterns = iniDic.GetValueOrDefault("CsvFileNamePatterns", string.Empty);
            if (string.IsNullOrEmpty(csvFileNamePatterns))
            {
                string exceptionMsg = "設定ファイルのCSVファイル名パターンが設定されていません。[キー:CsvFileNamePatterns]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.CsvFileNamePatternsNotSetting;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            // Splitting is on commas only, with no trimming, so a space after a comma stays part
            // of the next pattern.
            string[] csvFilePatterns = csvFileNamePatterns.Split(',');
            #endregion
            #region SQL
            // Unset SQL keys default to an empty string, and splitting an empty string gives one
            // empty element. An absent key therefore counts as one entry.
            string insertSqlFileNames = iniDic.GetValueOrDefault("InsertSqlFiles", string.Empty);
            string[] insertSqlFile = insertSqlFileNames.Split(',');
            string dupCheckSqlFileNames = iniDic.GetValueOrDefault("DupCheckSqlFiles", string.Empty);
            string[] dupCheckSqlFile = dupCheckSqlFileNames.Split(',');
            string deleteBeforeInsertSqlFileNames = iniDic.GetValueOrDefault("DeleteBeforeInsertSqlFiles", string.Empty);
            string[] deleteBeforeInsertSqlFile = deleteBeforeInsertSqlFileNames.Split(',');
            #endregion
            #region 指定チェック
            // All four lists are matched by position, so their lengths must agree. For example,
            // patterns "a*.csv,b*.csv" with InsertSqlFiles "ins1,ins2", DupCheckSqlFiles "," and
            // DeleteBeforeInsertSqlFiles "del1," all have length 2 and pass. The second pattern
            // then gets an empty duplicate-check entry and skips its delete.
            if (!(csvFilePatterns.Length == insertSqlFile.Length)
             || !(csvFilePatterns.Length == dupCheckSqlFile.Length)
             || !(csvFilePatterns.Length == deleteBeforeInsertSqlFile.Length)
               )
            {
                string exceptionMsg = "設定ファイルの要素数が異なります。[CsvFileNamePatterns,InsertSqlFiles,DupCheckSqlFiles,DeleteBeforeInsertSqlFiles]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.IniFileItemCountError;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            LoggerUxer.Info(string.Format("設定ファイルの要素数が一致しています。[要素数:{0},キー:{1},{2},{3},{4}]",
                          csvFilePatterns.Length, "CsvFileNamePatterns", "InsertSqlFiles", "DupCheckSqlFiles", "DeleteBeforeInsertSqlFiles"));
            #endregion
            #region 指定CSVエンコーディングタイプ名
            // A missing CsvEncoding means "utf8". A name the encoding helper does not recognise
            // falls back to UTF-8 without BOM with a warning instead of failing the step.
            string inputCsvEncodingTypeName = iniDic.GetValueOrDefault("CsvEncoding", "utf8");
            EncodingType? csvEncodingType = EncodingUxer.GetEncodingType(inputCsvEncodingTypeName);
            if (csvEncodingType == null)
            {
                csvEncodingType = EncodingType.Utf8WithoutBom;
                LoggerUxer.Warn("CSVエンコーディングタイプ名が不正です。UFT-8で処理します。[キー:CsvEncoding,値:" + inputCsvEncodingTypeName + "]");
            }
            #endregion
            #endregion
            #region 処理
            // Any exception thrown inside this block, including from the commit, lands in the
            // catch below as CsvToDbException. Failures reported through false returns keep their
            // own codes.
            try
            {
                // This creates the DbUxer used for every delete, every insert and the final
                // commit. It is separate from the earlier connection test.
                if (!DbUxer.TryCreateByDic(iniDic, out DbUxer dbUxer, out resultMessage))
                {
                    LoggerUxer.Error(resultMessage);
                    funcResult.Succeeded = false;
                    funcResult.ExitCode = (int)RetCodeUxer.RetCode.DbConnectError;
                    funcResult.ResultMessage = resultMessage;
                    return funcResult;
                }
                LoggerUxer.Info("DBに接続しました。[プロバイダ名:" + iniDic.GetValueOrDefault("DbProviderName", string.Empty)
                              + "]");
                #region CSVフォルダパス
                // CsvFolderPath defaults to ".", the process working directory. Directory.GetFiles
                // matches names in that folder only, not in subfolders.
                string csvFolderPath = iniDic.GetValueOrDefault("CsvFolderPath", ".");
                LoggerUxer.Info("[CSVフォルダパス:" + csvFolderPath + "]");
                #endregion
                // Every early return inside this block leaves before Commit, so Commit is reached
                // only when all patterns and files succeeded. The using block disposes dbUxer on
                // every exit.
                using (dbUxer)
                {
                    // Index i picks the matching entry from each of the four lists, which the
                    // length check above keeps in step.
                    for (int i = 0; i < csvFilePatterns.Length; ++i)
                    {
                        LoggerUxer.Info(string.Format("[CSVパターン{0}:{1}]", (i + 1), csvFilePatterns[i]));
                        string insertSql = insertSqlFile[i];
                        string filePattern = csvFilePatterns[i];
                        string dupCheckSql = dupCheckSqlFile[i];
                        string deleteSql = deleteBeforeInsertSqlFile[i];
                        // A pattern that matches no file only logs a count of 0, and nothing is
                        // deleted or inserted for it.
                        LoggerUxer.Info(string.Format("[該当ファイル数:{0}]",
                                                    Directory.GetFiles(csvFolderPath, filePattern).Length));
                        #region ファイルパス毎に繰り返し
                        foreach (var filePath in Directory.GetFiles(csvFolderPath, filePattern))
                        {
                            #region 挿入前の削除
                            // ラインID毎に最小日時を取得
                            if (deleteSql == "DeleteBeforeInsertWeOrder")
                            {
                                // When the delete entry equals "DeleteBeforeInsertWeOrder", the
                                // delete runs once per line ID with that line's earliest work_date
                                // from this file, instead of once with the step's start date. A
                                // fresh dictionary per file keeps one file's minimums out of the
                                // next.
                                Dictionary<int, DateTime> minWorkPlanStartDateByLineIdDic = new Dictionary<int, DateTime>();
                                // The type arguments int and DateTime are inferred from the
                                // dictionary, so line_id and work_date are converted to those
                                // types. Rows that fail conversion are skipped, but an unreadable
                                // file fails with InsertDbFromCsvFilesError.
                                if (!GetMinValueByKeyFromCsvFiles(filePath, "line_id", "work_date", ref minWorkPlanStartDateByLineIdDic, out resultMessage, csvEncodingType.Value))
                                {
                                    LoggerUxer.Error(resultMessage);
                                    funcResult.Succeeded = false;
                                    funcResult.ExitCode = (int)RetCodeUxer.RetCode.InsertDbFromCsvFilesError;
                                    funcResult.ResultMessage = resultMessage;
                                    return funcResult;
                                }
                                LoggerUxer.Info("ライン毎の最小日の取得を完了");
                                #region 挿入前の削除
                                if (!string.IsNullOrEmpty(deleteSql))
                                {
                                    LoggerUxer.Info("挿入前の削除SQLを実行[SQLファイル:" + deleteSql + "]");
                                    int deleteCountTotal = 0;
                                    foreach (var pair in minWorkPlanStartDateByLineIdDic)
                                    {
                                        int affectedRowCount = 0;
                                        if (!dbUxer.ExecuteNonQuery(deleteSql,
                                            new Dictionary<string, object>()
                                            {
                                                {"LINE_ID",pair.Key },
                                                {"START_DATE",pair.Value }
                                            },
                                            out affectedRowCount,
                                            out resultMessage))
                                        {
                                            // A failed delete stops the whole step before this
                                            // file's insert, with DeleteBeforeInsertException.
                                            string exceptionMsg = "挿入前の削除が失敗しました。[エラー内容:" + resultMessage + "]";
                                            LoggerUxer.Error(exceptionMsg);
                                            funcResult.Succeeded = false;
                                            funcResult.ExitCode = (int)RetCodeUxer.RetCode.DeleteBeforeInsertException;
                                            funcResult.ResultMessage = exceptionMsg;
                                            return funcResult;
                                        }
                                        deleteCountTotal += affectedRowCount;
                                        LoggerUxer.Info(string.Format("挿入前の削除成功[ラインID:{0},開始日:{1},削除件数:{2}]",
                                                       pair.Key, pair.Value, affectedRowCount));
                                    }
                                    LoggerUxer.Info(string.Format("挿入前の削除SQLを完了[更新件数:{0}]", deleteCountTotal));
                                }
                                else
                                {
                                    LoggerUxer.Info("挿入前の削除処理はSQLが未指定のためスキップしました。[キー:DeleteBeforeInsertSqlFiles]");
                                }
                                #endregion
                            }
                            else
                            {
                                #region 挿入前の削除
                                // In the plain mode an empty delete entry skips the delete.
                                // Otherwise the delete runs once per matched file, just before
                                // that file's insert, with only START_DATE bound to the resolved
                                // start date.
                                if (!string.IsNullOrEmpty(deleteSql))
                                {
                                    LoggerUxer.Info("挿入前の削除SQLを実行[SQLファイル:" + deleteSql + "]");
                                    int deleteCountTotal = 0;
                                    if (!dbUxer.ExecuteNonQuery(deleteSql,
                                        new Dictionary<string, object>() { { "START_DATE", startDate } },
                                        out int affectedRowCount,
                                        out resultMessage))
                                    {
                                        string exceptionMsg = "挿入前の削除が失敗しました。[エラー内容:" + resultMessage + "]";
                                        LoggerUxer.Error(exceptionMsg);
                                        funcResult.Succeeded = false;
                                        funcResult.ExitCode = (int)RetCodeUxer.RetCode.DeleteBeforeInsertException;
                                        funcResult.ResultMessage = exceptionMsg;
                                        return funcResult;
                                    }
                                    deleteCountTotal += affectedRowCount;
                                    LoggerUxer.Info(string.Format("挿入前の削除SQLを完了[更新件数:{0}]", deleteCountTotal));
                                }
                                else
                                {
                                    LoggerUxer.Info("挿入前の削除処理はSQLが未指定のためスキップしました。[キー:DeleteBeforeInsertSqlFiles]");
                                }
                                #endregion
                            }
                            #endregion
                            #region CSV読込＋DB挿入
                            LoggerUxer.Info("CSV読み込み＋DB挿入を実行[ファイルパス:" + filePath + "]");
                            // The insert helper gets the whole dictionary plus this pattern's
                            // duplicate-check and insert entries. A false return stops the step
                            // with InsertDbFromCsvFilesError and leaves Commit unreached.
                            if (!CsvDbSyncUxer.InsertDbFromCsvFiles(iniDic, dbUxer,
                                                                 filePath,
                                                                 dupCheckSql,
                                                                 insertSql,
                                                                 out resultMessage,
                                                                 csvEncodingType.Value)
                                )
                            {
                                LoggerUxer.Error(resultMessage);
                                funcResult.Succeeded = false;
                                funcResult.ExitCode = (int)RetCodeUxer.RetCode.InsertDbFromCsvFilesError;
                                funcResult.ResultMessage = resultMessage;
                                return funcResult;
                            }
                            LoggerUxer.Info("CSV読み込み＋DB挿入を完了");
                            #endregion
                        }
                        #endregion
                    }
                    // One commit covers every delete and insert of every file and pattern in this
                    // step.
                    dbUxer.Commit();
                }
                LoggerUxer.Info("DB処理が完了し、DB接続を終了しました。");
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and the step reports CsvToDbException
                // whatever failed inside the try.
                string exceptionMsg = "DB処理にてエラーが発生しました。[エラー内容:" + ex.Message + "]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.CsvToDbException;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            #endregion
            funcResult.Succeeded = true;
            return funcResult;
        }        
        /// <summary>
        /// Reads one CSV file and folds its rows into minDic, keeping the smallest value-column
        /// value for each key-column value. Conversions use Convert.ChangeType with the current
        /// culture. A row whose key or value column is missing or cannot be converted is skipped
        /// rather than failing. The dictionary is updated in place, so entries already present take
        /// part in the comparison. A failed read, or any exception outside the per-row conversions,
        /// returns false.
        /// </summary>
        public static bool GetMinValueByKeyFromCsvFiles<TKeyType, TValueType>(string csvFilePath,
                                                                              string keyColName, string valueColName,
                                                                              ref Dictionary<TKeyType,TValueType> minDic,
                                                                              out string resultMessage,
                                                                              EncodingType encodingType = EncodingType.Utf8WithoutBom)
            where TKeyType : IComparable<TKeyType>
            where TValueType : IComparable<TValueType>            
        {
            resultMessage = string.Empty;
            try 
            {
                // Reads with the given encoding; the step passes its CsvEncoding.
                if (!CsvUxer.ImportFromCsv(csvFilePath,out List<Dictionary<string,string>> resultDataList,out string csvErrorMsg,encodingType))
                {
                    resultMessage = csvErrorMsg;
                    return false;
                } foreach (var row in resultDataList)
                {
                    TKeyType keyValue;
                    try
                    {
                        // row[keyColName] throws when the column is absent, and this catch turns
                        // that into a skipped row as well.
                        keyValue = (TKeyType)Convert.ChangeType(row[keyColName], typeof(TKeyType));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    TValueType valueValue;
                    try
                    {
                        valueValue = (TValueType)Convert.ChangeType(row[valueColName], typeof(TValueType));
                    }catch (Exception)
                    {
                        continue;
                    }
                    if (minDic.ContainsKey(keyValue))
                    {
                        // For example, if key 1 already holds some date, a row for key 1 two days
                        // earlier replaces it, while a later row leaves it unchanged.
                        minDic[keyValue] = Comparer<TValueType>.Default.Compare(valueValue, minDic[keyValue]) < 0 ? valueValue : minDic[keyValue];
                    }
                    else
                    {
                        minDic[keyValue] = valueValue;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception not handled per row becomes a false return with this message.
                resultMessage = "最小日時取得時にエラーが発生しました。[エラー内容:" + ex.Message + "]";
                return false;
            }
        }
    }
}
