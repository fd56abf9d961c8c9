using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models;
using Models.Enums;
using Models.Tree.Contacts;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// The rules of the communicator handler's calls to the data service.
    /// </summary>
    public class DataServiceTests
    {
        /// <summary>
        /// Range boundary in UTC for the state history queries. The counts below depend on which
        /// seed entries fall inside each one-day window from here.
        /// </summary>
        private static readonly DateTime December1 = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);

        public DataServiceTests()
        {
            Fresh();
        }

        private static ViewModels.ICommunicatorHandler Handler => Context.CommunicatorHandler;

        [Fact]
        public async Task CallHistoryIsPagedNewestFirst()
        {
            // Records five incoming calls on extension 201, oldest 1001 and newest 1005.
            foreach (string number in new[] { "1001", "1002", "1003", "1004", "1005" })
            {
                await Handler.SetCallerHistory(number, new TalkItem { Number = "201", OtherName = "Caller " + number }, SpeakingEnum.Incoming);
            }

            // The arguments after the extension are count, then skip. Newest first the list is
            // 1005, 1004, 1003, 1002, 1001, so skipping 2 and taking 2 gives 1003, 1002.
            Assert.Equal(new[] { "1003", "1002" }, Handler.GetCallHistory("201", 2, 2).Select(c => c.Number));
            Assert.Equal(new[] { "1003", "1002" }, Handler.GetLocalCallHistory("201", 2, 2).Select(c => c.Number));
            // One entry with skip 0 is the newest, 1005. Its Name comes from the TalkItem's
            // OtherName, and its call type is kept.
            Assert.Equal(("Caller 1005", SpeakingEnum.Incoming), Handler.GetCallHistory("201", 1, 0).Select(c => (c.Name, c.CallType)).Single());
            Assert.Empty(Handler.GetCallHistory("202", 10, 0));
        }

        [Fact]
        public void StateHistoryIsLimitedToTheRange()
        {
            // Without a range, all 3 seed entries of employee 1 are returned. The first day holds
            // 2 of them, plus 1 of employee 2, and the next day holds 1.
            Assert.Equal(3, Handler.GetStateHistory(1).Count);
            Assert.Equal(2, Handler.GetStateHistory(1, December1, December1.AddDays(1)).Count);
            Assert.Equal(3, Handler.GetStateHistory(new List<int> { 1, 2 }, December1, December1.AddDays(1)).Count);
            Assert.Single(Handler.GetStateHistory(new List<int> { 1, 2 }, December1.AddDays(1), December1.AddDays(2)));

            Assert.True(Handler.SetEmployeeState(1, 2));
            // State 99 is refused, so it adds no entry; the last entry stays the one for state 2.
            Assert.False(Handler.SetEmployeeState(1, 99));
            var now = Handler.GetStateHistory(1).Last();
            Assert.Equal(2, now.StateID);
            // The newest entry is still open, with no end, and starts at the time of the call.
            Assert.Null(now.To);
            Assert.True(DateTime.UtcNow - now.From < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task ARemovedTemplateIsGoneAfterTheNextLoad()
        {
            var template = Context.DataContext.StateTemplates.First(t => t.Name == "Lunch");

            // The removal is checked only after the templates are loaded again.
            Handler.RemoveDTO(template.DTO);
            await Handler.GetStateTemplates();

            Assert.DoesNotContain(Context.DataContext.StateTemplates, t => t.Name == "Lunch");
            // Meeting is still there, so only the removed template is gone.
            Assert.Contains(Context.DataContext.StateTemplates, t => t.Name == "Meeting");
        }

        [Fact]
        public void ACreatedContactGroupIsInTheTree()
        {
            var group = Handler.CreateContactGroup("Partners", "partners", false);
            var contact = Handler.CreateContactElement(group, "Nina Nielsen");
            // A number given with IsMobile set is read back as the phone's Mobile.
            Handler.CreatePhoneItem(contact, new ContactDetails { Name = "Mobile", Number = "40404040", IsMobile = true });

            Handler.RefreshCustomContacts();

            var groups = Context.DataContext.Groups.OfType<ContactGroupNode>().ToList();
            var partners = groups.Single(g => g.DTO.GroupKey == "partners");
            var nina = Assert.IsType<ContactElement>(Assert.Single(partners.Members));
            Assert.Equal("40404040", nina.Phones.Single().Mobile);
            // The seed group with key bobs is not among the groups after the refresh.
            Assert.DoesNotContain(groups, g => g.DTO.GroupKey == "bobs");

            Handler.RemoveCustomContact(nina);
            // partners is the same node object read before, so the removal empties its Members in
            // place.
            Assert.Empty(partners.Members);
        }
    }
}
