/*
 * Reads and updates single values in a JSON file whose root is an object, addressed by a
 * Newtonsoft SelectToken path such as "test.db_sma_analysis". TryGetJsonKey reads and parses the
 * file again on every call, and the typed readers TryGetJsonString, TryGetJsonInt64 and
 * GetJsonKeyOrDefault build on it. These readers turn read, parse and path errors into false or
 * the default value. UpdateJsonKeyAtomic instead lets errors propagate: it edits the tree in
 * memory, creating missing objects along the path, then swaps in the new text through a temporary
 * file and File.Replace. A time-stamped .bak file keeps the previous content.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviVia.IO.File
{
    /// <summary>
    /// JSONファイル操作クラス
    /// </summary>
    public static class JsonFileUxer
    {
        /// <summary>
        /// 指定したJSONファイルの指定箇所のキーの値を新しい値で置換し書き出す（パス：test.db_sma_analysis -> newValue）。
        /// </summary>
        /// <param name="path">JSONファイルパス</param>
        /// <param name="jsonPath">キーパス</param>
        /// <param name="newValue">置換する値</param>
        public static void UpdateJsonKeyAtomic(string path, string jsonPath, object newValue)
        {



            // The conversion runs first, so a value that cannot be converted throws before the
            // file is read or written.
            var newValueJson = JToken.FromObject(newValue);

            string json = System.IO.File.ReadAllText(path, new UTF8Encoding(false));
            JObject rootObj = JObject.Parse(json);

            var target = rootObj.SelectToken(jsonPath);
            if (target == null)
            {
                // 要素がなければ深掘りして作る
                var parts = jsonPath.Split('.');
                JToken current = rootObj;

                // Creation treats each dot-separated segment as a plain property name: for "a.b.c"
                // on {"a":{}} it adds "b" as an empty object under "a" and sets "c" inside it.
                for (int i = 0; i < parts.Length; i++)
                {
                    var part = parts[i];

                    // If a segment along the way already holds a non-object value, such as a
                    // number or an array, this throws and the file is left unchanged, since
                    // writing happens only afterwards.
                    var parent = (current as JObject) ?? throw new InvalidOperationException("親がオブジェクトではありません");

                    if (i == parts.Length - 1)
                    {
                        parent[part] = newValueJson;
                    }
                    else
                    {
                        if (parent[part] == null)
                            parent[part] = new JObject();
                        current = parent[part]!;
                    }
                }
            }
            else
            {
                // Replace swaps the token at its place in the tree, so the other keys stay where
                // they were.
                target.Replace(newValueJson);
            }

            string dir = Path.GetDirectoryName(path) ?? ".";
            // The temp name follows the file's name (config.json -> .tmp_config.json), so updates
            // to different files in the same folder write to different temp files.
            string tmpFile = Path.Combine(dir, ".tmp_" + Path.GetFileName(path));
            // The backup name carries the time to the second, e.g. config.json_ followed by 14
            // digits and .bak, so two updates in the same second share one backup name.
            string backupFile = path + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
            // Output is indented, ends with a newline and is written as UTF-8 without a BOM,
            // matching how the file is read.
            string outputJson = JsonConvert.SerializeObject(rootObj, Formatting.Indented) + Environment.NewLine;
            System.IO.File.WriteAllText(tmpFile, outputJson, new UTF8Encoding(false));
            // The new content is complete in the temp file before the original is touched;
            // File.Replace then moves the temp file onto path and keeps the previous file under
            // backupFile.
            if (System.IO.File.Exists(path)) System.IO.File.Copy(path, backupFile, true);
            System.IO.File.Replace(tmpFile, path, backupFile);

        }


        /// <summary>
        /// 指定したJSONファイルの指定箇所のキーの値を取得する（パス：test.db_sma_analysis）。
        /// </summary>
        /// <param name="path">JSONファイルパス</param>
        /// <param name="jsonPath">キーパス</param>
        /// <param name="value">取得した値</param>
        /// <returns>true:取得できた、false:取得失敗・キー無し・指定パスが無い。</returns>
        public static bool TryGetJsonKey(string path, string jsonPath, out JToken? value)
        {
            value = null;

            string json;
            try
            {
                // Any read error, such as a missing file or denied access, gives false.
                json = System.IO.File.ReadAllText(path, new UTF8Encoding(false));
            }
            catch (Exception)
            {
                return false;
            }

            JObject? rootObj;
            try
            {
                // Text that does not parse as a JSON object gives false.
                rootObj = JObject.Parse(json);
            }
            catch (JsonReaderException)
            {
                return false;
            }

            try
            {
                // A missing path gives null and so false; a key that holds JSON null still yields
                // a token and true.
                var target = rootObj.SelectToken(jsonPath);
                if (target == null)
                {
                    return false;
                }

                // The token belongs to a freshly parsed tree, so changing it does not alter the
                // file.
                value = target;
                return true;
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException)
            {
                // SelectToken のパス形式が不正
                return false;
            }
        }


        /// <summary>
        /// JSONファイルの指定キーから文字列を取得、キー無しやfalseを返した場合はnullが返る。
        /// </summary>
        /// <param name="path">JSONファイルパス</param>
        /// <param name="jsonPath">キーパス</param>
        /// <param name="result">取得した値</param>
        /// <returns>true:取得できた、false:取得失敗・キー無し・値が文字列型ではない。</returns>
        public static bool TryGetJsonString(string path, string jsonPath, out string? result)
        {
            result = null;
            if (!TryGetJsonKey(path, jsonPath, out var token))
                return false;

            // Only JSON strings count: numbers, booleans, null or objects give false even though
            // the key exists, so 5 is not returned as "5".
            if (token is JValue jv && jv.Type == JTokenType.String)
            {
                result = (string?)jv.Value;
                return true;
            }

            return false;
        }
        /// <summary>
        /// JSONファイルの指定キーから整数（Int64）を取得。取得失敗やキー無しはfalseを返し result は 0。
        /// </summary>
        public static bool TryGetJsonInt64(string path, string jsonPath, out long result)
        {
            result = default;

            if (!TryGetJsonKey(path, jsonPath, out var token))
                return false;

            if (token is JValue jv)
            {
                // JSON の数値型として格納されている場合
                if (jv.Type == JTokenType.Integer)
                {
                    try
                    {
                        // A number that Convert cannot turn into a long throws here, and the catch
                        // reports it as false.
                        result = Convert.ToInt64(jv.Value);
                        return true;
                    }
                    catch
                    {
                        return false; // 想定外だが保険
                    }
                }

                // 文字列として格納されている場合（"123" など）
                if (jv.Type == JTokenType.String && long.TryParse((string?)jv.Value, out var fromStr))
                {
                    result = fromStr;
                    return true;
                }
            }

            // Reached for floats such as 1.5, booleans, objects, arrays and strings that do not
            // parse such as "12a"; result then stays 0.
            return false;
        }

        /// <summary>
        /// JSONファイルの指定キーの値を指定型（T）で返す。
        /// 取得失敗やキー無し、変換失敗時は defaultValue を返す。
        /// </summary>
        /// <typeparam name="T">取得したい型</typeparam>
        /// <param name="path">JSONファイルパス</param>
        /// <param name="jsonPath">JSON内のキーパス</param>
        /// <param name="defaultValue">失敗時に返す既定値</param>
        /// <returns>取得した値。失敗時は defaultValue</returns>
        public static T GetJsonKeyOrDefault<T>(string path, string jsonPath, T defaultValue)
        {
            if (!TryGetJsonKey(path, jsonPath, out var token) || token == null)
                return defaultValue;

            try
            {
                // ToObject applies Newtonsoft's conversion; a failure, such as text that is not a
                // number read as int, is caught and gives defaultValue, and a null result also
                // falls back to defaultValue.
                var result = token.ToObject<T>();
                return result == null ? defaultValue : result;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
