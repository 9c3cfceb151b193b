/*
 * Builds the comma-joined texts sent to screens and evaluators, and holds the enums of screen
 * types and keypad states.
 */
namespace TelreBex
{
    /// <summary>
    /// Screen types, keypad states and the texts sent to screens and evaluators.
    /// </summary>
    public static class NYCommon
    {
        /// <summary>
        /// Values are explicit and start at 1, so no screen type is 0.
        /// </summary>
        public enum ScreenType
        {
            LED1 = 1,
            LED2 = 2,
            LED_YangBang_BX6Q1 = 3
        }

        /// <summary>
        /// None is 0, the default of a state that was never set.
        /// </summary>
        public enum CallState
        {
            None,
            Login,
            Call,
            ReCall,
            Wait,
            Pause,
            Processing,
            Finish,
            Moving
        }

        #region 显示器消息：类型,姓名,窗口号,...

        /// <summary>
        /// Screen texts lead with a one-letter type, here T, followed by the fields in order; for
        /// example (n, 05, A012, 1, a5) gives T,n,05,A012,1,a5.
        /// </summary>
        public static string GetMsg_Call(string name, string winNumber, string queue, string flag, string alias)
        {
            // Nothing is escaped, so a field must hold no comma or the receiver sees shifted
            // fields; a null field joins as empty.
            return string.Join(",", "T", name, winNumber, queue, flag, alias);
        }

        public static string GetMsg_Process(string name, string winNumber, string queue, string alias)
        {
            return string.Join(",", "S", name, winNumber, queue, alias);
        }

        public static string GetMsg_Pause(string name, string winNumber, string alias)
        {
            return string.Join(",", "E", name, winNumber, alias);
        }

        public static string GetMsg_Del(string name, string winNumber, string queue, string alias)
        {
            return string.Join(",", "L", name, winNumber, queue, alias);
        }

        #endregion

        #region 评价器消息

        /// <summary>
        /// Status words without fields are returned bare, with no comma.
        /// </summary>
        public static string GetEvaluationMsg_Work()
        {
            return "work";
        }

        public static string GetEvaluationMsg_Pause()
        {
            return "pause";
        }

        public static string GetEvaluationMsg_Logon(string account, string password, string winNumber)
        {
            return string.Join(",", "logon", account, password, winNumber);
        }

        public static string GetEvaluationMsg_Login(string account, string winNumber)
        {
            return string.Join(",", "login", account, winNumber);
        }

        public static string GetEvaluationMsg_Logout()
        {
            return "logout";
        }

        /// <summary>
        /// For example, queue A012 and window w1 give evaluation,A012,w1.
        /// </summary>
        public static string GetEvaluationMsg_Evaluation(string queue, string winID)
        {
            return string.Join(",", "evaluation", queue, winID);
        }

        #endregion
    }
}
