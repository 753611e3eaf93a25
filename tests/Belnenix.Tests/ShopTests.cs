/*
 * Tests shop actions: the filtered, distance-sorted shop list, bookmarks, reviews with uploaded
 * images, the shop detail view, and review reports and deletion. Reviews go through a multipart
 * request built by Review, and VisitedUser gives a user the closed stay that a review needs. Image
 * tests look for the saved files under Api.WebRoot.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Multipart review upload. Given a file name, it attaches size bytes whose first four are
        /// fixed values and whose rest are zero, so size must be at least 4.
        /// </summary>
        static Newtonsoft.Json.Linq.JObject Review(int user, int shop, string fileName = null, int grade = 4, int size = 4)
        {
            var form = new MultipartFormDataContent { { new StringContent(user.ToString()), "u_idx" }, { new StringContent(shop.ToString()), "shop_idx" },
                { new StringContent("good"), "review_contents" }, { new StringContent(grade.ToString()), "grade" } };
            if (fileName != null) {
                var image = new byte[size];
                new byte[] { 0x89, 0x50, 0x4E, 0x47 }.CopyTo(image, 0);
                form.Add(new ByteArrayContent(image), "review_image", fileName);
            }
            // The path is relative; Api.Send prepends the base address.
            return Send(new HttpRequestMessage(HttpMethod.Post, "Shop/Set_ShopReview_Image_Insert") { Content = form });
        }

        static int VisitedUser(string uuid)
        {
            int user = NewTempUser();
            // The user checks in 3 minutes back and checks out again, leaving a closed 3-minute
            // stay at the shop.
            Post("App/Set_Check_Out", "u_idx", user, "check_ip", "127.0.0.1", "check_certkey", CheckIn(user, uuid, 3));
            return user;
        }

        [Fact]
        public void Shop_list_filters_by_category_type_and_text_sorts_by_distance_and_marks_bookmarks()
        {
            // A unique category confines the list to the shops made here.
            string category = NewKey().Substring(0, 10);
            int user = NewTempUser();
            int far = NewShop(category: category, latitude: 35.1, longitude: 129.0).shop;
            int near = NewShop(category: category, latitude: 37.5, longitude: 127.0).shop;
            // Same category but type 2, which the shop_type 1 filter drops.
            NewShop(category: category, type: "2");
            // Default category, outside the filter.
            NewShop();
            Post("Shop/Set_ShopBookmark_Insert", "u_idx", user, "shop_idx", far);

            // Sort "2" orders by distance from the point where near stands.
            var list = Post("Shop/Get_Shopinfo_list", "u_idx", user, "shop_category", category, "shop_type", "1", "latitude", "37.5", "longitude", "127.0", "sort", "2");
            // far's name is read through the view action and then used as the search text.
            var byText = Post("Shop/Get_Shopinfo_list", "u_idx", user, "shop_category", category, "searchText", (string)Post("Shop/Get_Shopinfo_View", "u_idx", user, "shop_idx", far)["ResultData"][0]["shop_name"]);

            Assert.Equal(new[] { near, far }, list["ResultData"].Select(r => (int)r["shop_idx"]));
            // Only far was bookmarked, so it alone is marked Y.
            Assert.Equal(new[] { "N", "Y" }, list["ResultData"].Select(r => (string)r["bookmark_yn"]));
            // The two points lie about 320 km apart by great-circle distance, so the check expects
            // a distance above 300.
            Assert.True((double)list["ResultData"][1]["distance"] > 300);
            Assert.Equal(1, (int)list["totalpage"]);
            Assert.Equal(far, (int)Assert.Single(byText["ResultData"])["shop_idx"]);
        }

        [Fact]
        public void Bookmarks_are_added_once_listed_and_removed_once()
        {
            int user = NewTempUser();
            int shop = NewShop().shop;

            Assert.Equal(1, Post("Shop/Set_ShopBookmark_Insert", "u_idx", user, "shop_idx", shop).Code());
            // A second insert of the same bookmark fails with -1.
            Assert.Equal(-1, Post("Shop/Set_ShopBookmark_Insert", "u_idx", user, "shop_idx", shop).Code());
            Assert.Equal(shop, (int)Assert.Single(Post("Shop/Get_ShopBookmark_List", "u_idx", user)["ResultData"])["shop_idx"]);
            Assert.Equal("Y", (string)Post("Shop/Get_Shopinfo_View", "u_idx", user, "shop_idx", shop)["ResultData"][0]["bookmark_yn"]);
            Assert.Equal(1, Post("Shop/Set_ShopBookmark_Delete", "u_idx", user, "shop_idx", shop).Code());
            // Removing a bookmark that no longer exists also gives -1.
            Assert.Equal(-1, Post("Shop/Set_ShopBookmark_Delete", "u_idx", user, "shop_idx", shop).Code());
            Assert.Empty(Post("Shop/Get_ShopBookmark_List", "u_idx", user)["ResultData"]);
        }

        [Fact]
        public void Review_needs_a_check_in_and_only_one_a_shop()
        {
            var shop = NewShop();
            int stranger = NewTempUser();
            int visitor = VisitedUser(shop.uuid);

            // A user without a stay may not review: the check returns -1, and an upload's
            // checkResult is -50.
            Assert.Equal(-1, Post("Shop/Get_ShopReview_Check", "u_idx", stranger, "shop_idx", shop.shop).Code());
            Assert.Equal(-50, (int)Review(stranger, shop.shop)["checkResult"]);
            Assert.Equal(1, Post("Shop/Get_ShopReview_Check", "u_idx", visitor, "shop_idx", shop.shop).Code());
            Assert.Equal(1, Review(visitor, shop.shop).Code());
            // After one review the check gives -2, and a second upload is refused.
            Assert.Equal(-2, Post("Shop/Get_ShopReview_Check", "u_idx", visitor, "shop_idx", shop.shop).Code());
            Assert.Equal(-50, (int)Review(visitor, shop.shop)["checkResult"]);
        }

        [Fact]
        public void Review_image_is_saved_under_the_shop_and_its_address_kept()
        {
            var shop = NewShop();
            int user = VisitedUser(shop.uuid);

            // 5 << 20 is 5,242,880 bytes, or 5 MiB.
            Assert.Equal(1, Review(user, shop.shop, "photo.png", size: 5 << 20).Code());

            string address = (string)Post("Shop/Get_ShopReview_List", "shop_idx", shop.shop)["ResultData"][0]["review_image"];
            // The stored file name is the last path segment of the address.
            string file = address.Substring(address.LastIndexOf('/') + 1);
            Assert.StartsWith("http://img.reviewphotos.example/review_image/" + shop.shop + "/" + user + "_", address);
            // The file must be saved at full size in Files/<shop_idx> under the web root.
            Assert.Equal(5 << 20, new FileInfo(Path.Combine(WebRoot, "Files", shop.shop.ToString(), file)).Length);
        }

        [Fact]
        public void A_file_that_is_not_an_image_is_a_parameter_error_and_nothing_is_saved()
        {
            var shop = NewShop();
            int user = VisitedUser(shop.uuid);

            // Same leading bytes as the accepted upload, but a .txt name: -10.
            Assert.Equal(-10, Review(user, shop.shop, "notes.txt").Code());

            Assert.Equal(0, (int)Post("Shop/Get_ShopReview_List", "shop_idx", shop.shop)["tcnt"]);
            // No directory is created for the shop when the upload is refused.
            Assert.False(Directory.Exists(Path.Combine(WebRoot, "Files", shop.shop.ToString())));
        }

        [Fact]
        public void Review_list_is_newest_first_with_average_and_count_and_detail_holds_it()
        {
            var shop = NewShop();
            int first = VisitedUser(shop.uuid), second = VisitedUser(shop.uuid);
            // Grades 5 and then 2, from two different visitors, because each user may review a
            // shop only once.
            Review(first, shop.shop, grade: 5);
            Review(second, shop.shop, grade: 2);

            var reviews = Post("Shop/Get_ShopReview_List", "shop_idx", shop.shop);
            var detail = Post("Shop/Get_Shopinfo_Detail", "u_idx", first, "shop_idx", shop.shop);

            Assert.Equal(new[] { second, first }, reviews["ResultData"].Select(r => (int)r["u_idx"]));
            // 5 and 2 average 3.5; the check reads Avg as an integer and expects 4.
            Assert.Equal(4, (int)reviews["Avg"]);
            Assert.Equal(2, (int)reviews["tcnt"]);
            Assert.Equal(1, detail.Code());
            Assert.Equal(shop.shop, (int)detail["shop_info"][0]["shop_idx"]);
            // first's 3-minute stay from VisitedUser.
            Assert.Equal(3, (int)detail["user_min"][0]["TotalCheckMin"]);
            Assert.Equal(2, detail["shop_review"].Count());
            Assert.Equal(2, (int)detail["tcnt"]);
        }

        [Fact]
        public void Detail_holds_the_shops_images_category_and_running_offers()
        {
            string category = NewKey().Substring(0, 10);
            // A category row with the shop's category code lets the detail view return the
            // category name.
            Insert("INSERT INTO category (category_code, category_name) VALUES (@p0, 'cafe')", category);
            int shop = NewShop(category: category).shop;
            Insert("INSERT INTO shop_image (shop_idx, image_url) VALUES (@p0, 'http://img/1.jpg')", shop);
            int offer = Insert("INSERT INTO coupon_master (shop_idx, coupon_name, price_coin, total_count, start_date, end_date) VALUES (@p0, 'coffee', 1, 5, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY)", shop);
            // An offer that ended yesterday, which shop_coupon must leave out.
            Insert("INSERT INTO coupon_master (shop_idx, coupon_name, price_coin, total_count, start_date, end_date) VALUES (@p0, 'over', 1, 5, NOW() - INTERVAL 3 DAY, NOW() - INTERVAL 1 DAY)", shop);

            var detail = Post("Shop/Get_Shopinfo_Detail", "u_idx", NewTempUser(), "shop_idx", shop);

            Assert.Equal("http://img/1.jpg", (string)Assert.Single(detail["Shop_Image"])["image_url"]);
            Assert.Equal("cafe", (string)Assert.Single(detail["shop_category"])["category_name"]);
            Assert.Equal(offer, (int)Assert.Single(detail["shop_coupon"])["coupon_master_idx"]);
            // A new user has no stay at this shop, so user_min is empty.
            Assert.Empty(detail["user_min"]);
            foreach (string action in new[] { "Shop/Get_Shopinfo_Detail", "Shop/Get_Shopinfo_View" })
            {
                // Coordinates written with a decimal comma make both actions fail with -23 and an
                // empty errorLog.
                var failed = Post(action, "u_idx", NewTempUser(), "shop_idx", shop, "latitude", "37,5", "longitude", "127,0");
                Assert.Equal(-23, failed.Code());
                Assert.Equal("", (string)failed["errorLog"]);
            }
        }

        [Fact]
        public void A_review_is_reported_once_a_user_and_deleted_by_its_writer_only()
        {
            var shop = NewShop();
            int writer = VisitedUser(shop.uuid);
            Review(writer, shop.shop);
            // This is the shop's only review, so the first row is the writer's.
            int review = (int)Post("Shop/Get_ShopReview_List", "shop_idx", shop.shop)["ResultData"][0]["review_idx"];
            object[] Report(int user) => new object[] { "review_idx", review, "u_idx", user, "reason_category", "spam", "reason_contents", "ads" };
            int reporter = NewTempUser();

            // ReportCnt counts reports on the review: 1 after the first.
            Assert.Equal(1, (int)Post("Shop/Set_ShopReviewReport_Insert", Report(reporter))["ReportCnt"]);
            var again = Post("Shop/Set_ShopReviewReport_Insert", Report(reporter));
            // The same user reporting again gets -2. That report is not counted, as the next
            // reporter's count of 2 shows.
            Assert.Equal(-2, again.Code());
            Assert.Equal(2, (int)Post("Shop/Set_ShopReviewReport_Insert", Report(NewTempUser()))["ReportCnt"]);

            // Only the writer may delete; the reporter gets -1.
            Assert.Equal(-1, Post("Shop/Set_ShopReview_Delete", "shop_idx", shop.shop, "u_idx", reporter, "review_idx", review).Code());
            Assert.Equal(1, Post("Shop/Set_ShopReview_Delete", "shop_idx", shop.shop, "u_idx", writer, "review_idx", review).Code());
            Assert.Equal(0, (int)Post("Shop/Get_ShopReview_List", "shop_idx", shop.shop)["tcnt"]);
        }
    }
}
