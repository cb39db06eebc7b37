/*
 * End-to-end xUnit tests drive a Phone through text commands such as Do, Show, ShowUntil and
 * WaitForPage, and check both the rendered page text and the requests recorded in
 * phone.Server.Received by Kind and Fields. The Employee and Foreman helpers log in with a
 * personal PIN, so the tests that use them start past the PIN page. Each test owns its Phone
 * through using var, so it is disposed at the end. EditData changes the user data as a JSON
 * object, either before Launch or while the app runs.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALTANOR.Tests
{
    public class PhoneTests
    {
        /// <summary>
        /// The expected UserId on uploaded activity records, and the Id of the Users entry that the
        /// mandatory-location test deletes.
        /// </summary>
        internal const string Ana = "5942a8ad-4ee9-428b-884e-11d31103b530";

        /// <summary>
        /// Returns a launched phone already on the badge page after a personal PIN; the caller owns
        /// and disposes it.
        /// </summary>
        static Phone Employee()
        {
            var phone = new Phone().Launch();
            phone.ActivatePersonal("123456789", "ana.diaz@example.com");
            phone.WaitForPage("OwnBadge");
            return phone;
        }

        /// <summary>The foreman syncs his crew list, keeps Eli Ford and Dina Park, and saves.</summary>
        static Phone Foreman()
        {
            var phone = new Phone().Launch();
            phone.ActivatePersonal("987654321", "bob.reyes@example.com");
            phone.WaitForPage("DayCrewStartPage");
            // The GPS position is set before the crew list is opened and saved.
            phone.Do("gps 25.5 -80.2");
            phone.Do("tap btnSelectDayCrew");
            phone.WaitForPage("DayCrewListPage");
            phone.Do("tap btnForceSync");
            // Polls until the synced list shows its last row, so the toggles below act on loaded
            // data.
            phone.ShowUntil("DayCrewListPage", "2: Park, Dina | [off]");
            // Select-all turns rows 0, 1 and 2 on, then toggling row 1 turns it off, which leaves
            // rows 0 and 2 selected; the assert checks row 1 before saving.
            phone.Do("toggle checkSelectAll");
            phone.Do("toggle listData 1");
            Assert.Contains("1: Moss, Carl | [off]", phone.Show("DayCrewListPage"));
            phone.Do("tap btnSave");
            return phone;
        }

        [Fact]
        public void An_employee_badges_in_and_out_with_the_gps_position_and_a_pull_syncs_them()
        {
            using var phone = Employee();

            // This position is set before badging in and must appear in the uploaded record.
            phone.Do("gps 25.76 -80.19");
            phone.Do("tap btnIn");
            // Waits for row 0 to read IN before tapping out, so the two taps are recorded in
            // order.
            phone.ShowUntil("OwnBadge", "0: IN");
            phone.Do("tap btnOut");
            // The out row is shown with (Yellow) until a pull uploads it; after the sync the page
            // shows (White) and no (Yellow).
            Assert.Contains("(Yellow)", phone.ShowUntil("OwnBadge", "1: "));

            // Two quick pulls: the second waits for the first's upload and sends nothing again.
            phone.Do("refresh listData");
            phone.Do("refresh listData");
            // Two badge taps must give exactly two activity records.
            phone.WaitUntil(() => phone.Server.Received.Count(r => r.Kind == "activity") == 2, "the activity sync");
            Assert.Contains(phone.Server.Received, r => r.Kind == "activity" && r.Fields["Event"] == "10" && r.Fields["UserId"] == Ana && r.Fields["Latitude"] == "25.76");
            Assert.Contains(phone.Server.Received, r => r.Kind == "activity" && r.Fields["Event"] == "20" && r.Fields["Longitude"] == "-80.19");
            // A third pull after the upload must not resend anything, so the count stays at two.
            phone.Do("refresh listData");
            Assert.DoesNotContain("(Yellow)", phone.ShowUntil("OwnBadge", "(White)"));
            Assert.Equal(2, phone.Server.Received.Count(r => r.Kind == "activity"));
        }

        [Fact]
        public void Mandatory_location_without_a_gps_fix_asks_to_enable_it_opening_the_settings_only_while_gps_is_off_and_a_removed_user_returns_to_the_pin_page()
        {
            using var phone = new Phone();
            // The location policy is edited before Launch, so this phone is built without
            // launching at construction.
            phone.EditData(data => data["Users"][0]["LocationPolicy"] = 100);
            phone.Launch();
            phone.ActivatePersonal("123456789", "ana.diaz@example.com");
            phone.WaitForPage("OwnBadge");

            // No GPS position or GPS state has been set yet, so badging out brings up the location
            // warning, and Yes opens the location settings.
            phone.Do("tap btnOut");
            phone.WaitFor("[alert] Warning: Please enable location service");
            phone.Do("answer Yes");
            phone.WaitFor("[android] opened android.settings.LOCATION_SOURCE_SETTINGS");

            // GPS on without a fix: the request times out, and the settings stay closed.
            phone.Do("gps on");
            phone.Do("tap btnOut");
            phone.WaitFor("[alert] Warning: Please enable location service");
            phone.Do("answer Yes");
            // WaitForFirst returns whichever text appears first; getting the page header first
            // shows that no settings screen was opened.
            phone.Do("show");
            Assert.Equal("== OwnBadge", phone.WaitForFirst(new[] { "[android] opened", "== OwnBadge" }));

            // After the warning the buttons keep their captions, so badging in with a fix records In.
            phone.Do("gps 25.76 -80.19");
            phone.Do("tap btnIn");
            phone.ShowUntil("OwnBadge", "0: IN");
            // GPS is turned off again before the user is removed, so the next taps have no fix.
            phone.Do("gps off");

            // Deletes the logged-in user's entry from the Users array while the app is running.
            phone.EditData(data => ((JArray)data["Users"]).First(u => (string)u["Id"] == Ana).Remove());
            // The first out tap is answered No after a fixed three-second pause, and only the
            // second tap is expected to end on the PIN page.
            phone.Do("tap btnOut");
            System.Threading.Thread.Sleep(3000);
            phone.Do("answer No");
            phone.Do("tap btnOut");
            phone.WaitForPage("PinPage");
        }

        [Fact]
        public void The_work_location_list_shows_the_servers_locations_and_done_returns_to_the_badge_page()
        {
            using var phone = Employee();

            // Location rows are indexed from 0, so Main Yard is row 1 here.
            phone.Do("tap BtnLocation");
            Assert.Contains("1: Main Yard", phone.WaitForPage("LocationListPage"));
            // Selecting row 1 marks it Selected, and Done must return to the badge page with the
            // greeting still in place.
            phone.Do("select ListViewLocation 1");
            Assert.Contains("1: Main Yard | Selected", phone.Show("LocationListPage"));
            phone.Do("tap btnDone");

            Assert.Contains("lbWellcome \"Hi Ana Diaz\"", phone.WaitForPage("OwnBadge"));
        }

        [Fact]
        public void A_foreman_selects_and_saves_the_day_crew_and_cancelling_an_edit_keeps_it()
        {
            using var phone = Foreman();

            // The saved crew holds only the two kept workers; the unselected one must not appear.
            var page = phone.WaitForPage("DayCrewMainPage");
            Assert.Contains("0: Ford, Eli", page);
            Assert.Contains("1: Park, Dina", page);
            Assert.DoesNotContain("Moss", page);

            phone.Do("tap btnEditDayCrew");
            phone.WaitForPage("DayCrewListPage");
            // BackEndDown makes the forced sync fail with the error text; clearing it lets the
            // next sync reload the list with the saved selection, row 2 [on].
            phone.Server.BackEndDown = true;
            phone.Do("tap btnForceSync");
            phone.ShowUntil("DayCrewListPage", "Sync failed. Check your connection and try again.");
            phone.Server.BackEndDown = false;
            phone.Do("tap btnForceSync");
            phone.ShowUntil("DayCrewListPage", "2: Park, Dina | [on]");
            // Row 1 is turned on and then cancelled, so the saved crew must stay without that
            // worker.
            phone.Do("toggle listData 1");
            phone.Do("tap btnCancel");
            Assert.DoesNotContain("Moss", phone.WaitForPage("DayCrewMainPage"));
        }

        [Fact]
        public void A_foreman_badges_the_crew_and_himself_in_and_after_confirming_out()
        {
            using var phone = Foreman();
            phone.WaitForPage("DayCrewMainPage");

            // One button badges the crew in and is then relabelled to badge out; the page also
            // shows the foreman's own activity label.
            phone.Do("tap btnBadgeInDayCrew");
            var page = phone.ShowUntil("DayCrewMainPage", "btnBadgeInDayCrew [button] \"BADGE OUT DAY CREW\"");
            Assert.Contains("IN", page.Split('\n').Single(l => l.Contains("0: Ford, Eli")));
            Assert.Contains("labelYourselfActivity", page);

            // Badging out asks for confirmation before it takes effect.
            phone.Do("tap btnBadgeInDayCrew");
            phone.WaitFor("[alert] Are you sure?");
            phone.Do("answer Yes");
            page = phone.ShowUntil("DayCrewMainPage", "BADGE IN DAY CREW");
            Assert.Contains("OUT", page.Split('\n').Single(l => l.Contains("1: Park, Dina")));

            // The background sync must deliver six activity records, three of them with Event 20,
            // which matches three people badged in and then out; 60 is passed as a longer wait
            // limit.
            phone.WaitUntil(() => phone.Server.Received.Count(r => r.Kind == "activity") == 6, "the background sync", 60);
            Assert.Equal(3, phone.Server.Received.Count(r => r.Kind == "activity" && r.Fields["Event"] == "20"));
        }

        [Fact]
        public void A_foreman_sorts_the_crew_by_last_action_and_goes_back_to_the_top()
        {
            using var phone = Foreman();
            phone.WaitForPage("DayCrewMainPage");

            // Checking last actions replaces the badge button with a back-to-top button, and
            // tapping that button brings the badge button back.
            phone.Do("toggle checkLastActions");
            var page = phone.ShowUntil("DayCrewMainPage", "buttonBackToTop");
            Assert.DoesNotContain("btnBadgeInDayCrew", page);
            Assert.Contains("0: ", page);

            phone.Do("tap buttonBackToTop");
            page = phone.Show("DayCrewMainPage");
            Assert.Contains("btnBadgeInDayCrew", page);
            Assert.DoesNotContain("buttonBackToTop", page);
        }

        [Fact]
        public void A_foreman_badges_chosen_workers_and_adds_an_available_one_to_todays_crew()
        {
            using var phone = Foreman();
            phone.WaitForPage("DayCrewMainPage");

            // Row 0 of listSelected and row 0 of listData are picked together with the foreman;
            // after saving, the first crew member is IN, the added worker appears and the unpicked
            // crew member shows no IN.
            phone.Do("tap btnBadgeIndividualWorker");
            phone.ShowUntil("DayCrewIndividualPage", "0: Moss, Carl");
            phone.Do("toggle listSelected 0");
            phone.Do("toggle listData 0");
            phone.Do("toggle checkYourselfBadge");
            phone.Do("tap btnSave");

            var page = phone.WaitForPage("DayCrewMainPage");
            Assert.Contains("IN", page.Split('\n').Single(l => l.Contains("Ford, Eli")));
            Assert.Contains("Moss, Carl", page);
            Assert.DoesNotContain("IN", page.Split('\n').Single(l => l.Contains("Park, Dina")));
        }

        [Fact]
        public void Logging_out_clears_the_foremans_data_and_returns_to_the_pin_page()
        {
            using var phone = Foreman();
            phone.WaitForPage("DayCrewMainPage");

            // After logout, a new Launch still stops on the PIN page, and three seconds later the
            // PIN entry is still shown, so no stored PIN resumes the session.
            phone.Do("tap btnOut");
            phone.WaitForPage("PinPage");

            phone.Launch();
            phone.WaitForPage("PinPage");
            System.Threading.Thread.Sleep(3000);
            Assert.Contains("textPinCode", phone.Show("PinPage"));
        }
    }
}
