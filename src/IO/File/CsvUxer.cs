/*
 * Writes and reads comma-separated files. ExportToCsv builds a header line from the first item and
 * one line per item through ICsvExportableUxer, while Escape and Join quote every field and double
 * inner quotes. ImportFromCsv reads all lines and splits each at the commas outside quotes. It
 * removes that quoting with Unescape and returns one dictionary per data line, keyed by the header
 * texts. TryGetDictionaryFromCsv reads a plain key,value file without quote handling, and the file
 * methods report exceptions through resultMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using TelviVia.Exchange.Interfaces;
using TelviVia.Commons;

namespace TelviVia.IO.File
{
    /// <summary>
    /// CSVファイル操作クラス
    /// </summary>
    public class CsvUxer
    {
        /// <summary>
        /// CSV出力をする。
        /// </summary>
        /// <typeparam name="T">CSV出力可能クラスのインスタンス</typeparam>
        /// <param name="list">出力リスト</param>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="resultMessage">失敗時の理由メッセージ（成功時は空文字）</param>
        /// <param name="encodingType">エンコーディング指定</param>
        /// <returns>true:出力成功,false:失敗（resultMessageに理由が入る）</returns>
        public static bool ExportToCsv<T>(List<T> list, string filePath, out string resultMessage, EncodingUxer.EncodingType encodingType = EncodingUxer.EncodingType.Utf8WithoutBom) where T : ICsvExportableUxer
        {
            resultMessage = string.Empty;

            try
            {
                // An empty list writes a file holding one empty line, because the header falls
                // back to ""; the header text comes from the first item only.
                List<string> lines = new List<string> { list.FirstOrDefault()?.CsvHeader ?? "" };
                lines.AddRange(list.Select(item => item.ToCsvLine()));
                // WriteAllLines replaces any existing file at filePath.
                System.IO.File.WriteAllLines(filePath, lines, EncodingUxer.GetEncoding(encodingType));

                return true;

            }
            catch (Exception ex)
            {
                resultMessage = $"CSV出力に失敗しました。[ファイルパス:{filePath},エラー内容:{ex.Message}]";
                return false;
            }

        }



        /// <summary>
        /// Returns true with an empty list when the file has fewer than two lines; on a
        /// column-count mismatch it returns false, but recordSet still holds the rows read before
        /// the bad line.
        /// </summary>
        public static bool ImportFromCsv(
            string csvFilePath,
            out List<Dictionary<string, string>> recordSet,
            out string resultMessage,
            EncodingUxer.EncodingType encodingType = EncodingUxer.EncodingType.Utf8WithoutBom )
        {
            recordSet = new List<Dictionary<string, string>>();
            resultMessage = string.Empty;

            try
            {
                // 全行を読み込む（改行で split 済み）
                var lines = System.IO.File.ReadAllLines(csvFilePath, EncodingUxer.GetEncoding(encodingType) );

                if (lines.Length < 2)
                    return true; // データなし

                // ヘッダ行をダブルクォート考慮してSplit
                string[] header = Regex.Split(lines[0], ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                // The split pattern cuts at a comma only when an even number of quotes follows it
                // on the line, i.e. outside a quoted field: for a,"b,c",d the middle comma has one
                // quote after it and is kept, giving a, b,c and d after unescaping.
                for (int i = 0; i < header.Length; i++)
                    header[i] = Unescape(header[i]);

                // データ行処理
                for (int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
                {
                    // 各行もダブルクォート考慮してSplit
                    string[] values = Regex.Split(lines[lineIndex], ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    for (int i = 0; i < values.Length; i++)
                        values[i] = Unescape(values[i]);

                    // Each data line must have exactly as many fields as the header; an empty line
                    // splits into one empty field, so it fails unless the header has one column.
                    if (values.Length != header.Length)
                    {
                        resultMessage = $"CSV読み込みでヘッダの項目数とデータの項目数が異なります。[CSVファイルパス:{csvFilePath},行番号:{lineIndex + 1},ヘッダ行項目数:{header.Length},データ行項目数:{values.Length}]";
                        return false;
                    }

                    // 辞書作成
                    var rowDict = new Dictionary<string, string>();
                    for (int i = 0; i < header.Length && i < values.Length; i++)
                    {
                        string key = header[i];
                        string val = values[i];
                        // A header text that appears twice keeps only the later column's value.
                        rowDict[key] = val;
                    }

                    recordSet.Add(rowDict);
                }

                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"CSV読み込み処理でエラーが発生しました。[CSVファイルパス:{csvFilePath},エラー内容:{ex.Message}]";
                return false;
            }
        }


        /// <summary>
        /// CSV形式のクォート用エスケープ
        /// </summary>
        /// <param name="value">入力文字列</param>
        /// <returns>エスケープされた文字列</returns>
        public static string Escape(string value)
            => "\"" + value.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Escapeの逆（前後のクォートを外し、二重のクォートを戻す）
        /// </summary>
        /// <param name="value">CSVの1項目</param>
        /// <returns>元の文字列</returns>
        private static string Unescape(string value)
            => value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"") ? value.Substring(1, value.Length - 2).Replace("\"\"", "\"") : value;



        /// <summary>
        /// CSV形式のクォート用エスケープ
        /// </summary>
        /// <param name="values"> 入力文字配列</param>
        /// <returns>エスケープされた文字列</returns>
        public static string Join(params object[] values)
            => string.Join(",", values.Select(m => Escape(m == null ? "" : m.ToString())));
        
       

        /// <summary>
        /// CSV（キー,値の形式を想定）ファイルを辞書で読み込む
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="dic">読み込み後辞書</param>
        /// <param name="resultMessage">失敗時の理由メッセージ（成功時は空文字）</param>
        /// <returns>成否</returns>
        public static bool TryGetDictionaryFromCsv(string path, out Dictionary<string, string> dic, out string resultMessage)
        {
            resultMessage = string.Empty;
            dic = new Dictionary<string, string>();


            try
            {
                // A missing file is not an error: the method returns true with an empty
                // dictionary.
                if (!System.IO.File.Exists(path))
                {
                    return true;
                }

                // Always read as UTF-8, whatever encoding the other methods are given.
                using (var sr = new System.IO.StreamReader(path, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        // 空行や空白行はスキップ
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // カンマで分割
                        var parts = line.Split(','); // 単純splitでOK

                        if (parts.Length == 0) continue;

                        // Only the first two fields count: "k,v1,v2" stores v1 under k, a line "k"
                        // stores an empty value, and quotes are kept as written.
                        var key = parts[0];
                        var value = parts.Length > 1 ? parts[1] : string.Empty;

                        // 同じキーが複数行ある場合は上書き
                        dic[key] = value;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"CSVファイル読み込みに失敗しました。[詳細:{ex.Message}]";
                return false;
            }


        }


    }
}
