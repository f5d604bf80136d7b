/*
 * Wraps one PostgreSQL connection and its transaction, and runs SQL by name from a shared
 * catalogue loaded from files. TryLoadSqlFromText fills the static catalogue once for all
 * instances. TryCreateByDic then opens a connection from INI settings, and the constructor starts
 * the transaction that every command and COPY runs in. The caller owns the instance: Commit makes
 * the work permanent, and Dispose rolls back anything uncommitted before closing. TestConnectByDic
 * uses the same open path only to check the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using TelviVia.Commons;

namespace TelviVia.IO.Database
{
    /// <summary>
    /// DB操作クラス（PostgreSQL / Npgsql）。
    /// SQLはフォルダの*.sqlをファイル名（拡張子なし）で登録し、その名前で実行する。
    /// 1インスタンスで1接続・1トランザクション、Commitしないまま破棄するとロールバックする。
    /// </summary>
    public class DbUxer : IDisposable
    {
        /// <summary>INIキー：DBプロバイダ名</summary>
        public const string INIDIC_KEY_DB_PROVIDER_NAME = "DbProviderName";
        /// <summary>INIキー：接続文字列</summary>
        public const string INIDIC_KEY_CONNECTION_STRING = "ConnectionString";
        /// <summary>対応するDBプロバイダ名</summary>
        public const string DB_PROVIDER_NAME_NPGSQL = "Npgsql";

        /// <summary>
        /// ロード済みSQL（SQL名→SQL文）
        /// </summary>
        private static Dictionary<string, string> _sqlDic = new Dictionary<string, string>();

        private readonly NpgsqlConnection _connection;
        private NpgsqlTransaction _transaction;

        /// <summary>
        /// The connection must already be open. The transaction begins here, so no command on this
        /// instance runs before it exists.
        /// </summary>
        private DbUxer(NpgsqlConnection connection)
        {
            _connection = connection;
            _transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// INI辞書の接続情報で接続できるか確認する。
        /// </summary>
        public static bool TestConnectByDic(Dictionary<string, string> iniDic, out string resultMessage)
        {
            // The connection is opened only to read the server version, then closed at once
            // without ever starting a transaction.
            if (!TryOpenByDic(iniDic, out var connection, out resultMessage)) return false;
            resultMessage = $"[サーバーバージョン:{connection.ServerVersion}]";
            connection.Dispose();
            return true;
        }

        /// <summary>
        /// フォルダ内の*.sqlを読み込み、ファイル名（拡張子なし）をSQL名として登録する。
        /// </summary>
        public static bool TryLoadSqlFromText(string sqlFolderPath, out string resultMessage)
        {
            try
            {
                // A new dictionary is filled and swapped in only at the end. A failed load
                // therefore keeps the previous catalogue, while a successful one drops names whose
                // files are gone.
                var sqlDic = new Dictionary<string, string>();
                foreach (var path in Directory.GetFiles(sqlFolderPath, "*.sql"))
                {
                    // Names are file names without extension, looked up case-sensitively by the
                    // default comparer.
                    sqlDic[Path.GetFileNameWithoutExtension(path)] = System.IO.File.ReadAllText(path, Encoding.UTF8);
                }
                _sqlDic = sqlDic;
                resultMessage = $"SQLをロードしました。[フォルダパス:{sqlFolderPath},SQL名:{string.Join(",", sqlDic.Keys)}]";
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"SQLファイルの読込に失敗しました。[フォルダパス:{sqlFolderPath},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// INI辞書の接続情報で接続し、トランザクションを開始したインスタンスを作成する。
        /// </summary>
        public static bool TryCreateByDic(Dictionary<string, string> iniDic, out DbUxer dbUxer, out string resultMessage)
        {
            dbUxer = null;
            if (!TryOpenByDic(iniDic, out var connection, out resultMessage)) return false;
            // From here the caller owns the instance and must Dispose it; without Commit, all its
            // work is rolled back.
            dbUxer = new DbUxer(connection);
            return true;
        }

        private static bool TryOpenByDic(Dictionary<string, string> iniDic, out NpgsqlConnection connection, out string resultMessage)
        {
            connection = null;
            resultMessage = string.Empty;
            // A missing provider key defaults to Npgsql, and the comparison ignores case; any
            // other provider fails.
            string providerName = iniDic.GetValueOrDefault(INIDIC_KEY_DB_PROVIDER_NAME, DB_PROVIDER_NAME_NPGSQL);
            if (!string.Equals(providerName, DB_PROVIDER_NAME_NPGSQL, StringComparison.OrdinalIgnoreCase))
            {
                resultMessage = $"対応していないDBプロバイダ名です。[キー:{INIDIC_KEY_DB_PROVIDER_NAME},値:{providerName}]";
                return false;
            }
            string connectionString = iniDic.GetValueOrDefault(INIDIC_KEY_CONNECTION_STRING, string.Empty);
            if (string.IsNullOrEmpty(connectionString))
            {
                resultMessage = $"設定ファイルに接続文字列が設定されていません。[キー:{INIDIC_KEY_CONNECTION_STRING}]";
                return false;
            }
            try
            {
                connection = new NpgsqlConnection(connectionString);
                connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                // Open can fail after the object exists, so it is disposed here. If the
                // constructor itself throws on a bad connection string, connection is still null.
                connection?.Dispose();
                connection = null;
                resultMessage = $"DB接続に失敗しました。[エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// SQL名のSQLをパラメタ（名前→値）付きで実行し、更新件数を返す。
        /// </summary>
        public bool ExecuteNonQuery(string sqlName, Dictionary<string, object> parameters, out int affectedRowCount, out string resultMessage)
        {
            affectedRowCount = 0;
            try
            {
                // A null command means the SQL name is not loaded, and resultMessage was already
                // set by TryGetSql.
                using (var command = CreateCommand(sqlName, parameters, out resultMessage))
                {
                    if (command == null) return false;
                    affectedRowCount = command.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                resultMessage = $"SQLの実行に失敗しました。[SQL名:{sqlName},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// SQL名のSQLをパラメタ付きで実行し、行（列名→値）のリストを返す。
        /// </summary>
        public bool ExecuteQuery(string sqlName, Dictionary<string, object> parameters, out List<Dictionary<string, object>> rows, out string resultMessage)
        {
            // Starts empty so a failure never leaves rows null; after an error partway through
            // reading, it may hold the rows read so far.
            rows = new List<Dictionary<string, object>>();
            try
            {
                using (var command = CreateCommand(sqlName, parameters, out resultMessage))
                {
                    if (command == null) return false;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>();
                            // Each row is keyed by column name, so a later column with the same
                            // name overwrites the earlier one. NULL columns arrive as
                            // DBNull.Value.
                            for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                resultMessage = $"SQLの実行に失敗しました。[SQL名:{sqlName},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// SQL名の「COPY ... FROM STDIN」にCSVファイルの内容をそのまま流し込む。
        /// 件数は空行を除いた行数（SQLにHEADER指定があればヘッダ行を除く）。
        /// </summary>
        public bool BeginTextImport(string sqlName, string csvFilePath, out int count, out string resultMessage,
            EncodingUxer.EncodingType encodingType = EncodingUxer.EncodingType.Utf8WithoutBom)
        {
            count = 0;
            if (!TryGetSql(sqlName, out var sql, out resultMessage)) return false;
            try
            {
                // The whole file is read into memory. ReadAllText still honours a byte-order mark,
                // so a UTF-8 file with a BOM reads the same under the default encoding.
                string text = System.IO.File.ReadAllText(csvFilePath, EncodingUxer.GetEncoding(encodingType));
                // Disposing the writer ends the COPY. The transaction already open on this
                // connection covers it, so it too is undone without Commit.
                using (var writer = _connection.BeginTextImport(sql))
                {
                    writer.Write(text);
                }
                // Worked count: "id,name\n1,a\n2,b\n" splits into four pieces, the last one empty,
                // giving 3; a HEADER in the SQL lowers that to 2.
                count = text.Split('\n').Count(line => !string.IsNullOrWhiteSpace(line));
                if (Regex.IsMatch(sql, @"\bHEADER\b", RegexOptions.IgnoreCase) && count > 0) count--;
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"バルク挿入に失敗しました。[SQL名:{sqlName},CSVファイルパス:{csvFilePath},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// トランザクションをコミットする。
        /// </summary>
        public void Commit()
        {
            _transaction.Commit();
            // Clearing the field stops Dispose from rolling back. Commands created after this run
            // with no transaction and commit one by one, and a second Commit throws.
            _transaction = null;
        }

        /// <summary>
        /// コミットされていなければロールバックして接続を閉じる。
        /// </summary>
        public void Dispose()
        {
            // Runs only if Commit never happened, undoing every command and COPY made through this
            // instance.
            _transaction?.Rollback();
            _transaction = null;
            _connection.Dispose();
        }

        private static bool TryGetSql(string sqlName, out string sql, out string resultMessage)
        {
            // Reads the static catalogue; sql stays null for an unknown name, and the return value
            // tests exactly that.
            resultMessage = _sqlDic.TryGetValue(sqlName, out sql) ? string.Empty : $"SQLがロードされていません。[SQL名:{sqlName}]";
            return sql != null;
        }

        private NpgsqlCommand CreateCommand(string sqlName, Dictionary<string, object> parameters, out string resultMessage)
        {
            if (!TryGetSql(sqlName, out var sql, out resultMessage)) return null;
            // Every command joins the instance's current transaction.
            var command = new NpgsqlCommand(sql, _connection, _transaction);
            foreach (var pair in parameters ?? new Dictionary<string, object>())
            {
                // A null dictionary means no parameters. A null value is sent as DBNull.Value so
                // that it binds as SQL NULL.
                command.Parameters.AddWithValue(pair.Key, pair.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
