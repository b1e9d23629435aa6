/*
 * Carries the UTC time of a notifications check.
 */
using System;

namespace LorreVo.Core.Models
{
    public class NotificationsCheckEvent
    {
        public DateTime DateTimeUtc { get; set; }
    }
}
