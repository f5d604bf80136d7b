/*
 * Rewrites the namespace declarations of every .cs file under a project folder so that each
 * matches the project name plus the file's folder path relative to the root. TuckIntoMain
 * recognises the command-line form and prints the outcome, while Try does the scan and rewrite and
 * counts the files it changed.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace TelviVia.Tools.ClaraHack.NamespaceAdjust
{
    public static class NamespaceAdjusterUxer
    {
        /// <summary>
        /// メイン処理への取込。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool TuckIntoMain(string[] args)
        {
            // Returning false means the arguments are not this tool's command; once the command is
            // recognised, the method returns true even if Try failed, after printing the message.
            if (args.Length != 3) return false;
            if (args[0].ToLower() != "/namespaceadjuster") return false;
            var projectRootPath = args[1];
            var projectName = args[2];
            if (!Try( projectRootPath, projectName, out int updatedCount, out string resultMessage))
            {
                System.Console.WriteLine(resultMessage);
            }
            else
            {
                System.Console.WriteLine($"namespace調整完了。[更新ファイル数:{updatedCount}]");
            }
            return true;
        }

        /// <summary>
        /// namespace調整機能。
        /// </summary>
        /// <param name="projectRootPath"></param>
        /// <param name="projectName"></param>
        /// <param name="updatedCount"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool Try(string projectRootPath, string projectName, out int updatedCount, out string resultMessage)
        {
            updatedCount = 0;
            resultMessage = string.Empty;

            // プロジェクトルートフォルダ存在チェック。
            if (!Directory.Exists(projectRootPath))
            {
                resultMessage = $"プロジェクトルートフォルダが存在しません。[プロジェクトルートフォルダ:{projectRootPath}]";
                return false;
            }

            var csFiles = Directory.GetFiles(projectRootPath, "*.cs", SearchOption.AllDirectories);

            foreach (var filePath in csFiles)
            {
                // Assumes each file path starts with projectRootPath exactly as given (a trailing
                // separator aside); the folder relative to the root becomes the namespace suffix,
                // e.g. root\A\B\X.cs gives A.B.
                var relativePath = Path.GetDirectoryName(filePath)?
                    .Substring(projectRootPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length)
                    .TrimStart(Path.DirectorySeparatorChar);

                // With project name App, a file in Core\Sub under the root gets App.Core.Sub and a
                // file directly in the root gets App; folder names are used as they are, even if
                // they are not valid identifiers.
                var subNamespace = relativePath?.Replace(Path.DirectorySeparatorChar, '.');
                var correctNamespace = string.IsNullOrEmpty(subNamespace)
                    ? projectName
                    : $"{projectName}.{subNamespace}";

                // Every line that starts, after spaces or tabs, with namespace and a dotted name
                // is rewritten, so a file with several declarations gets the same namespace on
                // each, and a file-scoped namespace A.B; keeps its semicolon.
                var content = File.ReadAllText(filePath);

                // namespace 宣言を置換（ブロック形式前提、行頭の宣言のみ）
                var replaced = Regex.Replace(content,
                    @"(?<=^[ \t]*)namespace\s+[\w\.]+",
                    $"namespace {correctNamespace}", RegexOptions.Multiline);

                if (replaced != content)
                {
                    // Only changed files are written and counted; WriteAllText writes UTF-8
                    // without a byte order mark, and IO exceptions are not caught, leaving files
                    // processed so far already rewritten.
                    File.WriteAllText(filePath, replaced);
                    updatedCount++;
                }
            }
            return true;
        }
    }
}
