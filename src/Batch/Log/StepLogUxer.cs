/*
 * Writes a batch step list to the info log: the title in brackets, then one number:signature line
 * per step in list order.
 */
using TelviVia.Batch.DTO;
using TelviVia.Commons;

namespace TelviVia.Batch.Log
{
    public static class StepLogUxer
    {

        public static void StepInfoLog(StepInfoDto  stepInfo)
        {
            LoggerUxer.Info("【" + stepInfo.Title + "】");

            foreach (var step in stepInfo.StepList)
            {
                LoggerUxer.Info(step.StepNo + ":" + step.StepSignature);
            }
        }
    }
}
