/*
 * Sorts a list of messages, one of them null, with MesageHelper.EmailCompare and prints them in
 * the resulting order, showing the null entry as "(no message)".
 */
using System;
using System.Collections.Generic;
using FT.Messaging;

namespace MessagingExample
{
    /// <summary>
    /// A campaign message of this program.
    /// </summary>
    public class Message : ICampaignMessage
    {
        public string CampaignID { get; set; }
        public Int32? Priority { get; set; }
        public string Subject { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            List<Message> messages = new List<Message>
            {
                new Message { CampaignID = "spring", Priority = 1, Subject = "Spring reminder" },
                new Message { CampaignID = "autumn", Priority = 2, Subject = "Autumn news" },
                null,
                new Message { CampaignID = "spring", Priority = 5, Subject = "Spring launch" },
                new Message { CampaignID = "autumn", Priority = 2, Subject = "Autumn offer" },
            };

            // List.Sort passes the null entry to EmailCompare like any other element, and it is
            // not a stable sort, so messages that EmailCompare finds equal may print in either
            // order.
            messages.Sort(MesageHelper.EmailCompare);

            foreach (Message message in messages)
            {
                // The null check is needed because the null entry is still in the list after
                // sorting.
                Console.WriteLine(message == null ? "(no message)" : message.CampaignID + ", priority " + message.Priority + ": " + message.Subject);
            }
        }
    }
}
