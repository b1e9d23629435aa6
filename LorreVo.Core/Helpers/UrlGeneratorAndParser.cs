/*
 * Builds and reads app deep-link URLs under the configured web app root. A link points to the
 * engagement list, one engagement's boards, one board's charts, or one chart. GenerateUrl nests
 * the ids into the path, and ParseUrl recognises the deepest segment present and returns only that
 * id.
 */
using System;

namespace LorreVo.Core.Helpers
{
    public static class UrlGeneratorAndParser
    {
        /// <summary>
        /// Read once when the class is initialised, so a later change to WebAppRoot does not affect
        /// these methods.
        /// </summary>
        private static readonly string AppRoot = CoreAppConfig.WebAppRoot;
        private static readonly string EngagementsListRequest = "/";
        private static readonly string BoardsListRequest = "/engagements/";
        private static readonly string ChartsListRequest = "/dashboards/";
        private static readonly string ParticularChartRequest = "/charts/";

        /// <summary>
        /// A zero id means absent and stops the path there, so later ids are ignored.
        /// GenerateUrl(0, 5, 9) yields AppRoot + "/", while (12, 34, 56) yields
        /// AppRoot/engagements/12/dashboards/34/charts/56.
        /// </summary>
        public static string GenerateUrl(int engagementId = 0, int boardId = 0, int zoneId = 0)
        {
            if (engagementId == 0)
            {
                return AppRoot + EngagementsListRequest;
            }

            if (boardId == 0)
            {
                return string.Format("{0}{1}{2}", AppRoot, BoardsListRequest, engagementId);
            }

            if (zoneId == 0)
            {
                return string.Format("{0}{1}{2}{3}{4}", AppRoot, BoardsListRequest, engagementId, ChartsListRequest, boardId);
            }

            return string.Format("{0}{1}{2}{3}{4}{5}{6}", AppRoot, BoardsListRequest, engagementId, ChartsListRequest, boardId, ParticularChartRequest, zoneId);
        }

        public static bool ParseUrl(string url, out int engagementId, out int boardId, out int zoneId)
        {
            engagementId = 0;
            boardId = 0;
            zoneId = 0;

            // Both the url and AppRoot are lowercased, so matching ignores case; a null url throws
            // here.
            url = url.ToLower();

            if (!url.StartsWith(AppRoot.ToLower(), StringComparison.InvariantCulture))
            {
                return false;
            }

            // The deepest segment is checked first and only its id is set. A full chart URL gives
            // zoneId 56, while engagementId and boardId stay 0.
            if (url.Contains(ParticularChartRequest.ToLower()))
            {
                var components = url.Split(new[] { ParticularChartRequest.ToLower() }, StringSplitOptions.None);
                if (components.Length != 2)
                {
                    return false;
                }

                // Only the text up to the next slash is parsed, so .../charts/56/extra gives 56; a
                // non-number returns false.
                if (!int.TryParse(components[1].Split('/')[0], out zoneId))
                {
                    return false;
                }

                return true;
            }

            if (url.Contains(ChartsListRequest.ToLower()))
            {
                var components = url.Split(new[] { ChartsListRequest.ToLower() }, StringSplitOptions.None);
                if (components.Length != 2)
                {
                    return false;
                }

                if (!int.TryParse(components[1].Split('/')[0], out boardId))
                {
                    return false;
                }

                return true;
            }

            if (url.Contains(BoardsListRequest.ToLower()))
            {
                var components = url.Split(new[] { BoardsListRequest.ToLower() }, StringSplitOptions.None);
                if (components.Length != 2)
                {
                    return true;
                }

                if (!int.TryParse(components[1].Split('/')[0], out engagementId))
                {
                    return false;
                }

                return true;
            }

            // A URL under the root with none of the known segments counts as valid and leaves all
            // ids at 0.
            return true;
        }
    }
}
