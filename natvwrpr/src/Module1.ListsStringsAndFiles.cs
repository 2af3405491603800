/*
 * Provides native-style helpers for code that works with raw pointers. There are two node chains,
 * qu and UpdateIdList, each reached through a sentinel _Myhead node, with iterators that record
 * which container they belong to. There are bounded length, copy and printf routines for narrow
 * and wide strings that return negative codes on failure. File routines measure files, create a
 * directory, find the module's directory and read fixed 524-byte records whose bytes are restored
 * by swapping nibbles. Iterators must be bound with InitIterator before they are stepped,
 * dereferenced or compared, and Clear must finish before Tidy frees the head.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Origin values passed to _lseek: from the start, from the current position and from the end.
    /// GetRecordById and GetFileSize use them to save, move and then restore a file position.
    /// </summary>
    private const int SeekSet = 0;
    private const int SeekCur = 1;
    private const int SeekEnd = 2;

    /// <summary>
    /// Points t at the sentinel _Myhead of s, which is the one-past-last position. t is both filled
    /// and returned, so the call can be used inside an expression.
    /// </summary>
    internal static StandardLibrary.qu.Iterator* End(StandardLibrary.qu* s, StandardLibrary.qu.Iterator* t)
    {
        InitIterator(t, s->_Myhead, s);
        return t;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Empty(StandardLibrary.qu* s)
    {
        int dwReturnStatus;
        // True only when _Mysize is zero. The nodes are not walked, so this depends on Clear and
        // every other updater keeping _Mysize in step with the chain.
        if (s->_Mysize == 0)
        {
            dwReturnStatus = 1;
        }
        else
        {
            dwReturnStatus = 0;
        }
        bool t = dwReturnStatus != 0;
        return t;
    }
    /// <summary>
    /// Resets the container link in ri and clears _Ptr. The result is an unbound iterator that
    /// HasContainer reports as having no container.
    /// </summary>
    internal static StandardLibrary.qu.ConstIterator* InitIterator(StandardLibrary.qu.ConstIterator* s)
    {
        InitIterator(&s->ri);
        s->_Ptr = null;
        return s;
    }
    internal static StandardLibrary.qx* Current(StandardLibrary.qu.ConstIterator* s)
    {
        // Delegates to Dereference, so the same binding and End-position checks apply.
        StandardLibrary.qx* t = Dereference(s);
        return t;
    }
    internal static StandardLibrary.qu.ConstIterator* Increment(StandardLibrary.qu.ConstIterator* s)
    {
        // Stepping needs a bound iterator and may not start at the sentinel, which has no
        // successor inside the sequence. Both cases are passed to _invalid_parameter_noinfo.
        if (!HasContainer(&s->ri))
        {
            _invalid_parameter_noinfo();
        }
        if (s->_Ptr == ((StandardLibrary.qu*)GetContainer(&s->ri))->_Myhead)
        {
            _invalid_parameter_noinfo();
        }
        // Follows the node's _Next link. From the last real node this lands on _Myhead, the End
        // position.
        s->_Ptr = *daldelor(s->_Ptr);
        return s;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNotEqual(StandardLibrary.qu.ConstIterator* s, StandardLibrary.qu.ConstIterator* _Right)
    {
        int dwReturnStatus;
        // Plain negation of AreEqual, so the same container checks run first.
        if (!AreEqual(s, _Right))
        {
            dwReturnStatus = 1;
        }
        else
        {
            dwReturnStatus = 0;
        }
        bool t = dwReturnStatus != 0;
        return t;
    }
    /// <summary>
    /// Each of these Destruct and InitIterator overloads forwards to one embedded member. A call on
    /// an outer type therefore reaches the innermost member's routine through this chain.
    /// </summary>
    internal static void Destruct(StandardLibrary.ra* s)
    {
        Destruct(&s->rj);
    }
    internal static StandardLibrary.rb* InitIterator(StandardLibrary.rb* s)
    {
        InitIterator(&s->rk);
        return s;
    }
    internal static void Destruct(StandardLibrary.rh* s)
    {
        Destruct(&s->rl);
    }
    internal static StandardLibrary.ri* InitIterator(StandardLibrary.ri* s)
    {
        InitIterator(&s->rm);
        return s;
    }
    internal static void Destruct(StandardLibrary.rj* s)
    {
        Destruct(&s->rn);
    }
    internal static StandardLibrary.rk* InitIterator(StandardLibrary.rk* s)
    {
        InitIterator(&s->ri);
        return s;
    }
    internal static void Destruct(StandardLibrary.rl* s)
    {
        Destruct(&s->ro);
    }
    internal static StandardLibrary.rm* InitIterator(StandardLibrary.rm* s)
    {
        InitIterator(&s->ri);
        return s;
    }
    internal static void Destruct(StandardLibrary.rn* s)
    {
        Destruct(&s->ng);
    }
    internal static void Destruct(StandardLibrary.ro* s)
    {
        Destruct(&s->rp);
    }
    /// <summary>
    /// Returns the address of the node's _Next field rather than its value, so callers can both
    /// read the link and relink it, as Clear does on the sentinel.
    /// </summary>
    internal static StandardLibrary.rn._Node** NextNode(StandardLibrary.rn._Node* _Pnode)
    {
        StandardLibrary.rn._Node** t = &_Pnode->_Next;
        return t;
    }
    internal static StandardLibrary.UpdateIdList.Iterator* End(StandardLibrary.UpdateIdList* s, StandardLibrary.UpdateIdList.Iterator* t)
    {
        InitIterator(t, s->_Myhead, s);
        return t;
    }
    /// <summary>
    /// Clear runs first, while _Myhead is still valid. The two Destroy calls on the head's link
    /// slots do nothing in the shown overloads. The sentinel itself is then freed and _Myhead
    /// nulled, so the object must not be iterated again until a new head is set.
    /// </summary>
    internal static void Tidy(StandardLibrary.UpdateIdList* s)
    {
        Clear(s);
        Destroy(&s->rr, NextNode(s->_Myhead));
        Destroy(&s->rr, PrevNode(s->_Myhead));
        Deallocate(&s->rq, s->_Myhead, 1);
        s->_Myhead = null;
    }
    internal static tagUPDATE_ID* Dereference(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        // Rejects an unbound iterator and the End position, because the sentinel carries no value.
        // Otherwise it returns a pointer into the node at byte offset 8.
        if (!HasContainer(&s->ri))
        {
            _invalid_parameter_noinfo();
        }
        if (s->_Ptr == ((StandardLibrary.UpdateIdList*)GetContainer(&s->ri))->_Myhead)
        {
            _invalid_parameter_noinfo();
        }
        tagUPDATE_ID* t = NodeValue(s->_Ptr);
        return t;
    }
    internal static StandardLibrary.UpdateIdList.Iterator* InitIterator(StandardLibrary.UpdateIdList.Iterator* s, StandardLibrary.rn._Node* _Pnode, StandardLibrary.UpdateIdList* _Plist)
    {
        // Binding goes through the ConstIterator overload by a pointer cast, so both iterator
        // kinds are set up identically.
        InitIterator((StandardLibrary.UpdateIdList.ConstIterator*)s, _Pnode, _Plist);
        return s;
    }
    internal static tagUPDATE_ID* Dereference(StandardLibrary.UpdateIdList.Iterator* s)
    {
        tagUPDATE_ID* t = Dereference((StandardLibrary.UpdateIdList.ConstIterator*)s);
        return t;
    }
    /// <summary>
    /// Same as NextNode but for ro nodes: returns the address of the _Next slot.
    /// </summary>
    internal static StandardLibrary.ro._Node** daldelor(StandardLibrary.ro._Node* _Pnode)
    {
        StandardLibrary.ro._Node** t = &_Pnode->_Next;
        return t;
    }
    internal static void Tidy(StandardLibrary.qu* s)
    {
        // Same teardown order as the UpdateIdList Tidy: empty the chain, then release the sentinel
        // and null _Myhead.
        Clear(s);
        Destroy(&s->rt, daldelor(s->_Myhead));
        Destroy(&s->rt, PrevNode(s->_Myhead));
        Deallocate(&s->rs, s->_Myhead, 1);
        s->_Myhead = null;
    }
    /// <summary>
    /// Returns s unchanged; nothing is initialised.
    /// </summary>
    internal static StandardLibrary.RcCopier* cqm(StandardLibrary.RcCopier* s)
    {
        return s;
    }
    [SpecialName]
    internal static StandardLibrary.RcCopier* cqm(StandardLibrary.RcCopier* s, StandardLibrary.RcCopier* t)
    {
        // The second argument is ignored and nothing is copied; s is returned as is.
        return s;
    }
    internal static StandardLibrary.qx* Dereference(StandardLibrary.qu.ConstIterator* s)
    {
        if (!HasContainer(&s->ri))
        {
            _invalid_parameter_noinfo();
        }
        if (s->_Ptr == ((StandardLibrary.qu*)GetContainer(&s->ri))->_Myhead)
        {
            _invalid_parameter_noinfo();
        }
        StandardLibrary.qx* t = NodeValue(s->_Ptr);
        return t;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AreEqual(StandardLibrary.qu.ConstIterator* s, StandardLibrary.qu.ConstIterator* _Right)
    {
        // Comparing iterators from different containers, or comparing with an unbound left
        // iterator, goes to _invalid_parameter_noinfo. Equality itself is identity of the current
        // node pointer, so two End iterators of one container compare equal.
        if (!HasContainer(&s->ri) || !HasSameContainer(&s->ri, &_Right->ri))
        {
            _invalid_parameter_noinfo();
        }
        int dwReturnStatus;
        if (s->_Ptr == _Right->_Ptr)
        {
            dwReturnStatus = 1;
        }
        else
        {
            dwReturnStatus = 0;
        }
        bool t = dwReturnStatus != 0;
        return t;
    }
    internal static StandardLibrary.qu.Iterator* InitIterator(StandardLibrary.qu.Iterator* s, StandardLibrary.ro._Node* _Pnode, StandardLibrary.qu* _Plist)
    {
        InitIterator((StandardLibrary.qu.ConstIterator*)s, _Pnode, _Plist);
        return s;
    }
    internal static StandardLibrary.rn._Node** PrevNode(StandardLibrary.rn._Node* _Pnode)
    {
        // The fixed byte offsets define the node layout: _Next at 0, the previous link at 4 and
        // the value from 8. This layout presumes 4-byte pointers.
        StandardLibrary.rn._Node** t = (StandardLibrary.rn._Node**)(((byte*)_Pnode) + 4);
        return t;
    }
    internal static tagUPDATE_ID* NodeValue(StandardLibrary.rn._Node* _Pnode)
    {
        tagUPDATE_ID* t = (tagUPDATE_ID*)(((byte*)_Pnode) + 8);
        return t;
    }
    internal static void Clear(StandardLibrary.UpdateIdList* s)
    {
        // Saves the first real node, then makes the sentinel point to itself and sets the size to
        // zero before anything is freed. That way the head is already a valid empty ring while the
        // old nodes are released.
        StandardLibrary.rn._Node* i = *NextNode(s->_Myhead);
        *NextNode(s->_Myhead) = s->_Myhead;
        *PrevNode(s->_Myhead) = s->_Myhead;
        s->_Mysize = 0;
        // Walks until it returns to the sentinel. The next pointer is read before Deallocate
        // because the node's memory is gone afterwards. Example: head→A→B→head frees A, then B,
        // then stops at head.
        while (i != s->_Myhead)
        {
            StandardLibrary.rn._Node* _Pnode = *NextNode(i);
            Destroy(&s->rq, i);
            Deallocate(&s->rq, i, 1);
            i = _Pnode;
        }
    }
    /// <summary>
    /// The count argument is ignored; a single delete releases the node whatever count was passed.
    /// </summary>
    internal static void Deallocate(StandardLibrary.rq* s, StandardLibrary.rn._Node* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }
    /// <summary>
    /// Node storage comes from crt with _Count and 0, and its result is returned without any check.
    /// </summary>
    internal static StandardLibrary.rn._Node* Allocate(StandardLibrary.rq* s, uint _Count)
    {
        StandardLibrary.rn._Node* t = crt(_Count, 0);
        return t;
    }
    internal static void Construct(StandardLibrary.rr* s, StandardLibrary.rn._Node** _Ptr, StandardLibrary.rn._Node** _Val)
    {
        // Forwards to the two-argument Construct; the allocator pointer s is not used.
        Construct(_Ptr, _Val);
    }
    internal static void Destroy(StandardLibrary.rr* s, StandardLibrary.rn._Node** _Ptr)
    {
        Destroy(_Ptr);
    }
    internal static StandardLibrary.UpdateIdList.ConstIterator* InitIterator(StandardLibrary.UpdateIdList.ConstIterator* s, StandardLibrary.rn._Node* _Pnode, StandardLibrary.UpdateIdList* _Plist)
    {
        // Resets the iterator base first, then stores the node. A null list is reported to
        // _invalid_parameter_noinfo before SetContainer records the list as the iterator's
        // container.
        InitIterator((StandardLibrary.rb*)s);
        s->_Ptr = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        SetContainer(&s->ri, (StandardLibrary._Container_base_aux*)_Plist);
        return s;
    }
    internal static StandardLibrary.rn._Node* CurrentNode(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        // Returns the raw node pointer without the binding and End checks that Dereference
        // performs.
        StandardLibrary.rn._Node* t = s->_Ptr;
        return t;
    }
    internal static StandardLibrary.ro._Node** PrevNode(StandardLibrary.ro._Node* _Pnode)
    {
        StandardLibrary.ro._Node** t = (StandardLibrary.ro._Node**)(((byte*)_Pnode) + 4);
        return t;
    }
    internal static StandardLibrary.qx* NodeValue(StandardLibrary.ro._Node* _Pnode)
    {
        StandardLibrary.qx* t = (StandardLibrary.qx*)(((byte*)_Pnode) + 8);
        return t;
    }
    internal static void Clear(StandardLibrary.qu* s)
    {
        // Same ring reset and free-as-you-walk order as the UpdateIdList Clear, using daldelor to
        // reach the _Next slot.
        StandardLibrary.ro._Node* i = *daldelor(s->_Myhead);
        *daldelor(s->_Myhead) = s->_Myhead;
        *PrevNode(s->_Myhead) = s->_Myhead;
        s->_Mysize = 0;
        while (i != s->_Myhead)
        {
            StandardLibrary.ro._Node* _Pnode = *daldelor(i);
            Destroy(&s->rs, i);
            Deallocate(&s->rs, i, 1);
            i = _Pnode;
        }
    }
    internal static void Deallocate(StandardLibrary.rs* s, StandardLibrary.ro._Node* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }
    internal static StandardLibrary.ro._Node* Allocate(StandardLibrary.rs* s, uint _Count)
    {
        // Storage for ro nodes comes from crx with _Count and 0, returned unchecked.
        StandardLibrary.ro._Node* t = crx(_Count, 0);
        return t;
    }
    internal static void Construct(StandardLibrary.rt* s, StandardLibrary.ro._Node** _Ptr, StandardLibrary.ro._Node** _Val)
    {
        Construct(_Ptr, _Val);
    }
    internal static void Destroy(StandardLibrary.rt* s, StandardLibrary.ro._Node** _Ptr)
    {
        Destroy(_Ptr);
    }
    internal static StandardLibrary.qu.ConstIterator* InitIterator(StandardLibrary.qu.ConstIterator* s, StandardLibrary.ro._Node* _Pnode, StandardLibrary.qu* _Plist)
    {
        // Mirrors the UpdateIdList binding: reset the base, store the node, report a null list,
        // then record the container.
        InitIterator((StandardLibrary.ri*)s);
        s->_Ptr = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        SetContainer(&s->ri, (StandardLibrary._Container_base_aux*)_Plist);
        return s;
    }
    internal static uint MaxSize(StandardLibrary.UpdateIdList* s)
    {
        // Treats the bytes 16 in from s as a NativeRecordKb and returns that object's limit. The
        // offset must match the layout of UpdateIdList.
        uint t = MaxSize((StandardLibrary.NativeRecordKb*)(((byte*)s) + 16));
        return t;
    }
    internal static void Destroy(StandardLibrary.rq* s, StandardLibrary.rn._Node* _Ptr)
    {
        Destroy(_Ptr);
    }
    internal static StandardLibrary.UpdateIdList.ConstIterator* Decrement(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        if (!HasContainer(&s->ri))
        {
            _invalid_parameter_noinfo();
        }
        // Moves to the previous node first and checks afterwards. Landing on the sentinel means
        // the iterator was at the first element, or the sequence was empty, and that goes to
        // _invalid_parameter_noinfo. Stepping back from End onto the last element is allowed.
        s->_Ptr = *PrevNode(s->_Ptr);
        if (s->_Ptr == ((StandardLibrary.UpdateIdList*)GetContainer(&s->ri))->_Myhead)
        {
            _invalid_parameter_noinfo();
        }
        return s;
    }
    internal static void Destroy(StandardLibrary.rs* s, StandardLibrary.ro._Node* _Ptr)
    {
        Destroy(_Ptr);
    }
    internal static StandardLibrary.rr* InitAllocator(StandardLibrary.rr* s, StandardLibrary.NativeRecordKb* t)
    {
        // The allocator holds no state taken from t, so s is returned untouched; the same holds
        // for the other InitAllocator overloads.
        return s;
    }
    internal static void Construct(StandardLibrary.rn._Node** _Ptr, StandardLibrary.rn._Node** _Val)
    {
        // Obtains a 4-byte slot from @new at _Ptr and stores the pointer held in _Val there.
        // Nothing is written when @new returns null.
        StandardLibrary.rn._Node** _Ptr2 = (StandardLibrary.rn._Node**)@new(4u, _Ptr);
        if (_Ptr2 != null)
        {
            *_Ptr2 = *_Val;
        }
    }
    /// <summary>
    /// A stored link pointer needs no teardown, so this is empty, and the calls to it from Tidy
    /// free nothing.
    /// </summary>
    internal static void Destroy(StandardLibrary.rn._Node** _Ptr)
    {
    }
    internal static StandardLibrary.rt* InitAllocator(StandardLibrary.rt* s, StandardLibrary.RcCopier* t)
    {
        return s;
    }
    internal static void Construct(StandardLibrary.ro._Node** _Ptr, StandardLibrary.ro._Node** _Val)
    {
        StandardLibrary.ro._Node** _Ptr2 = (StandardLibrary.ro._Node**)@new(4u, _Ptr);
        if (_Ptr2 != null)
        {
            *_Ptr2 = *_Val;
        }
    }
    internal static void Destroy(StandardLibrary.ro._Node** _Ptr)
    {
    }
    internal static StandardLibrary.rq* InitAllocator(StandardLibrary.rq* s, StandardLibrary.NativeRecordKb* t)
    {
        return s;
    }
    /// <summary>
    /// Node values need no teardown. A node's memory is released only by Deallocate.
    /// </summary>
    internal static void Destroy(StandardLibrary.rn._Node* _Ptr)
    {
    }
    internal static StandardLibrary.rs* InitAllocator(StandardLibrary.rs* s, StandardLibrary.RcCopier* t)
    {
        return s;
    }
    internal static void Destroy(StandardLibrary.ro._Node* _Ptr)
    {
    }
    internal static StandardLibrary.RevisionAux* cse(StandardLibrary.RevisionAux* s, StandardLibrary.RcCopier* t)
    {
        // Returns s without reading t.
        return s;
    }
    /// <summary>
    /// Counts the characters before the terminator, scanning at most cchMax of them. If no
    /// terminator appears within cchMax, it returns 0x80070057 and writes a length of 0. Example:
    /// "abc" with cchMax 10 stops with 7 left and gives a length of 3. With cchMax 3 the counter
    /// reaches 0 first and the call fails, because the terminator must also fit within the limit.
    /// </summary>
    internal static int GetWideStringLength2(char* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult = 0;
        int emResult;
        uint original_cchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax -= 1;
        }
        // A cchMax of zero on entry also ends up here, so an empty limit fails even for an empty
        // string.
        if (cchMax == 0)
        {
            dwResult = unchecked((int)0x80070057);
        }
        // pcchLength is optional; when it is supplied it receives the count only on success.
        if (pcchLength != null)
        {
            if (dwResult >= 0)
            {
                *pcchLength = original_cchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        emResult = dwResult;
        return emResult;
    }
    /// <summary>
    /// Rejects a zero-sized buffer or one larger than cchMax. The length scan runs only when a
    /// length pointer is supplied, so with pcchDestLength null a valid size returns 0 without
    /// checking for a terminator.
    /// </summary>
    internal static int GetWideStringLengthChecked2(char* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int dwResult = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchDestLength != null)
        {
            if (dwResult >= 0)
            {
                dwResult = GetWideStringLength2(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        return dwResult;
    }

    /// <summary>
    /// Copies until the destination, the cchToCopy limit or the source runs out, and always ends
    /// the destination with a terminator.
    /// </summary>
    internal static int CopyWideString2(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy)
    {
        uint cchNewDestLength;
        int dwResult = 0;
        cchNewDestLength = 0;
        while (cchDest != 0 && cchToCopy != 0 && *pszSrc != 0)
        {
            *pszDest = *pszSrc;
            pszDest = pszDest + 1;
            pszSrc = pszSrc + 1;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength += 1;
        }
        // The destination is full: step back one character so the terminator overwrites the last
        // copied character, and report truncation with 0x8007007A. Example: cchDest 4 and source
        // "hello" copy "hell", then finish as "hel" with length 3. This relies on cchDest being at
        // least 1 on entry.
        if (cchDest == 0)
        {
            pszDest = pszDest - 1;
            cchNewDestLength -= 1;
            dwResult = unchecked((int)0x8007007A);
        }
        *pszDest = '\0';
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }
    internal static int FormatWideString2(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszFormat, sbyte* argList)
    {
        uint cchMaxPrev;
        int iRet;
        uint cchNewDestLength = 0;
        // One slot is kept for the terminator, so _vsnwprintf may write at most cchDest-1
        // characters. A cchDest of at least 1 is required.
        cchMaxPrev = cchDest - 1;
        iRet = _vsnwprintf(pszDest, cchMaxPrev, pszFormat, argList);
        int dwResult;
        // A negative result, or one beyond the limit, means the text did not fit. It is cut at
        // cchDest-1 with a terminator written there, and 0x8007007A is returned.
        if (iRet < 0 || ((uint)iRet) > cchMaxPrev)
        {
            pszDest = pszDest + cchMaxPrev;
            *pszDest = '\0';
            cchNewDestLength = cchMaxPrev;
            dwResult = unchecked((int)0x8007007A);
        }
        else if (iRet == (int)cchMaxPrev)
        {
            // Exact fit: the output used all cchDest-1 allowed characters, so the terminator is
            // written here explicitly and the call succeeds. Example: cchDest 6 and output "hello"
            // give iRet 5 and a terminator at index 5.
            pszDest = pszDest + cchMaxPrev;
            *pszDest = '\0';
            cchNewDestLength = cchMaxPrev;
            dwResult = 0;
        }
        else
        {
            // Shorter output has already been terminated by the printf call, and its return value
            // is the length.
            cchNewDestLength = (uint)iRet;
            dwResult = 0;
        }
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }
    internal static char* wcsrchr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        // Returns whatever FindLastWideChar gives for _Str and _Ch. GetModulePathW uses it to find
        // the last backslash.
        char* emResult = FindLastWideChar(_Str, _Ch);
        return emResult;
    }
    /// <summary>
    /// Same scanning rules and results as GetWideStringLength2, but for single-byte characters.
    /// </summary>
    internal static int GetAnsiStringLength2(sbyte* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult = 0;
        int emResult;
        uint original_cchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax -= 1;
        }
        if (cchMax == 0)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchLength != null)
        {
            if (dwResult >= 0)
            {
                *pcchLength = original_cchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        emResult = dwResult;
        return emResult;
    }

    /// <summary>
    /// Same scanning rules and results as GetWideStringLength2.
    /// </summary>
    internal static int GetWideStringLength3(char* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult = 0;
        int emResult;
        uint original_cchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax -= 1;
        }
        if (cchMax == 0)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchLength != null)
        {
            if (dwResult >= 0)
            {
                *pcchLength = original_cchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        emResult = dwResult;
        return emResult;
    }
    /// <summary>
    /// Same size check and optional scan as GetWideStringLengthChecked2, using the single-byte
    /// scanner.
    /// </summary>
    internal static int GetAnsiStringLengthChecked2(sbyte* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int dwResult = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchDestLength != null)
        {
            if (dwResult >= 0)
            {
                dwResult = GetAnsiStringLength2(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        return dwResult;
    }
    /// <summary>
    /// Same size check and optional scan as GetWideStringLengthChecked2, using
    /// GetWideStringLength3.
    /// </summary>
    internal static int GetWideStringLengthChecked3(char* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int dwResult = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchDestLength != null)
        {
            if (dwResult >= 0)
            {
                dwResult = GetWideStringLength3(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        return dwResult;
    }

    /// <summary>
    /// Same copy and truncation rules as CopyWideString2, for single-byte characters.
    /// </summary>
    internal static int CopyAnsiString2(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy)
    {
        uint cchNewDestLength;
        int dwResult = 0;
        cchNewDestLength = 0;
        while (cchDest != 0 && cchToCopy != 0 && *pszSrc != 0)
        {
            *pszDest = *pszSrc;
            pszDest = pszDest + 1;
            pszSrc = pszSrc + 1;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength += 1;
        }
        if (cchDest == 0)
        {
            pszDest = pszDest - 1;
            cchNewDestLength -= 1;
            dwResult = unchecked((int)0x8007007A);
        }
        *pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }
    /// <summary>
    /// Same copy and truncation rules as CopyWideString2.
    /// </summary>
    internal static int CopyWideString3(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy)
    {
        uint cchNewDestLength;
        int dwResult = 0;
        cchNewDestLength = 0;
        while (cchDest != 0 && cchToCopy != 0 && *pszSrc != 0)
        {
            *pszDest = *pszSrc;
            pszDest = pszDest + 1;
            pszSrc = pszSrc + 1;
            cchDest -= 1;
            cchToCopy -= 1;
            cchNewDestLength += 1;
        }
        if (cchDest == 0)
        {
            pszDest = pszDest - 1;
            cchNewDestLength -= 1;
            dwResult = unchecked((int)0x8007007A);
        }
        *pszDest = '\0';
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }

    /// <summary>
    /// Swaps the high and low four bits of each of the first iSize bytes in place; for example 0x3A
    /// becomes 0xA3. A swap undoes itself, so this and Encrypt apply the same transformation and
    /// either one reverses the other. An iSize of zero or less changes nothing.
    /// </summary>
    internal static void Decrypt(byte* pBuffer, int iSize)
    {
        int i;
        byte ucTemp = 0;
        for (i = 0; i < iSize; i++)
        {
            // The high nibble is taken down to the low position before the left shift discards it.
            ucTemp = (byte)(pBuffer[i] & 0xF0);
            ucTemp = (byte)(ucTemp >> 4);
            pBuffer[i] = (byte)(pBuffer[i] << 4);
            pBuffer[i] = (byte)(pBuffer[i] | ucTemp);
        }
    }

    /// <summary>
    /// Same in-place nibble swap as Decrypt, so data that has been through either one is restored
    /// by the other.
    /// </summary>
    internal static void Encrypt(byte* pBuffer, int iSize)
    {
        int i;
        byte ucTemp = 0;
        for (i = 0; i < iSize; i++)
        {
            ucTemp = (byte)(pBuffer[i] & 0xF0);
            ucTemp = (byte)(ucTemp >> 4);
            pBuffer[i] = (byte)(pBuffer[i] << 4);
            pBuffer[i] = (byte)(pBuffer[i] | ucTemp);
        }
    }

    /// <summary>
    /// Fills the buffer with the full path of the module for handle 0, then cuts it after the last
    /// backslash, leaving the directory with its trailing separator. Returns 1 on success, and 0
    /// for a null or zero-sized buffer or a failed query.
    /// </summary>
    internal static byte GetModulePathW(char* pwszModulePath, uint dwcchModulePath)
    {
        char* pwszslash;
        byte Result;
        if (null == pwszModulePath || 0 == dwcchModulePath)
        {
            Result = 0;
        }
        else
        {
            uint dwLength;
            uint dwError;
            dwLength = GetModuleFileNameW(0, pwszModulePath, dwcchModulePath);
            dwError = GetLastError();
            // A zero length is failure. A length equal to the buffer size together with last error
            // 0x7a is also treated as failure, so no path is returned in that case.
            if (0 == dwLength || (dwLength == dwcchModulePath && 0x7a == dwError))
            {
                Result = 0;
            }
            else
            {
                // Example: C:\app\tool.exe becomes C:\app\ . When there is no backslash the full
                // name is kept and 1 is still returned.
                pwszslash = wcsrchr(pwszModulePath, '\\');
                if (null != pwszslash)
                {
                    pwszslash = pwszslash + 1;
                    *pwszslash = '\0';
                }
                Result = 1;
            }
        }
        return Result;
    }
    /// <summary>
    /// Records are fixed 524-byte slots numbered from 1, so record dwRecId starts at
    /// (dwRecId-1)*524; for example, id 3 starts at byte 1048.
    /// </summary>
    internal static byte GetRecordById(void* hInfoPm, uint dwRecId, tagCONTACTINFO* pContactInfo)
    {
        tagINFO_PM_HANDLE* pHandle = (tagINFO_PM_HANDLE*)hInfoPm;
        byte Status;
        // The current position is saved and restored on every path, so code that reads the file
        // sequentially is not disturbed by a lookup.
        int FilePos = _lseek(pHandle->dwFileId, 0, SeekCur);
        int dwPos = ((int)dwRecId - 1) * 524;
        _lseek(pHandle->dwFileId, dwPos, SeekSet);
        int iSize = _read(pHandle->dwFileId, pContactInfo, 524u);
        // A short read fails, and pContactInfo may then hold a partial record that has not been
        // nibble-swapped back.
        if (iSize != 524)
        {
            _lseek(pHandle->dwFileId, FilePos, SeekSet);
            Status = 0;
        }
        else
        {
            // The bytes are restored with the nibble swap. The dwRecId stored in the record must
            // then equal the requested id, which rejects a slot holding some other record.
            Decrypt((byte*)pContactInfo, 524);
            if (dwRecId != pContactInfo->dwRecId)
            {
                _lseek(pHandle->dwFileId, FilePos, SeekSet);
                Status = 0;
            }
            else
            {
                _lseek(pHandle->dwFileId, FilePos, SeekSet);
                Status = 1;
            }
        }
        return Status;
    }
    internal static void CloseInfoPm(void* hInfoPm)
    {
        // Closes the file descriptor before freeing the handle block, because dwFileId is read
        // from that block. hInfoPm must not be used after this call.
        _close(((tagINFO_PM_HANDLE*)hInfoPm)->dwFileId);
        delete(hInfoPm);
    }
    internal static int DeleteFile(char* lpFileName)
    {
        // Returns DeleteFileW's result unchanged: nonzero on success, zero on failure.
        int dwResult = DeleteFileW(lpFileName);
        return dwResult;
    }
    internal static int StringCchLengthW(char* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult;
        // A null string or a limit above 2147483647 is rejected before any scanning.
        if (psz == null || cchMax > 2147483647)
        {
            dwResult = unchecked((int)0x80070057);
        }
        else
        {
            dwResult = StringLengthWorkerW(psz, cchMax, pcchLength);
        }
        // StringLengthWorkerW already zeroes the length on its own failures; this also covers the
        // argument checks above.
        if (dwResult < 0 && pcchLength != null)
        {
            *pcchLength = 0;
        }
        return dwResult;
    }
    /// <summary>
    /// Same scan as GetAnsiStringLength2: fails with a length of 0 when no terminator appears
    /// within cchMax.
    /// </summary>
    internal static int StringLengthWorkerA(sbyte* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult = 0;
        int emResult;
        uint original_cchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax -= 1;
        }
        if (cchMax == 0)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchLength != null)
        {
            if (dwResult >= 0)
            {
                *pcchLength = original_cchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        emResult = dwResult;
        return emResult;
    }

    /// <summary>
    /// Same scan as GetWideStringLength2, and is the worker used by StringCchLengthW.
    /// </summary>
    internal static int StringLengthWorkerW(char* psz, uint cchMax, uint* pcchLength)
    {
        int dwResult = 0;
        int emResult;
        uint original_cchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax -= 1;
        }
        if (cchMax == 0)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchLength != null)
        {
            if (dwResult >= 0)
            {
                *pcchLength = original_cchMax - cchMax;
            }
            else
            {
                *pcchLength = 0;
            }
        }
        emResult = dwResult;
        return emResult;
    }
    /// <summary>
    /// Same size check and optional scan as GetAnsiStringLengthChecked2.
    /// </summary>
    internal static int StringValidateDestAndLengthA(sbyte* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int dwResult = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchDestLength != null)
        {
            if (dwResult >= 0)
            {
                dwResult = StringLengthWorkerA(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        return dwResult;
    }
    /// <summary>
    /// Same size check and optional scan as GetWideStringLengthChecked2.
    /// </summary>
    internal static int StringValidateDestAndLengthW(char* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int dwResult = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            dwResult = unchecked((int)0x80070057);
        }
        if (pcchDestLength != null)
        {
            if (dwResult >= 0)
            {
                dwResult = StringLengthWorkerW(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }
        return dwResult;
    }
    /// <summary>
    /// Same truncation and exact-fit rules as FormatWideString2, using _vsnprintf for single-byte
    /// text.
    /// </summary>
    internal static int StringVPrintfWorkerA(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszFormat, sbyte* argList)
    {
        uint cchMaxPrev;
        int iRet;
        uint cchNewDestLength = 0;
        cchMaxPrev = cchDest - 1;
        iRet = _vsnprintf(pszDest, cchMaxPrev, pszFormat, argList);
        int dwResult;
        if (iRet < 0 || ((uint)iRet) > cchMaxPrev)
        {
            pszDest = pszDest + cchMaxPrev;
            *pszDest = 0;
            cchNewDestLength = cchMaxPrev;
            dwResult = unchecked((int)0x8007007A);
        }
        else if (iRet == (int)cchMaxPrev)
        {
            pszDest = pszDest + cchMaxPrev;
            *pszDest = 0;
            cchNewDestLength = cchMaxPrev;
            dwResult = 0;
        }
        else
        {
            cchNewDestLength = (uint)iRet;
            dwResult = 0;
        }
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }
    /// <summary>
    /// Same truncation and exact-fit rules as FormatWideString2.
    /// </summary>
    internal static int StringVPrintfWorkerW(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszFormat, sbyte* argList)
    {
        uint cchMaxPrev;
        int iRet;
        uint cchNewDestLength = 0;
        cchMaxPrev = cchDest - 1;
        iRet = _vsnwprintf(pszDest, cchMaxPrev, pszFormat, argList);
        int dwResult;
        if (iRet < 0 || ((uint)iRet) > cchMaxPrev)
        {
            pszDest = pszDest + cchMaxPrev;
            *pszDest = '\0';
            cchNewDestLength = cchMaxPrev;
            dwResult = unchecked((int)0x8007007A);
        }
        else if (iRet == (int)cchMaxPrev)
        {
            pszDest = pszDest + cchMaxPrev;
            *pszDest = '\0';
            cchNewDestLength = cchMaxPrev;
            dwResult = 0;
        }
        else
        {
            cchNewDestLength = (uint)iRet;
            dwResult = 0;
        }
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }
        return dwResult;
    }
    internal static long MakeTime64(tm* _Tm)
    {
        // Returns _mktime64's result for the broken-down local time in _Tm. That call may also
        // normalise the fields of _Tm in place, and it returns -1 when the time cannot be
        // represented.
        long emResult = _mktime64(_Tm);
        return emResult;
    }
    internal static StandardLibrary._Iterator_base_secure* InitIterator(StandardLibrary._Iterator_base_secure* s)
    {
        // Clearing _Container marks the iterator as unbound, which HasContainer then reports as
        // false.
        s->_Container = null;
        return s;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasSameContainer(StandardLibrary._Iterator_base_secure* s, StandardLibrary._Iterator_base_secure* _Other)
    {
        int dwReturnStatus;
        // True when both iterators name the same container, including when both are unbound.
        if (s->_Container == _Other->_Container)
        {
            dwReturnStatus = 1;
        }
        else
        {
            dwReturnStatus = 0;
        }
        bool t = dwReturnStatus != 0;
        return t;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasContainer(StandardLibrary._Iterator_base_secure* s)
    {
        int dwReturnStatus;
        if (s->_Container != null)
        {
            dwReturnStatus = 1;
        }
        else
        {
            dwReturnStatus = 0;
        }
        bool t = dwReturnStatus != 0;
        return t;
    }
    /// <summary>
    /// A descriptor of -1 is returned as is. Otherwise the size comes from seeking to the end and
    /// reading the position there, after which the original position is restored so the caller's
    /// reads resume where they were.
    /// </summary>
    internal static int GetFileSize(int iFileId)
    {
        int iSize;
        int iCurPos;
        int Result;
        if (-1 == iFileId)
        {
            Result = iFileId;
        }
        else
        {
            iSize = 0;
            iCurPos = _tell(iFileId);
            _lseek(iFileId, 0, SeekEnd);
            iSize = _tell(iFileId);
            _lseek(iFileId, iCurPos, SeekSet);
            Result = iSize;
        }
        return Result;
    }
    /// <summary>
    /// Returns -1 for a null name or when the file cannot be opened with flags 0x8000. Otherwise
    /// the file is opened only to be measured and is closed before the size is returned.
    /// </summary>
    internal static int GetFileSize(char* pcwszFile)
    {
        int Result;
        int iFileId;
        if (!(null != pcwszFile))
        {
            Result = -1;
        }
        else
        {
            iFileId = _wopen(pcwszFile, 0x8000, 0);
            if (-1 == iFileId)
            {
                Result = -1;
            }
            else
            {
                int iSize = GetFileSize(iFileId);
                _close(iFileId);
                Result = iSize;
            }
        }
        return Result;
    }
    /// <summary>
    /// Returns 0 for an empty path. If _waccess with mode 0 reports the path missing, the directory
    /// is created and 0 is returned only if that fails. Only the last path component is created, so
    /// a missing parent makes CreateDirectoryW fail.
    /// </summary>
    internal static byte CreateDirectoryIfMissing(StandardLibrary.WideString* wstrPath)
    {
        byte Result;
        if (IsEmptyWide(wstrPath))
        {
            Result = 0;
        }
        else
        {
            Result = 1;
            int iPath = _waccess(GetWideCStr(wstrPath), 0);
            if (0 != iPath)
            {
                int iCreated = CreateDirectoryW(GetWideCStr(wstrPath), 0);
                if (0 == iCreated)
                {
                    Result = 0;
                }
            }
        }
        return Result;
    }
    /// <summary>
    /// Rotates every byte of the block left by three bits in place; for example 0x81 becomes 0x0C.
    /// Returns 0 without touching anything for a null block or a zero size, otherwise 1. ctk
    /// reverses it.
    /// </summary>
    internal static byte ctj(void* pBlock, uint dwcbSize)
    {
        uint i;
        byte* pucTemp;
        byte Result;
        if (null == pBlock || 0 == dwcbSize)
        {
            Result = 0;
        }
        else
        {
            pucTemp = (byte*)pBlock;
            i = 0;
            while (i < dwcbSize)
            {
                *(byte*)(pucTemp + i) = (byte)ctl(pucTemp[i], 3);
                i = i + 1;
            }
            Result = 1;
        }
        return Result;
    }
    /// <summary>
    /// The inverse of ctj: rotates each byte right by three bits, so 0x0C becomes 0x81 again. It
    /// has the same null and zero-size rules.
    /// </summary>
    internal static byte ctk(void* pBlock, uint dwcbSize)
    {
        uint i;
        byte* pucTemp;
        byte Result;
        if (null == pBlock || 0 == dwcbSize)
        {
            Result = 0;
        }
        else
        {
            pucTemp = (byte*)pBlock;
            i = 0;
            while (i < dwcbSize)
            {
                *(byte*)(pucTemp + i) = (byte)ctm(pucTemp[i], 3);
                i = i + 1;
            }
            Result = 1;
        }
        return Result;
    }
    /// <summary>
    /// Each pass rotates left by one bit: the top bit is saved, the byte is shifted left and the
    /// saved bit goes into the bottom. After eight passes a byte is unchanged. The sbyte result
    /// keeps the bit pattern when callers cast it back to byte.
    /// </summary>
    internal static sbyte ctl(byte uchBuff, int iRotateCount)
    {
        byte ucTemp;
        int i;
        for (i = 0; i < iRotateCount; i += 1)
        {
            ucTemp = uchBuff;
            ucTemp = (byte)((ucTemp & 0x80) >> 7);
            uchBuff = (byte)((uint)(uchBuff << 1) | ucTemp);
        }
        return (sbyte)uchBuff;
    }
    /// <summary>
    /// Each pass rotates right by one bit: the low bit moves to the top after the shift. ucTemp is
    /// reloaded from the result so the next pass takes the new low bit.
    /// </summary>
    internal static sbyte ctm(byte uchBuff, int iRotateCount)
    {
        byte ucTemp = uchBuff;
        int i;
        for (i = 0; i < iRotateCount; i += 1)
        {
            ucTemp = (byte)(ucTemp & 1);
            ucTemp = (byte)(ucTemp << 7);
            uchBuff = (byte)(uchBuff >> 1);
            uchBuff = (byte)(uchBuff | ucTemp);
            ucTemp = uchBuff;
        }
        return (sbyte)uchBuff;
    }
}
