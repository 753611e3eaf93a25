/*
 * Runs the user account endpoints end to end through Post calls and direct SQL via Scalar. It
 * covers joining, login, phone change, code blocking, daily send limits, hold and rejoin, leave,
 * temporary users and password reset by mail. The helpers form a chain: Send requests a code and
 * reads the digits from the newest sms_queue row, Confirmed submits those digits to
 * Set_Auth_CheckProcess, and Join and Login build on Confirmed. Tests take their phones from
 * NewPhone and assert on Code() and selected reply fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class UserTests
    {
        /// <summary>Asks for a number and reads it from the SMS queue, as the carrier's agent would.</summary>
        static (int idx, string num) Send(string action, string phone, int user = 0)
        {
            // A user value of 0 is the default when a flow names no account; only the leave flow
            // passes a real u_idx.
            var result = Post("User/" + action, "auth_phone", phone, "u_idx", user);
            Assert.Equal(1, result.Code());
            // Ordering by sms_idx descending picks the newest message for the phone, so a later
            // send in the same test reads its own code rather than an earlier one.
            string message = (string)Scalar("SELECT message FROM sms_queue WHERE phone = @p0 ORDER BY sms_idx DESC LIMIT 1", phone);
            // The code is the six digits inside square brackets; for example, a message containing
            // "[123456]" yields "123456".
            return ((int)result["auth_idx"], Regex.Match(message, @"\[(\d{6})\]").Groups[1].Value);
        }

        static (int idx, string num) Confirmed(string action, int type, string phone, int user = 0)
        {
            var auth = Send(action, phone, user);
            // The auth_type must match the flow that sent the code: callers here pair join with 1,
            // login with 2, leave with 3, rejoin with 4 and password with 5.
            Assert.Equal(1, Post("User/Set_Auth_CheckProcess", "auth_idx", auth.idx, "auth_type", type, "auth_phone", phone, "auth_num", auth.num).Code());
            return auth;
        }

        /// <summary>
        /// Post takes alternating name and value items, so this array is built in pairs; pwd and
        /// pwd2 are separate so a test can make them differ.
        /// </summary>
        static object[] Details(string phone, string pwd, string pwd2, (int idx, string num) auth) => new object[] {
            "phone", phone, "pwd", pwd, "pwd2", pwd2, "birth_year", "1990", "birth_month", "01", "birth_day", "02", "sex", "M", "addr", "Seoul",
            "device_id", "dev", "app_id", "app", "os_type", "A", "auth_idx", auth.idx, "auth_num", auth.num };

        /// <summary>
        /// Later Login calls rely on the default password "secret".
        /// </summary>
        static int Join(string phone, string pwd = "secret")
        {
            var result = Post("User/Set_Userinfo_Insert", Details(phone, pwd, pwd, Confirmed("send_sms_for_join", 1, phone)));
            Assert.Equal(1, result.Code());
            return (int)result["u_idx"];
        }

        static int Login(string phone, string pwd, string new_phone = "")
        {
            // Each login confirms a fresh code first, and device_id "dev2" differs from the join's
            // "dev" so a test can see the device being updated.
            var auth = Confirmed("send_sms_for_login", 2, phone);
            return Post("User/Set_Userinfo_Login", "phone", phone, "pwd", pwd, "new_phone", new_phone, "device_id", "dev2", "app_id", "app2", "os_type", "I",
                "auth_idx", auth.idx, "auth_num", auth.num).Code();
        }

        [Fact]
        public void Join_and_login_with_a_confirmed_number()
        {
            string phone = NewPhone(), newPhone = NewPhone(), taken = NewPhone();
            int user = Join(phone);
            Join(taken);

            // The test expects -4 when new_phone already belongs to another joined account, and 1
            // when new_phone is unused; the stored phone then becomes the new phone.
            Assert.Equal(-4, Login(phone, "secret", taken));
            Assert.Equal(1, Login(phone, "secret", newPhone));
            var info = Post("User/Get_Userinfo", "u_idx", user);
            Assert.Equal(newPhone, (string)info["ResultData"][0]["phone"]);
            Assert.Equal("dev2", (string)info["ResultData"][0]["device_id"]);
        }

        [Fact]
        public void Login_with_a_wrong_password_fails()
        {
            string phone = NewPhone();
            Join(phone);

            Assert.Equal(-2, Login(phone, "wrong"));
        }

        [Fact]
        public void A_wrong_number_is_counted_and_the_fifth_blocks_the_phone()
        {
            string phone = NewPhone();
            var auth = Send("send_sms_for_login", phone);
            object[] Check(string num) => new object[] { "auth_idx", auth.idx, "auth_type", 2, "auth_phone", phone, "auth_num", num };

            var first = Post("User/Set_Auth_CheckProcess", Check("x"));
            // These are wrong attempts two to four, so the next post is the fifth wrong attempt.
            for (int i = 0; i < 3; i++) Post("User/Set_Auth_CheckProcess", Check("x"));
            var fifth = Post("User/Set_Auth_CheckProcess", Check("x"));

            Assert.Equal(-3, first.Code());
            Assert.Equal(1, (int)first["auth_count"]);
            Assert.Equal(-2, fifth.Code());
            Assert.True(DateTime.Parse((string)fifth["block_endDate"]) > DateTime.Now);
            // While the block lasts, even the correct code is rejected with -2, and new sends are
            // refused with -30000.
            Assert.Equal(-2, Post("User/Set_Auth_CheckProcess", Check(auth.num)).Code());
            Assert.Equal(-30000, Post("User/send_sms_for_login", "auth_phone", phone).Code());
        }

        [Fact]
        public void The_sixth_send_of_a_day_fails_until_tomorrow()
        {
            string phone = NewPhone();
            // Each Send asserts code 1, so all five sends in the loop must succeed.
            for (int i = 0; i < 5; i++) Send("send_sms_for_login", phone);

            var sixth = Post("User/send_sms_for_login", "auth_phone", phone);

            Assert.Equal(-30000, sixth.Code());
            Assert.Equal(5, (int)sixth["auth_count"]);
            // The block is expected to end at local midnight after today, with auth_count
            // reporting the five sends.
            Assert.Equal(DateTime.Today.AddDays(1), DateTime.Parse((string)sixth["block_endDate"]));
        }

        [Fact]
        public void An_unconfirmed_number_does_not_join()
        {
            string phone = NewPhone();
            var auth = Send("send_sms_for_join", phone);

            // The code was sent but never checked, and this is expected to fail with -40030.
            Assert.Equal(-40030, Post("User/Set_Userinfo_Insert", Details(phone, "a", "a", auth)).Code());
        }

        [Fact]
        public void Different_passwords_do_not_join()
        {
            string phone = NewPhone();
            var auth = Confirmed("send_sms_for_join", 1, phone);

            // The code is confirmed, so only the pwd and pwd2 mismatch ("a" against "b") makes
            // this fail with -40020.
            Assert.Equal(-40020, Post("User/Set_Userinfo_Insert", Details(phone, "a", "b", auth)).Code());
        }

        [Fact]
        public void A_joined_phone_cannot_join_again()
        {
            string phone = NewPhone();
            var auth = Confirmed("send_sms_for_join", 1, phone);
            Assert.Equal(1, Post("User/Set_Userinfo_Insert", Details(phone, "a", "a", auth)).Code());

            var joined = Post("User/send_sms_for_join", "auth_phone", phone);
            Assert.Equal(-30002, joined.Code());
            // The property names are compared as a sequence, so the reply for an already joined
            // phone must contain exactly the u_status field.
            Assert.Equal(new[] { "u_status" }, ((JObject)joined["ResultData"][0]).Properties().Select(p => p.Name));
            // Reusing the join code after a successful join is expected to return -1.
            Assert.Equal(-1, Post("User/Set_Userinfo_Insert", Details(phone, "a", "a", auth)).Code());
        }

        [Fact]
        public void A_held_account_joins_again_through_rejoin()
        {
            string phone = NewPhone();
            int user = Join(phone);
            var hold = Confirmed("send_sms_for_leave", 3, phone, user);
            // Hold needs a leave code tied to the user; afterwards login returns -1 and a join
            // send returns -30003.
            Assert.Equal(1, Post("User/Set_Userinfo_Hold", "auth_idx", hold.idx, "auth_num", hold.num, "phone", phone).Code());
            Assert.Equal(-1, Login(phone, "secret"));

            Assert.Equal(-30003, Post("User/send_sms_for_join", "auth_phone", phone).Code());
            var rejoin = Post("User/Set_Userinfo_Insert", Details(phone, "again", "again", Confirmed("send_sms_for_rejoin", 4, phone)));

            Assert.Equal(1, rejoin.Code());
            // Rejoin returns the held account's original u_idx, and the new password works.
            Assert.Equal(user, (int)rejoin["u_idx"]);
            Assert.Equal(1, Login(phone, "again"));
        }

        [Fact]
        public void Leave_sends_only_to_the_users_own_phone_with_normal_status()
        {
            string phone = NewPhone();
            int user = Join(phone);

            // The test expects -30001 for a phone that isn't the user's and -40000 for an unknown
            // user, using int.MaxValue as that user.
            Assert.Equal(-30001, Post("User/send_sms_for_leave", "u_idx", user, "auth_phone", NewPhone()).Code());
            Assert.Equal(-40000, Post("User/send_sms_for_leave", "u_idx", int.MaxValue, "auth_phone", phone).Code());
            Send("send_sms_for_leave", phone, user);
            // The status is forced through SQL, and Scalar's return is ignored; a leave send for a
            // user with status -5 is then expected to return -40005.
            Scalar("UPDATE user_info SET u_status = -5 WHERE u_idx = @p0", user);
            Assert.Equal(-40005, Post("User/send_sms_for_leave", "u_idx", user, "auth_phone", phone).Code());
        }

        [Fact]
        public void Rejoin_and_password_numbers_need_an_account()
        {
            string phone = NewPhone();

            // A phone that never joined gets -40010 from both senders.
            Assert.Equal(-40010, Post("User/send_sms_for_rejoin", "auth_phone", phone).Code());
            Assert.Equal(-40010, Post("User/send_sms_for_password", "auth_phone", phone).Code());
        }

        [Fact]
        public void A_temporary_user_joins_with_a_phone()
        {
            int user = NewTempUser();
            string phone = NewPhone();
            var auth = Confirmed("send_sms_for_join", 1, phone);

            // Concat appends the temporary u_idx pair after the Details pairs.
            var result = Post("User/Set_Userinfo_Tempuser_Join", Details(phone, "pw", "pw", auth).Concat(new object[] { "u_idx", user }).ToArray());

            Assert.Equal(1, result.Code());
            Assert.Equal(phone, (string)Post("App/Get_Userinfo", "u_idx", user)["ResultData"][0]["phone"]);
            Assert.Equal(1, Login(phone, "pw"));
        }

        [Fact]
        public void A_temporary_user_signs_in_to_an_existing_account()
        {
            string phone = NewPhone();
            int account = Join(phone);
            int temp = NewTempUser();
            var auth = Confirmed("send_sms_for_login", 2, phone);

            var result = Post("User/Set_Userinfo_Tempuser_Transfer", "u_idx", temp, "phone", phone, "pwd", "secret", "device_id", "temp-dev", "app_id", "temp-app", "os_type", "A",
                "auth_idx", auth.idx, "auth_num", auth.num);

            Assert.Equal(1, result.Code());
            // The reply carries the existing account's u_idx, not the temporary one, and the
            // account's device_id takes the temp device.
            Assert.Equal(account, (int)result["u_idx"]);
            Assert.Equal("temp-dev", (string)Post("User/Get_Userinfo", "u_idx", account)["ResultData"][0]["device_id"]);
        }

        [Fact]
        public void A_new_password_is_mailed_and_signs_in()
        {
            string phone = NewPhone(), mail = NewKey() + "@example.com";
            Join(phone);
            var auth = Confirmed("send_sms_for_password", 5, phone);

            // The invalid mail returns -24, and the same code is reused on the next call, so this
            // failure must not consume it.
            Assert.Equal(-24, Post("User/Set_Userinfo_TempPassword_update", "auth_idx", auth.idx, "auth_num", auth.num, "auth_phone", phone, "userMail", "no address").Code());
            var result = Post("User/Set_Userinfo_TempPassword_update", "auth_idx", auth.idx, "auth_num", auth.num, "auth_phone", phone, "userMail", mail);

            Assert.Equal(1, result.Code());
            // Single throws unless exactly one file in the maildir's new folder mentions the
            // address.
            string message = Directory.GetFiles(Path.Combine(MailDir, "new")).Select(File.ReadAllText).Single(m => m.Contains(mail));
            // The body starts after the first blank line, and the test assumes LF line endings and
            // base64 encoding; line breaks are removed before decoding it as UTF-8.
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(message.IndexOf("\n\n") + 2).Replace("\n", "")));
            string password = Regex.Match(body, @"\[(\w+)\]").Groups[1].Value;
            Assert.Equal(1, Login(phone, password));
            // After the reset, the old password "secret" fails with -2.
            Assert.Equal(-2, Login(phone, "secret"));
        }
    }
}
