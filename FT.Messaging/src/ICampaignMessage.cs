/*
 * Declares the campaign ID and optional priority that campaign messages expose.
 */
using System;
namespace FT.Messaging
{
    public interface ICampaignMessage
    {
        string CampaignID { get; set; }
        Int32? Priority { get; set; }
    }
}
