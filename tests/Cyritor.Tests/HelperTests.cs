/*
 * Checks three helpers that need no server: the OData query ODataHelper builds for the issue list
 * from a filter, a keyword and paging; the addresses and cache version a Setting reports, and how
 * environment variables change them; and the 22-character IFC form IfcGuid makes from a Guid. The
 * Setting test changes process-wide environment variables and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using Cyritor.Class;
using Cyritor.Helper;
using Cyritor.Models;
using Cyritor.Shared.Filters;
using Xunit;

namespace Cyritor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void IssueEndpointJoinsFiltersKeywordAndPaging()
        {
            var filter = new IssueFilterSettingsDto
            {
                CreationDateAfter = new DateTime(2024, 5, 1, 8, 30, 0),
                StatusIds = new List<string> { "a", "b" },
                TagIds = new List<string> { "t1", "t2" },
                FloorMetaDataIds = new List<string> { "f1", "f2" },
                Ids = new List<string> { "x", "y" },
            };

            // Worked example: the clauses come in a fixed order (creation date, statuses, floors,
            // tags, ids, keyword), all joined by 'and'. "O'Neil" is lowered to o'neil, its quote
            // is doubled for OData and then URL-encoded to %27%27. The date is written with a Z
            // suffix, and top=20 and skip=40 follow the orderby.
            Assert.Equal("issue?filter=creationDate ge 2024-05-01T08:30:00Z and ((issueStatus eq 'a') or (issueStatus eq 'b'))"
                + " and floors/any(floors: floors eq 'f1' or floors eq 'f2') and tags/any(tags: tags eq 't1' or tags eq 't2') and id in ('x','y')"
                + " and ((contains(tolower(title),'o%27%27neil')) or (contains(tolower(description), 'o%27%27neil')))&orderby=editDate desc&top=20&skip=40",
                ODataHelper.GetEndpointForIssue(filter, "O'Neil", 20, 40));
            // A keyword made only of digits adds an issueNumber comparison. With a null filter and
            // no paging arguments, neither top nor skip appears.
            Assert.Equal("issue?filter=((contains(tolower(title),'12')) or (contains(tolower(description), '12')) or (issueNumber eq 12))&orderby=editDate desc",
                ODataHelper.GetEndpointForIssue(null, "12"));
            // An empty filter adds no clauses, but the '&' before orderby still follows 'issue?'.
            Assert.Equal("issue?&orderby=editDate desc", ODataHelper.GetEndpointForIssue(new IssueFilterSettingsDto()));
        }

        [Fact]
        public void SettingKeepsItsAddressesUnlessTheEnvironmentOverridesThem()
        {
            // The current values are saved so the finally block can restore them, because
            // ServerFixture sets these same variables for the service tests.
            var api = Environment.GetEnvironmentVariable("CYRITOR_API_URL");
            var sync = Environment.GetEnvironmentVariable("CYRITOR_SYNC_URL");
            try
            {
                // With both variables unset, Setting falls back to its built-in addresses.
                Environment.SetEnvironmentVariable("CYRITOR_API_URL", null);
                Environment.SetEnvironmentVariable("CYRITOR_SYNC_URL", null);
                var setting = new Setting("app", Language.German);
                Assert.Equal("https://api.cyritor.example/api/", setting.ApiUrl);
                Assert.Equal("https://sync.cyritor.example/", setting.SyncUrl);
                Assert.Equal("2.0", setting.CacheVersion);

                // The variable is set after the Setting was constructed, yet ApiUrl follows it, so
                // the address is read when the property is used rather than when the object is
                // built.
                Environment.SetEnvironmentVariable("CYRITOR_API_URL", "http://127.0.0.1:5080/api/");
                Assert.Equal("http://127.0.0.1:5080/api/", setting.ApiUrl);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYRITOR_API_URL", api);
                Environment.SetEnvironmentVariable("CYRITOR_SYNC_URL", sync);
            }
        }

        [Fact]
        public void IfcGuidIsTheCompressedTwentyTwoCharacterForm()
        {
            // Guid.Empty gives 22 zeros, and the all-ones Guid gives '3' followed by 21 '$'. These
            // are the two ends of the range: 22 six-bit characters hold 132 bits, so the first
            // character carries only the top two of the Guid's 128 bits.
            Assert.Equal("0000000000000000000000", IfcGuid.ToIfcGuid(Guid.Empty));
            Assert.Equal("3$$$$$$$$$$$$$$$$$$$$$", IfcGuid.ToIfcGuid(new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff")));
        }
    }
}
