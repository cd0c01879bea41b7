/*
 * Sets out VersionComparer's rules with data-driven cases. Versions compare segment by segment, a
 * missing segment counts as zero, and blank or non-numeric input is neither newer nor equal.
 */
using Xunit;

namespace MMInstaller.Tests;

public class VersionComparerTests
{
    /// <summary>
    /// For example, "3.1" against "3.1.1" compares 0 with 1 in the third segment, so an update is
    /// required. With the two swapped, none is required.
    /// </summary>
    [Theory]
    [InlineData("3.1.0", "3.2.0", true)]
    [InlineData("3.2.0", "3.1.9", false)]
    [InlineData("3.1.0", "3.1.0", false)]
    [InlineData("3.1", "3.1.1", true)]
    [InlineData("3.1.1", "3.1", false)]
    public void IsUpdateRequired_ComparesSegmentBySegment(string current, string newVersion, bool expected)
    {
        Assert.Equal(expected, VersionComparer.IsUpdateRequired(current, newVersion));
    }

    [Theory]
    [InlineData("3.1.0", "3.1.0", true)]
    [InlineData("3.1.0", "3.1.1", false)]
    [InlineData("3.1", "3.1.0", true)]
    public void AreVersionsEqual_TreatsMissingSegmentsAsZero(string version1, string version2, bool expected)
    {
        Assert.Equal(expected, VersionComparer.AreVersionsEqual(version1, version2));
    }

    [Theory]
    [InlineData("", "3.1.0")]
    [InlineData("3.1.0", "Margin Master Files Found")]
    public void BlankOrNonNumericVersions_AreNeitherNewerNorEqual(string current, string newVersion)
    {
        Assert.False(VersionComparer.IsUpdateRequired(current, newVersion));
        Assert.False(VersionComparer.AreVersionsEqual(current, newVersion));
    }
}
