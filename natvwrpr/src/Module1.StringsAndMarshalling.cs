/*
 * Provides low-level helpers for null-terminated strings, native containers, time lookup and
 * managed-to-native string marshalling. The bounded length, copy and format routines each return 0
 * on success or a negative code, and fill an optional length out-parameter. The conversion
 * routines use WideCharToMultiByte or MultiByteToWideChar with code page 65001 twice: once to size
 * a zeroed buffer and once to fill it, then hand the result to a string object and free the
 * buffer. marshal_context keeps a list of holder objects made while marshalling and disposes each
 * one when the context is disposed, which frees the native memory they own. The record structs
 * forward copy-assignment to assignment routines on Module1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.VisualC;

internal unsafe partial class Module1 {
    /// <summary>
    /// Releases a block from the C heap; the conversion routines use it for the temporary buffers
    /// they obtain from calloc.
    /// </summary>
    [DllImport("libc", CallingConvention=CallingConvention.Cdecl, EntryPoint="free", SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void free(void* p0);

    /// <summary>
    /// Fills p2 bytes at p0 with the low byte of p1 and returns p0; the UTF-8 to wide overload
    /// passes a byte count, not a character count.
    /// </summary>
    [DllImport("libc", CallingConvention=CallingConvention.Cdecl, EntryPoint="memset", SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* memset(void* p0, int p1, nuint p2);

    /// <summary>
    /// Returns the current calendar time and also stores it through p0 when p0 is not null.
    /// </summary>
    [DllImport("libc", CallingConvention=CallingConvention.Cdecl, EntryPoint="time", SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern long _time64(long* p0);

    /// <summary>
    /// Converts the time at p0 to a broken-down local time; under standard C the returned tm may
    /// live in shared static storage that a later call overwrites.
    /// </summary>
    [DllImport("libc", CallingConvention=CallingConvention.Cdecl, EntryPoint="localtime", SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern tm* _localtime64(long* p0);

    /// <summary>
    /// Allocates p0 elements of p1 bytes each, zero-filled, or returns null; the conversion
    /// routines rely on the null return to report failure.
    /// </summary>
    [DllImport("libc", CallingConvention=CallingConvention.Cdecl, EntryPoint="calloc", SetLastError=true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* calloc(nuint p0, nuint p1);

    /// <summary>
    /// Returns 1 when the string holds only newline (10), space (32) and tab (9) characters, and 0
    /// otherwise; an empty string counts as blank.
    /// </summary>
    internal static unsafe byte IsBlankLine(sbyte* pszLine) {
        int position;
        byte retVal;
        // A null pointer is reported as not blank rather than blank.
        if (null == pszLine)
        {
            retVal = 0;
        }
        else
        {
            retVal = 1;
            // Stops at the first non-whitespace byte, so "  x\n" returns 0 after looking at three
            // bytes.
            for (position = 0; (0 != pszLine[position]); ++position)
            {
                if ((10 != pszLine[position]) && (32 != pszLine[position]) && (9 != pszLine[position]))
                {
                    retVal = 0;
                    break;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Resets the container through its base layout and returns the same pointer so calls can be
    /// chained.
    /// </summary>
    internal static unsafe StandardLibrary.ContainerHandle* ClearContainer(StandardLibrary.ContainerHandle* container) {
        ClearBase((StandardLibrary.ContainerBase*)container);
        return container;
    }

    /// <summary>
    /// Reads the buffer pointer by treating the handle as its base layout.
    /// </summary>
    internal static unsafe sbyte* GetContainerBuffer(StandardLibrary.ContainerHandle* container) {
        sbyte* retVal = GetBaseBuffer((StandardLibrary.ContainerBase*)container);
        return retVal;
    }

    /// <summary>
    /// Does the same reset as ClearContainer and returns the same pointer.
    /// </summary>
    internal static unsafe StandardLibrary.ContainerHandle* ResetContainerHandle(StandardLibrary.ContainerHandle* container) {
        ClearBase((StandardLibrary.ContainerBase*)container);
        StandardLibrary.ContainerHandle* retVal = container;
        return retVal;
    }

    /// <summary>
    /// Returns the negation of AreEqualBase, so it runs the same ownership check first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNotEqualBase(StandardLibrary.ContainerBase* self, StandardLibrary.ContainerBase* _Right) {
        bool retVal = !AreEqualBase(self, _Right);
        return retVal;
    }

    internal static unsafe StandardLibrary.ContainerBase* ClearBase(StandardLibrary.ContainerBase* self) {
        // Resets the proxy part first, then zeroes the int at byte offset 4, which AreEqualBase
        // compares.
        ResetProxy((StandardLibrary.ProxyBase*)self);
        *(int*)((byte*)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// Compares two bases by the int at byte offset 4; unless self's first int is -4, both must
    /// share a container, or the invalid-parameter handler runs before the compare.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AreEqualBase(StandardLibrary.ContainerBase* self, StandardLibrary.ContainerBase* _Right) {
        // The -4 value bypasses the container check entirely.
        if (*(int*)self != -4)
        {
            if (!HasContainer((StandardLibrary._Iterator_base_secure*)self) || !HasSameContainer((StandardLibrary._Iterator_base_secure*)self, (StandardLibrary._Iterator_base_secure*)_Right))
            {
                _invalid_parameter_noinfo();
            }
        }
        // Equality depends only on the offset-4 field, so two bases cleared by ClearBase compare
        // equal.
        bool retVal = *(int*)((byte*)self + 4) == *(int*)((byte*)_Right + 4);
        return retVal;
    }

    /// <summary>
    /// Initializes the iterator part of the proxy and returns the same pointer.
    /// </summary>
    internal static unsafe StandardLibrary.ProxyBase* ResetProxy(StandardLibrary.ProxyBase* proxy) {
        InitIterator((StandardLibrary._Iterator_base_secure*)proxy);
        return proxy;
    }

    /// <summary>
    /// Thin wrapper over localtime; the returned pointer must not be freed by the caller.
    /// </summary>
    internal static unsafe tm* ToLocalTime(long* _Time) {
        tm* retVal = _localtime64(_Time);
        return retVal;
    }

    /// <summary>
    /// Thin wrapper over time; passing null only returns the value.
    /// </summary>
    internal static unsafe long GetCurrentTime64(long* _Time) {
        long retVal = _time64(_Time);
        return retVal;
    }

    /// <summary>
    /// Counts characters up to the terminator while examining at most cchMax of them; if no
    /// terminator appears within cchMax, the result is a negative code and the reported length is
    /// 0.
    /// </summary>
    internal static unsafe int GetWideStringLength(char* psz, uint cchMax, uint* pcchLength) {
        int hr = 0;
        uint origCchMax = cchMax;
        // For "abc" with cchMax 10 the loop runs 3 times, leaving cchMax 7, so the length is 10 -
        // 7 = 3.
        while ((cchMax != 0) && (*psz != '\0'))
        {
            psz++;
            cchMax--;
        }
        // Reaching zero means no terminator was found: "abc" with cchMax 3 fails, and cchMax 0
        // always fails.
        if (cchMax == 0)
        {
            hr = -2147024809;
        }
        if (null != pcchLength)
        {
            // The length is written only on success, so callers never read a partial count.
            if (hr >= 0)
            {
                *pcchLength = origCchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Validates the buffer size against the allowed maximum, then measures the string with
    /// GetWideStringLength.
    /// </summary>
    internal static unsafe int GetWideStringLengthChecked(char* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax) {
        int hr = 0;
        // A size of 0 or one larger than cchMax is rejected before any character is read.
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            hr = -2147024809;
        }
        // The string is measured only when an out pointer is given; with a null pointer only the
        // size check decides the result.
        if (null != pcchDestLength)
        {
            if (hr >= 0)
            {
                hr = GetWideStringLength(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Copies at most cchToCopy characters, stopping early at the source terminator, and always
    /// terminates the destination within cchDest characters.
    /// </summary>
    internal static unsafe int CopyWideString(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy) {
        uint cchNewDestLength;
        int hr = 0;
        cchNewDestLength = 0;
        // Each pass uses one destination slot, so the loop ends when space, the count or the
        // source runs out.
        while ((cchDest != 0) && (cchToCopy != 0) && (*pszSrc != '\0'))
        {
            *pszDest = *pszSrc;
            pszDest++;
            pszSrc++;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength = cchNewDestLength + 1;
        }
        // When the destination filled up, the last copied character is replaced by the terminator
        // and a negative code is returned: cchDest 4 and "abcdef" give "abc", length 3.
        if (0 == cchDest)
        {
            pszDest--;
            cchNewDestLength = cchNewDestLength - 1;
            hr = -2147024774;
        }
        *pszDest = '\0';
        // When the source ends first, as "ab" into 4 slots, the result is "ab", length 2, and 0 is
        // returned.
        if (null != pcchNewDestLength)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Formats into the buffer leaving one slot for the terminator, and reports how many characters
    /// were written before it.
    /// </summary>
    internal static unsafe int FormatWideString(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszFormat, sbyte* argList) {
        uint cchMax;
        int len;
        int hr = 0;
        uint cchNewDestLength = 0;
        // Reserves the final slot: with cchDest 5, cchMax is 4 and index 4 is kept for the
        // terminator.
        cchMax = cchDest - 1;
        len = _vsnwprintf(pszDest, cchMax, pszFormat, argList);
        // A negative result or a count over cchMax means the output did not fit; the terminator
        // goes at index cchMax and a negative code is returned, so "hello" into 5 slots gives
        // "hell".
        if ((len < 0) || (((uint)len) > cchMax))
        {
            pszDest += cchMax;
            *pszDest = '\0';
            cchNewDestLength = cchMax;
            hr = -2147024774;
        }
        else
        {
            // An exact fit, as "abcd" into 5 slots, succeeds but the code writes the terminator
            // itself instead of relying on the formatter.
            if (((uint)len) == cchMax)
            {
                pszDest += cchMax;
                *pszDest = '\0';
                cchNewDestLength = cchMax;
            }
            else
            {
                cchNewDestLength = (uint)len;
            }
        }
        if (null != pcchNewDestLength)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Sets up a logger with no log file path or application name, only the function name and print
    /// flags.
    /// </summary>
    internal static unsafe DALDELORLogger* InitLogger(DALDELORLogger* logger, char* pcszFunctionName, uint dwLogPrintFlag) {
        SetUpLogger(logger, null, null, pcszFunctionName, dwLogPrintFlag);
        return logger;
    }

    /// <summary>
    /// Sets up a logger with an explicit file path and application name and returns the same
    /// pointer.
    /// </summary>
    internal static unsafe DALDELORLogger* InitLogger(DALDELORLogger* logger, char* pcszLogFilePath, char* pcszAppName, char* pcszFunctionName, uint dwLogPrintFlag) {
        SetUpLogger(logger, pcszLogFilePath, pcszAppName, pcszFunctionName, dwLogPrintFlag);
        return logger;
    }

    /// <summary>
    /// Single-byte form of GetWideStringLength: it counts up to cchMax bytes and fails with length
    /// 0 when no terminator is found in that range.
    /// </summary>
    internal static unsafe int GetAnsiStringLength(sbyte* psz, uint cchMax, uint* pcchLength) {
        int hr = 0;
        uint origCchMax = cchMax;
        while ((cchMax != 0) && (*psz != 0))
        {
            psz++;
            cchMax--;
        }
        if (cchMax == 0)
        {
            hr = -2147024809;
        }
        if (null != pcchLength)
        {
            if (hr >= 0)
            {
                *pcchLength = origCchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Behaves the same as GetWideStringLength: the length is written only when a terminator lies
    /// within cchMax characters.
    /// </summary>
    internal static unsafe int GetWideStringLengthSafe(char* psz, uint cchMax, uint* pcchLength) {
        int hr = 0;
        uint origCchMax = cchMax;
        while ((cchMax != 0) && (*psz != '\0'))
        {
            psz++;
            cchMax--;
        }
        if (cchMax == 0)
        {
            hr = -2147024809;
        }
        if (null != pcchLength)
        {
            if (hr >= 0)
            {
                *pcchLength = origCchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Single-byte form of the checked length routine; sizes of 0 or above cchMax fail before any
    /// byte is read.
    /// </summary>
    internal static unsafe int GetAnsiStringLengthChecked(sbyte* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax) {
        int hr = 0;
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            hr = -2147024809;
        }
        if (null != pcchDestLength)
        {
            if (hr >= 0)
            {
                hr = GetAnsiStringLength(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Checked length for wide strings that measures through GetWideStringLengthSafe; with a null
    /// out pointer only the size check runs.
    /// </summary>
    internal static unsafe int GetWideStringLengthCheckedSafe(char* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax) {
        int hr = 0;
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            hr = -2147024809;
        }
        if (null != pcchDestLength)
        {
            if (hr >= 0)
            {
                hr = GetWideStringLengthSafe(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Single-byte copy that follows the same truncation rule: a full destination loses its last
    /// copied byte to the terminator and returns a negative code.
    /// </summary>
    internal static unsafe int CopyAnsiString(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy) {
        uint cchNewDestLength;
        int hr = 0;
        cchNewDestLength = 0;
        while ((cchDest != 0) && (cchToCopy != 0) && (*pszSrc != 0))
        {
            *pszDest = *pszSrc;
            pszDest++;
            pszSrc++;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength = cchNewDestLength + 1;
        }
        if (0 == cchDest)
        {
            pszDest--;
            cchNewDestLength = cchNewDestLength - 1;
            hr = -2147024774;
        }
        *pszDest = 0;
        if (null != pcchNewDestLength)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Same formatting and truncation rules as FormatWideString: cchDest - 1 characters at most,
    /// with the terminator written by this code when output fills or overflows.
    /// </summary>
    internal static unsafe int FormatWideStringSafe(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszFormat, sbyte* argList) {
        uint cchMax;
        int len;
        int hr = 0;
        uint cchNewDestLength = 0;
        cchMax = cchDest - 1;
        len = _vsnwprintf(pszDest, cchMax, pszFormat, argList);
        if ((len < 0) || (((uint)len) > cchMax))
        {
            pszDest += cchMax;
            *pszDest = '\0';
            cchNewDestLength = cchMax;
            hr = -2147024774;
        }
        else
        {
            if (((uint)len) == cchMax)
            {
                pszDest += cchMax;
                *pszDest = '\0';
                cchNewDestLength = cchMax;
            }
            else
            {
                cchNewDestLength = (uint)len;
            }
        }
        if (null != pcchNewDestLength)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Single-byte length scan: success needs a terminator within cchMax bytes, and on failure the
    /// stored length is 0.
    /// </summary>
    internal static unsafe int GetAnsiStringLengthSafe(sbyte* psz, uint cchMax, uint* pcchLength) {
        int hr = 0;
        uint origCchMax = cchMax;
        while ((cchMax != 0) && (*psz != 0))
        {
            psz++;
            cchMax--;
        }
        if (cchMax == 0)
        {
            hr = -2147024809;
        }
        if (null != pcchLength)
        {
            if (hr >= 0)
            {
                *pcchLength = origCchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Checks that cchDest is between 1 and cchMax, then measures the string with
    /// GetAnsiStringLengthSafe when an out pointer is given.
    /// </summary>
    internal static unsafe int GetAnsiStringLengthCheckedSafe(sbyte* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax) {
        int hr = 0;
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            hr = -2147024809;
        }
        if (null != pcchDestLength)
        {
            if (hr >= 0)
            {
                hr = GetAnsiStringLengthSafe(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Single-byte bounded copy; the result is always terminated and its reported length excludes
    /// the terminator.
    /// </summary>
    internal static unsafe int CopyAnsiStringSafe(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy) {
        uint cchNewDestLength;
        int hr = 0;
        cchNewDestLength = 0;
        while ((cchDest != 0) && (cchToCopy != 0) && (*pszSrc != 0))
        {
            *pszDest = *pszSrc;
            pszDest++;
            pszSrc++;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength = cchNewDestLength + 1;
        }
        if (0 == cchDest)
        {
            pszDest--;
            cchNewDestLength = cchNewDestLength - 1;
            hr = -2147024774;
        }
        *pszDest = 0;
        if (null != pcchNewDestLength)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        int retVal = hr;
        return retVal;
    }

    /// <summary>
    /// Converts the wide string to bytes with code page 65001 into a temporary buffer, then stores
    /// it in strDest and returns 1; any failed step returns 0 and leaves strDest unassigned.
    /// </summary>
    internal static unsafe byte ConvertWideCharToUTF8(StandardLibrary.WideString* wstrSrc, StandardLibrary.AnsiString* strDest) {
        sbyte* pBuffer = null;
        byte retVal;
        // With a null buffer and size 0 the call only returns the needed byte count, which
        // includes the terminator because the input length is -1.
        int len = WideCharToMultiByte(65001, 0, GetWideCStr(wstrSrc), -1, pBuffer, 0, null, null);
        if (0 == len)
        {
            retVal = 0;
        }
        else
        {
            // calloc zero-fills, so the buffer is terminated even before conversion.
            pBuffer = (sbyte*)calloc((uint)len, 1);
            if (null == pBuffer)
            {
                retVal = 0;
            }
            else
            {
                int convertedLen = WideCharToMultiByte(65001, 0, GetWideCStr(wstrSrc), -1, pBuffer, len, null, null);
                if (0 == convertedLen)
                {
                    free(pBuffer);
                    retVal = 0;
                }
                else
                {
                    // Space is reserved for len bytes, which counts the terminator, before the
                    // text is assigned; the temporary buffer is freed on both the success and the
                    // failure path.
                    ReserveAnsi(strDest, (uint)len);
                    AssignAnsi(strDest, pBuffer);
                    free(pBuffer);
                    pBuffer = null;
                    retVal = 1;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Pointer overload of the same two-pass conversion, with extra null checks on source and
    /// destination.
    /// </summary>
    internal static unsafe byte ConvertWideCharToUTF8(char* pwcszSrc, StandardLibrary.AnsiString* pstrDest) {
        sbyte* pBuffer = null;
        byte retVal;
        // Either null argument returns 0 before any conversion call.
        if ((null == pwcszSrc) || (null == pstrDest))
        {
            retVal = 0;
        }
        else
        {
            int len = WideCharToMultiByte(65001, 0, pwcszSrc, -1, pBuffer, 0, null, null);
            if (0 == len)
            {
                retVal = 0;
            }
            else
            {
                pBuffer = (sbyte*)calloc((uint)len, 1);
                if (null == pBuffer)
                {
                    retVal = 0;
                }
                else
                {
                    int convertedLen = WideCharToMultiByte(65001, 0, pwcszSrc, -1, pBuffer, len, null, null);
                    if (0 == convertedLen)
                    {
                        free(pBuffer);
                        retVal = 0;
                    }
                    else
                    {
                        ReserveAnsi(pstrDest, (uint)len);
                        AssignAnsi(pstrDest, pBuffer);
                        free(pBuffer);
                        pBuffer = null;
                        retVal = 1;
                    }
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Forwards to the pointer overload of ConvertWideCharToUTF8, including its null checks.
    /// </summary>
    internal static unsafe byte ConvertWideStringToUtf8(char* pwcszSrc, StandardLibrary.AnsiString* strDest) {
        byte retVal = ConvertWideCharToUTF8(pwcszSrc, strDest);
        return retVal;
    }

    /// <summary>
    /// Reverse of the wide-to-byte conversion: sizes a wide buffer, fills it, assigns it to
    /// wstrDest and frees it, returning 1 only when every step succeeds.
    /// </summary>
    internal static unsafe byte ConvertUTF8ToWideChar(StandardLibrary.AnsiString* strSrc, StandardLibrary.WideString* wstrDest) {
        char* pBuffer = null;
        byte retVal;
        int len = MultiByteToWideChar(65001, 0, GetAnsiCStr(strSrc), -1, pBuffer, 0);
        if (0 == len)
        {
            retVal = 0;
        }
        else
        {
            // Each element is 2 bytes, so len characters, terminator included, take len * 2 zeroed
            // bytes.
            pBuffer = (char*)calloc((uint)len, 2);
            if (null == pBuffer)
            {
                retVal = 0;
            }
            else
            {
                int convertedLen = MultiByteToWideChar(65001, 0, GetAnsiCStr(strSrc), -1, pBuffer, len);
                if (0 == convertedLen)
                {
                    free(pBuffer);
                    retVal = 0;
                }
                else
                {
                    ReserveWide(wstrDest, (uint)len);
                    AssignWide(wstrDest, pBuffer);
                    free(pBuffer);
                    pBuffer = null;
                    retVal = 1;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Converts straight into a caller buffer of dwcchDestBuffSize wide characters; a null buffer
    /// or a size of 0 returns 0 without touching memory.
    /// </summary>
    internal static unsafe byte ConvertUTF8ToWideChar(StandardLibrary.AnsiString* strSrc, char* pwszDestBuff, uint dwcchDestBuffSize) {
        byte retVal;
        if ((null == pwszDestBuff) || (1 > dwcchDestBuffSize))
        {
            retVal = 0;
        }
        else
        {
            // The shift turns characters into bytes, so a 10-character buffer is cleared as 20
            // bytes before conversion.
            memset(pwszDestBuff, 0, dwcchDestBuffSize << 1);
            int convertedLen = MultiByteToWideChar(65001, 0, GetAnsiCStr(strSrc), -1, pwszDestBuff, (int)dwcchDestBuffSize);
            if (0 == convertedLen)
            {
                // On failure the buffer is cleared again so the caller never sees partly converted
                // text.
                memset(pwszDestBuff, 0, dwcchDestBuffSize << 1);
                retVal = 0;
            }
            else
            {
                retVal = 1;
            }
        }
        return retVal;
    }
}
namespace StandardLibrary {
    /// <summary>
    /// Native-layout record whose copy assignment is done by Module1.AssignRecordAw; the other
    /// NativeRecord structs below follow the same pattern with their own routines.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordAw {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordAw* target, NativeRecordAw* source) {
            Module1.AssignRecordAw(target, source);
        }
    }

    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordCw {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordCw* target, NativeRecordCw* source) {
            Module1.AssignRecordCw(target, source);
        }
    }
}
namespace msclr.interop {
    /// <summary>
    /// Base type for the nodes that marshal_context keeps alive while marshalled pointers are in
    /// use.
    /// </summary>
    internal class context_node_base {
        public context_node_base() {
        }

        /// <summary>
        /// NoContextNodeBase declares its own static field with this name, so the value read
        /// depends on the type named in the lookup.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    internal partial class marshal_context : IDisposable {
        /// <summary>
        /// Holds every object created while marshalling; they stay reachable until this context is
        /// disposed.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        /// <summary>
        /// Returns a native byte string for the managed string; the marshaler records its cleanup
        /// object in the list, so the pointer is valid until Dispose.
        /// </summary>
        public unsafe sbyte* MarshalAnsi(ref string _from) {
            sbyte* retVal = AnsiStringMarshaler.marshal_as(ref _from, this._clean_up_list);
            return retVal;
        }

        /// <summary>
        /// Wide-character counterpart of MarshalAnsi, with the same lifetime tied to this context.
        /// </summary>
        public unsafe char* MarshalWide(ref string _from) {
            char* retVal = WideStringMarshaler.marshal_as(ref _from, this._clean_up_list);
            return retVal;
        }

        public marshal_context() {
        }

        /// <summary>
        /// Disposes every list entry that implements IDisposable and skips all others; the list
        /// itself is left as is.
        /// </summary>
        private void CleanUpList() {
            IDisposable chkDisposable;
            object currentObject = null;
            LinkedList<object>.Enumerator currentCleaner = this._clean_up_list.GetEnumerator();
            while (currentCleaner.MoveNext())
            {
                currentObject = currentCleaner.Current;
                chkDisposable = currentObject as IDisposable;
                if (chkDisposable != null)
                {
                    chkDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Only an explicit Dispose frees the marshalled memory; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing) {
            if (bDisposing)
            {
                CleanUpList();
            }
        }

        /// <summary>
        /// Frees all marshalled strings; pointers handed out by MarshalAnsi or MarshalWide must not
        /// be used afterwards.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public partial class AnsiStringMarshaler {
            public AnsiStringMarshaler() {
            }
        }

        public partial class WideStringMarshaler {
            public WideStringMarshaler() {
            }
        }

        public class ObjectMarshaler {
            public ObjectMarshaler() {
            }
        }
    }

    internal partial class NativeBufferHolder : context_node_base, IDisposable {
        /// <summary>
        /// Native buffer this holder owns; it is released through Module1.DeleteMemory.
        /// </summary>
        private unsafe sbyte* _ptr;

        private void Destroy() {
            this.FreeBuffer();
        }

        /// <summary>
        /// Skips the release when no buffer was set.
        /// </summary>
        private unsafe void FreeBuffer() {
            if (this._ptr != null)
            {
                Module1.DeleteMemory(this._ptr);
            }
        }

        /// <summary>
        /// Both branches end in FreeBuffer, so the buffer is released whether or not disposal is
        /// explicit.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing) {
            if (bDisposing)
            {
                Destroy();
            }
            else
            {
                FreeBuffer();
            }
        }

        /// <summary>
        /// Releases the buffer and suppresses finalization for this object.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Keeps a wide-character copy of a managed string in unmanaged memory for as long as the
    /// holder lives.
    /// </summary>
    internal class WideStringHolder : context_node_base, IDisposable {
        private IntPtr _ip;

        /// <summary>
        /// Copies the string into unmanaged memory and writes its address through _to_object, so
        /// the caller's pointer stays valid until this holder is disposed.
        /// </summary>
        public unsafe WideStringHolder(char** _to_object, string _from_object) {
            // StringToHGlobalUni returns IntPtr.Zero for a null string, and FreeString then skips
            // the release.
            IntPtr ptr = Marshal.StringToHGlobalUni(_from_object);
            this._ip = ptr;
            *_to_object = (char*)this._ip.ToPointer();
        }

        private void Destroy() {
            this.FreeString();
        }

        /// <summary>
        /// Releases the unmanaged copy with FreeHGlobal, matching the allocator used in the
        /// constructor.
        /// </summary>
        private void FreeString() {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        /// <summary>
        /// Explicit and implicit disposal both end in FreeString.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing) {
            if (bDisposing)
            {
                Destroy();
            }
            else
            {
                FreeString();
            }
        }

        /// <summary>
        /// Frees the unmanaged copy and suppresses finalization.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Node kind whose static _Needs_Context field is false, unlike the base type's true.
    /// </summary>
    internal class NoContextNodeBase : context_node_base {
        public NoContextNodeBase() {
        }

        /// <summary>
        /// Declares a new static that hides the base's field instead of changing it.
        /// </summary>
        public static bool _Needs_Context = false;
    }
}
namespace StandardLibrary {
    /// <summary>
    /// Copy assignment for this record is done by Module1.AssignHolder.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordHr {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordHr* target, NativeRecordHr* source) {
            Module1.AssignHolder(target, source);
        }
    }

    /// <summary>
    /// Copy assignment for this record is done by Module1.AssignTreeNode.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordHy {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordHy* target, NativeRecordHy* source) {
            Module1.AssignTreeNode(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards both pointers unchanged to Module1.AssignRecordIh.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordIh {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordIh* target, NativeRecordIh* source) {
            Module1.AssignRecordIh(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordIp.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordIp {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordIp* target, NativeRecordIp* source) {
            Module1.AssignRecordIp(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordIu.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordIu {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordIu* target, NativeRecordIu* source) {
            Module1.AssignRecordIu(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordIy.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordIy {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordIy* target, NativeRecordIy* source) {
            Module1.AssignRecordIy(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJc.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordJc {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJc* target, NativeRecordJc* source) {
            Module1.AssignRecordJc(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJg.
    /// </summary>
    [DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
    internal struct NativeRecordJg {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJg* target, NativeRecordJg* source) {
            Module1.AssignRecordJg(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJk.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordJk {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJk* target, NativeRecordJk* source) {
            Module1.AssignRecordJk(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJo.
    /// </summary>
    [DebugInfoInPDB, NativeCppClass, MiscellaneousBits(64)]
    internal struct NativeRecordJo {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJo* target, NativeRecordJo* source) {
            Module1.AssignRecordJo(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJs.
    /// </summary>
    [DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
    internal struct NativeRecordJs {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJs* target, NativeRecordJs* source) {
            Module1.AssignRecordJs(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordJw.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
    internal struct NativeRecordJw {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordJw* target, NativeRecordJw* source) {
            Module1.AssignRecordJw(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordKb.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordKb {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordKb* target, NativeRecordKb* source) {
            Module1.AssignRecordKb(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordKf.
    /// </summary>
    [DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
    internal struct NativeRecordKf {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordKf* target, NativeRecordKf* source) {
            Module1.AssignRecordKf(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordKj.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordKj {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordKj* target, NativeRecordKj* source) {
            Module1.AssignRecordKj(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordKn.
    /// </summary>
    [MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
    internal struct NativeRecordKn {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordKn* target, NativeRecordKn* source) {
            Module1.AssignRecordKn(target, source);
        }
    }

    /// <summary>
    /// Copy assignment forwards to Module1.AssignRecordKr.
    /// </summary>
    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
    internal struct NativeRecordKr {
        [SpecialName]
        public static unsafe void CopyAssign(NativeRecordKr* target, NativeRecordKr* source) {
            Module1.AssignRecordKr(target, source);
        }
    }
}
