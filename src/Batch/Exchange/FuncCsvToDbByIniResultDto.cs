/*
 * Result of the CSV-to-DB step. Its defaults of false, 0 and empty read as a failure until the
 * handler sets Succeeded.
 */
using TelviVia.Batch.Interface;

namespace TelviVia.Batch.Exchange
{
    public class FuncCsvToDbByIniResultDto : IFuncResultDto
    {
        public bool Succeeded { get; set; } = false;
        public int ExitCode { get; set; } = 0;
        public string ResultMessage { get; set; } = string.Empty;
    }
}
