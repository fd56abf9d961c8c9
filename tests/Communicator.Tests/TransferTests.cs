/*
 * Tests moving calls between extensions: blind and attended transfers, sending a ringing call
 * back, taking and bridging calls, hanging up and holding. Each fact starts from Fresh(), builds
 * calls with Pbx.RingExtension and Pbx.Answer, and acts through PhoneControl. It then checks the
 * talk items on the phones, the Pbx's calls, or the requests sent to a desk phone. Facts that set
 * AlternativePhoneControl choose a phone with UsePhone and wait for its connection method before
 * acting.
 */
using System.IO;
using System.Linq;
using AsteriskService.Services.DTO;
using Helpers;
using Models;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Moving calls: transfers, taking, bridging, hanging up and holding.
    /// </summary>
    public class TransferTests
    {
        private const string Caller = "33445566";

        public TransferTests()
        {
            Fresh();
        }

        /// <summary>
        /// Returns the other-party numbers of the extension's talk items in TalkItems order; the
        /// result is empty when the phone has no calls.
        /// </summary>
        private static string[] Numbers(string extension) => Phone(extension).TalkItems.Select(t => t.OtherNumber).ToArray();

        [Fact]
        public void ABlindTransferSendsTheCallerOn()
        {
            Pbx.RingExtension("201", Caller);
            Pbx.Answer("201");

            Assert.True(PhoneControl.TransferCall(Phone("202")));

            Assert.Empty(Phone("201").TalkItems);
            Assert.Equal(new[] { Caller }, Numbers("202"));
            Assert.Equal(EnumCallStatus.Ringing, Phone("202").CallStatus);
            // 201 no longer holds a call, so a second transfer fails.
            Assert.False(PhoneControl.TransferCall("202"));
        }

        [Fact]
        public void AlternativeControlTransfersByRoute()
        {
            Context.CurrentSettings.EmployeeSetting.AlternativePhoneControl = true;
            UsePhone("211");
            // Waits for 211 to report FindMe before ringing it.
            Assert.True(WaitUntil(() => Phone("211").ConnectionMethod == ConnectionMethod.FindMe));
            Pbx.RingExtension("211", Caller);

            Assert.True(PhoneControl.TransferCall(Phone("302")));

            Assert.Equal("20445566", Pbx.Calls.Single().B.Number);
            // The transfer changes the Pbx's only call to B number 20445566 and sends no request
            // to 211's desk phone.
            Assert.Empty(DeskPhoneRequests("211"));
        }

        [Fact]
        public void ARingingCallIsSentBack()
        {
            Pbx.RingExtension("202", Caller);

            Assert.True(PhoneControl.TransferCallBack(Phone("202"), Phone("201")));

            Assert.Equal(new[] { Caller }, Numbers("201"));
            Assert.Empty(Phone("202").TalkItems);
            Pbx.Answer("201");
            // Once 201 has answered, the call is no longer ringing and sending it back fails.
            Assert.False(PhoneControl.TransferCallBack(Phone("201"), Phone("202")));
        }

        [Fact]
        public void AnAttendedTransferOnTheBackend()
        {
            GlobalProperty.CurrentFunctions.Add(Functions.HandleAllTransfersOnBackend);
            Context.CurrentSettings.EmployeeSetting.HandleAllTransfersOnBackend = true;
            Pbx.RingExtension("201", Caller);
            Pbx.Answer("201");

            Assert.True(PhoneControl.MakeCall("202"));
            // Dialing 202 during a call adds a consultation talk item alongside the caller.
            // OrderBy removes any dependence on item order; "202" sorts before "33445566".
            Assert.Equal(new[] { "202", Caller }, Numbers("201").OrderBy(n => n));
            Assert.True(PhoneControl.CancelAttendedTransfer("201"));
            // Cancelling drops the consultation and keeps only the caller on 201.
            Assert.Equal(new[] { Caller }, Numbers("201"));

            Assert.True(PhoneControl.MakeCall("203"));
            Assert.True(PhoneControl.CompleteTransfer("201"));
            Assert.Empty(Phone("201").TalkItems);
            Assert.Equal(new[] { Caller }, Numbers("203"));
            // Nothing remains to complete, so a second completion fails.
            Assert.False(PhoneControl.CompleteTransfer("201"));
        }

        [Fact]
        public void AnAttendedTransferThroughTheDeskPhone()
        {
            Context.CurrentSettings.EmployeeSetting.AlternativePhoneControl = true;
            UsePhone("201");
            Assert.True(WaitUntil(() => Phone("201").ConnectionMethod == ConnectionMethod.Detect));
            // With no call on 201, starting the transfer fails; the request list checked at the
            // end contains nothing from this attempt.
            Assert.False(PhoneControl.StartAttendedTransferCall("202", Phone("201")));
            Pbx.RingExtension("201", Caller);

            Assert.True(PhoneControl.StartAttendedTransferCall("202", Phone("201")));
            Assert.True(PhoneControl.CancelAttendedTransfer("202"));
            Assert.True(PhoneControl.CompleteTransfer("202"));

            // Assert.Equal compares the sequences in order: dial, cancel, hold, transfer, enter,
            // one request per successful call above.
            Assert.Equal(new[] { "/command.htm?number=202", "/command.htm?key=CANCEL", "/command.htm?key=F_HOLD", "/command.htm?key=TRANSFER", "/command.htm?key=ENTER" }, DeskPhoneRequests("201"));
        }

        [Fact]
        public void CallsAreTakenAndBridged()
        {
            var call = Pbx.RingExtension("202", Caller);
            // Taking the ringing call moves it from 202 to 201, which is then speaking.
            Assert.True(PhoneControl.TakeCall(call.A.Channel, "201"));
            Assert.Equal(EnumCallStatus.Speaking, Phone("201").CallStatus);
            Assert.Empty(Phone("202").TalkItems);

            var second = Pbx.RingExtension("203", "89898989");
            // The second call is taken with the false flag and joins the first, giving 201 two
            // talk items.
            Assert.True(PhoneControl.TakeCallByAutoAnswer(second.A.Channel, "201", false));
            Assert.Equal(2, Phone("201").TalkItems.Count());

            Assert.True(PhoneControl.BridgeChannels(Phone("201")));
            Assert.Empty(Phone("201").TalkItems);
            // Bridging empties 201 and leaves one Pbx call whose parties are the caller and then
            // 89898989.
            Assert.Equal(new[] { Caller, "89898989" }, Pbx.Calls.Single().Parties.Select(p => p.Number));
        }

        [Fact]
        public void HangingUpAVanishedChannelIsNotLogged()
        {
            var call = Pbx.RingExtension("201", Caller);
            string channel = Phone("201").TalkItems.Single().Channel;
            Assert.True(PhoneControl.HangUpCall(channel));
            Assert.Empty(Phone("201").TalkItems);

            // The log path uses today's date as yyyyMMdd. A missing file counts as length 0, so
            // the size check holds whether or not the log exists.
            string log = Path.Combine(Logger.LogPath, System.DateTime.Now.ToString("yyyyMMdd") + ".log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            Assert.False(PhoneControl.HangUpCall(channel));
            Assert.Equal(before, File.Exists(log) ? new FileInfo(log).Length : 0);
            Assert.False(PhoneControl.HangUpCall(""));

            Context.CurrentSettings.EmployeeSetting.AlternativePhoneControl = true;
            Pbx.Extensions["301"].ConnectionMethod = (int)ConnectionMethod.Detect;
            UsePhone("301");
            Assert.True(WaitUntil(() => Phone("301").ConnectionMethod == ConnectionMethod.Detect));
            // Under alternative control with a Detect phone on 301, hanging up the vanished
            // channel still returns false.
            Assert.False(PhoneControl.HangUpCall(channel));
        }

        [Fact]
        public void HoldFlipsOnlyOnSuccess()
        {
            // Each successful HoldCall on 201 toggles IsOnHold: true, then false, then true.
            Assert.True(PhoneControl.HoldCall());
            Assert.True(PhoneControl.IsOnHold);
            Assert.True(PhoneControl.HoldCall());
            Assert.False(PhoneControl.IsOnHold);
            Assert.True(PhoneControl.HoldCall());

            UsePhone("212");
            // After switching to 212, the hold fails and IsOnHold reads false.
            Assert.False(PhoneControl.HoldCall());
            Assert.False(PhoneControl.IsOnHold);
            // Exactly three F_HOLD requests reached 201's desk phone, one for each successful
            // HoldCall.
            Assert.Equal(3, DeskPhoneRequests("201").Count(r => r == "/command.htm?key=F_HOLD"));
        }
    }
}
