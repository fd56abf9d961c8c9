using System;
using System.Linq;
using AsteriskService.Services.DTO;
using CommonInterface;
using Models;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Making a call from Alice's default phone, and other programs dialling through her.
    /// </summary>
    public class MakeCallTests
    {
        public MakeCallTests()
        {
            Fresh();
        }

        [Fact]
        public void ASnomDeskPhoneDialsAndTheActionIsLogged()
        {
            // The brackets, space and dash are dropped, so "(12) 34-56" is sent as 123456.
            Assert.True(PhoneControl.MakeCall("(12) 34-56"));

            Assert.Equal("/command.htm?number=123456", DeskPhoneRequests("201").Single());
            var action = Pbx.Actions.Single();
            Assert.Equal(("MakeCall", "201", "123456"), (action.Action, action.From, action.To));
            // The redial number is stored twice: with a marker prefix in GlobalProperty, and bare
            // in the company settings.
            Assert.Equal("|#DM#|Redial|#DM#| 123456", GlobalProperty.RedialNumber);
            Assert.Equal("123456", Context.CurrentSettings.CurrentCompany.Redial);
        }

        [Fact]
        public void AYealinkDeskPhoneDialsAPhoneItem()
        {
            UsePhone("211");

            // Given a phone item, the Yealink dials 302's number.
            Assert.True(PhoneControl.MakeCall(Phone("302")));

            Assert.Equal("/servlet?number=20445566", DeskPhoneRequests("211").Single());
        }

        [Fact]
        public void APhoneThatDoesNotAnswerFallsBackToTheKnockOnCall()
        {
            // Per the test name, 212's desk phone does not answer. With knock-on active, the call
            // goes through the PBX as a knock-on call with no route.
            UsePhone("212");
            Context.CurrentSettings.CurrentCompany.KnockOnIsActive = true;

            Assert.True(PhoneControl.MakeCall("202"));

            var call = Pbx.Calls.Single();
            Assert.Equal(("212", "202", true, (ConnectionMethod?)null), (call.A.Number, call.B.Number, call.KnockOn, call.Route));
            Assert.Equal(EnumCallStatus.Speaking, Phone("212").TalkItems.Single().CallStatus);
            Assert.Equal(EnumCallStatus.Ringing, Phone("202").CallStatus);
        }

        [Fact]
        public void AMobileCallsThroughThePbxWithTheCountryPrefix()
        {
            UsePhone("301");

            Assert.True(PhoneControl.MakeCall("33445566"));

            var call = Pbx.Calls.Single();
            // For the mobile on 301, the A leg is the bare mobile number. The caller ID adds the
            // country prefix: 20112233 becomes 004520112233.
            Assert.Equal(("20112233", "004520112233", "33445566"), (call.A.Number, call.FromCallerId, call.B.Number));
        }

        [Fact]
        public void BlockedCallsEndWithTheirMessage()
        {
            // Each block reason ends the call with its own dialog text, in this order: DND on the
            // mobile, an offline phone, NotUseAsterisk, DND on the desk phone, and a phone that
            // cannot be reached with LockIP on.
            UsePhone("301");
            Assert.True(PhoneControl.SetDnd(true, Phone("301")));
            Assert.False(PhoneControl.MakeCall("33445566"));
            Assert.Equal("Kan ikke ringe op: You appear to be DND", LastDialog());

            UsePhone("213");
            Assert.False(PhoneControl.MakeCall("33445566"));
            Assert.Equal("Communicator Pro: Cannot call from an offline phone", LastDialog());

            UsePhone("212");
            Context.CurrentSettings.EmployeeSetting.NotUseAsterisk = true;
            Assert.False(PhoneControl.MakeCall("33445566"));
            Assert.Equal("Kan ikke ringe op: You can't make a call try disabling the setting 'Disable originate calls'.", LastDialog());

            Context.CurrentSettings.EmployeeSetting.NotUseAsterisk = false;
            Assert.True(PhoneControl.SetDnd(true, Phone("212")));
            Assert.False(PhoneControl.MakeCall("33445566"));
            Assert.Equal("Kan ikke ringe op: Unable to make callback because your phone is DND", LastDialog());

            Context.CurrentSettings.CurrentCompany.LockIP = true;
            // A locked IP where no phone answers gives the connection failure message with that
            // IP.
            Context.CurrentSettings.CurrentCompany.IP = "127.0.0.1:18212";
            Assert.False(PhoneControl.MakeCall("33445566"));
            Assert.Equal("Kan ikke ringe op: Kan ikke forbinde til telefonen på IP-adressen: 127.0.0.1:18212", LastDialog());
            // None of the blocked attempts reached the PBX.
            Assert.Empty(Pbx.Calls);
        }

        [Fact]
        public void ABusyOrDndTargetShowsTheServiceFault()
        {
            UsePhone("212");
            // Ringing 202 makes it busy, and the PBX fault text is shown after its own prefix.
            Pbx.RingExtension("202", "33445566");
            Assert.False(PhoneControl.MakeCall("202"));
            Assert.Equal("Could not make call: The phone you are trying to reach is busy", LastDialog());

            Assert.True(PhoneControl.SetDnd(true, Phone("203")));
            Assert.False(PhoneControl.MakeCall("203"));
            Assert.Equal("Could not make call: The phone you are trying to reach is DND", LastDialog());
        }

        [Fact]
        public void AnInvalidNumberIsNotCalled()
        {
            // A number with a dot is refused, as is a null phone item. Neither sends anything to
            // the desk phone.
            Assert.False(PhoneControl.MakeCall("12.34"));
            Assert.False(PhoneControl.MakeCall((IPhoneItem)null));
            Assert.Empty(DeskPhoneRequests("201"));
        }

        [Fact]
        public void AlternativeControlRoutesByConnectionMethod()
        {
            // Under alternative control, the route follows the connection method. WaitUntil polls
            // until the method has arrived after UsePhone.
            Context.CurrentSettings.EmployeeSetting.AlternativePhoneControl = true;

            UsePhone("211");
            Assert.True(WaitUntil(() => Phone("211").ConnectionMethod == ConnectionMethod.FindMe));
            Assert.True(PhoneControl.MakeCall("203"));
            Assert.Equal(ConnectionMethod.FindMe, Pbx.Calls.Single().Route);
            // With FindMe, the call goes through the PBX and the Yealink gets no request.
            Assert.Empty(DeskPhoneRequests("211"));

            UsePhone("201");
            Assert.True(WaitUntil(() => Phone("201").ConnectionMethod == ConnectionMethod.Detect));
            Assert.True(PhoneControl.MakeCall("204"));
            Assert.Equal("/command.htm?number=204", DeskPhoneRequests("201").Single());
        }

        [Fact]
        public void AnotherProgramDialsThroughRemoting()
        {
            // The new domain reuses this domain's setup so that it can load the test assembly.
            // OtherProgram is a MarshalByRefObject, so Dial runs in that domain through a proxy.
            var domain = AppDomain.CreateDomain("OtherProgram", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var otherProgram = (OtherProgram)domain.CreateInstanceAndUnwrap(typeof(OtherProgram).Assembly.FullName, typeof(OtherProgram).FullName);
                otherProgram.Dial("+45 12-34 56 78");
            }
            finally
            {
                // The domain is unloaded even if Dial throws.
                AppDomain.Unload(domain);
            }

            // The plus becomes 00 and spaces and dashes are dropped: "+45 12-34 56 78" becomes
            // 004512345678.
            Assert.Equal("/command.htm?number=004512345678", DeskPhoneRequests("201").Single());
        }

        public class OtherProgram : MarshalByRefObject
        {
            public void Dial(string number)
            {
                // Activator.GetObject returns a remoting proxy for the object published at this
                // IPC URL, so onDial crosses into the communicator.
                var communicator = (ICommunicator)Activator.GetObject(typeof(ICommunicator), "ipc://Communicator/Communicator");
                communicator.onDial(number);
            }
        }
    }
}
