/*
 * Tests the path from a stay to coins: beacon check-in and check-out, the shop lists split by
 * whether the minutes reach a coin, the exchange of minutes for coins, and paying coins at a shop
 * by password or by beacon. Stays are shortened by backdating check-ins in the database, and
 * starting balances come from Api.UserWithCoins.
 */
using System.Linq;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class CoinTests
    {
        /// <summary>
        /// Field list for the check actions. A null uuid or key is sent as an empty field, as the
        /// check-out calls below do for the beacon.
        /// </summary>
        static object[] Beacon(int user, string uuid, string key) => new object[] { "u_idx", user, "beacon_uuid", uuid, "Major", "1", "Minor", "1", "check_ip", "127.0.0.1", "check_certkey", key };

        [Fact]
        public void Check_in_and_out_by_beacon_counts_the_minutes_and_what_they_exchange_for()
        {
            int user = NewTempUser();
            // Ten minutes per coin, so the 25 minutes below make 2 coins, worth 20 minutes.
            var shop = NewShop(minPerCoin: 10);

            var checkin = Post("App/Set_Check_Insert", Beacon(user, shop.uuid, null));
            // Backdates the stay by 25 minutes, which the check update then reports as setMin,
            // TotalCheckMin and UserMin.
            Scalar("UPDATE check_info SET checkin_date = NOW() - INTERVAL 25 MINUTE WHERE check_certkey = @p0", (string)checkin["check_certkey"]);
            var checkout = Post("App/Set_Check_Update", Beacon(user, shop.uuid, (string)checkin["check_certkey"]));

            Assert.Equal(1, checkin.Code());
            Assert.StartsWith("shop ", (string)checkin["shop_name"]);
            Assert.Equal(1, checkout.Code());
            Assert.Equal(shop.shop, (int)checkout["shop_idx"]);
            Assert.Equal(25, (int)checkout["setMin"]);
            Assert.Equal(25, (int)checkout["TotalCheckMin"]);
            Assert.Equal(25, (int)checkout["UserMin"]);
            // 25 minutes at 10 per coin give 2 whole coins, so only 20 minutes are exchangeable
            // and the other 5 remain.
            Assert.Equal(20, (int)checkout["Exchangeable_Min"]);
            // Y here, with 20 exchangeable minutes, against N for the 5-minute stay in the next
            // test, which reaches no coin.
            Assert.Equal("Y", (string)checkout["open_exchange_popup"]);
        }

        [Fact]
        public void A_closed_check_in_or_another_shops_beacon_does_not_check_out()
        {
            int user = NewTempUser();
            var shop = NewShop();
            var other = NewShop();
            string key = CheckIn(user, shop.uuid, 5);

            // A key from one shop's check-in does not match another shop's beacon.
            Assert.Equal(-2, Post("App/Set_Check_Update", Beacon(user, other.uuid, key)).Code());
            // Check-out needs no beacon; the key alone closes the stay. The 5 minutes at the
            // default 10 per coin reach no coin, and the flag is N.
            var first = Post("App/Set_Check_Out", Beacon(user, null, key));
            Assert.Equal(1, first.Code());
            Assert.Equal("N", (string)first["open_exchange_popup"]);
            // Once the stay is closed, the same key fails for both check-out and update.
            Assert.Equal(-2, Post("App/Set_Check_Out", Beacon(user, null, key)).Code());
            Assert.Equal(-2, Post("App/Set_Check_Update", Beacon(user, shop.uuid, key)).Code());
        }

        [Fact]
        public void A_beacon_that_no_shop_owns_does_not_check_in()
        {
            // A random uuid matches no beacon row.
            Assert.Equal(-1, Post("App/Set_Check_Insert", Beacon(NewTempUser(), NewKey(), null)).Code());
        }

        [Fact]
        public void Lists_part_shops_by_whether_the_minutes_reach_a_coin()
        {
            int user = NewTempUser();
            var enough = NewShop(minPerCoin: 10);
            var few = NewShop(minPerCoin: 10);
            // 23 minutes at 10 per coin reach 2 coins and 7 minutes reach none, so each shop lands
            // in a different list.
            Post("App/Set_Check_Out", Beacon(user, null, CheckIn(user, enough.uuid, 23)));
            Post("App/Set_Check_Out", Beacon(user, null, CheckIn(user, few.uuid, 7)));

            var exchangeable = Post("Coin/Get_ExchangeableCoin_List", "u_idx", user);
            var nonExchangeable = Post("Coin/Get_NonExchangeableCoin_List", "u_idx", user);

            var row = Assert.Single(exchangeable["ResultData"]);
            Assert.Equal(enough.shop, (int)row["shop_idx"]);
            Assert.Equal(2, (int)row["exchangeable_coin"]);
            // Both counts must be JSON integers, not decimals or strings.
            Assert.All(new[] { row["exchangeable_coin"], row["exchangeable_min"] }, count => Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Integer, count.Type));
            Assert.Equal(few.shop, (int)Assert.Single(nonExchangeable["ResultData"])["shop_idx"]);
            Assert.Equal(1, (int)exchangeable["totalpage"]);
        }

        [Fact]
        public void Exchange_turns_whole_coins_of_minutes_into_coins_within_the_exchangeable_minutes()
        {
            int user = NewTempUser();
            var shop = NewShop(minPerCoin: 10);
            Post("App/Set_Check_Out", Beacon(user, null, CheckIn(user, shop.uuid, 35)));

            // The stay holds 35 minutes, so asking for 40 exceeds them and fails with -2.
            var over = Post("Coin/Set_Coin_Exchange", "u_idx", user, "shop_idx", shop.shop, "setMin", 40);
            var exchange = Post("Coin/Set_Coin_Exchange", "u_idx", user, "shop_idx", shop.shop, "setMin", 25);
            var history = Post("Coin/Get_ExchangeableCoin_History", "u_idx", user, "shop_idx", shop.shop);

            Assert.Equal(-2, over.Code());
            Assert.Equal(1, exchange.Code());
            // 25 minutes buy 2 coins of 10 minutes each. Only the 20 minutes spent are taken,
            // leaving 15 exchangeable.
            Assert.Equal(2, (int)exchange["exchangeCoin"]);
            Assert.Equal(2, (int)exchange["totalCoin"]);
            Assert.Equal(20, (int)Assert.Single(history["ResultData"])["exchange_min"]);
            // 20 now exceeds the 15 minutes left, so the result is -2 again.
            Assert.Equal(-2, Post("Coin/Set_Coin_Exchange", "u_idx", user, "shop_idx", shop.shop, "setMin", 20).Code());
            // 5 minutes is less than one coin's 10, which gives -3.
            Assert.Equal(-3, Post("Coin/Set_Coin_Exchange", "u_idx", user, "shop_idx", shop.shop, "setMin", 5).Code());
        }

        [Fact]
        public void Pay_with_the_shop_password_only_the_coins_the_user_has()
        {
            // UserWithCoins(5) starts the user with 5 coins.
            int user = UserWithCoins(5);
            var shop = NewShop(password: "AbCd");

            // The stored password is "AbCd" and the lowercase form is refused, so the comparison
            // is case-sensitive.
            var wrong = Post("Coin/Set_Coin_Use_password", "u_idx", user, "shop_idx", shop.shop, "shop_password", "abcd", "setCoin", 2);
            var paid = Post("Coin/Set_Coin_Use_password", "u_idx", user, "shop_idx", shop.shop, "shop_password", "AbCd", "setCoin", 2);
            // After paying 2 the balance is 3, so 4 coins are refused and nothing is taken, as the
            // final balance check confirms.
            var tooMany = Post("Coin/Set_Coin_Use_password", "u_idx", user, "shop_idx", shop.shop, "shop_password", "AbCd", "setCoin", 4);

            Assert.Equal(-1, wrong.Code());
            Assert.Equal(1, paid.Code());
            Assert.Equal(3, (int)paid["totalCoin"]);
            Assert.Equal(-2, tooMany.Code());
            Assert.Equal(3, Coins(user));
        }

        [Fact]
        public void Pay_by_beacon_only_with_a_beacon_of_that_shop()
        {
            int user = UserWithCoins(3);
            var shop = NewShop();
            var other = NewShop();
            // Local builder, so the calls differ only in the beacon uuid.
            object[] Pay(string uuid) => new object[] { "u_idx", user, "shop_idx", shop.shop, "beacon_uuid", uuid, "beacon_major", "1", "beacon_minor", "1", "setCoin", 1 };

            // Another shop's beacon is refused even though shop_idx is correct.
            Assert.Equal(-1, Post("Coin/Set_Coin_Use_Beacon", Pay(other.uuid)).Code());
            var paid = Post("Coin/Set_Coin_Use_Beacon", Pay(shop.uuid));

            Assert.Equal(1, paid.Code());
            Assert.Equal(2, (int)paid["totalCoin"]);
        }
    }
}
