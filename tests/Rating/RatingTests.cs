/*
 * Runs the rating program's behaviour against the shared fixture. The star form is tested in
 * process, the switch mapping is checked as it was fetched at start-up, and the dialog is shown
 * modally over a host form. The program is also started as a child through mono and the compiled
 * host. Each test begins with the ini deleted, a test that switches the customization file
 * restores the shipped one, and the child-process tests find the program through /proc and kill
 * any copy they leave running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DrFone.OnlineRating;
using Syromex.CBS;
using Xunit;

namespace DrFone.Tests
{
    /// <summary>The rating program's jobs (issue 3), through its real classes; forms under Xvfb.</summary>
    public class RatingTests : IClassFixture<RatingFixture>
    {
        private readonly RatingFixture fx;

        public RatingTests(RatingFixture fixture)
        {
            fx = fixture;
            // xUnit creates a new class instance for every test, so the ini is deleted before each
            // one; File.Delete does nothing when the file is missing.
            File.Delete(fx.IniPath);
        }

        [Fact]
        public void Program_ExitsWithoutStatus_ShowsOnceTheHostRecordsOne_AndRunsOnce()
        {
            // With no recorded status the program is expected to exit at once with code 0.
            using (Process first = fx.Run("DrFoneOnlineRating.exe", "Start1"))
                Assert.True(first.WaitForExit(30000) && first.ExitCode == 0, "the program did not exit without a status");

            // The host records Success for key Start1 and then starts the program through
            // StartByPrc.
            using (Process host = fx.Run("Host.exe", "Start1"))
                Assert.True(host.WaitForExit(30000) && host.ExitCode == 0);
            int pid = 0;
            // The lambda assigns pid, so after the wait pid holds the id of the process that was
            // found.
            Assert.True(RatingFixture.WaitFor(() => (pid = fx.FindProgram("Start1")) != 0), "StartByPrc did not start the program with the key");
            try
            {
                // A false result means the same process was still found for the full 3 seconds.
                Assert.False(RatingFixture.WaitFor(() => fx.FindProgram("Start1") != pid, 3), "the program exited instead of showing its dialog");
                // The running program must have asked the server for the switch under its own key.
                Assert.True(RatingFixture.WaitFor(() => fx.Requests.Contains("POST http://rating-switch.example/new-updating/get name=Start1")));
                using (Process second = fx.Run("DrFoneOnlineRating.exe", "Start1"))
                {
                    // Killed on timeout so that a stuck second copy does not outlive the test.
                    bool exited = second.WaitForExit(20000);
                    if (!exited)
                        second.Kill();
                    Assert.True(exited && second.ExitCode == 0, "a second start did not exit");
                }
                // The first copy is still the one found, so the second start left it running.
                Assert.Equal(pid, fx.FindProgram("Start1"));
            }
            finally
            {
                // Killed only if it is still running, so it cannot affect later tests.
                if (fx.FindProgram("Start1") == pid)
                    Process.GetProcessById(pid).Kill();
            }
        }

        [Fact]
        public void Stars_CheckUpToTheClickedOne_ShowTheTip_AndEnableSubmit()
        {
            string[] stars = { "oneStar", "twoStar", "threeStar", "fourStar", "fiveStar" };
            string[] tips = { "Disappointed!", "Disappointed!", "Not too bad!", "Amazing!", "Amazing!" };
            using (var form = new StarRatingGuideForm())
            {
                form.Show();
                // n takes the values 5, 3 and 1, so each click lands on a lower star than the last
                // one and must also uncheck the stars above it.
                for (int n = 5; n >= 1; n -= 2)
                {
                    RatingFixture.Click(form, stars[n - 1]);
                    Assert.Equal(stars.Select((s, i) => i < n), stars.Select(s => ((CheckBox)RatingFixture.Find(form, s)).Checked));
                    // One or two stars give the bad-review skin; three or more give the praise
                    // skin.
                    Assert.Equal(n <= 2 ? "BadReviewCheckBox" : "PraiseCheckBox", ((WUL.Ctrls.GCheckBox)RatingFixture.Find(form, stars[0])).SkinName);
                    Assert.Equal(tips[n - 1], RatingFixture.Find(form, "tiplbl").Text);
                    Assert.True(RatingFixture.Find(form, "submitBtn").Enabled);
                }
            }
        }

        /// <summary>
        /// Tracked values follow the fixture's mapping: one star is tracked as 5, three stars map
        /// to 0 and nothing is tracked, and two and five, which are not mapped, are tracked as they
        /// are; the opened page depends on the star and on the customization loaded.
        /// </summary>
        [Theory]
        [InlineData("oneStar", "5", true, "https://support.example/support/?pid=3360")]
        [InlineData("twoStar", "2", false, "https://support.example/support/")]
        [InlineData("threeStar", null, true, "http://go.example/go.php?m=ck&pid=3360&num=51&from=rating")]
        [InlineData("fiveStar", "5", false, "http://go.example/go.php?m=ck&pid=3360&num=51")]
        public void Submit_RecordsTheRating_TracksTheMappedStar_OpensThePage_AndCloses(string star, string tracked, bool customized, string url)
        {
            // A minimal customization that holds only the PID, used for the non-customized cases.
            string xml = Path.Combine(TestEnv.NewDir("custom"), "Customization.xml");
            File.WriteAllText(xml, "<Customization><PID>3360</PID></Customization>");
            CustomizeClient.Init(customized ? fx.ShippedXml : xml, null);
            // Baselines, so that only events and log lines from this submit are compared.
            int events = fx.Events().Length;
            long log = TestEnv.ReadStubLog().Length;
            try
            {
                // Not wrapped in a using, because submit must close and dispose the form, as
                // asserted below.
                var form = new StarRatingGuideForm();
                form.Show();
                RatingFixture.Click(form, star);
                ((Button)RatingFixture.Find(form, "submitBtn")).PerformClick();

                Assert.True(form.IsDisposed);
                Assert.True(RatingConfig.GetInstance().HasRated);
                Assert.Equal(tracked == null ? new string[0] : new[] { "Do_Rating\tRatingTest_Rate\t" + tracked }, fx.Events().Skip(events));
                // The page opens through xdg-open found on PATH, which writes to the stub log; on
                // failure the message shows the new log text.
                Assert.True(RatingFixture.WaitFor(() => RatingFixture.StubLogSince(log).Contains("xdg-open [" + url + "]")), RatingFixture.StubLogSince(log));
            }
            finally
            {
                // Restores the shipped customization for the other tests.
                CustomizeClient.Init(fx.ShippedXml, null);
            }
        }

        [Fact]
        public void NoShowAgain_ShownOnceRated_IsKept_AndStartByPrcThenStartsNothing()
        {
            using (var form = new StarRatingGuideForm())
            {
                form.Show();
                Assert.False(RatingFixture.Find(form, "optionCheckBox").Visible);
            }
            RatingConfig.GetInstance().HasRated = true;
            using (var form = new StarRatingGuideForm())
            {
                form.Show();
                Assert.True(RatingFixture.Find(form, "optionCheckBox").Visible);
                // The click records HasSelectNoShowAgain in the in-process config, which writes it
                // to the ini.
                RatingFixture.Click(form, "optionCheckBox");
            }
            Assert.True(RatingConfig.GetInstance().HasSelectNoShowAgain);

            // Same file-name pattern as the fixture's ini, but with key NoShow and under the
            // children's config folder, so the child reads the saved choice.
            string ini = Path.Combine(fx.ChildConfig, "Syromex", "Dr.Fone", "Rating", "drfone_NoShow_Rating.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.Copy(fx.IniPath, ini);
            using (Process host = fx.Run("Host.exe", "NoShow"))
                Assert.True(host.WaitForExit(30000) && host.ExitCode == 0);
            // A false result means no program with key NoShow appeared within 3 seconds.
            Assert.False(RatingFixture.WaitFor(() => fx.FindProgram("NoShow") != 0, 3));
        }

        [Fact]
        public void RatingSwitch_FetchesTheMappingOnce_AndStarSixPreselects()
        {
            // The fixture's start-up fetch sent the ini key as the name.
            Assert.Contains("POST http://rating-switch.example/new-updating/get name=RatingTest", fx.Requests);
            Assert.Equal(new[] { 6, 1, 3 }, RatingSwitchHelper.StarInfo.Keys);
            Assert.Equal(new[] { 4, 5, 0 }, RatingSwitchHelper.StarInfo.Values.Select(s => s.new_value));

            // The reference is kept so that a replaced dictionary shows a new fetch has finished.
            var before = RatingSwitchHelper.StarInfo;
            int requests = fx.Requests.Length;
            RatingSwitchHelper.Instance.Start();
            RatingSwitchHelper.Instance.Start();
            Assert.True(RatingFixture.WaitFor(() => RatingSwitchHelper.StarInfo != before));
            // Two Start calls must add exactly one request.
            Assert.Equal(requests + 1, fx.Requests.Length);

            using (var form = new StarRatingGuideForm())
            {
                form.Show();
                // Key 6 maps to 4, so the form opens with four stars checked and with the tip for
                // four stars.
                Assert.True(((CheckBox)RatingFixture.Find(form, "fourStar")).Checked);
                Assert.False(((CheckBox)RatingFixture.Find(form, "fiveStar")).Checked);
                Assert.Equal("Amazing!", RatingFixture.Find(form, "tiplbl").Text);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ShowRatingForm_ShowsTheDialogModallyOverTheHost(bool isPurchased)
        {
            int events = fx.Events().Length;
            Form dialog = null;
            bool modal = false;
            Exception error = null;
            using (var host = new Form())
            using (var timer = new Timer { Interval = 100 })
            {
                // ShowRatingForm blocks until the dialog closes, so the timer, ticking on this
                // thread's message loop while the dialog is modal, finds the dialog and drives it.
                host.Show();
                timer.Tick += (s, e) =>
                {
                    dialog = Application.OpenForms.OfType<StarRatingGuideForm>().FirstOrDefault();
                    if (dialog == null)
                        return;
                    timer.Stop();
                    // Checked before the click, while the dialog is still open.
                    modal = dialog.Modal && dialog.Owner == host;
                    try
                    {
                        RatingFixture.Click(dialog, "twoStar");
                        ((Button)RatingFixture.Find(dialog, "submitBtn")).PerformClick();
                    }
                    catch (Exception ex)
                    {
                        // Closing the dialog on failure lets ShowRatingForm return, so the test
                        // reports the error instead of hanging.
                        error = ex;
                        dialog.Close();
                    }
                };
                timer.Start();
                StartRatingExeHelper.ShowRatingForm(host, isPurchased);
                Assert.Null(error);
                Assert.True(modal && dialog.IsDisposed);
            }
            // Only a purchased user's rating is tracked; here it is the unmapped two-star value.
            Assert.Equal(isPurchased ? new[] { "Do_Rating\tRatingTest_Rate\t2" } : new string[0], fx.Events().Skip(events));
        }
    }
}
