/*
 * Checks the board search actions: matching by title or text, leaving out other board types,
 * ordering, and paging ten rows at a time with a page count.
 */
using System.Linq;
using Xunit;
using static Belnenix.Tests.Api;

namespace Belnenix.Tests
{
    public class BoardTests
    {
        [Fact]
        public void NoticeList_finds_notices_by_title_or_text_newest_first_and_leaves_other_boards_out()
        {
            // A fresh key makes the search match only the rows inserted here.
            string word = NewKey();
            int older = Insert("INSERT INTO board (board_type, title, contents) VALUES (2, @p0, 'text')", "notice " + word);
            int newer = Insert("INSERT INTO board (board_type, title, contents) VALUES (2, 'title', @p0)", "body " + word);
            // Same word but board_type 1, which the notice list must leave out.
            Insert("INSERT INTO board (board_type, title, contents) VALUES (1, @p0, 'text')", "other " + word);

            var result = Post("Board/NoticeList", "searchText", word);

            Assert.Equal(1, result.Code());
            // newer was inserted second, so it has the larger id and must come first.
            Assert.Equal(new[] { newer, older }, result["ResultData"].Select(r => (int)r["board_idx"]));
            Assert.Equal(1, (int)result["totalpage"]);
        }

        [Fact]
        public void FAQList_finds_entries_and_pages_by_ten()
        {
            string word = NewKey();
            // Eleven matches fill one page of ten and spill one row onto a second page, giving
            // totalpage 2.
            for (int i = 0; i < 11; i++)
                Insert("INSERT INTO faq (faq_category, question, answer) VALUES ('1', @p0, 'answer')", "question " + word);

            // Without a page field, the first page is returned.
            var first = Post("Board/FAQList", "searchText", word);
            var second = Post("Board/FAQList", "searchText", word, "page", 2);

            Assert.Equal(1, first.Code());
            Assert.Equal(10, first["ResultData"].Count());
            Assert.Equal(2, (int)first["totalpage"]);
            Assert.Single(second["ResultData"]);
        }
    }
}
