/*
 * Tests coupons: buying offers with coins, listing and searching offers, using a coupon by shop
 * password or by beacon, and the user's own coupon list. Offers are inserted directly into
 * coupon_master with a sale window relative to the current time. Users and coins come from the Api
 * helpers, so each test works only with rows it created itself.
 */
using System.Linq;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class CouponTests
    {
        /// <summary>
        /// The sale window runs from startDays to endDays days from now. The defaults make an offer
        /// that started yesterday and ends tomorrow; negative values at both ends make one that is
        /// already over.
        /// </summary>
        static int NewOffer(int shop, int price, int count = 10, string category = "food", int startDays = -1, int endDays = 1) =>
            Insert("INSERT INTO coupon_master (shop_idx, coupon_name, coupon_category, price_coin, total_count, start_date, end_date) VALUES (@p0, 'offer', @p1, @p2, @p3, NOW() + INTERVAL @p4 DAY, NOW() + INTERVAL @p5 DAY)",
                shop, category, price, count, startDays, endDays);

        static int Buy(int user, int offer)
        {
            var result = Post("Coupon/Set_Coupon_Exchange", "u_idx", user, "coupon_master_idx", offer);
            // Asserting here makes a failed purchase fail the test at the purchase, not at a later
            // check.
            Assert.Equal(1, result.Code());
            return (int)result["coupon_idx"];
        }

        [Fact]
        public void Buy_a_coupon_with_coins_and_see_it_with_its_shop()
        {
            int user = UserWithCoins(5);
            var shop = NewShop();
            int offer = NewOffer(shop.shop, 3);

            int coupon = Buy(user, offer);
            var detail = Post("Coupon/Get_MyCoupon_Detail", "coupon_idx", coupon);
            var offerDetail = Post("Coupon/Get_Coupon_Detail", "coupon_master_idx", offer);

            // 5 coins minus a price of 3 leave 2.
            Assert.Equal(2, Coins(user));
            Assert.Equal(offer, (int)detail["ResultData"][0]["coupon_master_idx"]);
            Assert.Equal(shop.shop, (int)detail["ResultData"][0]["shop_idx"]);
            Assert.Equal("N", (string)detail["ResultData"][0]["use_yn"]);
            // The offer's total of 10 drops to 9 after one sale.
            Assert.Equal(9, (int)offerDetail["ResultData"][0]["remain_count"]);
        }

        [Fact]
        public void Buying_fails_with_too_few_coins_or_an_offer_that_is_over_or_sold_out()
        {
            int user = UserWithCoins(2);
            int shop = NewShop().shop;

            // A price of 3 against a balance of 2 gives -4.
            Assert.Equal(-4, Post("Coupon/Set_Coupon_Exchange", "u_idx", user, "coupon_master_idx", NewOffer(shop, 3)).Code());
            // An offer whose window ended yesterday gives -2.
            Assert.Equal(-2, Post("Coupon/Set_Coupon_Exchange", "u_idx", user, "coupon_master_idx", NewOffer(shop, 1, startDays: -3, endDays: -1)).Code());
            int soldOut = NewOffer(shop, 1, count: 1);
            // The one-copy offer is bought once for 1 coin, so the second attempt finds it sold
            // out and gets -3.
            Buy(user, soldOut);
            Assert.Equal(-3, Post("Coupon/Set_Coupon_Exchange", "u_idx", user, "coupon_master_idx", soldOut).Code());
            // Only the successful purchase cost a coin: 2 - 1 = 1.
            Assert.Equal(1, Coins(user));
        }

        [Fact]
        public void Offers_are_filtered_by_category_and_what_the_user_can_pay_and_sorted_by_distance()
        {
            int user = UserWithCoins(2);
            // A unique category keeps other tests' offers out of every list below.
            string category = NewKey().Substring(0, 10);
            int far = NewOffer(NewShop(latitude: 35.1, longitude: 129.0).shop, 1, category: category);
            int near = NewOffer(NewShop(latitude: 37.5, longitude: 127.0).shop, 1, category: category);
            // Priced at 5, more than the user's 2 coins.
            int dear = NewOffer(NewShop(latitude: 37.6, longitude: 127.0).shop, 5, category: category);
            NewOffer(NewShop().shop, 1, category: "other");
            // No copies are left, yet the distance sort below still lists it.
            int soldOut = NewOffer(NewShop(latitude: 33.5, longitude: 126.5).shop, 1, count: 0, category: category);

            // Sort "2" orders by distance from the given point. near sits on the point, dear is
            // 0.1 degrees north, far is about 320 km away and soldOut about 450 km away.
            var byDistance = Post("Coupon/Get_Coupon_List", "u_idx", user, "latitude", "37.5", "longitude", "127.0", "coupon_category", category, "sort", "2");
            // available Y drops dear, which the user cannot afford, and soldOut, which has no
            // copies left.
            var affordable = Post("Coupon/Get_Coupon_List", "u_idx", user, "coupon_category", category, "available", "Y");
            // The far offer's shop name is read from the database so the search can use it.
            string farShopName = (string)Scalar("SELECT s.shop_name FROM shop_info s JOIN coupon_master m ON m.shop_idx = s.shop_idx WHERE m.coupon_master_idx = @p0", far);
            var searched = Post("Coupon/Get_Coupon_List", "u_idx", user, "coupon_category", category, "searchText", farShopName);

            Assert.Equal(new[] { near, dear, far, soldOut }, byDistance["ResultData"].Select(r => (int)r["coupon_master_idx"]));
            // The given position equals the near shop's coordinates, so its distance is exactly 0.
            Assert.Equal(0.0, (double)byDistance["ResultData"][0]["distance"]);
            Assert.Equal(new[] { near, far }, affordable["ResultData"].Select(r => (int)r["coupon_master_idx"]));
            Assert.Equal(1, (int)affordable["totalpage"]);
            Assert.Equal(new[] { far }, searched["ResultData"].Select(r => (int)r["coupon_master_idx"]));
        }

        [Fact]
        public void A_coupon_is_used_once_by_its_owner_at_its_own_shop_with_the_shop_password()
        {
            int user = UserWithCoins(2);
            var shop = NewShop(password: "7777");
            var other = NewShop(password: "8888");
            int coupon = Buy(user, NewOffer(shop.shop, 1));
            // Local builder that varies who uses the coupon, at which shop, and with which
            // password.
            object[] Use(int who, int where, string pwd) => new object[] { "u_idx", who, "coupon_idx", coupon, "shop_idx", where, "pwd", pwd };

            // A user who does not own the coupon gets -1, even with the right shop and password.
            Assert.Equal(-1, Post("Coupon/Set_Coupon_Use_password", Use(NewTempUser(), shop.shop, "7777")).Code());
            // The other shop's own correct password still fails with -3, because the coupon
            // belongs to the first shop.
            Assert.Equal(-3, Post("Coupon/Set_Coupon_Use_password", Use(user, other.shop, "8888")).Code());
            // Right shop, wrong password: -4.
            Assert.Equal(-4, Post("Coupon/Set_Coupon_Use_password", Use(user, shop.shop, "8888")).Code());
            // The newest log row for this coupon must not contain the wrong password that was
            // sent. The & after the index stops a longer index that starts with the same digits
            // from matching.
            Assert.DoesNotContain("8888", (string)Scalar("SELECT form_data FROM web_log WHERE request_name = 'Coupon/Set_Coupon_Use_password' AND form_data LIKE CONCAT('%coupon_idx=', @p0, '&%') ORDER BY log_idx DESC LIMIT 1", coupon));
            Assert.Equal(1, Post("Coupon/Set_Coupon_Use_password", Use(user, shop.shop, "7777")).Code());
            // A used coupon cannot be used again: -2.
            Assert.Equal(-2, Post("Coupon/Set_Coupon_Use_password", Use(user, shop.shop, "7777")).Code());
            coupon = Buy(user, NewOffer(shop.shop, 1));
            // Ending the offer yesterday makes its unused coupon expired, which gives -5.
            Scalar("UPDATE coupon_master m JOIN coupon c ON c.coupon_master_idx = m.coupon_master_idx SET m.end_date = NOW() - INTERVAL 1 DAY WHERE c.coupon_idx = @p0", coupon);
            Assert.Equal(-5, Post("Coupon/Set_Coupon_Use_password", Use(user, shop.shop, "7777")).Code());
        }

        [Fact]
        public void A_coupon_is_used_with_a_beacon_of_its_shop_only()
        {
            int user = UserWithCoins(1);
            var shop = NewShop();
            var other = NewShop();
            int coupon = Buy(user, NewOffer(shop.shop, 1));
            object[] Use(string uuid) => new object[] { "u_idx", user, "coupon_idx", coupon, "shop_idx", shop.shop, "beacon_uuid", uuid, "beacon_major", "1", "beacon_minor", "1" };

            // Another shop's beacon gives -4 and leaves the coupon unused, so the next call can
            // still succeed.
            Assert.Equal(-4, Post("Coupon/Set_Coupon_Use_Beacon", Use(other.uuid)).Code());
            Assert.Equal(1, Post("Coupon/Set_Coupon_Use_Beacon", Use(shop.uuid)).Code());
            Assert.Equal("Y", (string)Post("Coupon/Get_MyCoupon_Detail", "coupon_idx", coupon)["ResultData"][0]["use_yn"]);
        }

        [Fact]
        public void My_coupons_by_category_and_delete_keeps_the_unused_ones()
        {
            // Three coins pay for three offers of 1 coin each.
            int user = UserWithCoins(3);
            var shop = NewShop();
            int used = Buy(user, NewOffer(shop.shop, 1));
            // The only coupon in the drink category.
            int unused = Buy(user, NewOffer(shop.shop, 1, category: "drink"));
            int expiring = Buy(user, NewOffer(shop.shop, 1));
            // NewShop's default password "1234" marks this coupon used.
            Post("Coupon/Set_Coupon_Use_password", "u_idx", user, "coupon_idx", used, "shop_idx", shop.shop, "pwd", "1234");
            // Moving the offer's end into the past leaves this coupon expired.
            Scalar("UPDATE coupon_master m JOIN coupon c ON c.coupon_master_idx = m.coupon_master_idx SET m.end_date = NOW() - INTERVAL 1 DAY WHERE c.coupon_idx = @p0", expiring);

            var drinks = Post("Coupon/Get_MyCoupon_List", "u_idx", user, "category", "drink");
            Assert.Equal(unused, (int)Assert.Single(drinks["ResultData"])["coupon_idx"]);
            // Delete takes only the user. The check below shows that it removed the used and the
            // expired coupon and kept the unused one.
            Assert.Equal(1, Post("Coupon/Set_MyCoupon_Delete", "u_idx", user).Code());
            var left = Post("Coupon/Get_MyCoupon_List", "u_idx", user);

            Assert.Equal(unused, (int)Assert.Single(left["ResultData"])["coupon_idx"]);
        }
    }
}
