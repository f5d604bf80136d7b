namespace TelviVia.Exchange.Interfaces
{
    /// <summary>
    /// CSVヘッダーと変更行取得を提供する契約
    /// </summary>
    public interface ICsvExportableUxer
    {
        /// <summary>
        /// CSV用のヘッダーを取得する
        /// </summary>
        string CsvHeader { get; }

        /// <summary>
        /// インスタンスをCSV形式の行に変換して返却する
        /// </summary>
        string ToCsvLine();
    }
}
