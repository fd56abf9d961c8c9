/*
 * Checks contact search driven through GlobalProperty.SearchTxt and its search flags, with results
 * read from GlobalProperty.Elements and SearchCount. The context picks up the text after a delay.
 * Search therefore waits until search mode is on and the context holds the lowercased text. Each
 * test starts from Fresh, which also clears the text and the flags.
 */
using System.Linq;
using Models;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Searching the contact tree through GlobalProperty's search text and flags.
    /// </summary>
    public class SearchTests
    {
        public SearchTests()
        {
            Fresh();
        }

        /// <summary>
        /// Elements are groups or contacts; anything else makes the cast throw.
        /// </summary>
        private static string[] Names(System.Collections.Generic.IEnumerable<object> items) =>
            items.Select(i => (i as IGroupNode)?.Name ?? ((IContactNode)i).Name).ToArray();

        private static void Search(string text)
        {
            GlobalProperty.SearchTxt = text;
            // The context keeps the text lowercased, so AN is awaited as an.
            Assert.True(WaitUntil(() => GlobalProperty.Mode == CommunicatorMode.Search && Context.DataContext.SearchText == text.ToLower()));
        }

        [Fact]
        public void ASearchShowsTheGroupsWithMatches()
        {
            Search("AN");

            var groups = GlobalProperty.Elements.ToList();
            // Only groups with matches are listed, and SearchCount counts the matched contacts, 2
            // here.
            Assert.Equal(new[] { "Copenhagen" }, Names(groups));
            Assert.Equal(new[] { "Reception", "Bob Berg" }, Names(groups[0].Members));
            Assert.Equal(2, GlobalProperty.SearchCount);

            // Limiting the search to names leaves one match.
            GlobalProperty.SearchOnName = true;
            Assert.True(WaitUntil(() => Context.DataContext.SearchOnName));
            Assert.Equal(new[] { "Reception" }, Names(GlobalProperty.Elements.Single().Members));
            Assert.Equal(1, GlobalProperty.SearchCount);

            // Read right after the change, without waiting.
            GlobalProperty.SearchTxt = "a";
            Assert.Equal(new[] { "Reception" }, Names(GlobalProperty.Elements.Single().Members));
        }

        [Fact]
        public void NumbersAreSearchedAndPhonebooksLeftOut()
        {
            GlobalProperty.SearchOnNumber = true;
            // With the number flag set, a partial number finds the contact that has it.
            Search("2044");
            Assert.Equal(new[] { "Bob Berg" }, Names(GlobalProperty.Elements.Single().Members));

            Search("taxi");
            // A text with no shown result leaves the list empty and the count at 0.
            Assert.Empty(GlobalProperty.Elements);
            Assert.Equal(0, GlobalProperty.SearchCount);
        }

        [Fact]
        public void AnEmptyTextReturnsToTheTree()
        {
            GlobalProperty.SearchOnEmail = true;
            Search("nordlys");

            // An empty text returns to Normal mode and clears the search flags, restoring the full
            // tree in its normal group order.
            GlobalProperty.SearchTxt = "";
            Assert.True(WaitUntil(() => GlobalProperty.Mode == CommunicatorMode.Normal && !GlobalProperty.SearchOnEmail));

            Assert.Equal(new[] { "Copenhagen", "Aarhus", "Suppliers", "Queues" }, Names(GlobalProperty.Elements));
            Assert.Equal(new[] { "Reception", "Bob Berg" }, Names(GlobalProperty.Elements.First().Members));
        }
    }
}
