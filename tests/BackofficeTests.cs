/*
 * Tests Backoffice.RemoteConfig against a local HttpListener on LabelSetup.BackofficeLink that
 * answers each request with the next canned reply and records each request body. Fetch sets the
 * two inputs the request depends on, the thread's UI culture and the Custom1 registry value, and
 * deletes Custom1 again when it is done. The listener must be started before RemoteConfig runs,
 * and closed afterwards so that the next Fetch can listen on the same address. The last test
 * starts no listener, so its request finds no server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HelperClasses;
using Microsoft.Win32;
using Setup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs Backoffice against replies served on the loopback address that App.config names.
    /// </summary>
    public class BackofficeTests
    {
        /// <summary>
        /// The suffix the asserts expect on each link: each runner argument prefixed with "&amp;",
        /// so arguments "a b" give "&amp;a&amp;b", and no arguments give "".
        /// </summary>
        static readonly string Args = string.Concat(Environment.GetCommandLineArgs().Skip(1).Select(arg => "&" + arg));

        /// <summary>
        /// Builds a 29-field reply in which the asserts read index 12 as SplashTime, 13 as
        /// ShowSplash, 15 and 16 as ForceUpdate and PushUpdate, 23 as PhoneNum, 27 as PushPopupTime
        /// and 28, the expiry, as WillExpireInDays.
        /// </summary>
        static string Reply(int expiry)
        {
            string[] fields =
            {
                "http://localhost/buy", "http://localhost/about", "http://localhost/support", "http://localhost/welcome",
                "http://localhost/goodbye", "", "six", "seven", "eight", "nine", "ten", "eleven",
                "7", "TRUE", "fourteen", "1", "0", "trial.png", "http://localhost/trial", "premium.png",
                "http://localhost/premium", "fix.png", "http://localhost/fix", "+49 30 1234567",
                "guid-1", "popup.png", "http://localhost/popup", "45", expiry.ToString()
            };
            return string.Join("__del__", fields);
        }

        /// <summary>
        /// Serves the replies in turn (null answers with an HTTP error) and collects the request
        /// bodies.
        /// </summary>
        static LabelConfig Fetch(string culture, int? custom1, List<string> bodies, params string[] replies)
        {
            // RemoteConfig runs on this same thread. The asserts expect "lang=de" for "de-DE" and
            // "lang=en" for the invariant culture "".
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            // A null Custom1 deletes the value; the asserts then expect "mark1=0".
            HelperClassesTests.SetValue(Registry.CurrentUser, @"Software\" + LabelSetup.LabelName, "Custom1", custom1);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(LabelSetup.BackofficeLink);
            listener.Start();
            try
            {
                // GetContext blocks until the next request arrives, so replies go out one per
                // request and in order. A null reply gives status 500 with an empty body.
                Task server = Task.Run(() =>
                {
                    foreach (string reply in replies)
                    {
                        HttpListenerContext context = listener.GetContext();
                        bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = reply == null ? 500 : 200;
                        byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
                LabelConfig config = new Backoffice("ABC-123").RemoteConfig();
                // A request that never comes fails the test's asserts instead of hanging it.
                server.Wait(5000);
                return config;
            }
            finally
            {
                listener.Close();
                // Removing Custom1 here keeps one test's value out of the next, which is safe
                // because the assembly disables parallel test runs.
                HelperClassesTests.SetValue(Registry.CurrentUser, @"Software\" + LabelSetup.LabelName, "Custom1", null);
            }
        }

        [Fact]
        public void FullReplyMapsOntoTheConfig()
        {
            List<string> bodies = new List<string>();
            // An expiry of 12 gives NeedsRenewal false, since the getter only returns true when
            // WillExpireInDays is 0 or less.
            LabelConfig config = Fetch("de-DE", 5, bodies, Reply(12));

            Assert.Equal("http://localhost/buy" + Args, config.Buylink);
            Assert.Equal("http://localhost/about" + Args, config.Aboutus);
            Assert.Equal("http://localhost/support" + Args, config.Support);
            Assert.Equal("http://localhost/welcome" + Args, config.Linkafterinstall);
            Assert.Equal("http://localhost/goodbye" + Args, config.Linkafteruninstall);
            // An empty field stays empty and gets no argument suffix.
            Assert.Equal("", config.Buyrenew);
            Assert.Equal(7, config.SplashTime);
            Assert.True(config.ShowSplash);
            Assert.True(config.ForceUpdate);
            Assert.False(config.PushUpdate);
            Assert.Equal(new[] { "trial.png", "http://localhost/trial", "premium.png", "http://localhost/premium", "fix.png", "http://localhost/fix" },
                new[] { config.Bannerhometrial, config.Bannerhomelinktrial, config.Bannerhomepremium, config.Bannerhomelinkpremium, config.Bannerfix, config.Bannerlinkfix });
            Assert.Equal("+49 30 1234567", config.PhoneNum);
            Assert.Equal("guid-1", config.ForcePopupGuid);
            Assert.Equal("popup.png", config.ForcePopupImage);
            Assert.Equal("http://localhost/popup", config.ForcePopupLink);
            Assert.Equal(45, config.PushPopupTime);
            Assert.Equal(12, config.WillExpireInDays);
            Assert.False(config.NeedsRenewal);

            string body = Assert.Single(bodies);
            // MachineId here matches the value sent, because Global keeps the strings read during
            // the request.
            Assert.Equal(string.Format("all=1&labelid=400&mark1=5&lang=de&key=ABC-123&appver=1.0.0.0&machineid={0}&pushpop=1", FingerPrint.MachineId), body);
        }

        [Fact]
        public void Custom1AndCultureShapeRequestAndConfig()
        {
            List<string> bodies = new List<string>();
            // With Custom1 = 2 every link except Buylink comes back empty, and so do the banners
            // and PhoneNum. Expiry 0 makes NeedsRenewal true.
            LabelConfig hidden = Fetch("de-DE", 2, bodies, Reply(0));

            Assert.Equal("http://localhost/buy" + Args, hidden.Buylink);
            Assert.Equal(new[] { "", "", "", "", "", "", "", "", "", "", "" },
                new[] { hidden.Aboutus, hidden.Support, hidden.Linkafterinstall, hidden.Linkafteruninstall, hidden.Bannerhometrial, hidden.Bannerhomelinktrial,
                    hidden.Bannerhomepremium, hidden.Bannerhomelinkpremium, hidden.Bannerfix, hidden.Bannerlinkfix, hidden.PhoneNum });
            Assert.True(hidden.NeedsRenewal);

            // The bodies list is shared between both calls, so bodies[1] holds this second
            // request.
            LabelConfig plain = Fetch("", null, bodies, Reply(0));

            Assert.Contains("&mark1=0&lang=en&", bodies[1]);
            Assert.Equal("http://localhost/about" + Args, plain.Aboutus);
            Assert.Equal("", plain.PhoneNum);
        }

        [Fact]
        public void FailedRequestIsRetriedOnce()
        {
            List<string> bodies = new List<string>();
            // The first request gets status 500; the two recorded bodies show that one retry
            // followed, and its reply supplies the expiry of 30.
            LabelConfig config = Fetch("de-DE", null, bodies, null, Reply(30));

            Assert.Equal(2, bodies.Count);
            Assert.Equal(30, config.WillExpireInDays);
        }

        [Fact]
        public void UnreachableBackofficeGivesTheDefault()
        {
            // No listener is running here, so the asserts check the defaults the request falls
            // back to: expiry 1000, so NeedsRenewal is false, and empty strings.
            LabelConfig config = new Backoffice("ABC-123").RemoteConfig();

            Assert.Equal("", config.Buylink);
            Assert.False(config.NeedsRenewal);
            Assert.Equal(1000, config.WillExpireInDays);
            Assert.Equal("", config.PhoneNum);
        }
    }
}
