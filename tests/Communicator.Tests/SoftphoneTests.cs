/*
 * Tests calls made through the built-in softphone. The constructor turns the softphone on. Each
 * fact then picks an extension through UseSoftphone, drives PhoneControl, and checks the state of
 * the matching SipEngine line or of the Pbx. UseSoftphone takes the SoftphoneViewModel from a
 * messenger message sent while the phone is being chosen, so _softphone is set only after that
 * call. Extension 211 shows a softphone that never registers, while PhoneControl.MakeCall still
 * produces a Pbx call.
 */
using System;
using AsteriskService.Services.DTO;
using Communicator.Commands;
using GalaSoft.MvvmLight.Messaging;
using Models;
using SipPhone;
using ViewModels;
using ViewModels.Messages;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Calls through the built-in softphone.
    /// </summary>
    public class SoftphoneTests
    {
        /// <summary>
        /// Stays null until UseSoftphone receives a LoadSoftphoneAsyncMessage, so any fact that
        /// reads it must call UseSoftphone first.
        /// </summary>
        private SoftphoneViewModel _softphone;

        public SoftphoneTests()
        {
            Fresh();
            // Both the Softphone function and the company's softphone flag are set before any
            // phone is chosen; UseSoftphone then expects a SoftphoneCommandCenter.
            GlobalProperty.CurrentFunctions.Add(Functions.Softphone);
            Context.CurrentSettings.CurrentCompany.Softphone.IsActive = true;
        }

        /// <summary>
        /// Makes the phone Alice's default and keeps the softphone handed to its command center.
        /// </summary>
        private void UseSoftphone(string extension)
        {
            // A fresh receiver object means Unregister removes only this handler, so later
            // messages cannot overwrite _softphone.
            var receiver = new object();
            Messenger.Default.Register<LoadSoftphoneAsyncMessage>(receiver, m => _softphone = m.SoftphoneViewModel);
            UsePhone(extension);
            Messenger.Default.Unregister(receiver);
            Assert.IsType<SoftphoneCommandCenter>(GlobalProperty.CommandCenter);
            Assert.True(GlobalProperty.ConnectionToPhone);
        }

        [Fact]
        public void CallsGoThroughTheSoftphone()
        {
            Context.CurrentSettings.EmployeeSetting.AlternativePhoneControl = true;
            UseSoftphone("201");
            // AlternativePhoneControl is on here, so the wait covers both SIP registration and the
            // desk phone's connection method settling on Detect.
            Assert.True(WaitUntil(() => _softphone.IsRegistered && Phone("201").ConnectionMethod == ConnectionMethod.Detect));
            var line = SipEngine.Line("201");

            Assert.True(PhoneControl.MakeCall("33445566"));
            Assert.Equal((LineState.Talking, "33445566"), (line.State, line.Number));
            Assert.True(PhoneControl.HoldCall());
            Assert.Equal(LineState.Held, line.State);
            Assert.True(PhoneControl.HangUpCall("SIP/201-1"));
            Assert.Equal(LineState.Idle, line.State);
            // The channel is already gone, so a second hang-up on it returns false.
            Assert.False(PhoneControl.HangUpCall("SIP/201-1"));

            Pbx.RingExtension("201", "89898989");
            Assert.Equal(LineState.Ringing, line.State);
            Assert.True(PhoneControl.AnswerCall());
            Assert.Equal((LineState.Talking, "89898989"), (line.State, line.Number));
            // The softphone command center rejects transfers with NotSupportedException rather
            // than returning false.
            Assert.Throws<NotSupportedException>(() => GlobalProperty.CommandCenter.TransferCall("", "202"));
        }

        [Fact]
        public void ASoftphoneWithoutADeskPhoneAnswersAndHolds()
        {
            UseSoftphone("204");
            Assert.True(WaitUntil(() => _softphone.IsRegistered));
            var line = SipEngine.Line("204");

            Pbx.RingExtension("204", "89898989");
            Assert.True(PhoneControl.AnswerCall());
            Assert.True(PhoneControl.HoldCall());
            Assert.Equal((LineState.Held, "89898989"), (line.State, line.Number));
        }

        [Fact]
        public void AnExtensionWithoutAccountNeverRegisters()
        {
            UseSoftphone("211");

            // Calling the command center directly fails, and no SIP line exists for 211, yet
            // PhoneControl.MakeCall below still succeeds and leaves exactly one Pbx call whose A
            // number is 211.
            Assert.False(GlobalProperty.CommandCenter.MakeCall(null, "33445566"));
            Assert.False(_softphone.IsRegistered);
            Assert.Null(SipEngine.Line("211"));
            Assert.True(PhoneControl.MakeCall("33445566"));
            Assert.Equal("211", Assert.Single(Pbx.Calls).A.Number);
        }
    }
}
