/*
 * Tests donations: gifts move coins from users to a campaign, a failed gift changes nothing, and
 * the list, history and use-report actions show the results. Campaigns and their reports are
 * inserted directly, and donors get their coins through Api.UserWithCoins.
 */
using System.Linq;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class DonationTests
    {
        static int NewCampaign() => Insert("INSERT INTO donation (title, contents, goal_coin) VALUES (@p0, 'trees', 100)", "campaign " + NewKey());

        [Fact]
        public void Gifts_of_two_users_raise_the_total_and_stand_in_the_history_newest_first()
        {
            int campaign = NewCampaign();
            // Balances start at 3 and at 4.
            int first = UserWithCoins(3), second = UserWithCoins(4);

            Assert.Equal(1, Post("Donation/Set_Donation_Use", "u_idx", first, "d_idx", campaign, "coin", 2).Code());
            // second gives its whole balance, which is allowed and leaves 0.
            Assert.Equal(1, Post("Donation/Set_Donation_Use", "u_idx", second, "d_idx", campaign, "coin", 4).Code());

            Assert.Equal(6, (int)Post("Donation/Get_Donation_detail", "d_idx", campaign)["ResultData"][0]["total_coin"]);
            var history = Post("Donation/Get_Donation_History", "d_idx", campaign)["ResultData"];
            // second gave last, so it heads the history.
            Assert.Equal(new[] { second, first }, history.Select(r => (int)r["u_idx"]));
            Assert.Equal(new[] { 4, 2 }, history.Select(r => (int)r["coin"]));
            Assert.Equal(1, Coins(first));
            Assert.Equal(0, Coins(second));
        }

        [Fact]
        public void A_gift_beyond_the_balance_fails_and_changes_nothing()
        {
            int campaign = NewCampaign();
            int user = UserWithCoins(2);

            // 3 coins asked against a balance of 2.
            Assert.Equal(-3, Post("Donation/Set_Donation_Use", "u_idx", user, "d_idx", campaign, "coin", 3).Code());

            Assert.Equal(2, Coins(user));
            Assert.Equal(0, (int)Post("Donation/Get_Donation_detail", "d_idx", campaign)["ResultData"][0]["total_coin"]);
            // The failed gift appears in neither the balance, the total nor the history.
            Assert.Empty(Post("Donation/Get_Donation_History", "d_idx", campaign)["ResultData"]);
        }

        [Fact]
        public void Campaign_list_shows_the_coins_gathered()
        {
            int campaign = NewCampaign();
            Post("Donation/Set_Donation_Use", "u_idx", UserWithCoins(1), "d_idx", campaign, "coin", 1);

            var list = Post("Donation/Get_Donation_list", "page", 1);

            Assert.Equal(1, list.Code());
            // Single throws unless the new campaign appears exactly once among page 1's rows.
            Assert.Equal(1, (int)list["ResultData"].Single(r => (int)r["d_idx"] == campaign)["total_coin"]);
        }

        [Fact]
        public void Use_history_lists_the_campaigns_reports()
        {
            int campaign = NewCampaign();
            Insert("INSERT INTO donation_use_history (d_idx, title, contents) VALUES (@p0, 'planted', '10 trees')", campaign);

            var reports = Post("Donation/Get_Donation_Use_History", "d_idx", campaign);

            Assert.Equal("planted", (string)Assert.Single(reports["ResultData"])["title"]);
        }
    }
}
