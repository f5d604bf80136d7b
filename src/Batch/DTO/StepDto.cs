/*
 * One step entry, holding a step number and a signature text, both strings that default to empty.
 */
namespace TelviVia.Batch.DTO
{
    public class StepDto
    {
        public string StepNo { get; set; } = string.Empty;
        public string StepSignature { get; set; } = string.Empty;
    }
}
