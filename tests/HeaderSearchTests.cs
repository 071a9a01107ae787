/*
 * Locate returns the first index where the whole prefix matches, 2 here, and a negative value when
 * the bytes hold it only in reverse.
 */
using Xunit;
using ZALDATO.Bike;

public class HeaderSearchTests
{
    [Fact]
    public void LocateFindsFirstPrefixOrNegative()
    {
        byte[] prefix = { 0xAD, 0xDA };
        Assert.Equal(2, HeaderSearch.Locate(new byte[] { 0xAD, 0x00, 0xAD, 0xDA, 0xAD, 0xDA }, prefix));
        Assert.True(HeaderSearch.Locate(new byte[] { 0xDA, 0xAD }, prefix) < 0);
    }
}
