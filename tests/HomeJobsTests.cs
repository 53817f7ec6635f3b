/*
 * Covers the home screen: the update check, the licence code form, stored code files, guest entry,
 * code release, outgoing links and panels. Each test resets with Play.Fresh or StartLoggedIn, may
 * bring up the test server with Play.ServerUp, then starts the app and reads dialogs and panels
 * from Play.Show. Stored code files are encrypted with the code key and auth value and hold four
 * fields separated by semicolons. Outgoing links are checked as printed OpenURL lines, not opened.
 */
using System;
using System.IO;
using com.pelvania.common.utils;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class HomeJobsTests
    {
        /// <summary>
        /// Returns what Play.Start prints, for tests that want it.
        /// </summary>
        static string Home()
        {
            Play.Fresh();
            return Play.Start();
        }

        [Fact]
        public void UpdateWindowOnlyForANewerServerVersionAndItsOkOpensTheDownload()
        {
            Play.Fresh();
            // The first server version gives no window and the second does; Ok must print an
            // OpenURL for the standalone download.
            Play.ServerUp("1.0.0");
            Play.Start();
            Assert.DoesNotContain("Update available", Play.Show());

            Play.ServerUp("5.1.10");
            Play.Start();
            Assert.Contains("DialogTitle: Update available", Play.Show());
            Assert.Contains("OpenURL " + Utils.standalone_app, Play.Do("click OkButton"));

            // A reply that is no version is logged as a failed request is, not thrown.
            var logged = new System.Collections.Generic.List<LogType>();
            // The previous sink is kept and restored before asserting, so only this start's log
            // types are collected.
            var sink = Debug.Sink;
            Debug.Sink = (type, text) => logged.Add(type);
            Play.ServerUp("<html>Moved</html>");
            Play.Start();
            Debug.Sink = sink;
            Assert.DoesNotContain(LogType.Exception, logged);
        }

        [Fact]
        public void CodeNotOfTheFormNameNumberIsIncorrectAndAnEmptyCodeDoesNothing()
        {
            Home();
            // An empty code shows no error at all.
            Play.Do("click ValidateButton");
            Assert.DoesNotContain("ErrorText", Play.Show());
            // Without a dash, or with a non-number after it, the code is rejected locally and no
            // login happens.
            Play.Do("type CodeInput ABC", "click ValidateButton");
            Assert.Contains("ErrorText: The code is not correct.", Play.Show());
            Play.Do("type CodeInput ABC-X", "click ValidateButton");
            Assert.Contains("ErrorText: The code is not correct.", Play.Show());
            Assert.False(Utils.logged);
        }

        [Fact]
        public void TheLicenceServerRefusesACode()
        {
            Home();
            // ServerUp with no argument refuses the code; no code file may be written.
            Play.ServerUp();
            Play.Do("type CodeInput ABC-3", "key Return");
            Assert.Contains("ErrorText: The code is not correct.", Play.Show());
            Assert.False(Utils.logged);
            Assert.False(File.Exists(Utils.local_path + Utils.code_data));
        }

        [Fact]
        public void NoServerGivesTheInternetError()
        {
            Home();
            // KeypadEnter submits like Return; with no server the internet dialog shows instead of
            // the code error.
            Play.Do("type CodeInput ABC-3", "key KeypadEnter");
            Assert.Contains("DialogText: No internet connection.", Play.Show());
            Assert.False(Utils.logged);
        }

        [Fact]
        public void AtStartWithoutCodeFileTheCodeFieldIsFocused()
        {
            Play.Fresh();
            Play.Start();
            Assert.Equal("CodeInput", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void AnExpiredCodeFileOfflineShowsExpiredAndStaysBehindTheCheck()
        {
            Play.Fresh();
            // An expired stored code offline shows the expired dialog, and Accept returns to the
            // login panel.
            File.WriteAllText(Utils.local_path + Utils.code_data, Encryption.SimpleEncrypt("ABC-3;2020-01-01;2019-12-01;2019-12-30", Utils.encryption_key_code, Utils.encryption_auth_code));
            Play.Start();
            Assert.Contains("DialogText: Your code has expired.", Play.Show());
            Assert.False(Utils.logged);
            Play.Do("click AcceptButton");
            Assert.Contains("[LoginPanel]", Play.Show());
        }

        [Fact]
        public void ACodeFilePastItsCheckDeadlineOfflineAsksToCheckOnline()
        {
            Play.Fresh();
            // Dates are built from today, one a year ahead and one ten days back, so the test
            // never ages.
            string future = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"), past = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd");
            File.WriteAllText(Utils.local_path + Utils.code_data, Encryption.SimpleEncrypt("ABC-3;" + future + ";" + past + ";" + past, Utils.encryption_key_code, Utils.encryption_auth_code));
            Play.Start();
            Assert.Contains("DialogText: Your code could not be checked for a month.", Play.Show());
            Assert.False(Utils.logged);
        }

        [Fact]
        public void GuestSeesTheGuestWindowThenTheTrialBanner()
        {
            Home();
            Play.Do("click GuestButton");
            Assert.Contains("DialogText: You are entering as a guest", Play.Show());
            Play.Do("click OkButton");
            string screen = Play.Show();
            Assert.Contains("button TrialBanner", screen);
            // A guest gets the trial banner and no release button.
            Assert.DoesNotContain("ReleaseCodeButton", screen);
            Assert.DoesNotContain("[LoginPanel]", screen);
            Assert.True(Utils.guest);
        }

        [Fact]
        public void ReleasingTheCodeFailsWithoutCodeFileAndWithTheRefusingServer()
        {
            Play.StartLoggedIn();
            Play.Do("click ReleaseCodeButton");
            Assert.Contains("DialogText: Release the code from this device?", Play.Show());
            // With no code file, release fails even after confirming.
            Play.Do("click OkButton");
            Assert.Contains("DialogText: The code could not be released.", Play.Show());

            Play.Do("click AcceptButton");
            Play.ServerUp();
            // With the refusing server and a stored code, release still fails and the file stays.
            File.WriteAllText(Utils.local_path + Utils.code_data, Encryption.SimpleEncrypt("ABC-3;2030-01-01;2020-12-01;2020-12-30", Utils.encryption_key_code, Utils.encryption_auth_code));
            Play.Do("click ReleaseCodeButton", "click OkButton");
            Assert.Contains("DialogText: The code could not be released.", Play.Show());
            Assert.True(File.Exists(Utils.local_path + Utils.code_data));
        }

        [Fact]
        public void EveryLinkOpensItsAddress()
        {
            Play.StartLoggedIn();
            string printed = Play.Do("click LogoButton", "click Banner0", "click Banner1", "click Banner2", "click UnlockButton",
                "click PricingButton", "click WindowsButton", "click AndroidButton", "click ContactButton", "click ExamplesButton", "click InAppsButton",
                "click SocialButton", "click FacebookButton", "click YouTubeButton", "click TwitterButton", "click InstagramButton", "click LinkedInButton", "click MailButton");
            // Split gives one more piece than there are OpenURL lines: 18 clicks print 17, since
            // SocialButton toggles a panel.
            Assert.Equal(17, printed.Split("OpenURL ").Length - 1);
            Assert.Contains("OpenURL http://product.example/pricing.html", printed);
            Assert.Contains("OpenURL mailto:enroll@product.example", printed);
        }

        [Fact]
        public void ExitEndsThePlayer()
        {
            Play.StartLoggedIn();
            Play.Do("click ExitButton");
            // Host.Quit records the quit request.
            Assert.True(Host.Quit);
        }

        [Fact]
        public void ScanProjectsOpensTheViewerToScan()
        {
            Play.StartLoggedIn();
            Play.Do("click ScanButton");
            // The viewer opens as build index 1 on the QR panel.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.Contains("[QRPanel]", Play.Show());
        }

        [Fact]
        public void CreateAvatarOpensTheMediaLibraryInAvatarMode()
        {
            Play.StartLoggedIn();
            Play.Do("click AvatarButton");
            // Avatar creation opens build index 5 with Utils.createAvatar set.
            Assert.Equal(5, SceneManager.GetActiveScene().buildIndex);
            Assert.True(Utils.createAvatar);
        }

        [Fact]
        public void VersionPanelShowsOnceAndTheSocialPanelToggles()
        {
            Play.Fresh();
            Play.LoggedIn();
            // The version key starts at 0; showing the panel sets it to 1, so the next start skips
            // it.
            PlayerPrefs.SetInt("version510", 0);
            Play.Start();
            Assert.Contains("[VersionPanel]", Play.Show());
            Assert.Equal(1, PlayerPrefs.GetInt("version510"));
            Play.Start();
            Assert.DoesNotContain("[VersionPanel]", Play.Show());
            // Each SocialButton click toggles the social panel.
            Play.Do("click SocialButton");
            Assert.Contains("[SocialPanel]", Play.Show());
            Play.Do("click SocialButton");
            Assert.DoesNotContain("[SocialPanel]", Play.Show());
        }
    }
}
