/*
 * Abstract base that adds a nullable last-modified timestamp to every view deriving from it.
 */
using System;

namespace WelvaTroCommon.Model.Abstract
{
    public abstract class TrackableBase
    {
        public DateTime? LastModifiedDate { get; set; }
    }
}
