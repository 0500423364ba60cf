/*
 * Pins the order EmailCompare gives campaign messages: nulls come first, then messages compare by
 * CampaignID, and within one campaign Priority decides, with the higher number first. A small
 * private Message class supplies CampaignID and Priority.
 */
using FT.Messaging;
using Xunit;

namespace JaldaRel.Tests
{
    public class MessagingTests
    {
        private class Message : ICampaignMessage
        {
            public string CampaignID { get; set; }
            public int? Priority { get; set; }
        }

        [Fact]
        public void NullsSortFirst()
        {
            Message message = new Message { CampaignID = "a", Priority = 1 };

            Assert.Equal(0, MesageHelper.EmailCompare(null, null));
            Assert.Equal(-1, MesageHelper.EmailCompare(null, message));
            Assert.Equal(1, MesageHelper.EmailCompare(message, null));
        }

        [Fact]
        public void CampaignsSortBeforePriority()
        {
            Message a = new Message { CampaignID = "a", Priority = 1 };
            Message b = new Message { CampaignID = "b", Priority = 9 };

            // Campaign a comes before b even though b has the higher priority, so here the
            // campaign decides before priority is looked at.
            Assert.True(MesageHelper.EmailCompare(a, b) < 0);
            Assert.True(MesageHelper.EmailCompare(b, a) > 0);
        }

        [Fact]
        public void HigherPriorityFirstWithinACampaign()
        {
            Message low = new Message { CampaignID = "a", Priority = 2 };
            Message high = new Message { CampaignID = "a", Priority = 5 };

            Assert.Equal(-1, MesageHelper.EmailCompare(high, low));
            Assert.Equal(1, MesageHelper.EmailCompare(low, high));
            Assert.Equal(0, MesageHelper.EmailCompare(low, new Message { CampaignID = "a", Priority = 2 }));

            // A message with no priority sorts after one that has a priority.
            Message none = new Message { CampaignID = "a" };
            Assert.Equal(-1, MesageHelper.EmailCompare(high, none));
            Assert.Equal(1, MesageHelper.EmailCompare(none, high));
        }
    }
}
