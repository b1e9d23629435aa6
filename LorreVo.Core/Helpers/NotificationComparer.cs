/*
 * Treats two notification messages as equal when their creation time and text match, so the
 * comparer can be used to drop duplicate notifications.
 */
using System.Collections.Generic;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Helpers
{
    public class NotificationComparer : IEqualityComparer<NotificationMessageView>
    {
        /// <summary>
        /// Implemented explicitly, so these methods are reachable only through an
        /// IEqualityComparer&lt;NotificationMessageView&gt; reference, for example when the
        /// comparer is passed to Distinct.
        /// </summary>
        bool IEqualityComparer<NotificationMessageView>.Equals(NotificationMessageView x, NotificationMessageView y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.CreatedAt == y.CreatedAt && x.Message == y.Message;
        }

        int IEqualityComparer<NotificationMessageView>.GetHashCode(NotificationMessageView notificationMessageView)
        {
            if (notificationMessageView == null)
            {
                return 0;
            }

            int messageHashCode = notificationMessageView.Message == null ? 0 : notificationMessageView.Message.GetHashCode();
            int createdAtHashCode = notificationMessageView.CreatedAt.GetHashCode();

            // Equal items share CreatedAt and Message, so XOR-ing their hashes gives equal results
            // as the comparer contract requires. A null Message hashes as 0, matching Equals,
            // which treats two null messages as equal.
            return createdAtHashCode ^ messageHashCode;
        }
    }
}
