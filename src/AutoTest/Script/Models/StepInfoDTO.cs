/*
 * Holds a loaded test script; StepList starts as an empty list, so steps can be added without a
 * null check.
 */
using System.Collections.Generic;

namespace TelviVia.AutoTest.Script.Models
{
    public class StepInfoDTO
    {
        public string InitialStepName { get; set; }
        public string Description { get; set; }

        public List<ParsedStepDTO> StepList { get; set; } = new List<ParsedStepDTO>();
    }
}
