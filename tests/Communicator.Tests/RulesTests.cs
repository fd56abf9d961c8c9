/*
 * Checks rules of GlobalPhoneControl, GlobalProperty and helper classes on objects built here with
 * null dependencies, without the Session. xUnit makes a new instance for each test. Dispose then
 * removes the phone control's Messenger registrations and disposes the GlobalProperty. The tests
 * cover number cleaning and validation, header parsing, recurrence text, run-program filtering,
 * tag replacement, enum descriptions and function access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using ViewModel.Messenger;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;
using Xunit;

namespace Communicator.Tests
{
    /// <summary>
    /// Rules of the first commit that need no service.
    /// </summary>
    public class RulesTests : IDisposable
    {
        private readonly GlobalPhoneControl _phoneControl = new GlobalPhoneControl(null);
        private readonly GlobalProperty _globalProperty = new GlobalProperty(null, null, null);

        public void Dispose()
        {
            // Unregister with only the recipient removes every message type it registered for, so
            // messages sent later by other tests do not reach this instance.
            Messenger.Default.Unregister(_phoneControl);
            _globalProperty.Dispose();
        }

        [Fact]
        public void NumbersAreCleanedAndValidated()
        {
            // Spaces, brackets, hyphens and the non-breaking space are removed; dots and slashes
            // stay, and null comes back as null.
            Assert.Equal("123456", _phoneControl.TrimAndRemoveSpaces(" (12) 34-56\u00A0"));
            Assert.Equal("12.34/5", _phoneControl.TrimAndRemoveSpaces("12.34/5"));
            Assert.Null(_phoneControl.TrimAndRemoveSpaces(null));

            // Digits with +, * and # pass; a dot, whitespace only or null fail.
            Assert.True(_phoneControl.IsNumberValid("+45*12#"));
            Assert.False(_phoneControl.IsNumberValid("12.34"));
            Assert.False(_phoneControl.IsNumberValid(" "));
            Assert.False(_phoneControl.IsNumberValid(null));
        }

        [Fact]
        public void WebRequestHeadersSplitAtTheLastColon()
        {
            string nl = Environment.NewLine;
            // Lines are split on Environment.NewLine and each at its last colon. The first line
            // gives key Authorization:Basic with value abc. The repeated k keeps its last value,
            // 2. A line with no colon becomes a key with an empty value.
            var info = new WebRequestInfo("http://x", "Authorization:Basic:abc" + nl + "k:1" + nl + "k:2" + nl + "flag", "body", WebRequestMethodType.Post);

            Assert.Equal("abc", info.Header["Authorization:Basic"]);
            Assert.Equal("2", info.Header["k"]);
            Assert.Equal("", info.Header["flag"]);
            // Header text that is only whitespace gives no dictionary at all.
            Assert.Null(new WebRequestInfo("http://x", " \t", null, WebRequestMethodType.Get).Header);
        }

        [Fact]
        public void RecurrenceText()
        {
            var recurrence = new Recurrence
            {
                LocalStartTime = new TimeSpan(8, 0, 0),
                LocalEndTime = new TimeSpan(16, 30, 0),
                Monday = true,
                Friday = true,
                LocalActiveFromDate = new DateTime(2024, 2, 1),
                LocalActiveToDate = new DateTime(2024, 12, 31)
            };

            // Times appear as HH:mm, then the chosen weekdays, then the dates as day/month-year;
            // without an end date the to part is left out.
            Assert.Equal("08:00 : 16:30 every Monday, Friday - from 01/02-2024 to 31/12-2024", RecurrenceHelper.GetRecurrenceText(recurrence));
            recurrence.LocalActiveToDate = null;
            Assert.Equal("08:00 : 16:30 every Monday, Friday - from 01/02-2024", RecurrenceHelper.GetRecurrenceText(new Models.EmployeeStateSchedule { Recurrence = recurrence }));
            // Both a null schedule and one without a recurrence give the word Repeat.
            Assert.Equal("Repeat", RecurrenceHelper.GetRecurrenceText((Models.EmployeeStateSchedule)null));
            Assert.Equal("Repeat", RecurrenceHelper.GetRecurrenceText(new Models.EmployeeStateSchedule()));
        }

        [Fact]
        public void RunProgramsAreFilteredByLocationAndEmployee()
        {
            // One employee with ID 7 sits in the first location with desk phone 201 and phone 301,
            // whose mobile number is 20112233; the second location has no members.
            var dataContext = new DataContext(() => null);
            var phones = new[]
            {
                new PhoneItem(new PhoneDTO { Extension = "201" }),
                new PhoneItem(new PhoneDTO { Extension = "301", Mobile = "20112233", IsMobile = true })
            };
            var employee = new Employee { ID = 7 };
            var copenhagen = new CompanyLocationNode(dataContext, new LocationDTO { ID = 1, Name = "Copenhagen" }, null);
            copenhagen.AllMembers.Add(new EmployeeElement(employee, phones, new[] { "Copenhagen" }));
            var aarhus = new CompanyLocationNode(dataContext, new LocationDTO { ID = 2, Name = "Aarhus" }, null);
            var locations = new ThreadSafeList<CompanyLocationNode>();
            locations.Reset(new[] { copenhagen, aarhus });

            // Builds a run program from a name, a scope, location IDs and the employees it
            // targets.
            RunProgram Program(string name, ScopeType scope, int[] locationIDs, params Employee[] employees) =>
                new RunProgram(new RunProgramDTO { Name = name, ScopeType = scope, Locations = locationIDs.Select(id => new RunProgramLocationDTO { LocationID = id }).ToList() }, employees);
            var programs = new ThreadSafeList<RunProgram>();
            programs.Reset(new[]
            {
                Program("copenhagen", ScopeType.Location, new[] { 1 }),
                Program("aarhus", ScopeType.Location, new[] { 2 }),
                Program("me", ScopeType.Employee, new int[0], employee),
                Program("other", ScopeType.Employee, new int[0], new Employee { ID = 8 }),
                Program("company", ScopeType.Company, new int[0])
            });

            // Filters for the extension, the locations and employee ID 7, then joins the names
            // that pass, in order.
            string Names(string extension) => string.Join(",", RunProgramHelper.FilterRunPrograms(programs, extension, locations, 7).Select(p => p.DTO.Name));
            // Both the desk extension and the mobile number find the employee's location, so its
            // location program passes. 999 matches no phone, leaving the employee and company
            // programs. An empty extension lets none through.
            Assert.Equal("copenhagen,me,company", Names("201"));
            Assert.Equal("copenhagen,me,company", Names("20112233"));
            Assert.Equal("me,company", Names("999"));
            Assert.Equal("", Names(""));
        }

        [Fact]
        public void TagsAreReplaced()
        {
            // Set variables are looked up by tag name regardless of case, as ticket and TICKET
            // both give 42.
            _globalProperty.SetVariables = new Dictionary<string, string> { { "Ticket", "42" } };
            string text = "Call <%CallerName%> <% callernumber %> as <%OwnCallerId%> on <%Date%> <%Time%> #<% ticket %><%Unknown%>";

            // Tag names match regardless of case and of spaces inside the brackets. The date comes
            // out as dd-MM-yyyy and the time as HH:mm:ss, and the unknown tag is removed.
            Assert.Equal("Call Bob 201 as 301 on 31-01-2024 14:05:09 #42", _globalProperty.ReplaceTags(text, "201B305", "Bob", "301", new DateTime(2024, 1, 31, 14, 5, 9)));
            // Here only set variables are filled, and the unknown tag is dropped.
            Assert.Equal("a 42 b", _globalProperty.ReplaceTagsWithSetVariables("a <%TICKET%><%x%> b"));
            // ClearAllTags removes every tag, with or without spaces inside.
            Assert.Equal("ab", _globalProperty.ClearAllTags("a<%x%>b<% y %>"));
            _globalProperty.SetVariables = null;
            // With no set variables the text comes back unchanged, unknown tag included.
            Assert.Equal("a <%x%>", _globalProperty.ReplaceTagsWithSetVariables("a <%x%>"));
        }

        [Fact]
        public void TabDescriptions()
        {
            Assert.Equal("Busy light", _globalProperty.GetDescription(Tab.BusyLight));
            // A value of a type that is not an enum has no description.
            Assert.Null(_globalProperty.GetDescription(5));
            // Tab has 13 descriptions, with Advanced first; int has none.
            Assert.Equal(13, _globalProperty.GetAllDescriptions<Tab>().Count);
            Assert.Equal("Advanced", _globalProperty.GetAllDescriptions<Tab>().First());
            Assert.Empty(_globalProperty.GetAllDescriptions<int>());
            // The lookup is case sensitive: the lowercase text finds nothing and gives
            // Tab.Advanced, the value whose description is listed first.
            Assert.Equal(Tab.Watch, _globalProperty.GetFirstValueFromDescription<Tab>("Notification"));
            Assert.Equal(Tab.Advanced, _globalProperty.GetFirstValueFromDescription<Tab>("notification"));
        }

        [Fact]
        public void UserManagementGrantsTheGroupListViews()
        {
            // UserManagementView grants the three group list views but not Developer, and a
            // GlobalProperty without functions has none of them.
            _globalProperty.CurrentFunctions.Add(Functions.UserManagementView);

            Assert.True(_globalProperty.HaveAccess(Functions.EmployeeGroupsListView));
            Assert.True(_globalProperty.HaveAccess(Functions.QueueGroupsListView));
            Assert.True(_globalProperty.HaveAccess(Functions.MyGroupsListView));
            Assert.False(_globalProperty.HaveAccess(Functions.Developer));
            Assert.False(new GlobalProperty(null, null, null).HaveAccess(Functions.EmployeeGroupsListView));
        }
    }
}
