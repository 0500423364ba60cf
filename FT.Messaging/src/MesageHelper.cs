/*
 * Orders campaign messages for sorting: null messages first, then by campaign ID, then by priority
 * from highest down.
 */
namespace FT.Messaging
{
    public static class MesageHelper
    {

        /// <summary>
        /// Returns negative, zero or positive like a Comparison delegate, so it can be passed to a
        /// list sort.
        /// </summary>
        public static int EmailCompare(ICampaignMessage a, ICampaignMessage b)
        {
            if (a == null || b == null)
            {
                if (a == null && b == null)
                {
                    return 0;
                }
                if (a == null)
                {
                    return -1;
                }
                return 1;
            }
            // A null CampaignID sorts before any non-null one.
            var res = string.Compare(a.CampaignID, b.CampaignID);
            if (res != 0)
            {
                return res;
            }
            // Reversed order, so a Priority of 5 sorts before 2, and any Priority before none.
            if (System.Nullable.Compare(a.Priority, b.Priority) < 0)
            {
                return 1;
            }
            else if (a.Priority == b.Priority)
            {
                // Reached when both priorities are equal or both null.
                return 0;
            }
            else
            {
                return -1;
            }
        }
    }
}
