/*
 * Checks sending SMS through GlobalPhoneControl and opening e-mail through the desktop URL opener.
 * Sent SMS are read back from the data service's Sms list. A static constructor puts a shell
 * script named xdg-open first on PATH, and that script writes the link it receives into the Opened
 * file. OpenedMail waits for that file and splits the link into address, subject and body. Each
 * test instance resets the session with Fresh and deletes Opened first, so a link read later comes
 * from that test alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Models;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// SMS through the SMS service and e-mail through this computer's mail program.
    /// </summary>
    public class MessageTests
    {
        /// <summary>
        /// The GUID makes the path unique per run; the script writes the link here, and the folder
        /// at this path plus .bin holds the script itself.
        /// </summary>
        private static readonly string Opened = Path.Combine(Path.GetTempPath(), "communicator-tests-mailto-" + Guid.NewGuid().ToString("N"));

        static MessageTests()
        {
            // A stand-in for the desktop's URL opener that writes down the link it is given.
            string folder = Opened + ".bin";
            Directory.CreateDirectory(folder);
            // printf '%s' writes the first argument with no trailing newline, so the file holds
            // exactly the link; the shell redirect creates the file before printf writes, which is
            // why OpenedMail also waits for a nonzero length.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$1\" > " + Opened + "\n");
            // Waited on so the script is executable before any test can run it.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            // Prepended with a colon, the Unix path separator, so a lookup of xdg-open by this
            // process or the processes it starts finds the script before any installed one.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; File.Delete
        /// does nothing when the file is absent.
        /// </summary>
        public MessageTests()
        {
            Fresh();
            File.Delete(Opened);
        }

        /// <summary>
        /// The address, subject and body of the mailto: link the mail program was given.
        /// </summary>
        private static (string to, string subject, string body) OpenedMail()
        {
            // Gives the opener up to ten seconds, the limit set in WaitUntil.
            Assert.True(WaitUntil(() => File.Exists(Opened) && new FileInfo(Opened).Length > 0));
            string link = File.ReadAllText(Opened);
            // A space would mean the subject or body was not percent-encoded.
            Assert.DoesNotContain(" ", link);
            // For mailto:x?subject=a&body=b this yields x, subject=a and body=b. An encoded &
            // inside a value stays as %26 and does not split, and the subject is expected before
            // the body.
            var parts = link.Substring("mailto:".Length).Split('?', '&');
            return (parts[0], Uri.UnescapeDataString(parts[1].Substring("subject=".Length)), Uri.UnescapeDataString(parts[2].Substring("body=".Length)));
        }

        [Fact]
        public async Task AnSmsIsSentWithItsTagsFilled()
        {
            // Two recipients make one stored SMS; the known tag is filled with the user's name and
            // the unknown tag is dropped, as the expected text below shows.
            Assert.True(await PhoneControl.SendSMS(new[] { "20445566", "+4589898989" }, "20112233", "Hello from <%OwnName%><%Unknown%>"));

            var sms = Data.Sms.Single();
            Assert.Equal(("20112233", "20445566,+4589898989", "Hello from Alice Andersen"), (sms.From, string.Join(",", sms.To), sms.Message));

            // A user east of UTC: the time tag shows the local time.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // .NET reads TZ on Unix for the local zone, and ClearCachedData drops the zone
            // TimeZoneInfo.Local already loaded so the change takes effect; the finally block puts
            // both back for later tests.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // The time is taken before and after the send so the check holds if the minute
                // rolls over in between.
                string before = DateTime.Now.ToString("dd-MM-yyyy HH:mm");
                Assert.True(await PhoneControl.SendSMS(new[] { "20445566" }, "20112233", "<%DateTime%>"));
                Assert.Contains(Data.Sms.Last().Message, new[] { before, DateTime.Now.ToString("dd-MM-yyyy HH:mm") });
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task InvalidNumbersBlockAnSms()
        {
            // One bad number gives a singular message naming it; two give the plural message
            // listing each, followed by a comma and a newline.
            Assert.False(await PhoneControl.SendSMS(new[] { "20445566", "2044x" }, "20112233", "Hello"));
            Assert.Equal("Invalid number: 2044x is an invalid number.", LastDialog());
            Assert.False(await PhoneControl.SendSMS(new[] { "2044x", "abc" }, "20112233", "Hello"));
            Assert.Equal("Invalid numbers: These numbers are invalid: \n2044x,\nabc,", LastDialog());

            // A sender that is not a number is refused until the user has the function allowing
            // it; the empty Sms list shows the refused sends stored nothing.
            Assert.False(await PhoneControl.SendSMS(new[] { "20445566" }, "Reception", "Hello"));
            Assert.Empty(Data.Sms);
            GlobalProperty.CurrentFunctions.Add(Functions.SMSOutlookNumberOrContactNumber);
            Assert.True(await PhoneControl.SendSMS(new[] { "20445566" }, "Reception", "Hello"));
        }

        [Fact]
        public void AMailIsOpenedForAnAddressOrAPhone()
        {
            // An address opens a link with an empty subject and body.
            Assert.True(PhoneControl.SendMail("erik@paper.example"));
            Assert.Equal(("erik@paper.example", "", ""), OpenedMail());

            // Cleared so OpenedMail waits for the second link instead of reading the first.
            File.Delete(Opened);
            // A phone item gives the address of its owner; an empty target returns false.
            Assert.True(PhoneControl.SendMail(Phone("201")));
            Assert.Equal("alice@nordlys.example", OpenedMail().to);
            Assert.False(PhoneControl.SendMail(""));
        }

        [Fact]
        public void AMessageTemplateIsFilledFromTheCallOrFromOwnData()
        {
            var templates = GlobalProperty.MessageTemplates.ToList();
            // An incoming call on extension 201 supplies the number that template 1 uses in its
            // subject and body.
            Pbx.RingExtension("201", "33445566");

            Assert.True(PhoneControl.SendMail(Phone("201"), templates.First(t => t.DTO.ID == 1)));
            var mail = OpenedMail();
            Assert.Equal("Call from 33445566", mail.subject);
            Assert.StartsWith("33445566 (33445566) called Alice Andersen at ", mail.body);

            // Fresh ends the call's state; template 2 then fills only from own data and today's
            // date.
            Fresh();
            File.Delete(Opened);
            Assert.True(PhoneControl.SendMail(Phone("201"), templates.First(t => t.DTO.ID == 2)));
            Assert.Equal("Alice Andersen is away until " + DateTime.Now.ToString("dd-MM-yyyy") + ".", OpenedMail().body);
        }
    }
}
