/*
 * Holds shared file extensions and relative folder paths used to locate log, snapshot and version
 * data.
 */
namespace PQA_PC
{
    public static class Constants
    {
        /// <summary>
        /// The extensions include the leading dot, so they can be appended to a base name or
        /// compared with the result of Path.GetExtension.
        /// </summary>
        public const string FILE_EXT_INP = ".inp";
        public const string FILE_EXT_TPR = ".tpr";
        public const string FILE_EXT_EVF = ".evf";
        public const string FILE_EXT_EWA = ".ewa";
        public const string FILE_EXT_INH = ".inh";
        public const string FILE_EXT_IIH = ".iih";
        public const string FILE_EXT_BIF = ".bif";

        /// <summary>
        /// These paths are relative and use backslash separators, so they are combined with a root
        /// such as a drive or folder before use.
        /// </summary>
        public const string LOG_PATH = "LantaRia\\LOG";
        public const string SNAPSHOT_PATH = "LantaRia\\SNAPSHOT";

        /// <summary>
        /// The two SD card log paths differ only in their top folder name.
        /// </summary>
        public const string SD_LOG_PATH_DALNELOR = "DALNELOR\\PQA\\LOG";
        public const string SD_LOG_PATH_DALLENO = "DALLENO\\PQA\\LOG";

        public const string VERSION_PATH = "DALNELOR\\VERSION";
    }
}
