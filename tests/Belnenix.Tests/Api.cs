/*
 * Drives the running program over HTTP and seeds its MySQL database directly, for test classes
 * that import these members statically. Post and Send carry form or multipart requests to an
 * action path and unwrap the first object of the JSON array that each response holds. Scalar and
 * Insert open a fresh connection per call, for setup rows and for backdating stays. NewShop,
 * NewTempUser, CheckIn and UserWithCoins combine both paths to reach the states tests start from,
 * such as a user holding a given number of coins. Endpoints, database and file locations come from
 * environment variables, with local defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using MySqlConnector;
using Newtonsoft.Json.Linq;

namespace Belnenix.Tests
{
    /// <summary>
    /// Calls the started program and sets up rows that no action creates.
    /// </summary>
    public static class Api
    {
        static readonly string BaseUrl = Environment.GetEnvironmentVariable("BELNENIX_URL") ?? "http://127.0.0.1:8080";
        static readonly string Db = Environment.GetEnvironmentVariable("BELNENIX_DB") ?? "Server=127.0.0.1;Database=belnenix;User ID=belnenix;Password=belnenix";
        public static readonly string MailDir = Environment.GetEnvironmentVariable("BELNENIX_MAIL") ?? "/tmp/belnenix-run/mail";
        /// <summary>
        /// The default is resolved against the current working directory, five levels up.
        /// </summary>
        public static readonly string WebRoot = Environment.GetEnvironmentVariable("BELNENIX_WEBROOT") ?? Path.GetFullPath("../../../../../src");
        /// <summary>
        /// Shared by every request; a call that runs past 60 seconds throws instead of hanging the
        /// test.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly Random Rnd = new Random();

        /// <summary>POSTs form fields ("name", value, ...) and returns the one result object.</summary>
        public static JObject Post(string action, params object[] fields)
        {
            // Fields alternate name and value: ("u_idx", 5, "os_type", "A") becomes
            // u_idx=5&os_type=A. Names must be strings, and an odd count throws when the missing
            // last value is read. A null value is sent as an empty field, because Convert.ToString
            // returns an empty string for null.
            var form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>((string)fields[i], Convert.ToString(fields[i + 1])));
            return Send(new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/" + action) { Content = new FormUrlEncodedContent(form) });
        }

        public static JObject Send(HttpRequestMessage request)
        {
            // A relative path such as "Shop/Set_ShopReview_Image_Insert" gets the base address
            // prepended, so callers that build their own requests need not know it.
            if (!request.RequestUri.IsAbsoluteUri) request.RequestUri = new Uri(BaseUrl + "/" + request.RequestUri);
            // The HTTP status is not checked; whatever body comes back is parsed.
            var response = Http.Send(request);
            string body = response.Content.ReadAsStringAsync().Result;
            // Only the first element of the array is returned; a body that is not a JSON array
            // throws here.
            return (JObject)JArray.Parse(body)[0];
        }

        /// <summary>
        /// Success is 1 throughout these tests; failures are negative codes whose meaning differs
        /// per action.
        /// </summary>
        public static int Code(this JObject result) => (int)result["ResultCode"];

        public static object Scalar(string sql, params object[] values)
        {
            // A new connection per call, so no session state carries from one call to the next.
            using var connection = new MySqlConnection(Db);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            // Values bind by position: the first is @p0, the second @p1, and so on.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            // Returns the first column of the first row, or null when the statement yields no
            // rows, as for an UPDATE.
            return command.ExecuteScalar();
        }

        /// <summary>Runs an INSERT and returns the new row's id.</summary>
        public static int Insert(string sql, params object[] values) => Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID();", values));

        /// <summary>
        /// Ten digits: "010" followed by a random value from 10000000 to 99999998, since
        /// Random.Next excludes its upper bound.
        /// </summary>
        public static string NewPhone() => "010" + Rnd.Next(10000000, 99999999);

        /// <summary>
        /// 32 hexadecimal characters with no hyphens, used to make names, categories and markers
        /// unique to one test.
        /// </summary>
        public static string NewKey() => Guid.NewGuid().ToString("N");

        /// <summary>A shop with one beacon; returns (shop_idx, beacon uuid). Major and minor are "1".</summary>
        public static (int shop, string uuid) NewShop(int minPerCoin = 10, string password = "1234", string category = "food", string type = "1", double latitude = 37.5, double longitude = 127.0)
        {
            // A unique name keeps searches by shop name from matching shops that other tests
            // created.
            string name = "shop " + NewKey();
            int shop = Insert("INSERT INTO shop_info (shop_name, shop_category, shop_type, shop_password, addr, latitude, longitude, min_per_coin) VALUES (@p0, @p1, @p2, @p3, 'Seoul', @p4, @p5, @p6)",
                name, category, type, password, latitude, longitude, minPerCoin);
            string uuid = NewKey();
            // Tests identify this shop by the uuid alone, always with major and minor "1".
            Insert("INSERT INTO beacon (shop_idx, beacon_uuid, major, minor) VALUES (@p0, @p1, '1', '1')", shop, uuid);
            return (shop, uuid);
        }

        /// <summary>
        /// Creates a user without a phone through the public action and reads the new u_idx from
        /// the first result row.
        /// </summary>
        public static int NewTempUser() => (int)Post("App/Set_Userinfo_Tempuser_Insert", "device_id", "dev", "app_id", "app", "os_type", "A")["ResultData"][0]["u_idx"];

        /// <summary>Checks in by beacon, with the check-in set back by minutes.</summary>
        public static string CheckIn(int user, string uuid, int minutes)
        {
            // The certificate key comes back on the top-level result object, not inside
            // ResultData.
            string key = (string)Post("App/Set_Check_Insert", "u_idx", user, "beacon_uuid", uuid, "Major", "1", "Minor", "1", "check_ip", "127.0.0.1")["check_certkey"];
            // Backdating the stored check-in makes the next check-out count the given minutes
            // without waiting. For example, 25 moves checkin_date to 25 minutes before now.
            Scalar("UPDATE check_info SET checkin_date = NOW() - INTERVAL @p0 MINUTE WHERE check_certkey = @p1", minutes, key);
            return key;
        }

        /// <summary>A temporary user who earned coins at a new shop the way users do: stay, check out, exchange.</summary>
        public static int UserWithCoins(int coins)
        {
            int user = NewTempUser();
            // One minute per coin, so minutes and coins are equal: coins = 5 means a 5-minute stay
            // exchanged for 5 coins.
            var shop = NewShop(minPerCoin: 1);
            // With zero coins the user is returned untouched, and the shop just created stays
            // unused.
            if (coins == 0) return user;
            string key = CheckIn(user, shop.uuid, coins);
            // The stay is closed before the exchange, the same order that users follow.
            Post("App/Set_Check_Out", "u_idx", user, "check_ip", "127.0.0.1", "check_certkey", key);
            Post("Coin/Set_Coin_Exchange", "u_idx", user, "shop_idx", shop.shop, "setMin", coins);
            return user;
        }

        public static int Coins(int user) => (int)Post("App/Get_Userinfo", "u_idx", user)["ResultData"][0]["coin"];
    }
}
