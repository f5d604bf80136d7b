/*
 * Holds one script line as read, the step number and the signature text, both trimmed by
 * LoadTryUxer before construction.
 */
namespace TelviVia.AutoTest.Script.Models
{
    public class StepDTO
    {
        /// <summary>
        /// ステップ番号。
        /// </summary>
        public string StepNo { get; set; }

        /// <summary>
        /// ステップ内容。
        /// </summary>
        public string StepText { get; set; }

        public StepDTO(string stepNo, string stepText)
        {
            StepNo = stepNo;
            StepText = stepText;
        }
    }
}
