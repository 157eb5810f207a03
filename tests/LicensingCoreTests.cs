/*
 * Checks the licensing core against one licence read from the test data file. The tests cover
 * which modules and restrictions it holds, how it prints, which tags and features it allows, and
 * how periods, restriction keys and unknown ids behave. Each test gets its own License through the
 * field initializer, because xUnit builds a new class instance per test, so no test sees another's
 * changes. Many expected values are tied to the content of license.xml and to the current date
 * lying after 2001 and before the end of 2099.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarovo.Licensing.Core;
using Brarovo.Licensing.Core.Properties;
using Brarovo.Licensing.Core.Restrictions;
using Xunit;

namespace Brarovo.Tests
{
    public class LicensingCoreTests
    {
        /// <summary>
        /// Read anew for every test, so changing Data/license.xml means changing the expectations
        /// below.
        /// </summary>
        private readonly License license = TestData.ReadLicense();

        [Fact]
        public void LicenseDocumentGivesModulesRestrictionsAndNames()
        {
            // Module ids come back in this order, including the regional features module and
            // 77777, an id with no known name.
            Assert.Equal(new[] { 100, 101, 200, 300, 400, 600, ModuleId.RegionalFeatures, 77777 }, license.GetModuleIds());
            Assert.True(license.IsModulePresent(ModuleId.BackOffice));
            Assert.False(license.IsModulePresent(ModuleId.Kitchen));
            // BackOffice carries exactly these two restrictions in this order, compared by their
            // RestrictionId keys.
            Assert.Equal(new List<RestrictionId> { RestrictionId.ExpireDate, RestrictionId.MaxConnections },
                license.GetModuleRestrictions(ModuleId.BackOffice).Select(r => r.Key).ToList());

            Restriction restriction;
            Assert.True(license.TryGetRestriction(ModuleId.BackOffice, RestrictionId.MaxConnections, out restriction));
            Assert.Equal(5, restriction.Threshold);
            // For a module without the restriction, TryGetRestriction returns false and sets the
            // out value to null.
            Assert.False(license.TryGetRestriction(ModuleId.Kitchen, RestrictionId.MaxConnections, out restriction));
            Assert.Null(restriction);
            Assert.True(license.IsRestrictionPresent(ModuleId.Integration, RestrictionId.ExpireDate));
            Assert.False(license.IsRestrictionPresent(ModuleId.Integration, RestrictionId.MaxConnections));
            // Counts restrictions across all modules together, so adding one to the licence file
            // changes this number.
            Assert.Equal(9, license.GetAllRestrictions().Count());

            // Only module 100 has a name in the licence, so BackOffice falls back to its id as
            // text and GetModuleNames yields just that one pair.
            Assert.Equal("Fast food", license.GetOrDefaultModuleName(ModuleId.FrontOfficeFastFood));
            Assert.Equal("200", license.GetOrDefaultModuleName(ModuleId.BackOffice));
            var name = license.GetModuleNames().Single();
            Assert.Equal(100, name.First);
            Assert.Equal("Fast food", name.Second);
        }

        [Fact]
        public void ToStringPrintsTheReadableLicence()
        {
            // Fixes the culture so dates print as MM/dd/yyyy; the setting stays on this thread
            // after the test ends.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Splitting on both line ending styles keeps the checks independent of
            // Environment.NewLine.
            var lines = license.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // The header line is the resource template filled with 4, so rewording that resource
            // needs no change here.
            Assert.Equal(string.Format(Resources.LicenseTextHeader, 4), lines[0]);
            Assert.Equal("Company                   : Test company", lines[1]);
            Assert.Equal("Hardware id               : HW-0001", lines[2]);
            Assert.Equal("Organization id           : 42", lines[3]);
            Assert.Equal("Description               : Test licence", lines[4]);
            Assert.Equal("Generated                 : 01/02/2026", lines[5]);
            Assert.Equal("", lines[6]);
            // Module 100 prints under its licence name, the others under ModuleId.GetName.
            Assert.Equal("Fast food", lines[7]);
            // A ConnectionsAndExpirations restriction prints its first period after the label and
            // each further period on its own line, aligned to the same column with the label left
            // blank; counts are right-aligned to width three.
            Assert.Equal("  Connections             :  10 (from 01/01/2000 to 01/01/2001)", lines[8]);
            Assert.Equal("                              2 (from 01/01/2000 to 12/31/2099)", lines[9]);
            Assert.Equal("Front office: table service", lines[10]);
            // The first period printed under this module's name is left unchecked.
            Assert.Equal("                              1 (from 01/01/2000 to 12/31/2099)", lines[12]);
            Assert.Equal("Back office", lines[13]);
            Assert.Equal("  Expires                 : 12/31/2099", lines[14]);
            Assert.Equal("  Connections at most     : 5", lines[15]);
            // A period with no end date prints an ellipsis in place of the end; its line position
            // varies, so only its presence is checked.
            Assert.Contains("  Connections             :   4 (from 01/01/2000 to ...)", lines);
            Assert.Contains("  Edition                 : 10", lines);
            // Module 77777 prints under the unknown-module text as the third line from the end.
            Assert.Equal("Unknown module", lines[lines.Length - 3]);
        }

        [Fact]
        public void TagsFollowThePeriodsValidNow()
        {
            // Only tags from periods valid now count; sorting removes any dependence on their
            // order.
            Assert.Equal(new[] { "bar", "front" }, license.GetModuleTagsAllowed(ModuleId.FrontOfficeFastFood).OrderBy(t => t));
            Assert.True(license.IsModuleTagAllowed(ModuleId.FrontOfficeFastFood, "front"));
            // "old" is listed only by a period that is over.
            Assert.False(license.IsModuleTagAllowed(ModuleId.FrontOfficeFastFood, "old"));
            // A valid period without tags allows every tag, whatever other periods list.
            Assert.Null(license.GetModuleTagsAllowed(ModuleId.FrontOfficeTableService));
            Assert.True(license.IsModuleTagAllowed(ModuleId.FrontOfficeTableService, "any"));
            // No ConnectionsAndExpirations restriction allows every tag too.
            Assert.True(license.IsModuleTagAllowed(ModuleId.BackOffice, "any"));
            // Periods that are all over allow none.
            Assert.Empty(license.GetModuleTagsAllowed(ModuleId.Delivery));
        }

        [Fact]
        public void FeaturesComeFromTheRegionalFeaturesEditionMask()
        {
            // Hex "10" enables feature 4 only.
            Assert.True(license.IsFeatureEnabled(4, false));
            // Once the regional features module is present its mask alone decides, so the default
            // of true is ignored for features 0 and 100.
            Assert.False(license.IsFeatureEnabled(0, true));
            Assert.False(license.IsFeatureEnabled(100, true));

            // A licence with no modules has no mask, so IsFeatureEnabled returns whatever default
            // is passed in.
            var withoutModule = new License();
            Assert.True(withoutModule.IsFeatureEnabled(4, true));
            Assert.False(withoutModule.IsFeatureEnabled(4, false));
        }

        [Fact]
        public void PeriodStartsOnItsFirstDayAndEndsAfterItsLastDay()
        {
            // Delivery holds a single restriction whose threshold is a ConnectionsAndExpirations
            // with one period, from 01/01/2000 to 01/01/2001.
            var period = ((ConnectionsAndExpirations) license.GetModuleRestrictions(ModuleId.Delivery).Single().Value.Threshold).List.Single();
            Assert.False(period.IsValidForDate(new DateTime(1999, 12, 31, 23, 59, 59)));
            Assert.True(period.IsValidForDate(new DateTime(2000, 1, 1)));
            // The end date counts as a whole day: any time on it is still valid, and validity
            // stops at the following midnight.
            Assert.True(period.IsValidForDate(new DateTime(2001, 1, 1, 23, 59, 59)));
            Assert.False(period.IsValidForDate(new DateTime(2001, 1, 2)));
        }

        [Fact]
        public void RestrictionKeysAreEqualByModuleAndRestriction()
        {
            // Equality and hash code both use module id and restriction id together, so keys built
            // separately find the same dictionary entry.
            var key = new RestrictionKey(100, RestrictionId.ExpireDate);
            Assert.Equal(new RestrictionKey(100, RestrictionId.ExpireDate), key);
            Assert.Equal(new RestrictionKey(100, RestrictionId.ExpireDate).GetHashCode(), key.GetHashCode());
            Assert.NotEqual(new RestrictionKey(101, RestrictionId.ExpireDate), key);
            Assert.NotEqual(new RestrictionKey(100, RestrictionId.MaxConnections), key);
            // Comparing with null returns false instead of throwing.
            Assert.False(key.Equals((object) null));
        }

        [Fact]
        public void UnknownIdsPrintTheUnknownName()
        {
            // Unknown ids fall back to resource texts; the last check pins the English text, so it
            // assumes the neutral resource set.
            Assert.Equal(Resources.ModuleUnknown, ModuleId.GetName(77777));
            Assert.Equal(Resources.RestrictionUnknown, ((RestrictionId) 77).GetName());
            Assert.Equal("Unknown restriction", Resources.RestrictionUnknown);
        }
    }
}
