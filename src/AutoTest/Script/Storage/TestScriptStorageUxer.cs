/*
 * Keeps the loaded test script for the rest of the process; StepInfo is null until SetStepInfo
 * stores one, and the stored object is shared, not copied.
 */
using TelviVia.AutoTest.Script.Models;

namespace TelviVia.AutoTest.Script.Storage
{
    public static class TestScriptStorageUxer
    {
        private static StepInfoDTO _stepInfo;

        public static StepInfoDTO StepInfo
        {
            get
            {
                return _stepInfo;
            }
        }

        public static void SetStepInfo(StepInfoDTO stepInfo)
        {
            _stepInfo = stepInfo;
        }
    }
}
