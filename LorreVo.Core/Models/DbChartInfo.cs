/*
 * Flat storage form of ChartInfo: every field copies across except the tag collection, which is
 * packed into one comma-separated string of id:name pairs. FromChartInfo builds that string and
 * ToChartInfo parses it back into TagView objects, so the two methods must agree on the format.
 */
using System;
using System.Text;

using WelvaTroCommon.Model.DataViews;

using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Models
{
    public class DbChartInfo
    {
        public int Id { get; set; }

        public int EngagementId { get; set; }

        public int DashboardId { get; set; }

        public string DisplayName { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Holds the format FromChartInfo writes, for example "3:Red,7:Blue"; an empty string means
        /// no tags.
        /// </summary>
        public string Tags { get; set; }

        public string IconName { get; set; }

        public DateTime? LastModifiedDate { get; set; }

        public bool IsLive { get; set; }

        public int RefreshFrequencyInMinutes { get; set; }

        public bool? IsUseful { get; set; }

        public int Order { get; set; }

        public Uri IconUri { get; set; }

        public static DbChartInfo FromChartInfo(ChartInfo chartInfo)
        {
            var tags = new StringBuilder();
            // Tags with Id 3, Name Red and Id 7, Name Blue produce "3:Red,7:Blue", with a comma
            // only between entries.
            foreach (TagView tag in chartInfo.Tags)
            {
                if (tags.Length > 0)
                {
                    tags.Append(",");
                }

                tags.AppendFormat("{0}:{1}", tag.Id, tag.Name);
            }

            return new DbChartInfo
                   {
                       Id = chartInfo.Id,
                       EngagementId = chartInfo.EngagementId,
                       DashboardId = chartInfo.DashboardId,
                       DisplayName = chartInfo.DisplayName,
                       Url = chartInfo.Url,
                       Tags = tags.ToString(),
                       IconName = chartInfo.IconName,
                       IconUri = chartInfo.IconUri,
                       LastModifiedDate = chartInfo.LastModifiedDate,
                       IsLive = chartInfo.IsLive,
                       RefreshFrequencyInMinutes = chartInfo.RefreshFrequencyInMinutes,
                       IsUseful = chartInfo.IsUseful,
                       Order = chartInfo.Order
                   };
        }

        public ChartInfo ToChartInfo()
        {
            string[] tagsSplit = Tags.Split(',');
            TagView[] tags = null;
            // An empty or whitespace Tags string gives an empty array instead of one unparsable
            // entry.
            if (string.IsNullOrWhiteSpace(Tags))
            {
                tags = new TagView[0];
            }
            else
            {
                tags = new TagView[tagsSplit.Length];
                int index = 0;
                foreach (string tag in tagsSplit)
                {
                    // Each entry splits on ':' into id and name. The id is trimmed and parsed with
                    // int.Parse, so a non-numeric id throws FormatException, and an entry without
                    // ':' throws IndexOutOfRangeException.
                    string[] keyValue = tag.Split(':');
                    string sid = keyValue[0].Trim();
                    string name = keyValue[1];
                    tags[index++] = new TagView
                                    {
                                        Id = int.Parse(sid),
                                        Name = name
                                    };
                }
            }

            // All other properties map one to one, matching FromChartInfo, so a new field must be
            // added to both methods.
            return new ChartInfo
                   {
                       Id = Id,
                       EngagementId = EngagementId,
                       DashboardId = DashboardId,
                       DisplayName = DisplayName,
                       Url = Url,
                       IconName = IconName,
                       IconUri = IconUri,
                       Tags = tags,
                       LastModifiedDate = LastModifiedDate,
                       IsLive = IsLive,
                       RefreshFrequencyInMinutes = RefreshFrequencyInMinutes,
                       IsUseful = IsUseful,
                       Order = Order
                   };
        }
    }
}
