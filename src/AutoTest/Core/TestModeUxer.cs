/*
 * Holds the process-wide UI test flag, which is false until SetTestMode is called;
 * TestModeInitializerUxer sets it at start-up.
 */
namespace TelviVia.AutoTest.Core
{
    public static class TestModeUxer
    {
        /// <summary>
        /// UIテスト実行中かどうか。
        /// </summary>
        public static bool IsTestMode { get; private set; }

        /// <summary>
        /// UIテストを実行中であるかどうかを設定。
        /// </summary>
        public static void SetTestMode(bool value)
        {
            IsTestMode = value;
        }
    }
}
