// Stand-in for the Jalrinix.AbpExtensions.Core package (extensions to ABP), which no registry serves: only the members this module calls.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Jalrinix.AbpExtensions.Core.Extensions
{
    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The text of the value's [Description]; without one, the value's name when
        /// nameAsFallback is true, otherwise fallback.
        /// </summary>
        public static string GetDescription(this Enum value, bool nameAsFallback, string fallback)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            if (attribute != null)
            {
                return attribute.Description;
            }
            return nameAsFallback ? name : fallback;
        }
    }
}

namespace Jalrinix.AbpExtensions.Core.Files
{
    /// <summary>
    /// A stored file as the file service knows it.
    /// </summary>
    public interface IFileDescriptor
    {
        string FileToken { get; }

        string FileName { get; }

        long FileSize { get; }

        string FileContentType { get; }
    }
}
