using System;
using System.IO;
using System.Linq;
using Helpers;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Answering through the desk phone, and the phone states set at the PBX.
    /// </summary>
    public class AnswerAndStateTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test method, so Fresh() runs once before each
        /// test.
        /// </summary>
        public AnswerAndStateTests()
        {
            Fresh();
        }

        /// <summary>
        /// Returns only the log text written while the action runs. It takes the log's length
        /// first, runs the action, then cuts the file at that offset. If no log file exists yet,
        /// the offset is 0 and the whole file is returned.
        /// </summary>
        private static string NewLogLines(Action action)
        {
            string log = Path.Combine(Logger.LogPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            // Assertions inside the action run here, before the log is read, so a failing
            // assertion throws without returning any log text.
            action();
            return File.ReadAllText(log).Substring((int)before);
        }

        [Fact]
        public void ARingingCallIsAnsweredOnTheDeskPhone()
        {
            // Gives extension 201 a ringing call from an outside number; otherwise AnswerCall has
            // nothing to answer.
            Pbx.RingExtension("201", "33445566");

            // The assertion sits inside the lambda so the log lines of this one answer are
            // captured.
            string log = NewLogLines(() => Assert.True(PhoneControl.AnswerCall()));

            // Single() proves that exactly one HTTP request reached the Snom phone on 201.
            Assert.Equal("/command.htm?key=OFFHOOK", DeskPhoneRequests("201").Single());
            Assert.Contains("AnswerCall started;", log);
            Assert.Contains("ringingCalls=1;", log);
            Assert.Contains("Snom answer command=OFFHOOK", log);
            Assert.Contains("AnswerCall finished; commandSucceeded=True", log);

            // With the Headset setting on, the Snom answer key is HEADSET instead of OFFHOOK; no
            // new ring is made before this answer.
            Context.CurrentSettings.EmployeeSetting.Headset = true;
            Assert.True(PhoneControl.AnswerCall());
            Assert.Equal("/command.htm?key=HEADSET", DeskPhoneRequests("201").Last());

            // Extension 211 takes Yealink's /servlet path. Answering sends OK, and rejecting
            // through the command center, given the extension's IP from the PBX state, sends
            // CANCEL.
            UsePhone("211");
            Pbx.RingExtension("211", "33445566");
            Assert.True(PhoneControl.AnswerCall());
            Assert.Equal("/servlet?key=OK", DeskPhoneRequests("211").Single());
            Assert.True(GlobalProperty.CommandCenter.RejectCall(Pbx.Extensions["211"].IP));
            Assert.Equal("/servlet?key=CANCEL", DeskPhoneRequests("211").Last());
        }

        [Fact]
        public void AnAnswerThatCannotBeMadeLogsWhy()
        {
            // Nothing has rung since Fresh(), so the failure is logged as no ringing call.
            Assert.Contains("No ringing call on extension 201", NewLogLines(() => Assert.False(PhoneControl.AnswerCall())));

            UsePhone("301");
            Pbx.RingExtension("301", "33445566");
            // Extension 301 has no command center, so the answer fails at the controller step even
            // though it rings.
            Assert.Contains("No controller for phone model", NewLogLines(() => Assert.False(PhoneControl.AnswerCall())));

            UsePhone("201");
            Pbx.RingExtension("201", "33445566");
            // With LockIP on, the address lookup for 201 fails, and the log names that stage.
            Context.CurrentSettings.CurrentCompany.LockIP = true;
            string log = NewLogLines(() => Assert.False(PhoneControl.AnswerCall()));
            Assert.Contains("No address for extension 201", log);
            Assert.Contains("stage=address lookup", log);
            // The failure comes before any command, so the desk phone receives no request.
            Assert.Empty(DeskPhoneRequests("201"));
        }

        [Fact]
        public void DndAndPauseComeBackFromThePbx()
        {
            Assert.True(PhoneControl.SetDndOnDefaultExtension(true));
            Assert.True(Phone("201").Dnd);
            Assert.True(PhoneControl.SetDnd(false, Phone("201")));
            Assert.False(Phone("201").Dnd);
            // With a null phone there is nothing to set, and the call returns false.
            Assert.False(PhoneControl.SetDnd(true, null));

            Assert.True(PhoneControl.SetPauseOnDefaultExtension(true));
            Assert.True(Phone("201").Pause);
            // Turning pause on while it is already on returns false.
            Assert.False(PhoneControl.SetPauseOnDefaultExtension(true));
            Assert.True(PhoneControl.SetPauseOnDefaultExtension(false));
            Assert.False(Pbx.Extensions["201"].Pause);
            Assert.True(PhoneControl.SetPause(true, Phone("202")));
            Assert.True(Phone("202").Pause);

            // Unregistering 202 at the PBX shows up in the client as the offline status.
            Pbx.SetRegistered("202", false);
            Assert.Equal(Models.EnumCallStatus.offline, Phone("202").CallStatus);
        }

        [Fact]
        public void ForwardDualCallAndNocAreSetAndRemoved()
        {
            // state is the PBX's extension object, so the reads below see its later changes.
            var state = Pbx.Extensions["201"];
            // The forward is checked by polling with WaitUntil, so it may take effect after
            // SetCallForward returns.
            PhoneControl.SetCallForward("201", "202");
            Assert.True(WaitUntil(() => state.Forward == "202"));
            PhoneControl.RemoveCallForward("201");
            Assert.True(WaitUntil(() => state.Forward == null));

            Assert.True(PhoneControl.SetDualCall("201", "301"));
            Assert.Equal("301", state.DualCall);
            Assert.True(PhoneControl.RemoveDualCall("201"));
            Assert.Null(state.DualCall);

            Assert.True(PhoneControl.SetNOC("201", true));
            Assert.True(state.Noc);
            Assert.True(PhoneControl.SetNOC("201", false));
            Assert.False(state.Noc);
            // Extension 999 is not at the PBX, so NOC cannot be set on it.
            Assert.False(PhoneControl.SetNOC("999", true));
        }
    }
}
