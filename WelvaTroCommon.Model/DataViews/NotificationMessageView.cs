/*
 * Holds one notification: its issuer, title, message text, receiver, creation time and whether it
 * has been read.
 */
using System;

namespace WelvaTroCommon.Model.DataViews
{
    public class NotificationMessageView
    {
        public string Issuer { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Receiver { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsRead { get; set; }
    }
}
