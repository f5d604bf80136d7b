/*
 * Result with the same three members as the step DTOs. Its defaults read as a failure with exit
 * code 0.
 */
using TelviVia.Batch.Interface;

namespace TelviVia.Batch.Dispatch
{
    public class TryDispatchResultDto : IFuncResultDto
    {
        public string ResultMessage { get; set; } = string.Empty;
        public int ExitCode { get; set; } = 0;
        public bool Succeeded { get; set; } = false;
    }
}
