/*
 * Maps every content type except Unknown to the file extensions it accepts, each with its leading
 * dot. GetSupportedExt reads the table, IsExtSupported matches one extension against it ignoring
 * case, and IsExtTransferable asks that of every mapped type that GlobalInfo classes as data or
 * media. An extension without its dot never matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.Configuration
{
    /// <summary>
    /// File extensions of the content types, with the leading dot, compared ignoring case.
    /// </summary>
    public static class FileExts
    {
        /// <summary>
        /// Each of these arrays is stored under more than one type: Image, Video and Audio also
        /// under their DirPhysicalExtraction counterparts, and Html under five types.
        /// </summary>
        private static readonly string[] Image = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        private static readonly string[] Video = { ".mp4", ".3gp", ".avi" };
        private static readonly string[] Audio = { ".mp3", ".wav", ".amr" };
        private static readonly string[] Html = { ".htm", ".html" };

        /// <summary>
        /// Report2 takes the Html extensions plus .png, so a .png file belongs to both Image and
        /// Report2.
        /// </summary>
        private static readonly Dictionary<GlobalTypes.eType, string[]> Exts = new Dictionary<GlobalTypes.eType, string[]>
        {
            { GlobalTypes.eType.eCalendar, new[] { ".vcs", ".ics" } },
            { GlobalTypes.eType.eMisc, new[] { ".dat" } },
            { GlobalTypes.eType.Configuration, new[] { ".cfg" } },
            { GlobalTypes.eType.Text, new[] { ".txt" } },
            { GlobalTypes.eType.Image, Image },
            { GlobalTypes.eType.Video, Video },
            { GlobalTypes.eType.Audio, Audio },
            { GlobalTypes.eType.DirPhysicalExtraction_Data, new[] { ".bin" } },
            { GlobalTypes.eType.DirPhysicalExtraction_Images, Image },
            { GlobalTypes.eType.DirPhysicalExtraction_Video, Video },
            { GlobalTypes.eType.DirPhysicalExtraction_Audio, Audio },
            { GlobalTypes.eType.Url, new[] { ".url" } },
            { GlobalTypes.eType.Html, Html },
            { GlobalTypes.eType.Call, Html },
            { GlobalTypes.eType.SendMail, Html },
            { GlobalTypes.eType.Support, Html },
            { GlobalTypes.eType.FlashHtml, new[] { ".swf" } },
            { GlobalTypes.eType.Report, Html },
            { GlobalTypes.eType.Report2, new[] { ".htm", ".html", ".png" } },
            { GlobalTypes.eType.DirButton, new[] { ".btn" } },
            { GlobalTypes.eType.DirReportProperty, new[] { ".xml" } },
            { GlobalTypes.eType.DirTemplate, new[] { ".tpl" } },
            { GlobalTypes.eType.DirDefaultIcons, new[] { ".ico" } },
            { GlobalTypes.eType.DirDefaultBackground, new[] { ".bgd" } },
            { GlobalTypes.eType.DirDefaultProjects, new[] { ".prj" } },
            { GlobalTypes.eType.DirDefaultLinkages, new[] { ".lnk" } }
        };

        public static string[] GetSupportedExt(GlobalTypes.eType type)
        {
            string[] exts;
            // Returns the stored array itself, which other types may share, so writing into it
            // changes them too; Unknown, the only type without an entry, gets a new empty array.
            return Exts.TryGetValue(type, out exts) ? exts : new string[0];
        }

        public static bool IsExtSupported(GlobalTypes.eType type, string ext)
        {
            return GetSupportedExt(type).Any(supported => supported.Equals(ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when a data or media type supports the extension.
        /// </summary>
        public static bool IsExtTransferable(string ext)
        {
            // Example: .bin gives true through DirPhysicalExtraction_Data, a data type; .html
            // gives false, since no data or media type lists it.
            return Exts.Keys.Any(type => (GlobalInfo.IsDataType(type) || GlobalInfo.IsMediaType(type)) && IsExtSupported(type, ext));
        }
    }
}
