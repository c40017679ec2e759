/*
 * Drives a logon, query and logoff cycle on SYSPROEncoreInstance, and each test opens its own
 * instance. Logon returns a user id that every later call in that test passes back, so the calls
 * only work between Logon and Logoff. The Part helper, brought in by the static using, reads the
 * named field from each answer.
 */
using System;
using System.Text;
using MelraVio;
using Xunit;
using static MelraVio.Tests.GlobalInstanceTests;

namespace MelraVio.Tests
{
    public class SYSPROEncoreInstanceTests
    {
        [Fact]
        public void LogonParsesLanguageLogLevelAndInstance()
        {
            SYSPROEncoreInstance encore = new SYSPROEncoreInstance();

            string UserId = encore.Logon("ADMIN", "", "A", "", "FRENCH", "Full", "EncoreInstance_3", "");
            Assert.Equal("ADMIN", Part(encore.GetLogonProfile(UserId), "Operator"));
            // The parameter comes back as "<Print />" with a space before the slash, so the test
            // expects that form and not the raw input.
            Assert.Equal("<Print />", Part(encore.Run(UserId, "INVPRT", "<Print/>"), "XmlParameters"));
            Assert.Equal("True", encore.Logoff(UserId));
            // After Logoff the same user id is no longer accepted. Assert.Throws matches the exact
            // type, so this needs a plain Exception.
            Assert.Throws<Exception>(() => encore.QueryQuery(UserId, "INVQRY", "<Query/>"));

            Assert.Equal("True", encore.Logoff(encore.Logon("ADMIN", "", "A", "", "2", "Errors", "7", null)));
            // Each bad value throws ArgumentException: an unknown language, an unknown log level
            // ("Verbose"), and an instance that is not a number ("X").
            Assert.Throws<ArgumentException>(() => encore.Logon("ADMIN", "", "A", "", "KLINGON", "", "0", ""));
            Assert.Throws<ArgumentException>(() => encore.Logon("ADMIN", "", "A", "", "", "Verbose", "0", ""));
            Assert.Throws<ArgumentException>(() => encore.Logon("ADMIN", "", "A", "", "", "", "X", ""));
            Assert.Throws<Exception>(() => encore.Logon("", "", "A", "", "", "", "0", ""));
        }

        [Fact]
        public void QueryCallsAnswerThroughTheSession()
        {
            SYSPROEncoreInstance encore = new SYSPROEncoreInstance();
            string UserId = encore.Logon("ADMIN", "", "A", "", "ENGLISH", "None", "0", "");

            Assert.Equal("Browse", Part(encore.QueryBrowse(UserId, "<Browse/>"), "Method"));
            Assert.Equal("Fetch", Part(encore.QueryFetch(UserId, "<Fetch/>"), "Method"));
            Assert.Equal("NextKey", Part(encore.NextKey(UserId, "<Key>A1</Key>"), "Method"));
            Assert.Equal("<Key>A1</Key>", Part(encore.PreviousKey(UserId, "<Key>A1</Key>"), "XmlIn"));
            // QueryQueryW returns bytes, so the answer is decoded as UTF-8 before its field is
            // read.
            Assert.Equal("INVQRY", Part(Encoding.UTF8.GetString(encore.QueryQueryW(UserId, "INVQRY", "<Query/>")), "BusinessObject"));
            encore.Logoff(UserId);
        }

        [Fact]
        public void ThrowExceptionsLetsOnlyCOMGETAnswersThrough()
        {
            // Even with ThrowExceptions set, a malformed COMGET query returns its
            // ErrorDescription, while the malformed browse below throws.
            SYSPROEncoreInstance encore = new SYSPROEncoreInstance { ThrowExceptions = true };
            string UserId = encore.Logon("ADMIN", "", "A", "", "ENGLISH", "None", "0", "");

            Assert.Contains("<ErrorDescription>", encore.QueryQuery(UserId, "COMGET", "<Query><Key>"));
            Assert.Throws<Exception>(() => encore.QueryBrowse(UserId, "<Browse><Key>"));
            encore.Logoff(UserId);
        }
    }
}
