/*
 * Builds the type tables once, when the class is first used. LookUp names each type's working
 * folder after its enum member, and Dict gives each of those types the dependency, legacy and
 * read-only attributes chosen by MakeAttr. IsDataType and IsMediaType test membership in two fixed
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.Configuration
{
    /// <summary>
    /// Folder names, attributes and groups of the content types.
    /// </summary>
    public static class GlobalInfo
    {
        /// <summary>
        /// DirPhysicalExtraction_Data counts as data, while the other three extraction types count
        /// as media.
        /// </summary>
        private static readonly GlobalTypes.eType[] DataTypes =
        {
            GlobalTypes.eType.eCalendar, GlobalTypes.eType.eMisc, GlobalTypes.eType.Configuration,
            GlobalTypes.eType.DirPhysicalExtraction_Data
        };
        private static readonly GlobalTypes.eType[] MediaTypes =
        {
            GlobalTypes.eType.Text, GlobalTypes.eType.Image, GlobalTypes.eType.Video, GlobalTypes.eType.Audio,
            GlobalTypes.eType.DirPhysicalExtraction_Images, GlobalTypes.eType.DirPhysicalExtraction_Video,
            GlobalTypes.eType.DirPhysicalExtraction_Audio
        };

        /// <summary>
        /// The working folder name of every type but Unknown, in enum order.
        /// </summary>
        public static readonly Dictionary<GlobalTypes.eType, string> LookUp =
            Enum.GetValues(typeof(GlobalTypes.eType)).Cast<GlobalTypes.eType>()
                .Where(type => type != GlobalTypes.eType.Unknown)
                .ToDictionary(type => type, type => type.ToString());

        /// <summary>
        /// Static fields start in the order they are written, so this must stay below LookUp, whose
        /// keys it reads.
        /// </summary>
        public static readonly Dictionary<GlobalTypes.eType, TypeAttr> Dict =
            LookUp.Keys.ToDictionary(type => type, type => MakeAttr(type));

        public static bool IsDataType(GlobalTypes.eType type)
        {
            return DataTypes.Contains(type);
        }

        public static bool IsMediaType(GlobalTypes.eType type)
        {
            return MediaTypes.Contains(type);
        }

        private static TypeAttr MakeAttr(GlobalTypes.eType type)
        {
            string[] none = new string[0];
            string[] attachments = { "Attachments" };
            switch (type)
            {
                case GlobalTypes.eType.eCalendar:
                    // The same Attachments list serves as both dependencies for calendar and misc;
                    // Calendar is an older folder name for eCalendar.
                    return new TypeAttr(attachments, attachments, new[] { "Calendar" }, false);
                case GlobalTypes.eType.eMisc:
                    return new TypeAttr(attachments, attachments, new[] { "Misc" }, false);
                case GlobalTypes.eType.FlashHtml:
                case GlobalTypes.eType.Report:
                    return new TypeAttr(none, new[] { "Images" }, none, false);
                default:
                    // Read-only holds for types whose values lie from DirPhysicalExtraction_Data
                    // to DirPhysicalExtraction_Audio, which in the current enum order are the four
                    // extraction types.
                    return new TypeAttr(none, none, none, type >= GlobalTypes.eType.DirPhysicalExtraction_Data &&
                                                          type <= GlobalTypes.eType.DirPhysicalExtraction_Audio);
            }
        }
    }
}
