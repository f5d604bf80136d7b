/*
 * Result of the file-delete step. Its defaults of false, 0 and empty read as a failure until the
 * handler sets Succeeded.
 */
using TelviVia.Batch.Interface;

namespace TelviVia.Batch.IO
{
    public class FuncFileDeleteByIniResultDto : IFuncResultDto
    {
        public bool Succeeded { get; set; } = false;
        public int ExitCode { get; set; } = 0;
        public string ResultMessage { get; set; } = string.Empty;
    }
}
