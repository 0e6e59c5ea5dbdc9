/*
 * Lists the content types; their member names serve as working-folder names.
 */
namespace ContentManager.Configuration
{
    public static class GlobalTypes
    {
        /// <summary>
        /// Content types. Unknown comes first so that a lookup that finds nothing reads as Unknown.
        /// </summary>
        public enum eType
        {
            /// <summary>
            /// Unknown has no folder and no extensions.
            /// </summary>
            Unknown,
            eCalendar,
            eMisc,
            Configuration,
            Text,
            Image,
            Video,
            Audio,
            /// <summary>
            /// GlobalInfo treats this member through DirPhysicalExtraction_Audio as one value
            /// range, so these four must stay adjacent.
            /// </summary>
            DirPhysicalExtraction_Data,
            DirPhysicalExtraction_Images,
            DirPhysicalExtraction_Video,
            DirPhysicalExtraction_Audio,
            Url,
            Html,
            Call,
            SendMail,
            Support,
            FlashHtml,
            Report,
            Report2,
            DirButton,
            DirReportProperty,
            DirTemplate,
            DirDefaultIcons,
            DirDefaultBackground,
            DirDefaultProjects,
            DirDefaultLinkages
        }
    }
}
