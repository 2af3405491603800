/*
 * Supplies the C runtime, Win32 and C++ standard-library pieces that the natvwrpr internals call,
 * built on .NET, libc and plain pointer code. Native records are structs whose StructLayout sizes
 * fix their strides in pointer arithmetic, and strings keep the std::string layout of a heap
 * buffer, a size and a capacity. Memory is taken with calloc and given back with free, directly or
 * through delete, DeleteMemory, Destruct and ReserveChars; marshal_as buffers go on a context's
 * clean-up list instead. Module1 keeps a per-thread last error that only GetModuleFileNameW and
 * the two code-page converters set and GetLastError reads. The two printf functions format through
 * FormatArgs and finish through StoreFormatEnd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using StandardLibrary;

[assembly: InternalsVisibleTo("Natvwrpr.Tests")]

// The native record types and runtime functions the natvwrpr internals use. Each record holds only
// the members this code touches; the sizes given are the ones the code documents.
#region Native records
internal struct tagHW_DEVICE { }
internal struct tagUPDATE_ID { }
internal struct tagINFO_UPDATE_CORE { }
internal struct tagREVISIONID { }
internal struct tagINFO_CATEGORY { }
internal struct tagFILE_URL { }
internal struct tagINFO_FILE_DECRYPTION { }
/// <summary>
/// The Size setting fixes sizeof at 32 bytes even though no field is declared, so pointer steps
/// such as _First++ in CopyUninitialized, or an Assign copy, move or copy 32 bytes at a time.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct tagDRIVER_HWID { }
internal enum enumFRAGMENT_TYPE { }
internal struct tagREVISION_XML { }
internal struct tagSYNC_CONFIG_CLASSIFICATION { }
internal struct tagXML_INFO_PUBLISHED { }
internal struct tagSYNC_CONFIG_DATA { }
internal struct tagINFO_LANGUAGE { }
internal struct tagUPDT_METADATA { }
[StructLayout(LayoutKind.Sequential, Size = 69)]
internal struct tagUPDATE_TITLE { }
[StructLayout(LayoutKind.Sequential, Size = 524)]
internal struct tagCONTACTINFO { public uint dwRecId; }
internal struct tagINFO_PM_HANDLE { public int dwFileId; }
internal struct tm { }
/// <summary>
/// Holds the four values SetUpLogger stores; the three strings are kept as the caller's pointers,
/// not copied, so they must outlive the logger.
/// </summary>
internal unsafe struct DALDELORLogger
{
    public char* m_pszLogFilePath;
    public char* m_pszAppName;
    public char* m_pszFunctionName;
    public uint m_dwLogPrintFlag;
}
#endregion

namespace StandardLibrary
{
    #region Strings, records and iterator tags
    /// <summary>
    /// std::string: a heap buffer of _Myres characters plus a terminator, holding _Mysize characters.
    /// </summary>
    internal unsafe struct AnsiString { public void* _Bx; public uint _Mysize; public uint _Myres; }
    /// <summary>
    /// The wide form of AnsiString: _Mysize and _Myres count 2-byte characters, not bytes, as
    /// ReserveWide passes a character size of 2.
    /// </summary>
    internal unsafe struct WideString { public void* _Bx; public uint _Mysize; public uint _Myres; }
    internal struct ContainerBase { }
    internal struct ContainerHandle { }
    internal struct ProxyBase { }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct FzCursorA { }
    internal struct ViewRefA { }
    internal struct IntCursorD { }
    internal struct RecordViewA { }
    internal struct ShortViewA { }
    internal struct ByteCursorBaseA { }
    internal struct RcCopier { }
    internal struct RevisionAux { }
    internal struct RevisionRange { }
    internal struct fd { }
    internal struct gc { }
    internal struct qe { }
    internal struct qf { }
    internal struct qg { }
    internal struct qx { }
    internal struct random_access_iterator_tag { }
    internal struct forward_iterator_tag { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct _Range_checked_iterator_tag { }
    internal struct _Undefined_move_tag { }
    internal struct _Unchanged_checked_iterator_base_type_tag { }
    internal struct _Different_checked_iterator_base_type_tag { }
    #endregion

    #region Lists and their iterators
    internal struct _Container_base_aux { }
    /// <summary>
    /// A null _Mycont marks an iterator attached to no container; InitIterator sets that state, and
    /// the HasContainer overloads test it.
    /// </summary>
    internal unsafe struct _Iterator_base_aux { public _Container_base_aux* _Mycont; }
    internal unsafe struct _Iterator_base_secure { public void* _Container; }
    /// <summary>
    /// ri reaches its container pointer through rm.ri._Mycont, the path SetContainer, GetContainer
    /// and HasSameContainer use.
    /// </summary>
    internal struct ri { public rm rm; }
    internal struct rm { public _Iterator_base_aux ri; }
    internal struct rk { public _Iterator_base_aux ri; }
    internal struct rb { public rk rk; }
    internal struct rj { public rn rn; }
    internal struct rl { public ro ro; }
    internal struct ra { public rj rj; }
    internal struct rh { public rl rl; }
    internal struct rq { }
    internal struct rr { }
    internal struct rs { }
    internal struct rt { }

    internal struct rn
    {
        public rq ng;
        /// <summary>
        /// A doubly linked node whose value is a tagUPDATE_ID held inline.
        /// </summary>
        internal unsafe struct _Node { public _Node* _Next; public _Node* _Prev; public tagUPDATE_ID _Myval; }
    }

    internal struct ro
    {
        public rs rp;
        internal unsafe struct _Node { public _Node* _Next; public _Node* _Prev; public qx _Myval; }
    }

    /// <summary>
    /// std::list of tagUPDATE_ID.
    /// </summary>
    internal unsafe struct UpdateIdList
    {
        public rq rq;
        public rr rr;
        /// <summary>
        /// _Myhead points to a node and _Mysize counts the elements; nodes come from crt
        /// zero-filled, so their links start null.
        /// </summary>
        public rn._Node* _Myhead;
        public uint _Mysize;
        internal struct ConstIterator { public ri ri; public rn._Node* _Ptr; }
        internal struct Iterator { }
    }

    internal unsafe struct qu
    {
        public rs rs;
        public rt rt;
        public ro._Node* _Myhead;
        /// <summary>
        /// Same shape as UpdateIdList, with nodes from crx that hold a qx value.
        /// </summary>
        public uint _Mysize;
        internal struct ConstIterator { public ri ri; public ro._Node* _Ptr; }
        internal struct Iterator { }
    }
    #endregion
}

namespace msclr.interop
{
    internal partial class marshal_context
    {
        public partial class AnsiStringMarshaler
        {
            /// <summary>
            /// Copies _from into a terminated buffer in the default code page. The buffer belongs to
            /// the context's clean-up list, so it lives until the context is disposed.
            /// </summary>
            public static unsafe sbyte* marshal_as(ref string _from, LinkedList<object> _clean_up_list)
            {
                // A null string yields a null pointer and adds nothing to the clean-up list.
                if (_from == null)
                {
                    return null;
                }
                byte[] rgbText = Encoding.Default.GetBytes(_from);
                // calloc zero-fills length + 1 bytes, so copying only the text bytes leaves the
                // terminator already in place; "abc" becomes 4 bytes, the last one 0.
                sbyte* pszBuffer = (sbyte*)Module1.calloc((uint)rgbText.Length + 1, 1);
                Marshal.Copy(rgbText, 0, (IntPtr)pszBuffer, rgbText.Length);
                // The holder keeps the buffer pointer, so the caller must not free the returned
                // pointer itself.
                _clean_up_list.AddLast(new NativeBufferHolder(pszBuffer));
                return pszBuffer;
            }
        }

        public partial class WideStringMarshaler
        {
            public static unsafe char* marshal_as(ref string _from, LinkedList<object> _clean_up_list)
            {
                char* pwszBuffer;
                // The holder gets the address of the local pwszBuffer together with the string;
                // the pointer returned is whatever the holder stored there.
                _clean_up_list.AddLast(new WideStringHolder(&pwszBuffer, _from));
                return pwszBuffer;
            }
        }
    }

    internal partial class NativeBufferHolder
    {
        public unsafe NativeBufferHolder(sbyte* _ptr)
        {
            this._ptr = _ptr;
        }
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// ThreadStatic gives each thread its own last-error value, so one thread's failed conversion
    /// is never read by another thread's GetLastError.
    /// </summary>
    [ThreadStatic]
    private static uint ms_dwLastError;

    #region C runtime
    /// <summary>
    /// The native name maps to libc mktime, whose time_t result is returned as long.
    /// </summary>
    [DllImport("libc", EntryPoint = "mktime")]
    internal static extern long _mktime64(tm* _Tm);

    [DllImport("libc", EntryPoint = "lseek", SetLastError = true)]
    private static extern long lseek(int fd, long offset, int whence);

    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    private static extern nint read(int fd, void* buf, nuint count);

    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    private static extern int open(string pathname, int flags, int mode);

    [DllImport("libc", EntryPoint = "access", SetLastError = true)]
    private static extern int access(string pathname, int mode);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    internal static extern int _close(int _FileHandle);

    /// <summary>
    /// The 64-bit offset libc returns is narrowed to int.
    /// </summary>
    internal static int _lseek(int _FileHandle, int _Offset, int _Origin)
    {
        return (int)lseek(_FileHandle, _Offset, _Origin);
    }

    internal static int _tell(int _FileHandle)
    {
        // A move of 0 from the current position leaves the offset unchanged and returns it, which
        // is the tell value.
        return (int)lseek(_FileHandle, 0, SeekCur);
    }

    internal static int _read(int _FileHandle, void* _DstBuf, uint _MaxCharCount)
    {
        // As POSIX read: the byte count read, 0 at end of file, -1 on error, narrowed to int.
        return (int)read(_FileHandle, _DstBuf, _MaxCharCount);
    }

    /// <summary>
    /// The access-mode bits are the same on Linux; _O_BINARY (0x8000) has no meaning there and is
    /// dropped.
    /// </summary>
    internal static int _wopen(char* _Filename, int _OpenFlag, int _PermissionMode)
    {
        // Masking with 3 keeps only the two low flag bits, so every other bit, not just _O_BINARY,
        // is dropped before the call.
        return open(new string(_Filename), _OpenFlag & 3, _PermissionMode);
    }

    internal static int _waccess(char* _Filename, int _AccessMode)
    {
        return access(new string(_Filename), _AccessMode);
    }

    internal static void _invalid_parameter_noinfo()
    {
        // Turns the CRT's invalid-parameter report into a managed exception for the caller.
        throw new ArgumentException("Invalid parameter passed to a C runtime function.");
    }

    internal static void* @new(uint _Size, void* _Where)
    {
        // Placement form: no memory is allocated; the object lives at _Where, and _Size is unused.
        return _Where;
    }

    internal static void delete(void* _Ptr)
    {
        // Memory here comes from calloc, so delete and DeleteMemory both hand it back to free.
        free(_Ptr);
    }

    internal static void DeleteMemory(void* _Ptr)
    {
        free(_Ptr);
    }

    internal static int memmove_s(void* _Dst, uint _DstSize, void* _Src, uint _MaxCount)
    {
        // When _MaxCount is larger than _DstSize, Buffer.MemoryCopy throws instead of copying;
        // otherwise 0 is returned.
        Buffer.MemoryCopy(_Src, _Dst, _DstSize, _MaxCount);
        return 0;
    }

    internal static char* FindLastWideChar(char* _Str, char _Ch)
    {
        // Like wcsrchr, the terminator itself can be found.
        char* pwszFound = null;
        do
        {
            // The test runs before the pointer moves on, so the terminator is also compared;
            // searching "a/b/c" for '/' ends on index 3, the last match.
            if (*_Str == _Ch)
            {
                pwszFound = _Str;
            }
        } while (*_Str++ != '\0');
        return pwszFound;
    }

    internal static int _vsnwprintf(char* _Dest, uint _Count, char* _Format, sbyte* _Args)
    {
        string strText = FormatArgs(new string(_Format), _Args, true);
        // At most _Count characters are written; the terminator is left to StoreFormatEnd.
        for (int i = 0; i < strText.Length && i < _Count; i++)
        {
            _Dest[i] = strText[i];
        }
        return StoreFormatEnd(strText.Length, _Count, _Dest, null);
    }

    internal static int _vsnprintf(sbyte* _Dest, uint _Count, sbyte* _Format, sbyte* _Args)
    {
        // Formats as ANSI and converts to the default code page; length and truncation are then
        // counted in bytes, not characters.
        byte[] rgbText = Encoding.Default.GetBytes(FormatArgs(new string(_Format), _Args, false));
        Marshal.Copy(rgbText, 0, (IntPtr)_Dest, (int)Math.Min((uint)rgbText.Length, _Count));
        return StoreFormatEnd(rgbText.Length, _Count, null, _Dest);
    }

    /// <summary>
    /// As the CRT: a terminator only when there is room for it, and -1 when the text does not fit.
    /// </summary>
    private static int StoreFormatEnd(int iLength, uint uiCount, char* pwszDest, sbyte* pszDest)
    {
        if ((uint)iLength < uiCount)
        {
            // Example with uiCount 5: text of 3 gets a terminator at index 3 and returns 3; text
            // of 5 fills all 5 slots with no terminator and returns 5; text of 6 is cut to 5 and
            // returns -1.
            if (null != pwszDest) { pwszDest[iLength] = '\0'; } else { pszDest[iLength] = 0; }
        }
        return ((uint)iLength > uiCount) ? -1 : iLength;
    }

    /// <summary>
    /// Formats with the arguments the callers pass as a plain pointer to pointer-sized slots. Handles
    /// %%, %c, %d, %i, %u, %x, %X and %s (a wide string for the wide functions).
    /// </summary>
    private static string FormatArgs(string strFormat, sbyte* pArgs, bool bWide)
    {
        StringBuilder sbText = new StringBuilder();
        IntPtr* pArg = (IntPtr*)pArgs;
        for (int i = 0; i < strFormat.Length; i++)
        {
            // A '%' that is the last character is copied as is, since no conversion character
            // follows it.
            if ('%' != strFormat[i] || i + 1 == strFormat.Length)
            {
                sbText.Append(strFormat[i]);
                continue;
            }
            char chType = strFormat[++i];
            switch (chType)
            {
                // Each conversion consumes one pointer-sized slot; the slot is read as a long and
                // narrowed, so %d of a slot holding -1 prints -1 and %u prints 4294967295.
                case 'c': sbText.Append((char)(long)*pArg++); break;
                case 'd':
                case 'i': sbText.Append((int)(long)*pArg++); break;
                case 'u': sbText.Append((uint)(long)*pArg++); break;
                case 'x':
                // The conversion character is passed as the .NET format string, so %x gives
                // lowercase hex and %X uppercase.
                case 'X': sbText.Append(((uint)(long)*pArg++).ToString(chType.ToString())); break;
                case 's': sbText.Append(bWide ? new string((char*)*pArg++) : new string((sbyte*)*pArg++)); break;
                // Any other character after % is written as is and consumes no argument, so "%%"
                // writes one '%'.
                default: sbText.Append(chType); break;
            }
        }
        return sbText.ToString();
    }
    #endregion

    #region Win32
    internal static uint GetLastError()
    {
        return ms_dwLastError;
    }

    /// <summary>
    /// Module 0 is the program's own file: the entry assembly, or this library under a host that
    /// has none. A short buffer gets the text cut to fit, nSize back and ERROR_INSUFFICIENT_BUFFER.
    /// </summary>
    internal static uint GetModuleFileNameW(int hModule, char* lpFilename, uint nSize)
    {
        uint dwLength;
        // hModule is not read: every call reports the same path.
        string strPath = (Assembly.GetEntryAssembly() ?? typeof(Module1).Assembly).Location;
        fixed (char* pwszPath = strPath)
        {
            // CopyWideString stores the length it copied in dwLength; a negative result means the
            // path did not fit in nSize characters.
            if (CopyWideString(lpFilename, nSize, &dwLength, pwszPath, (uint)strPath.Length) < 0)
            {
                ms_dwLastError = 0x7a;
                return nSize;
            }
        }
        // Success clears the thread's last error, so a later GetLastError does not report an
        // earlier failure.
        ms_dwLastError = 0;
        return dwLength;
    }

    internal static int DeleteFileW(char* lpFileName)
    {
        string strFile = new string(lpFileName);
        if (!File.Exists(strFile))
        {
            // Win32-style BOOL: 0 when the file is missing, 1 when it was deleted; neither result
            // touches the last error, and an exception from File.Delete propagates.
            return 0;
        }
        File.Delete(strFile);
        return 1;
    }

    internal static int CreateDirectoryW(char* lpPathName, int lpSecurityAttributes)
    {
        string strPath = new string(lpPathName);
        // An existing directory or file with that name gives 0; otherwise
        // Directory.CreateDirectory also creates any missing parent folders. The security
        // attributes are not read.
        if (Directory.Exists(strPath) || File.Exists(strPath))
        {
            return 0;
        }
        Directory.CreateDirectory(strPath);
        return 1;
    }

    /// <summary>
    /// A length of -1 converts up to and including the terminator. A destination size of 0 asks
    /// for the size needed; a smaller destination fails with 0.
    /// </summary>
    internal static int MultiByteToWideChar(uint CodePage, uint dwFlags, sbyte* lpMultiByteStr, int cbMultiByte, char* lpWideCharStr, int cchWideChar)
    {
        uint uiLength;
        Encoding encoding = Encoding.GetEncoding((int)CodePage);
        if (-1 == cbMultiByte)
        {
            GetAnsiStringLength(lpMultiByteStr, 2147483647, &uiLength);
            // The + 1 counts the terminator, so for "abc" 4 bytes are converted and, in a
            // single-byte code page, 4 characters are needed.
            cbMultiByte = (int)uiLength + 1;
        }
        // dwFlags is not read; all behaviour comes from the Encoding for CodePage.
        int iChars = encoding.GetCharCount((byte*)lpMultiByteStr, cbMultiByte);
        if (0 == cchWideChar)
        {
            return iChars;
        }
        if (iChars > cchWideChar)
        {
            // Nothing is written when the result would not fit; the call returns 0 and
            // GetLastError reports the set code.
            ms_dwLastError = 0x7a;
            return 0;
        }
        return encoding.GetChars((byte*)lpMultiByteStr, cbMultiByte, lpWideCharStr, cchWideChar);
    }

    internal static int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar)
    {
        uint uiLength;
        Encoding encoding = Encoding.GetEncoding((int)CodePage);
        if (-1 == cchWideChar)
        {
            GetWideStringLength(lpWideCharStr, 2147483647, &uiLength);
            // Mirrors MultiByteToWideChar: -1 measures the wide string and includes its
            // terminator, 0 for cbMultiByte asks for the byte count, a short buffer fails with 0.
            // The default-character arguments are not read.
            cchWideChar = (int)uiLength + 1;
        }
        int iBytes = encoding.GetByteCount(lpWideCharStr, cchWideChar);
        if (0 == cbMultiByte)
        {
            return iBytes;
        }
        if (iBytes > cbMultiByte)
        {
            ms_dwLastError = 0x7a;
            return 0;
        }
        return encoding.GetBytes(lpWideCharStr, cchWideChar, (byte*)lpMultiByteStr, cbMultiByte);
    }
    #endregion

    #region std::string members
    internal static sbyte* GetAnsiCStr(AnsiString* p0)
    {
        // Reserving 0 characters makes sure a buffer exists, so even a zero-initialised string
        // returns a pointer to an empty terminated text, never null.
        ReserveAnsi(p0, 0);
        return (sbyte*)p0->_Bx;
    }

    internal static AnsiString* AssignAnsi(AnsiString* p0, sbyte* p1)
    {
        uint uiLength;
        GetAnsiStringLength(p1, 2147483647, &uiLength);
        // Example: assigning "hello" to an empty string reserves 5 characters (6 bytes with the
        // terminator); assigning "hi" later fits within _Myres 5, so the buffer is reused and 3
        // bytes are copied.
        ReserveAnsi(p0, uiLength);
        // The copy includes the source terminator, so the text stays terminated even when the
        // buffer is reused and held longer text before.
        Buffer.MemoryCopy(p1, p0->_Bx, uiLength + 1, uiLength + 1);
        p0->_Mysize = uiLength;
        return p0;
    }

    internal static void ReserveAnsi(AnsiString* p0, uint p1)
    {
        ReserveChars(&p0->_Bx, p0->_Mysize, &p0->_Myres, p1, 1);
    }

    internal static char* GetWideCStr(WideString* p0)
    {
        ReserveWide(p0, 0);
        return (char*)p0->_Bx;
    }

    internal static WideString* AssignWide(WideString* p0, char* p1)
    {
        uint uiLength;
        GetWideStringLength(p1, 2147483647, &uiLength);
        // As AssignAnsi, with byte counts doubled for 2-byte characters.
        ReserveWide(p0, uiLength);
        Buffer.MemoryCopy(p1, p0->_Bx, (uiLength + 1) * 2, (uiLength + 1) * 2);
        p0->_Mysize = uiLength;
        return p0;
    }

    internal static void ReserveWide(WideString* p0, uint p1)
    {
        ReserveChars(&p0->_Bx, p0->_Mysize, &p0->_Myres, p1, 2);
    }

    /// <summary>
    /// Grows the buffer to hold uiCount characters and a terminator, keeping the text. It never
    /// shrinks, and an empty string still gets a terminated buffer.
    /// </summary>
    private static void ReserveChars(void** ppBx, uint uiSize, uint* puiRes, uint uiCount, uint uiCharSize)
    {
        if ((null != *ppBx) && (uiCount <= *puiRes))
        {
            return;
        }
        // calloc zero-fills the new buffer, so the slots past the copied text, the terminator
        // included, are already 0.
        void* pBuffer = calloc(uiCount + 1, uiCharSize);
        if (null != *ppBx)
        {
            // Only uiSize characters of the old text are copied; the old buffer is freed after the
            // copy, and the caller's pointer and capacity are updated to the new buffer.
            Buffer.MemoryCopy(*ppBx, pBuffer, (uiCount + 1) * uiCharSize, uiSize * uiCharSize);
            free(*ppBx);
        }
        *ppBx = pBuffer;
        *puiRes = uiCount;
    }

    internal static void Destruct(AnsiString* s)
    {
        // Zeroing the struct afterwards clears the pointer, size and capacity, so a later
        // GetAnsiCStr or AssignAnsi allocates a fresh buffer.
        free(s->_Bx);
        *s = default(AnsiString);
    }

    internal static void SwapAnsi(AnsiString* _Left, AnsiString* _Right)
    {
        // The three fields are swapped as a whole, so each buffer changes owner without its text
        // being copied.
        AnsiString strTemp = *_Left;
        *_Left = *_Right;
        *_Right = strTemp;
    }

    internal static bool IsEmptyWide(WideString* s)
    {
        // Only the stored size is tested; the buffer may still exist and hold a terminator.
        return 0 == s->_Mysize;
    }
    #endregion

    #region Records, allocators and iterators
    // The records hold no member that owns memory, so their destructors have nothing to release.
    internal static void Destruct(tagDRIVER_HWID* s) { }
    internal static void Destruct(tagREVISION_XML* s) { }
    internal static void Destruct(FzCursorA* s) { }
    internal static void Destruct(tagUPDT_METADATA* s) { }
    internal static void Destruct(RevisionRange* s) { }
    internal static void Destruct(qf* s) { }
    internal static void Destruct(rq* s) { }
    internal static void Destruct(rs* s) { }

    internal static void* ScalarDelete(tagFILE_URL* s, uint t)
    {
        // Bit 0 of t decides whether the memory is freed; s is returned either way, freed or not.
        if ((t & 1u) != 0)
        {
            delete(s);
        }
        return s;
    }

    internal static tagDRIVER_HWID* Assign(tagDRIVER_HWID* _Left, tagDRIVER_HWID* _Right)
    {
        *_Left = *_Right;
        return _Left;
    }

    internal static FzCursorA* Assign(FzCursorA* _Left, FzCursorA* _Right)
    {
        *_Left = *_Right;
        return _Left;
    }

    internal static tagUPDATE_ID* CopyUninitialized(tagUPDATE_ID* _First, tagUPDATE_ID* _Last, tagUPDATE_ID* _Dest, NativeRecordKb* _Al)
    {
        // Copies [_First, _Last) element by element by value and returns the end of the
        // destination, so three elements return _Dest + 3; the allocator is not used.
        for (; _First != _Last; _First++, _Dest++) { *_Dest = *_First; }
        return _Dest;
    }

    internal static ViewRefA* CopyUninitialized(ViewRefA* _First, ViewRefA* _Last, ViewRefA* _Dest, NativeRecordKf* _Al)
    {
        for (; _First != _Last; _First++, _Dest++) { *_Dest = *_First; }
        return _Dest;
    }

    internal static FzCursorA* CopyUninitialized(FzCursorA* _First, FzCursorA* _Last, FzCursorA* _Dest, NativeRecordKj* _Al)
    {
        for (; _First != _Last; _First++, _Dest++) { *_Dest = *_First; }
        return _Dest;
    }

    internal static tagUPDATE_ID** CopyUninitialized(tagUPDATE_ID** _First, tagUPDATE_ID** _Last, tagUPDATE_ID** _Dest, NativeRecordKr* _Al)
    {
        for (; _First != _Last; _First++, _Dest++) { *_Dest = *_First; }
        return _Dest;
    }

    internal static uint MaxSize(NativeRecordKb* s)
    {
        // The largest element count whose total byte size still fits in a uint.
        return uint.MaxValue / (uint)sizeof(tagUPDATE_ID);
    }

    internal static rn._Node* crt(uint _Count, int __unnamed001)
    {
        // calloc returns zero-filled nodes, so _Next and _Prev start null and the value starts
        // zeroed; the int parameter is not used.
        return (rn._Node*)calloc(_Count, (uint)sizeof(rn._Node));
    }

    internal static ro._Node* crx(uint _Count, int __unnamed001)
    {
        return (ro._Node*)calloc(_Count, (uint)sizeof(ro._Node));
    }

    internal static sbyte* GetBaseBuffer(ContainerBase* self)
    {
        // The same field at offset 4 that ClearBase clears.
        return *(sbyte**)((byte*)self + 4);
    }

    internal static _Iterator_base_aux* InitIterator(_Iterator_base_aux* s)
    {
        // A null container pointer is the state HasContainer reports as false.
        s->_Mycont = null;
        return s;
    }

    internal static void SetContainer(ri* s, _Container_base_aux* _Pcont)
    {
        s->rm.ri._Mycont = _Pcont;
    }

    internal static _Container_base_aux* GetContainer(ri* s)
    {
        return s->rm.ri._Mycont;
    }

    internal static _Container_base_aux* GetContainer(_Iterator_base_aux* s)
    {
        return s->_Mycont;
    }

    internal static bool HasSameContainer(ri* s, ri* _Other)
    {
        // Compares container pointers only, so two iterators attached to no container also count
        // as the same.
        return s->rm.ri._Mycont == _Other->rm.ri._Mycont;
    }

    internal static bool HasContainer(ri* s)
    {
        return null != s->rm.ri._Mycont;
    }

    internal static bool HasContainer(_Iterator_base_aux* s)
    {
        return null != s->_Mycont;
    }

    internal static void SetUpLogger(DALDELORLogger* logger, char* pcszLogFilePath, char* pcszAppName, char* pcszFunctionName, uint dwLogPrintFlag)
    {
        // The pointers are stored as given; the logger owns none of the strings and frees nothing.
        logger->m_pszLogFilePath = pcszLogFilePath;
        logger->m_pszAppName = pcszAppName;
        logger->m_pszFunctionName = pcszFunctionName;
        logger->m_dwLogPrintFlag = dwLogPrintFlag;
    }
    #endregion

    #region Copy assignment
    /// <summary>
    /// Each of these copies the whole struct bit for bit, including any pointers, so target and
    /// source then share whatever those pointers reach.
    /// </summary>
    internal static void AssignRecordAw(NativeRecordAw* target, NativeRecordAw* source) { *target = *source; }
    internal static void AssignRecordCw(NativeRecordCw* target, NativeRecordCw* source) { *target = *source; }
    internal static void AssignHolder(NativeRecordHr* target, NativeRecordHr* source) { *target = *source; }
    internal static void AssignTreeNode(NativeRecordHy* target, NativeRecordHy* source) { *target = *source; }
    internal static void AssignRecordIh(NativeRecordIh* target, NativeRecordIh* source) { *target = *source; }
    internal static void AssignRecordIp(NativeRecordIp* target, NativeRecordIp* source) { *target = *source; }
    internal static void AssignRecordIu(NativeRecordIu* target, NativeRecordIu* source) { *target = *source; }
    internal static void AssignRecordIy(NativeRecordIy* target, NativeRecordIy* source) { *target = *source; }
    internal static void AssignRecordJc(NativeRecordJc* target, NativeRecordJc* source) { *target = *source; }
    internal static void AssignRecordJg(NativeRecordJg* target, NativeRecordJg* source) { *target = *source; }
    internal static void AssignRecordJk(NativeRecordJk* target, NativeRecordJk* source) { *target = *source; }
    internal static void AssignRecordJo(NativeRecordJo* target, NativeRecordJo* source) { *target = *source; }
    internal static void AssignRecordJs(NativeRecordJs* target, NativeRecordJs* source) { *target = *source; }
    internal static void AssignRecordJw(NativeRecordJw* target, NativeRecordJw* source) { *target = *source; }
    internal static void AssignRecordKb(NativeRecordKb* target, NativeRecordKb* source) { *target = *source; }
    internal static void AssignRecordKf(NativeRecordKf* target, NativeRecordKf* source) { *target = *source; }
    internal static void AssignRecordKj(NativeRecordKj* target, NativeRecordKj* source) { *target = *source; }
    internal static void AssignRecordKn(NativeRecordKn* target, NativeRecordKn* source) { *target = *source; }
    internal static void AssignRecordKr(NativeRecordKr* target, NativeRecordKr* source) { *target = *source; }
    #endregion
}
