/*
 * Groups a title with its ordered step list, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace TelviVia.Batch.DTO
{
    public class StepInfoDto
    {
        public string Title { get; set; } = string.Empty;
        public List<StepDto> StepList { get; set; } = new List<StepDto>();
    }
}
