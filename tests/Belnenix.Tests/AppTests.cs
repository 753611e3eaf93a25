/*
 * Exercises the App actions for version lookup, temporary users and app id updates. The tests
 * check result codes and, for failures, the rows that the program writes to web_log.
 */
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class AppTests
    {
        [Fact]
        public void AppVersionCheck_returns_the_versions_of_that_os()
        {
            // A random os type that no other row has, so the Single check below passes only if the
            // action filters by os_type.
            string os = "T" + NewKey().Substring(0, 8);
            Insert("INSERT INTO app_version (os_type, app_version, force_update) VALUES (@p0, '2.1.0', 'Y')", os);

            var result = Post("App/Get_AppVersionCheck", "os_type", os);

            Assert.Equal(1, result.Code());
            Assert.Equal("2.1.0", (string)result["ResultData"][0]["app_version"]);
            Assert.Single(result["ResultData"]);
        }

        [Fact]
        public void AppVersionCheck_without_os_type_is_a_parameter_error_and_is_logged()
        {
            string marker = NewKey();

            // The action does not read marker; it only makes this request's logged form data
            // findable below.
            var result = Post("App/Get_AppVersionCheck", "os_type", "", "marker", marker);

            Assert.Equal(-11, result.Code());
            // The caller sees -11, while the log row stores -10 along with the message, so the two
            // codes are checked separately.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM web_log WHERE request_name = 'App/Get_AppVersionCheck' AND message = 'os_type error' AND result_code = -10 AND form_data LIKE @p0", "%" + marker + "%"));
        }

        [Fact]
        public void Tempuser_Insert_creates_a_user_without_phone_that_Get_Userinfo_returns()
        {
            var created = Post("App/Set_Userinfo_Tempuser_Insert", "device_id", "dev-1", "app_id", "app-1", "os_type", "A");
            int user = (int)created["ResultData"][0]["u_idx"];

            var info = Post("App/Get_Userinfo", "u_idx", user);

            Assert.Equal(1, created.Code());
            Assert.Equal(1, info.Code());
            Assert.Equal("dev-1", (string)info["ResultData"][0]["device_id"]);
            // A temporary user has no phone, so the field comes back as JSON null.
            Assert.Null((string)info["ResultData"][0]["phone"]);
        }

        [Fact]
        public void Tempuser_Insert_without_device_is_a_parameter_error()
        {
            Assert.Equal(-11, Post("App/Set_Userinfo_Tempuser_Insert", "app_id", "app", "os_type", "A").Code());
        }

        [Fact]
        public void Get_Userinfo_of_user_zero_is_a_parameter_error()
        {
            // Index 0 is treated as a missing parameter (-11) rather than an unknown user.
            Assert.Equal(-11, Post("App/Get_Userinfo", "u_idx", 0).Code());
        }

        [Fact]
        public void Appid_update_stores_the_app_id_and_fails_for_an_unknown_user()
        {
            int user = NewTempUser();

            Assert.Equal(1, Post("App/Set_Appid_update", "u_idx", user, "app_id", "new-app").Code());
            Assert.Equal("new-app", (string)Post("App/Get_Userinfo", "u_idx", user)["ResultData"][0]["app_id"]);
            string marker = NewKey();
            // Updating user int.MaxValue is expected to fail with -1. Using the marker as app_id
            // lets the log query find this exact request.
            Assert.Equal(-1, Post("App/Set_Appid_update", "u_idx", int.MaxValue, "app_id", marker).Code());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM web_log WHERE request_name = 'App/Set_Appid_update' AND result_code = -1 AND form_data LIKE @p0", "%" + marker + "%"));
        }
    }
}
