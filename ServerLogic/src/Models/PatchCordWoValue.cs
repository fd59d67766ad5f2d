/*
 * Holds one patch-cord work-order request: PpId and CcId, whether it connects and whether a
 * disconnect is full, start and end times, creator and assignee user ids, and details. The
 * constructor copies each argument into its settable property without checks, so an end before the
 * start, or null details, is kept as given.
 */
using System;

namespace ServerLogic.Models
{
    public class PatchCordWoValue
    {
        public PatchCordWoValue(int ppId, int ccId, bool isConnect, bool fullDisconnect, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details)
        {
            PpId = ppId;
            CcId = ccId;
            IsConnect = isConnect;
            FullDisconnect = fullDisconnect;
            Start = start;
            End = end;
            CreatedUserId = createdUserId;
            AssignedUserId = assignedUserId;
            Details = details;
        }

        public int PpId { get; set; }

        public int CcId { get; set; }

        public bool IsConnect { get; set; }

        public bool FullDisconnect { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public int CreatedUserId { get; set; }

        public int AssignedUserId { get; set; }

        public string Details { get; set; }
    }
}
