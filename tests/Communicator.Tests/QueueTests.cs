/*
 * Checks queue membership changes made through GlobalPhoneControl and AddToQueueViewModel. Results
 * are read from the PBX's queue lists, whose order shows positions. Every test starts from Fresh,
 * so Sales begins as 202 then 20112233, and Support as 203. Dialog commands are run by Run, which
 * waits until the command can run again and can answer each question dialog with No through the
 * default Messenger. The Session recorder still sees every dialog, so LastDialog reports its
 * header and text.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Models;
using ViewModel.Messenger;
using ViewModels;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Queue members through the phone control and the add-to-queue dialog.
    /// </summary>
    public class QueueTests
    {
        public QueueTests()
        {
            Fresh();
        }

        /// <summary>
        /// Single throws unless exactly one queue in the loaded tree has the name.
        /// </summary>
        private static QueueElement Queue(string name) => Context.DataContext.QueueElements.Single(q => q.Name == name);

        /// <summary>
        /// Member names in the PBX's own order, so comparisons check positions as well as
        /// membership.
        /// </summary>
        private static string[] Members(string queue) => Pbx.Queues[queue].Select(m => m.Name).ToArray();

        /// <summary>
        /// Runs the command as a button would; answerNo answers every question with No.
        /// </summary>
        private static void Run(RelayCommand command, bool answerNo = false)
        {
            // A private token, so Unregister removes only this handler and leaves the Session's
            // dialog recorder in place.
            var receiver = new object();
            // The Messenger hands the message to handlers as it is sent, so Cancel is set before
            // the code that raised the dialog reads it.
            if (answerNo) Messenger.Default.Register<ShowDialogMessage>(receiver, m => m.Cancel = true);
            try
            {
                command.Execute(null);
                // The command's work ends later than Execute returns; CanExecute turning true
                // again within ten seconds is taken as its end.
                Assert.True(WaitUntil(() => command.CanExecute(null)));
            }
            finally
            {
                // Done in finally so a failed assertion cannot leave later tests answering No.
                Messenger.Default.Unregister<ShowDialogMessage>(receiver);
            }
        }

        [Fact]
        public void MembersAreAddedWithPriorityOrPositionAndRemoved()
        {
            // Priority 7 is stored on the PBX member.
            Assert.True(PhoneControl.AddMemberToQueue("Support", "201", 7));
            Assert.Equal(7, Pbx.Queues["Support"].Single(m => m.Name == "201").Priority);
            // Position 1 is the first place, so Sales 202, 20112233 becomes 203, 202, 20112233. A
            // position past the end and a negative priority both throw.
            Assert.True(PhoneControl.AddMemberToLinearQueue("Sales", "203", 1));
            Assert.Equal(new[] { "203", "202", "20112233" }, Members("Sales"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PhoneControl.AddMemberToLinearQueue("Sales", "204", 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => PhoneControl.AddMemberToQueue("Sales", "204", -1));

            var agent = Queue("Sales").QueueAgentsGroup.AllMembers.Cast<QueueAgent>().Single(a => a.Name == "202");
            // The second removal of the same agent returns false.
            Assert.True(PhoneControl.RemoveMemberFromQueue(agent));
            Assert.False(PhoneControl.RemoveMemberFromQueue(agent));
            Assert.Equal(new[] { "203", "20112233" }, Members("Sales"));
        }

        [Fact]
        public void AReloadShowsTheQueuesAndRegistrationsOfThePbx()
        {
            Assert.True(PhoneControl.AddMemberToQueue("Support", "201", 7));
            // Changed on the PBX side only; these show in the tree after LoadContext runs again
            // with true. Select waits until the phone detection after the load has finished.
            Pbx.SetRegistered("213", true);
            Select(GlobalProperty, () => Context.LoadContext(GlobalProperty.DataContext.Companies.First(), true), true, true);

            Assert.True(Phone("213").IsRegistered);
            var agent = Queue("Support").QueueAgentsGroup.AllMembers.Cast<QueueAgent>().Single(a => a.Name == "201");
            Assert.True(PhoneControl.RemoveMemberFromQueue(agent));
            Assert.Equal(new[] { "203" }, Members("Support"));
        }

        [Fact]
        public void TheContactSearchLeavesAQueueAllItsAgents()
        {
            GlobalProperty.SearchTxt = "an";
            Assert.True(WaitUntil(() => Context.DataContext.SearchText == "an"));
            // The search text filters the tree, yet the dialog still reports 3 for Sales, the same
            // value it reports without a search in the overwrite test below.
            Assert.Equal(3, new AddToQueueViewModel(Queue("Sales")).MaxQueueMembers);
        }

        [Fact]
        public void ANumberIsCheckedBeforeItIsAdded()
        {
            bool closed = false;
            var dialog = new AddToQueueViewModel(Queue("Support")) { CloseAddToQueueAction = () => closed = true };

            // An empty extension and another user's number are both refused with a message, and
            // the dialog stays open.
            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal("Exclamation: You have to enter a number", LastDialog());
            dialog.Extension = "202";
            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal("Exclamation: You can only add your own number", LastDialog());
            Assert.False(closed);

            // The user's own phone 301 joins Support as 20112233, and the close action runs.
            dialog.Extension = "301";
            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal(new[] { "203", "20112233" }, Members("Support"));
            Assert.True(closed);

            // With the function to add any number, a number containing letters is refused instead.
            GlobalProperty.CurrentFunctions.Add(Functions.AddAnyNumberToQueue);
            dialog.Extension = "12ab";
            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal("Exclamation: Not a valid numnber", LastDialog());
        }

        [Fact]
        public void AMemberIsOverwrittenOnlyWhenTheUserAgrees()
        {
            var dialog = new AddToQueueViewModel(Queue("Sales")) { Extension = "301" };
            Assert.Equal(3, dialog.MaxQueueMembers);

            // 301 is already in Sales as 20112233; answering No leaves the list unchanged.
            Run(dialog.AddNumberQueueOkCommand, answerNo: true);
            Assert.Equal("Warning: The number is already a member of the selected queue. Do you want to overwrite the member?", LastDialog());
            Assert.Equal(new[] { "202", "20112233" }, Members("Sales"));

            // With UsePosition set, accepting the overwrite moves the member to the front.
            dialog.UsePosition = true;
            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal(new[] { "20112233", "202" }, Members("Sales"));

            Fresh();
            // A Position alone, without UsePosition, leaves the order as it was.
            Run(new AddToQueueViewModel(Queue("Sales")) { Extension = "301", Position = 1 }.AddNumberQueueOkCommand);
            Assert.Equal(new[] { "202", "20112233" }, Members("Sales"));
        }

        [Fact]
        public void AQueueAsMemberNeedsConfirmation()
        {
            GlobalProperty.CurrentFunctions.Add(Functions.AddAnyNumberToQueue);
            var dialog = new AddToQueueViewModel(Queue("Support")) { Extension = "700" };

            // Extension 700 is a queue; answering No adds nothing, and answering Yes appends it.
            Run(dialog.AddNumberQueueOkCommand, answerNo: true);
            Assert.StartsWith("Warning: 700 is a queue.", LastDialog());
            Assert.Equal(new[] { "203" }, Members("Support"));

            Run(dialog.AddNumberQueueOkCommand);
            Assert.Equal(new[] { "203", "700" }, Members("Support"));
        }

        [Fact]
        public void APhoneIsAddedToTheQueueChosen()
        {
            var dialog = new AddToQueueViewModel(Phone("301"));
            // The phone dialog offers every queue, in the order shown.
            Assert.Equal(new[] { "700", "Sales", "Support" }, dialog.AllQueues.Select(q => q.Name));

            // With no queue chosen yet, a message appears and nothing is added.
            Run(dialog.AddToQueueOkCommand);
            Assert.Equal("Exclamation: Select a queue", LastDialog());

            dialog.QueueElement = Queue("Support");
            dialog.AddToQueuePriority = 3;
            Run(dialog.AddToQueueOkCommand);
            // 20112233 is the number phone 301 is added as, here to Support with priority 3.
            Assert.Equal(3, Pbx.Queues["Support"].Single(m => m.Name == "20112233").Priority);
            dialog.QueueElement = Queue("Sales");
            Run(dialog.AddToQueueOkCommand, answerNo: true);
            Assert.Equal("Warning: The number is already a member of the selected queue. Do you want to overwrite the member?", LastDialog());
            Assert.Equal(new[] { "202", "20112233" }, Members("Sales"));

            // Position 2 on the dialog for phone 202: No keeps Sales as it is, and Yes moves 202
            // to second place behind 20112233.
            var bob = new AddToQueueViewModel(Phone("202")) { QueueElement = Queue("Sales"), Position = 2 };
            Run(bob.AddToQueueOkCommand, answerNo: true);
            Assert.Equal(new[] { "202", "20112233" }, Members("Sales"));
            Run(bob.AddToQueueOkCommand);
            Assert.Equal(new[] { "20112233", "202" }, Members("Sales"));
        }
    }
}
