/*
 * Builds and locates file paths. CreateFullPathEx turns a folder and file name into an absolute
 * path, optionally wrapping the base name with date-time stamps, and CombineUnixPath joins
 * segments with forward slashes. TryResolveInAssemblyFolder looks for a plain file name beside the
 * running code, trying candidate folders in a fixed order. Its helpers turn exceptions and empty
 * values into null or false, so a candidate that cannot be determined is skipped.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelviVia.IO.File
{
    /// <summary>
    /// 入力されたファイル名から実行される日時、ディレクトリを繋げて出力するユーティリティクラス
    /// </summary>
    public static class PathUxer
    {
        /// <summary>
        /// 入力されたファイル名から実行される日時、ディレクトリを繋げて出力する
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <param name="dtPrefix"></param>
        /// <param name="dtSuffix"></param>
        /// <returns></returns>
        public static string CreateFullPathEx(string folderPath, string fileName, string dtPrefix = "", string dtSuffix = "")
        {

            // The time is read once, so the prefix and suffix stamps show the same instant.
            DateTime dt = DateTime.Now;

            // An empty folder means the current directory, which GetFullPath below turns into an
            // absolute path.
            folderPath = String.IsNullOrEmpty(folderPath) ? "." : folderPath;
            fileName = String.IsNullOrEmpty(fileName) ? "noname.txt" : fileName;
            // Appending ".txt" guarantees a dot, so the split with a limit of 2 below always has a
            // second element; "log" becomes "log.txt".
            if (fileName.IndexOf('.') == -1)
            {
                //拡張子が無いファイル名の場合はtxtを拡張子として解釈して処理してみる
                fileName = fileName + 
                    ".txt"; 
            }


            // The text up to the first dot is the base name and the rest the extension, so
            // "a.tar.gz" becomes "a" with its stamps and ".tar.gz"; a name like ".env" turns into
            // an empty base name.
            var fileFullPath = Path.Combine(Path.GetFullPath(folderPath) ,
                (String.IsNullOrEmpty(dtPrefix) ? "" : dt.ToString(dtPrefix)) +
                fileName.Split('.')[0] + 
                 (String.IsNullOrEmpty(dtSuffix) ? "" : dt.ToString(dtSuffix)) +
                 "." +
                 fileName.Split(new[] { '.' }, 2)[1] );
                

            return fileFullPath;

        }


        /// <summary>
        /// UNIX版のパス文字列を生成する。
        /// ■引数
        /// parts: パスに含めたいフォルダ名、ファイル名
        /// </summary>
        public static string CombineUnixPath(params string[] parts)
        {
            // Leading and trailing slashes of every part are removed, except the leading slash of
            // the first part, so an absolute "/x" stays absolute.
            return (parts.Length > 0 && parts[0].StartsWith("/") ? "/" : "") + string.Join("/", parts.Select(p => p.Trim('/')));
        }


        /// <summary>
        /// Exe自身（または開始時のモジュール）の場所を基準に、
        /// ファイルが存在すればフルパスを返す。
        /// </summary>
        /// <returns></returns>
        public static bool TryResolveInAssemblyFolder(string fileName, out string? fullPath)
        {
            fullPath = null;

            // A name that includes any folder part, such as "sub/x.json", differs from its
            // GetFileName result and is rejected by the next check.
            if (string.IsNullOrWhiteSpace(fileName)) return false;


            // 素朴なファイル名チェック（パス情報を含んでいないこと）
            if (!string.Equals(fileName, Path.GetFileName(fileName), StringComparison.Ordinal))
                return false;


            // 禁則（OS別の不正文字）を軽く弾く
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Any character that the running OS forbids in file names rejects the name
                // outright.
                if (fileName.IndexOf(c) >= 0)
                    return false;
            }



            // 1) このライブラリ自身のフォルダ（ClassLibraryでもAdd-inでもまず安定して解決できる）
            var baseDir = SafeGetDirectoryName(SafeGetAssemblyLocation(Assembly.GetExecutingAssembly()));
            // The folder of this library's own assembly is tried first, so a copy beside the
            // library wins over one beside the host program.
            if (TryCombineAndExists(baseDir, fileName, out fullPath)) return true;

            // 2) エントリアセンブリのフォルダ（テストホスト等から呼ばれた場合）
            string? entryDir = null;
            // Only when there is no entry assembly is the process main module used as the second
            // candidate.
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                entryDir = SafeGetDirectoryName(SafeGetAssemblyLocation(entry));
            }
            else
            {
                // 3) プロセスのメインモジュール（最終フォールバック）
                try
                {
                    entryDir = SafeGetDirectoryName(System.Diagnostics.Process.GetCurrentProcess()?.MainModule?.FileName);
                }
                catch { entryDir = null; }
            }

            if (TryCombineAndExists(entryDir, fileName, out fullPath)) return true;

            // 4) 最後の砦：アプリケーションのベース
            var appBase = AppDomain.CurrentDomain?.BaseDirectory;
            // The application base directory is the last candidate; if none of them holds the
            // file, false is returned with fullPath null.
            if (TryCombineAndExists(appBase, fileName, out fullPath)) return true;

            fullPath = null;
            return false;
        }




        /// <summary>
        /// Gives false for a missing or blank folder, for a combination that throws, and for a
        /// directory of that name, since File.Exists only reports files.
        /// </summary>
        private static bool TryCombineAndExists(string? folder, string fileName, out string path)
        {
            path = null!;
            if (string.IsNullOrWhiteSpace(folder)) return false;

            try
            {
                var p = Path.Combine(folder, fileName);
                if (System.IO.File.Exists(p)) { path = p; return true; }
            }
            catch
            {
                // 無視して次の候補へ
            }
            return false;
        }


        private static string SafeGetAssemblyLocation(Assembly asm)
        {
            try
            {
                // Location can be empty, for instance for assemblies loaded from bytes;
                // SafeGetDirectoryName then returns null and the candidate is skipped.
                return asm is null ? null! : asm.Location;
            }
            catch { return null!; }
        }

        private static string SafeGetDirectoryName(string path)
        {
            try
            {
                // An empty path gives null, and for a root path GetDirectoryName also returns
                // null, so callers must expect null despite the return type.
                return string.IsNullOrEmpty(path) ? null! : Path.GetDirectoryName(path)!;
            }
            catch { return null!; }
        }




    }
}
