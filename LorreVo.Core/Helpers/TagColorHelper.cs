using System.Collections.Generic;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Helpers
{
    public static class TagColorHelper
    {
        public static readonly AccentColors[] TagColors = { AccentColors.Accent1, AccentColors.Accent2, AccentColors.Accent3, AccentColors.Accent4 };

        /// <summary>
        /// Colours repeat every four tags; the fifth id gets Accent1 again. A duplicate id
        /// throws from Dictionary.Add.
        /// </summary>
        public static Dictionary<int, AccentColors> MapColorsFromConstant(IEnumerable<int> tagIds)
        {
            var dictionary = new Dictionary<int, AccentColors>();

            var index = 0;
            foreach (var tagId in tagIds)
            {
                dictionary.Add(tagId, TagColors[index % TagColors.Length]);

                index++;
            }

            return dictionary;
        }
    }
}
