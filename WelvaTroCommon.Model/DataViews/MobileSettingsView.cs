/*
 * Pairs a settings version string with a last-modified time that, unlike the one in TrackableBase,
 * cannot be null.
 */
using System;

namespace WelvaTroCommon.Model.DataViews
{
    public class MobileSettingsView
    {
        public string Version { get; set; }

        public DateTime LastModifiedDate { get; set; }
    }
}
