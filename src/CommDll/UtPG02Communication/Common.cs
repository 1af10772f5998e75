/*
 * Holds one static UtLog instance that every class shares as its log.
 */
namespace ObvoRo.CommonDefine
{
    public class Common
    {
        /// <summary>
        /// 所有類別共用的Log
        /// </summary>
        public static UtLog DebugMsg = new UtLog();
    }
}
