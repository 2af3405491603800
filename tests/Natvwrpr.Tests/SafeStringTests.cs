using Xunit;

public unsafe class SafeStringTests
{
    private const int E_INVALIDARG = unchecked((int)0x80070057);
    private const int STRSAFE_E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);

    [Fact]
    public void LengthMustEndWithinBoundAndCopyTruncatesWithInsufficientBuffer()
    {
        uint uiLength;
        char* pwszDest = stackalloc char[10];
        sbyte* pszDest = stackalloc sbyte[10];
        fixed (char* pwszText = "abcdef")
        fixed (sbyte* pszText = new sbyte[] { 104, 101, 108, 108, 111, 0 })
        {
            // The terminator must lie within cchMax, otherwise the length is 0.
            Assert.Equal(0, Module1.GetWideStringLength(pwszText, 7, &uiLength));
            Assert.Equal(6u, uiLength);
            Assert.Equal(E_INVALIDARG, Module1.GetWideStringLength(pwszText, 6, &uiLength));
            Assert.Equal(0u, uiLength);
            Assert.Equal(E_INVALIDARG, Module1.StringLengthWorker(pszText, 5, &uiLength));
            // The destination size must lie in 1..cchMax.
            Assert.Equal(E_INVALIDARG, Module1.GetAnsiStringLengthChecked(pszText, 0, &uiLength, 10));
            Assert.Equal(E_INVALIDARG, Module1.GetWideStringLengthChecked(pwszText, 11, null, 10));
            Assert.Equal(E_INVALIDARG, Module1.StringCchLengthW(null, 10, &uiLength));

            // cchToCopy stops the copy first: no truncation.
            Assert.Equal(0, Module1.CopyWideString(pwszDest, 10, &uiLength, pwszText, 2));
            Assert.Equal("ab", new string(pwszDest));
            // A full destination gives up its last character to the terminator.
            Assert.Equal(STRSAFE_E_INSUFFICIENT_BUFFER, Module1.CopyWideString(pwszDest, 4, &uiLength, pwszText, 10));
            Assert.Equal("abc", new string(pwszDest));
            Assert.Equal(3u, uiLength);
            Assert.Equal(STRSAFE_E_INSUFFICIENT_BUFFER, Module1.StringCopyWorker(pszDest, 4, &uiLength, pszText, 10));
            Assert.Equal("hel", new string(pszDest));
            // The numbered copies report truncation with the same code.
            Assert.Equal(STRSAFE_E_INSUFFICIENT_BUFFER, Module1.CopyWideString2(pwszDest, 2, &uiLength, pwszText, 10));
            Assert.Equal(STRSAFE_E_INSUFFICIENT_BUFFER, Module1.CopyAnsiString2(pszDest, 2, &uiLength, pszText, 10));
            Assert.Equal("h", new string(pszDest));
        }
    }
}
