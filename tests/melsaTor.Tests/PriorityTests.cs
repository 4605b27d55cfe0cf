/*
 * Tests the priority rules that live both in the shared BM.prios list and in the registry,
 * covering reordering, deletion, read-back, matching, execution gating, and file backup and
 * restore. Each test builds its rules through Add, which puts a rule in the list and also saves
 * it, so memory and storage start out matching. StoredSender then reads a rule back by its number
 * from storage, which lets the tests confirm that moves and restores reached the registry and not
 * just the in-memory objects. TestState clears both the list and the keys around each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using melsaTor.Model;
using BM = melsaTor.BusylightManager.BusylightManager;

namespace melsaTor.Tests
{
    public class PriorityTests : TestState
    {
        /// <summary>
        /// The rule goes into BM.prios and is then saved. Because names comes after the optional
        /// parameters, a caller who wants to pass event names must also pass eventtype and enabled
        /// by position, as the matching test does.
        /// </summary>
        static Priority Add(int prio, string sender, string eventtype = null, bool enabled = true, params string[] names)
        {
            var p = new Priority { prio = prio, sender = sender, eventtype = eventtype, enabled = enabled, eventnames = names.ToList() };
            BM.prios.Add(p);
            p.SaveToRegistry();
            return p;
        }

        static string StoredSender(int prio)
        {
            // A new Priority is built from the stored key with this number, so the result reflects
            // what the registry holds, not any object in the list.
            return new Priority(prio.ToString()).sender;
        }

        [Fact]
        public void UpSwapsWithTheNextHigherRuleAndStoresTheNumbers()
        {
            // The numbers 1, 3 and 5 leave gaps, so moving 5 up must swap it with 3, the nearest
            // higher rule, rather than change it to 4.
            Add(1, "Outlook");
            Priority http = Add(3, "HTTP");
            Priority manual = Add(5, "Manual Changer");

            BM.priority_up(manual);

            Assert.Equal(new[] { 3, 5 }, new[] { manual.prio, http.prio });
            Assert.Equal("Manual Changer", StoredSender(3));
            Assert.Equal("HTTP", StoredSender(5));
        }

        [Fact]
        public void DownSwapsWithTheNextLowerRuleAndStoresTheNumbers()
        {
            // Moving 1 down must swap it with 3, the nearest lower rule, even though 2 is unused.
            Priority outlook = Add(1, "Outlook");
            Priority http = Add(3, "HTTP");
            Add(5, "Manual Changer");

            BM.priority_down(outlook);

            Assert.Equal(new[] { 3, 1 }, new[] { outlook.prio, http.prio });
            Assert.Equal("Outlook", StoredSender(3));
            Assert.Equal("HTTP", StoredSender(1));
        }

        [Fact]
        public void TopCannotGoUpAndBottomCannotGoDown()
        {
            Priority top = Add(1, "Outlook");
            Priority bottom = Add(2, "HTTP");

            // With only two rules, moving the top one up and the bottom one down must leave both
            // numbers at 1 and 2.
            BM.priority_up(top);
            BM.priority_down(bottom);

            Assert.Equal(new[] { 1, 2 }, new[] { top.prio, bottom.prio });
        }

        [Fact]
        public void DeleteRemovesTheRuleAndItsStoredKey()
        {
            Add(1, "Outlook");
            Priority http = Add(2, "HTTP");

            BM.priority_delete(http);

            Assert.Equal(new[] { 1 }, BM.prios.Select(p => p.prio));
            // The deleted rule must also lose its subkey "2" under BusylightPriorities, not just
            // its list entry.
            Assert.DoesNotContain("2", Registry.GetSubkeyList("BusylightPriorities"));
        }

        [Theory]
        [InlineData(null)]        // any event type is stored as "*"
        [InlineData("Presence")]
        public void StoredRuleReadsBack(string eventtype)
        {
            var stored = new Priority { prio = 4, sender = "HTTP", eventtype = eventtype, enabled = false, IsAlertPriority = false, eventnames = { "Busy", "Away" } };
            stored.SaveToRegistry();

            // A null event type must read back as null. Both flags are false, so each must come
            // back from storage rather than from a default of true.
            var read = new Priority("4");

            Assert.Equal(new object[] { "HTTP", eventtype, false, false }, new object[] { read.sender, read.eventtype, read.enabled, read.IsAlertPriority });
            Assert.Equal(new[] { "Busy", "Away" }, read.eventnames);
        }

        [Theory]
        [InlineData("http", "Presence", "Busy", 2)]      // sender case-insensitive, listed name
        [InlineData("HTTP", "Presence", "Away", 4)]      // name not listed: next rule, any type
        [InlineData("HTTP", null, "Busy", 2)]            // no event type: any rule's type
        [InlineData("Outlook", "Presence", "Busy", 0)]   // only rule is disabled
        public void FindMyPriorityTakesTheFirstMatchingEnabledRule(string sender, string type, string name, int expected)
        {
            // Rule 1 is disabled, rule 2 accepts only Presence with "Busy", and rule 4 accepts any
            // type and name. For example, "HTTP"/Presence/"Away" skips rule 1 because it is
            // disabled and rule 2 because the name is not listed, so it lands on 4.
            Add(1, "Outlook", null, false);
            Add(2, "HTTP", "Presence", true, "Busy");
            Add(4, "HTTP");

            Priority found = BM.FindMyPriority(sender, type, name);

            // No match gives null, which is mapped to 0 so that it fits the int column.
            Assert.Equal(expected, found?.prio ?? 0);
        }

        [Theory]
        [InlineData(true, 1, true, false)]    // higher running rule blocks
        [InlineData(true, 1, false, true)]    // disabled higher rule does not
        [InlineData(true, 5, true, true)]     // lower running rule does not
        [InlineData(false, 5, true, false)]   // own rule disabled
        public void CanExecuteOnlyWithoutRunningHigherRule(bool myEnabled, int otherPrio, bool otherEnabled, bool expected)
        {
            Priority mine = Add(3, "HTTP", null, myEnabled);
            // Setting status_set marks the other rule as running. Rule 3 is blocked only when that
            // running rule is enabled and has a higher priority, here 1.
            Add(otherPrio, "Outlook", null, otherEnabled).blstatus.status_set = true;

            Assert.Equal(expected, BM.CanExecute(mine));
        }

        [Fact]
        public void SavedPrioritiesRestore()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The alert flag is set on the returned object after Add has already saved it, so
                // the backup has to carry it.
                Add(1, "Outlook", "Notification", true, "New Mail").IsAlertPriority = true;
                Add(2, "HTTP", "Presence", false, "Busy");
                BM.SavePriorities(file);
                // The list is replaced by a different rule 1, so the restore must overwrite it
                // rather than merge. Manual Changer must be gone afterwards, both from the list
                // and from stored key 1.
                BM.prios.Clear();
                Add(1, "Manual Changer");

                BM.RestorePriorities(file);

                Assert.Equal(new[] { "1 Outlook Notification True True New Mail", "2 HTTP Presence False False Busy" },
                    BM.sortedprios.Select(Describe));
                Assert.Equal(new[] { "Outlook", "HTTP" }, new[] { StoredSender(1), StoredSender(2) });
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DamagedBackupLeavesThePrioritiesAlone()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The backup is not valid JSON, so the restore must leave both the list and stored
                // rule 1 untouched.
                File.WriteAllText(file, "{ not json");
                Add(1, "Manual Changer");

                BM.RestorePriorities(file);

                Assert.Equal(new[] { "Manual Changer" }, BM.prios.Select(p => p.sender));
                Assert.Equal("Manual Changer", StoredSender(1));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Joins the fields with spaces and the event names with commas. A null event type would
        /// leave an empty field between two spaces.
        /// </summary>
        static string Describe(Priority p)
        {
            return string.Join(" ", p.prio, p.sender, p.eventtype, p.enabled, p.IsAlertPriority, string.Join(",", p.eventnames));
        }
    }
}
