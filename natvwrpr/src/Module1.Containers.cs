/*
 * Low-level container helpers over raw native memory: block copies of pointer arrays, element-wise
 * copies of fixed-size records, teardown of records and containers, iterator unwrapping, and
 * bounded string length and copy routines. Callers pick an overload by passing empty tag structs
 * whose only job is to select the element-copy strategy. Teardown goes Destroy, then ScalarDelete,
 * then Destruct, which destroys the string or range embedded at a fixed byte offset in each
 * record. Containers are read at fixed offsets: begin, end and capacity pointers for the title
 * vector, and a head node and a count for the lists.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Unwraps an iterator that is already a raw pointer by reading the pointer stored at _It; the
    /// tag argument only selects this overload.
    /// </summary>
    internal static unsafe tagHW_DEVICE** CheckedBase(tagHW_DEVICE*** _It, StandardLibrary._Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        tagHW_DEVICE** state = *_It;
        return state;
    }

    /// <summary>
    /// Moves a block of pointers so that it ends just before _Dest, in one memmove_s. Because
    /// memmove_s handles overlap, the source and destination may share a buffer. Example: three
    /// pointers with _Dest one past slot 5 gives count 3, writes slots 3 to 5, and returns slot 3
    /// as the start of the written range.
    /// </summary>
    internal static unsafe tagHW_DEVICE** CopyBackward(tagHW_DEVICE** _First, tagHW_DEVICE** _Last, tagHW_DEVICE** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        // The byte count below is four bytes per element, taken from the element count computed
        // here.
        int count = (int)(_Last - _First);
        tagHW_DEVICE** dest = _Dest - count;
        // An empty or reversed range skips the copy, and the return is then _Dest itself or an
        // address above it.
        if (count > 0)
        {
            memmove_s(dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        tagHW_DEVICE** @return = dest;
        return @return;
    }

    /// <summary>
    /// Fills raw destination memory by delegating to CopyUninitialized with the same allocator, so
    /// the elements are copied rather than moved.
    /// </summary>
    internal static unsafe tagUPDATE_ID* UninitializedMove(tagUPDATE_ID* _First, tagUPDATE_ID* _Last, tagUPDATE_ID* _Dest, StandardLibrary.NativeRecordKb* _Al, StandardLibrary._Undefined_move_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        tagUPDATE_ID* result = CopyUninitialized(_First, _Last, _Dest, _Al);
        return result;
    }

    /// <summary>
    /// Same unwrapping as the other unchanged-base CheckedBase overloads: it reads the raw pointer
    /// stored in the iterator slot.
    /// </summary>
    internal static unsafe tagUPDATE_ID* CheckedBase(tagUPDATE_ID** _It, StandardLibrary._Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        tagUPDATE_ID* state = *_It;
        return state;
    }

    /// <summary>
    /// Copies into raw memory through CopyUninitialized; the move tag only chooses this path.
    /// </summary>
    internal static unsafe StandardLibrary.ViewRefA* UninitializedMove(StandardLibrary.ViewRefA* _First, StandardLibrary.ViewRefA* _Last, StandardLibrary.ViewRefA* _Dest, StandardLibrary.NativeRecordKf* _Al, StandardLibrary._Undefined_move_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        StandardLibrary.ViewRefA* result = CopyUninitialized(_First, _Last, _Dest, _Al);
        return result;
    }

    internal static unsafe StandardLibrary.ViewRefA* CheckedBase(StandardLibrary.ViewRefA** _It, StandardLibrary._Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        StandardLibrary.ViewRefA* state = *_It;
        return state;
    }

    /// <summary>
    /// Copies into raw memory through CopyUninitialized and returns the end of what was written.
    /// </summary>
    internal static unsafe StandardLibrary.FzCursorA* UninitializedMove(StandardLibrary.FzCursorA* _First, StandardLibrary.FzCursorA* _Last, StandardLibrary.FzCursorA* _Dest, StandardLibrary.NativeRecordKj* _Al, StandardLibrary._Undefined_move_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        StandardLibrary.FzCursorA* result = CopyUninitialized(_First, _Last, _Dest, _Al);
        return result;
    }

    internal static unsafe StandardLibrary.FzCursorA* CheckedBase(StandardLibrary.FzCursorA** _It, StandardLibrary._Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        StandardLibrary.FzCursorA* state = *_It;
        return state;
    }

    /// <summary>
    /// Copies a pointer array into raw memory through the scalar CopyUninitialized overload, which
    /// does the work in one memmove_s.
    /// </summary>
    internal static unsafe tagUPDATE_ID** UninitializedMove(tagUPDATE_ID** _First, tagUPDATE_ID** _Last, tagUPDATE_ID** _Dest, StandardLibrary.NativeRecordKr* _Al, StandardLibrary._Undefined_move_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        tagUPDATE_ID** result = CopyUninitialized(_First, _Last, _Dest, _Al);
        return result;
    }

    internal static unsafe tagUPDATE_ID** CheckedBase(tagUPDATE_ID*** _It, StandardLibrary._Unchanged_checked_iterator_base_type_tag __unnamed001)
    {
        tagUPDATE_ID** state = *_It;
        return state;
    }

    /// <summary>
    /// Same backward block copy as the other pointer CopyBackward: the result is _Dest minus the
    /// element count, which marks the first slot written.
    /// </summary>
    internal static unsafe tagUPDATE_ID** CopyBackward(tagUPDATE_ID** _First, tagUPDATE_ID** _Last, tagUPDATE_ID** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagUPDATE_ID** dest = _Dest - count;
        if (count > 0)
        {
            memmove_s(dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        tagUPDATE_ID** @return = dest;
        return @return;
    }

    /// <summary>
    /// Copies pointers forward in one memmove_s starting at _Dest, and returns _Dest plus the
    /// count, one past the last slot written, so callers can chain further writes. Example: five
    /// pointers to _Dest give a result of _Dest + 5.
    /// </summary>
    internal static unsafe tagINFO_UPDATE_CORE** CopyForward(tagINFO_UPDATE_CORE** _First, tagINFO_UPDATE_CORE** _Last, tagINFO_UPDATE_CORE** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagINFO_UPDATE_CORE** @return;
        // The end address is computed before the copy and is returned even when the range is
        // empty, in which case it equals _Dest.
        tagINFO_UPDATE_CORE** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Forward block copy of pointers, as in the other CopyForward overloads: one memmove_s, then
    /// the end of the written range is returned.
    /// </summary>
    internal static unsafe tagREVISIONID** CopyForward(tagREVISIONID** _First, tagREVISIONID** _Last, tagREVISIONID** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagREVISIONID** @return;
        tagREVISIONID** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Forward block copy for this pointer element type; a count of zero copies nothing and returns
    /// _Dest unchanged.
    /// </summary>
    internal static unsafe tagINFO_CATEGORY** CopyForward(tagINFO_CATEGORY** _First, tagINFO_CATEGORY** _Last, tagINFO_CATEGORY** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagINFO_CATEGORY** @return;
        tagINFO_CATEGORY** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Forward block copy of pointers with the same count-times-four byte size.
    /// </summary>
    internal static unsafe tagFILE_URL** CopyForward(tagFILE_URL** _First, tagFILE_URL** _Last, tagFILE_URL** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagFILE_URL** @return;
        tagFILE_URL** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Forward block copy of pointers; the tag parameters only select this scalar strategy.
    /// </summary>
    internal static unsafe tagHW_DEVICE** CopyForward(tagHW_DEVICE** _First, tagHW_DEVICE** _Last, tagHW_DEVICE** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagHW_DEVICE** @return;
        tagHW_DEVICE** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Forward block copy of pointers, returning one past the last written slot.
    /// </summary>
    internal static unsafe tagUPDATE_ID** CopyForward(tagUPDATE_ID** _First, tagUPDATE_ID** _Last, tagUPDATE_ID** _Dest, StandardLibrary.random_access_iterator_tag __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        int count = (int)(_Last - _First);
        tagUPDATE_ID** @return;
        tagUPDATE_ID** dest = _Dest + count;
        if (count > 0)
        {
            memmove_s(_Dest, (uint)((nint)count * 4L), _First, (uint)((nint)count * 4L));
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Tears down the record in place through ScalarDelete with flag 0, so its members are
    /// destructed but the record's own memory is not freed.
    /// </summary>
    internal static unsafe void Destroy(tagFILE_URL* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Destructs the string in place; flag 0 keeps ScalarDelete from freeing the storage.
    /// </summary>
    internal static unsafe void Destroy(StandardLibrary.AnsiString* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Returns at once, since this type is destroyed without any per-element cleanup.
    /// </summary>
    internal static unsafe void Destroy(tagINFO_FILE_DECRYPTION* _Ptr)
    {
        return;
    }

    /// <summary>
    /// In-place teardown: Destruct runs, while the memory stays with the caller because bit 0 of
    /// the flag is clear.
    /// </summary>
    internal static unsafe void Destroy(tagDRIVER_HWID* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    internal static unsafe void Construct(enumFRAGMENT_TYPE* _Ptr, enumFRAGMENT_TYPE* _Val)
    {
        enumFRAGMENT_TYPE* @return;
        void* rhs = _Ptr;
        enumFRAGMENT_TYPE* ptr = (enumFRAGMENT_TYPE*)@new(4u, rhs);
        // The copy happens only when @new returned a non-null address.
        if (ptr != null)
        {
            *(int*)ptr = *(int*)_Val;
            @return = ptr;
        }
        else
        {
            @return = null;
        }
    }

    /// <summary>
    /// Returns at once, since this element type needs no cleanup.
    /// </summary>
    internal static unsafe void Destroy(enumFRAGMENT_TYPE* _Ptr)
    {
        return;
    }

    /// <summary>
    /// In-place teardown through ScalarDelete with flag 0, which destructs without freeing.
    /// </summary>
    internal static unsafe void Destroy(tagREVISION_XML* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Returns without work, since these elements need no cleanup.
    /// </summary>
    internal static unsafe void Destroy(tagUPDATE_ID* _Ptr)
    {
        return;
    }

    internal static unsafe void Destroy(StandardLibrary.ViewRefA* _Ptr)
    {
        return;
    }

    /// <summary>
    /// Destructs the element in place; its storage stays allocated because the flag is 0.
    /// </summary>
    internal static unsafe void Destroy(StandardLibrary.FzCursorA* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Destructs the embedded string of this record in place without freeing the record.
    /// </summary>
    internal static unsafe void Destroy(tagSYNC_CONFIG_CLASSIFICATION* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    internal static unsafe void Destroy(tagXML_INFO_PUBLISHED* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    internal static unsafe void Destroy(tagSYNC_CONFIG_DATA* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Returns without work, since these elements need no cleanup.
    /// </summary>
    internal static unsafe void Destroy(tagINFO_LANGUAGE* _Ptr)
    {
        return;
    }

    internal static unsafe void Destroy(tagUPDT_METADATA* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Runs the destructor, then frees the memory only when bit 0 of t is set. Example: t = 0
    /// destructs only, while t = 1 destructs and then deletes. It returns s either way, so after a
    /// freeing call the pointer must not be used.
    /// </summary>
    internal static unsafe void* ScalarDelete(StandardLibrary.AnsiString* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destruct first, then delete only if bit 0 of t is set; the pointer passed in is returned
    /// unchanged.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagDRIVER_HWID* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Same flag rule: bit 0 of t decides whether the memory is freed after Destruct.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagREVISION_XML* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destructs the element and frees it only when t has bit 0 set.
    /// </summary>
    internal static unsafe void* ScalarDelete(StandardLibrary.FzCursorA* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destructs the record; deletion depends on bit 0 of t, and every Destroy here passes 0.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagSYNC_CONFIG_CLASSIFICATION* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destruct, then an optional delete controlled by bit 0 of t.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagXML_INFO_PUBLISHED* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destruct, then an optional delete controlled by bit 0 of t.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagSYNC_CONFIG_DATA* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destruct, then an optional delete controlled by bit 0 of t.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagUPDT_METADATA* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destroys only the string embedded at byte offset 37 of the record; no other member is
    /// touched here.
    /// </summary>
    internal static unsafe void Destruct(tagSYNC_CONFIG_CLASSIFICATION* s)
    {
        Destruct((StandardLibrary.AnsiString*)((byte*)s + 37));
    }

    /// <summary>
    /// Destroys the range embedded at byte offset 54 of the record.
    /// </summary>
    internal static unsafe void Destruct(tagXML_INFO_PUBLISHED* s)
    {
        Destruct((StandardLibrary.RevisionRange*)((byte*)s + 54));
    }

    /// <summary>
    /// Destroys the string embedded at byte offset 37, the same layout as the classification
    /// record.
    /// </summary>
    internal static unsafe void Destruct(tagSYNC_CONFIG_DATA* s)
    {
        Destruct((StandardLibrary.AnsiString*)((byte*)s + 37));
    }

    /// <summary>
    /// Destroys the container by reinterpreting it as the qf type and running that type's Destruct.
    /// </summary>
    internal static unsafe void ReleaseVector(StandardLibrary.qe* s)
    {
        Destruct((StandardLibrary.qf*)s);
    }

    /// <summary>
    /// Empties the title vector whose begin, end and capacity-end pointers sit at byte offsets 12,
    /// 16 and 20. When begin is non-null, it destroys each element from begin to end and then frees
    /// the block. The capacity is derived from the byte span divided by the 69-byte element size;
    /// for example, a span of 138 bytes is 2 elements.
    /// </summary>
    internal static unsafe void TidyTitles(StandardLibrary.gc* s)
    {
        // A null begin means nothing was ever allocated, so both the destroy and the free are
        // skipped.
        if (*(int*)((byte*)s + 12) != 0)
        {
            // Elements must be destroyed before the block is freed, because their embedded strings
            // are reached through that memory.
            DestroyTitles(s, *(tagUPDATE_TITLE**)((byte*)s + 12), *(tagUPDATE_TITLE**)((byte*)s + 16));
            Deallocate((StandardLibrary.qg*)((byte*)s + 8), *(tagUPDATE_TITLE**)((byte*)s + 12), (uint)((*(int*)((byte*)s + 20) - *(int*)((byte*)s + 12)) / 69));
        }

        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
    }

    /// <summary>
    /// Destroys each title in [_First, _Last) using the allocator field at byte offset 8 of the
    /// vector.
    /// </summary>
    internal static unsafe void DestroyTitles(StandardLibrary.gc* s, tagUPDATE_TITLE* _First, tagUPDATE_TITLE* _Last)
    {
        DestroyRange(_First, _Last, (StandardLibrary.qg*)((byte*)s + 8), default(StandardLibrary._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Frees the block through delete; the element count is accepted but not used in the
    /// computation.
    /// </summary>
    internal static unsafe void Deallocate(StandardLibrary.qg* s, tagUPDATE_TITLE* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Unwraps a checked iterator through PointerOf, which reads the raw pointer stored at byte
    /// offset 4.
    /// </summary>
    internal static unsafe int* CheckedBase(StandardLibrary.IntCursorD* _It, StandardLibrary._Different_checked_iterator_base_type_tag __unnamed001)
    {
        int* result = PointerOf(_It);
        return result;
    }

    /// <summary>
    /// Returns the raw record pointer held at byte offset 4 of the checked iterator.
    /// </summary>
    internal static unsafe tagDRIVER_HWID* CheckedBase(StandardLibrary.RecordViewA* _It, StandardLibrary._Different_checked_iterator_base_type_tag __unnamed001)
    {
        tagDRIVER_HWID* result = PointerOf(_It);
        return result;
    }

    /// <summary>
    /// Returns the raw pointer-array position held inside the checked iterator.
    /// </summary>
    internal static unsafe tagINFO_UPDATE_CORE** CheckedBase(StandardLibrary.fd* _It, StandardLibrary._Different_checked_iterator_base_type_tag __unnamed001)
    {
        tagINFO_UPDATE_CORE** result = PointerOf(_It);
        return result;
    }

    /// <summary>
    /// Returns the raw position held inside the checked iterator.
    /// </summary>
    internal static unsafe tagHW_DEVICE** CheckedBase(StandardLibrary.ShortViewA* _It, StandardLibrary._Different_checked_iterator_base_type_tag __unnamed001)
    {
        tagHW_DEVICE** result = PointerOf(_It);
        return result;
    }

    /// <summary>
    /// Returns s unchanged; the second argument only picks the overload, so every pointer type maps
    /// to the random-access category.
    /// </summary>
    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, int** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    /// <summary>
    /// Returns the caller's tag unchanged, so this pointer type is classed as random-access.
    /// </summary>
    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagINFO_UPDATE_CORE*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagREVISIONID*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagINFO_CATEGORY*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagFILE_URL*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagHW_DEVICE*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    internal static unsafe StandardLibrary.random_access_iterator_tag* IteratorCategory(StandardLibrary.random_access_iterator_tag* s, tagUPDATE_ID*** t)
    {
        StandardLibrary.random_access_iterator_tag* @return = s;
        return @return;
    }

    /// <summary>
    /// Exchanges two strings by forwarding to SwapAnsi.
    /// </summary>
    internal static unsafe void Swap(StandardLibrary.AnsiString* _Left, StandardLibrary.AnsiString* _Right)
    {
        SwapAnsi(_Left, _Right);
    }

    /// <summary>
    /// Copies 32-byte records one at a time from the end, through Assign. Walking backward lets the
    /// destination overlap the source when it lies higher. Returns the start of the written range.
    /// </summary>
    internal static unsafe tagDRIVER_HWID* CopyBackward(tagDRIVER_HWID* _First, tagDRIVER_HWID* _Last, tagDRIVER_HWID* _Dest, StandardLibrary.forward_iterator_tag __unnamed003, StandardLibrary._Nonscalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        while (_First != _Last)
        {
            _Last = (tagDRIVER_HWID*)((byte*)_Last - 32);
            _Dest = (tagDRIVER_HWID*)((byte*)_Dest - 32);
            Assign(_Dest, _Last);
        }

        tagDRIVER_HWID* @return = _Dest;
        return @return;
    }

    /// <summary>
    /// Copies four-byte enum values one at a time from the end, so a higher, overlapping
    /// destination reads each source slot before it is overwritten. The result is the start of the
    /// written range.
    /// </summary>
    internal static unsafe enumFRAGMENT_TYPE* CopyBackward(enumFRAGMENT_TYPE* _First, enumFRAGMENT_TYPE* _Last, enumFRAGMENT_TYPE* _Dest, StandardLibrary.forward_iterator_tag __unnamed003, StandardLibrary._Nonscalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        while (_First != _Last)
        {
            _Last--;
            _Dest--;
            *(int*)_Dest = *(int*)_Last;
        }

        enumFRAGMENT_TYPE* @return = _Dest;
        return @return;
    }

    /// <summary>
    /// The same backward walk for 32-byte records, copied through Assign.
    /// </summary>
    internal static unsafe StandardLibrary.FzCursorA* CopyBackward(StandardLibrary.FzCursorA* _First, StandardLibrary.FzCursorA* _Last, StandardLibrary.FzCursorA* _Dest, StandardLibrary.forward_iterator_tag __unnamed003, StandardLibrary._Nonscalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        while (_First != _Last)
        {
            _Last = (StandardLibrary.FzCursorA*)((byte*)_Last - 32);
            _Dest = (StandardLibrary.FzCursorA*)((byte*)_Dest - 32);
            Assign(_Dest, _Last);
        }

        StandardLibrary.FzCursorA* @return = _Dest;
        return @return;
    }

    /// <summary>
    /// Unwraps the checked iterator by passing the different-base tag, which leads to PointerOf.
    /// </summary>
    internal static unsafe tagINFO_FILE_DECRYPTION* CheckedBase(StandardLibrary.ByteCursorBaseA* _It)
    {
        tagINFO_FILE_DECRYPTION* @return = CheckedBase(_It, default(StandardLibrary._Different_checked_iterator_base_type_tag));
        return @return;
    }

    /// <summary>
    /// Returns a default tag value whose type tells callers to copy these elements one by one
    /// rather than as a block.
    /// </summary>
    internal static unsafe StandardLibrary._Nonscalar_ptr_iterator_tag PointerCategory(StandardLibrary.ByteCursorBaseA* __formal, tagINFO_FILE_DECRYPTION** __unnamed001)
    {
        StandardLibrary._Nonscalar_ptr_iterator_tag nonscalar_ptr_iterator_tag = default(StandardLibrary._Nonscalar_ptr_iterator_tag);
        return nonscalar_ptr_iterator_tag;
    }

    /// <summary>
    /// Reads the raw position stored at byte offset 4 of the checked iterator object.
    /// </summary>
    internal static unsafe tagINFO_UPDATE_CORE** PointerOf(StandardLibrary.fd* s)
    {
        tagINFO_UPDATE_CORE** @return = *(tagINFO_UPDATE_CORE***)((byte*)s + 4);
        return @return;
    }

    /// <summary>
    /// Reads the raw int pointer stored at byte offset 4 of the iterator.
    /// </summary>
    internal static unsafe int* PointerOf(StandardLibrary.IntCursorD* s)
    {
        int* @return = *(int**)((byte*)s + 4);
        return @return;
    }

    internal static unsafe tagDRIVER_HWID* PointerOf(StandardLibrary.RecordViewA* s)
    {
        tagDRIVER_HWID* @return = *(tagDRIVER_HWID**)((byte*)s + 4);
        return @return;
    }

    internal static unsafe tagHW_DEVICE** PointerOf(StandardLibrary.ShortViewA* s)
    {
        tagHW_DEVICE** @return = *(tagHW_DEVICE***)((byte*)s + 4);
        return @return;
    }

    /// <summary>
    /// Copies ints into raw memory with one memmove_s and returns _Dest plus the count. The count
    /// is unsigned, so it relies on _First not lying past _Last.
    /// </summary>
    internal static unsafe int* CopyUninitialized(int* _First, int* _Last, int* _Dest, StandardLibrary.NativeRecordIh* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        int* @return;
        int* dest = _Dest + num;
        // An empty range skips memmove_s and returns _Dest.
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Block copy of pointers into raw memory, returning one past the last slot written.
    /// </summary>
    internal static unsafe tagINFO_UPDATE_CORE** CopyUninitialized(tagINFO_UPDATE_CORE** _First, tagINFO_UPDATE_CORE** _Last, tagINFO_UPDATE_CORE** _Dest, StandardLibrary.NativeRecordIy* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagINFO_UPDATE_CORE** @return;
        tagINFO_UPDATE_CORE** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Block copy of pointers into raw memory, in the same way as the int overload.
    /// </summary>
    internal static unsafe tagHW_DEVICE** CopyUninitialized(tagHW_DEVICE** _First, tagHW_DEVICE** _Last, tagHW_DEVICE** _Dest, StandardLibrary.NativeRecordJw* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagHW_DEVICE** @return;
        tagHW_DEVICE** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Writes *_Val into _Count consecutive slots starting at _First. A count of 0 returns without
    /// writing. Example: a count of 3 fills _First[0] through _First[2].
    /// </summary>
    internal static unsafe void FillCount(int* _First, uint _Count, int* _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Stores the same pointer value into _Count consecutive slots; the value is re-read from _Val
    /// on each pass.
    /// </summary>
    internal static unsafe void FillCount(tagINFO_UPDATE_CORE** _First, uint _Count, tagINFO_UPDATE_CORE** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Repeats one pointer value across _Count slots.
    /// </summary>
    internal static unsafe void FillCount(tagREVISIONID** _First, uint _Count, tagREVISIONID** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Repeats one pointer value across _Count slots.
    /// </summary>
    internal static unsafe void FillCount(tagINFO_CATEGORY** _First, uint _Count, tagINFO_CATEGORY** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Repeats one pointer value across _Count slots.
    /// </summary>
    internal static unsafe void FillCount(tagFILE_URL** _First, uint _Count, tagFILE_URL** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Repeats one pointer value across _Count slots.
    /// </summary>
    internal static unsafe void FillCount(tagHW_DEVICE** _First, uint _Count, tagHW_DEVICE** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Repeats one pointer value across _Count slots.
    /// </summary>
    internal static unsafe void FillCount(tagUPDATE_ID** _First, uint _Count, tagUPDATE_ID** _Val, StandardLibrary._Range_checked_iterator_tag __unnamed003)
    {
        while (true)
        {
            if (0u >= _Count)
            {
                return;
            }

            *_First = *_Val;
            _Count--;
            _First++;
        }
    }

    /// <summary>
    /// Block copy of pointers into raw memory, with the byte size taken as four times the element
    /// count.
    /// </summary>
    internal static unsafe tagREVISIONID** CopyUninitialized(tagREVISIONID** _First, tagREVISIONID** _Last, tagREVISIONID** _Dest, StandardLibrary.NativeRecordJc* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagREVISIONID** @return;
        tagREVISIONID** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Block copy of pointers into raw memory, returning the end of the written range.
    /// </summary>
    internal static unsafe tagINFO_CATEGORY** CopyUninitialized(tagINFO_CATEGORY** _First, tagINFO_CATEGORY** _Last, tagINFO_CATEGORY** _Dest, StandardLibrary.NativeRecordJg* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagINFO_CATEGORY** @return;
        tagINFO_CATEGORY** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Block copy of pointers into raw memory, returning the end of the written range.
    /// </summary>
    internal static unsafe tagFILE_URL** CopyUninitialized(tagFILE_URL** _First, tagFILE_URL** _Last, tagFILE_URL** _Dest, StandardLibrary.NativeRecordJk* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagFILE_URL** @return;
        tagFILE_URL** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Block copy of pointers into raw memory; this is the overload UninitializedMove forwards to.
    /// </summary>
    internal static unsafe tagUPDATE_ID** CopyUninitialized(tagUPDATE_ID** _First, tagUPDATE_ID** _Last, tagUPDATE_ID** _Dest, StandardLibrary.NativeRecordKr* __unnamed003, StandardLibrary._Scalar_ptr_iterator_tag __unnamed004, StandardLibrary._Range_checked_iterator_tag __unnamed005)
    {
        uint num = (uint)(_Last - _First);
        tagUPDATE_ID** @return;
        tagUPDATE_ID** dest = _Dest + num;
        if (num > 0u)
        {
            memmove_s(_Dest, num * 4u, _First, num * 4u);
        }

        @return = dest;
        return @return;
    }

    /// <summary>
    /// Gets the raw element pointer from a checked iterator by reading byte offset 4 through
    /// PointerOf.
    /// </summary>
    internal static unsafe tagINFO_FILE_DECRYPTION* CheckedBase(StandardLibrary.ByteCursorBaseA* _It, StandardLibrary._Different_checked_iterator_base_type_tag __unnamed001)
    {
        tagINFO_FILE_DECRYPTION* @return = PointerOf(_It);
        return @return;
    }

    /// <summary>
    /// Returns a default tag that routes title ranges to element-by-element handling.
    /// </summary>
    internal static unsafe StandardLibrary._Nonscalar_ptr_iterator_tag PointerCategory(tagUPDATE_TITLE** __formal, tagUPDATE_TITLE** __unnamed001)
    {
        StandardLibrary._Nonscalar_ptr_iterator_tag nonscalar_ptr_iterator_tag = default(StandardLibrary._Nonscalar_ptr_iterator_tag);
        return nonscalar_ptr_iterator_tag;
    }

    /// <summary>
    /// Walks the title range in 69-byte steps and destroys each element in place. _Last must be
    /// reachable from _First by whole 69-byte steps, or the loop never meets it.
    /// </summary>
    internal static unsafe void DestroyRange(tagUPDATE_TITLE* _First, tagUPDATE_TITLE* _Last, StandardLibrary.qg* _Al, StandardLibrary._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        while (_First != _Last)
        {
            Destroy(_Al, _First);
            _First = (tagUPDATE_TITLE*)((byte*)_First + 69);
        }

        return;
    }

    /// <summary>
    /// Ignores the allocator and destroys the title directly.
    /// </summary>
    internal static unsafe void Destroy(StandardLibrary.qg* __formal, tagUPDATE_TITLE* _Ptr)
    {
        Destroy(_Ptr);
    }

    /// <summary>
    /// Reads the raw element pointer held at byte offset 4 of the cursor.
    /// </summary>
    internal static unsafe tagINFO_FILE_DECRYPTION* PointerOf(StandardLibrary.ByteCursorBaseA* s)
    {
        tagINFO_FILE_DECRYPTION* @return = *(tagINFO_FILE_DECRYPTION**)((byte*)s + 4);
        return @return;
    }

    /// <summary>
    /// Destructs the title in place; flag 0 leaves its memory to the owning vector, which frees it
    /// in Deallocate.
    /// </summary>
    internal static unsafe void Destroy(tagUPDATE_TITLE* _Ptr)
    {
        ScalarDelete(_Ptr, 0u);
    }

    /// <summary>
    /// Destructs the title and frees it only when bit 0 of t is set.
    /// </summary>
    internal static unsafe void* ScalarDelete(tagUPDATE_TITLE* s, uint t)
    {
        Destruct(s);
        if ((t & 1u) != 0)
        {
            delete(s);
        }

        void* @return = s;
        return @return;
    }

    /// <summary>
    /// Destroys the string embedded at byte offset 41 of the title record.
    /// </summary>
    internal static unsafe void Destruct(tagUPDATE_TITLE* s)
    {
        Destruct((StandardLibrary.AnsiString*)((byte*)s + 41));
    }

    /// <summary>
    /// Measures a string of up to cchMax characters by scanning for its terminator. If the
    /// terminator is not found within cchMax characters, the result is the negative failure code
    /// and the reported length is 0. Example: "abc" with cchMax 10 stops with 7 remaining and
    /// reports 3, while "abc" with cchMax 3 runs out before the terminator and fails.
    /// </summary>
    internal static unsafe int StringLengthWorker(sbyte* psz, uint cchMax, uint* pcchLength)
    {
        int hr = 0;
        int result;
        uint origCchMax = cchMax;
        while (cchMax != 0 && *psz != 0)
        {
            psz = psz + 1;
            cchMax--;
        }

        // Reaching zero means the buffer had no room for the terminator, even when the next byte
        // would have been one.
        if (cchMax == 0)
        {
            hr = -2147024809;
        }

        // The length output is optional; with a null pointer only the status is returned.
        if (pcchLength != null)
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

        result = hr;
        return result;
    }

    /// <summary>
    /// Rejects a destination size of 0 or one above cchMax, and reports a length of 0 in that case.
    /// It measures the current string only when a length pointer is supplied, so with a null
    /// pointer the size checks are the only validation.
    /// </summary>
    internal static unsafe int StringValidateDestAndLength(sbyte* pszDest, uint cchDest, uint* pcchDestLength, uint cchMax)
    {
        int hr = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            hr = -2147024809;
        }

        if (pcchDestLength != null)
        {
            if (hr >= 0)
            {
                hr = StringLengthWorker(pszDest, cchDest, pcchDestLength);
            }
            else
            {
                *pcchDestLength = 0;
            }
        }

        int result = hr;
        return result;
    }

    /// <summary>
    /// Copies characters until the destination space, the copy limit or the source terminator runs
    /// out, and then writes a terminator. If the space ran out first, it steps back one place so
    /// the terminator fits, truncates, and returns the negative failure code. Example: a
    /// destination size of 4 with "hello" leaves "hel", a length of 3, and a failure.
    /// </summary>
    internal static unsafe int StringCopyWorker(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy)
    {
        uint cchNewDestLength = 0u;
        int hr = 0;
        while (cchDest != 0 && cchToCopy != 0 && *pszSrc != 0)
        {
            *pszDest = *pszSrc;
            pszDest = pszDest + 1;
            pszSrc = pszSrc + 1;
            cchDest--;
            cchToCopy--;
            cchNewDestLength++;
        }

        // Only running out of destination space is an error; reaching the copy limit or the end of
        // the source succeeds.
        if (cchDest == 0)
        {
            pszDest = pszDest - 1;
            cchNewDestLength--;
            hr = -2147024774;
        }

        *pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = cchNewDestLength;
        }

        int result = hr;
        return result;
    }

    /// <summary>
    /// Positions t at the first element: it reads the head node at byte offset 20, takes the node
    /// after it, and binds the iterator to the list s.
    /// </summary>
    internal static unsafe StandardLibrary.UpdateIdList.Iterator* Begin(StandardLibrary.UpdateIdList* s, StandardLibrary.UpdateIdList.Iterator* t)
    {
        InitIterator(t, *NextNode(*(StandardLibrary.rn._Node**)((byte*)s + 20)), s);
        StandardLibrary.UpdateIdList.Iterator* @return = t;
        return @return;
    }

    /// <summary>
    /// Element count, read from the int at byte offset 24 of the list.
    /// </summary>
    internal static unsafe uint Size(StandardLibrary.UpdateIdList* s)
    {
        uint @return = (uint)(*(int*)((byte*)s + 24));
        return @return;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Empty(StandardLibrary.UpdateIdList* s)
    {
        // Tests the same count field that Size reads, so both always agree.
        bool @return = *(int*)((byte*)s + 24) == 0;
        return @return;
    }

    /// <summary>
    /// Runs the base iterator setup and then clears the node pointer at byte offset 4, so the
    /// iterator refers to no element until it is assigned one.
    /// </summary>
    internal static unsafe StandardLibrary.UpdateIdList.ConstIterator* InitIterator(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        InitIterator((StandardLibrary.rb*)s);
        *(int*)((byte*)s + 4) = 0;
        return s;
    }

    /// <summary>
    /// Returns the element under the iterator through Dereference.
    /// </summary>
    internal static unsafe tagUPDATE_ID* Current(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        tagUPDATE_ID* @return = Dereference(s);
        return @return;
    }

    /// <summary>
    /// Checks the iterator with HasContainer before it advances. An invalid iterator, or one already at the
    /// position stored at the container's offset 20, calls _invalid_parameter_noinfo instead of
    /// stepping past the end.
    /// </summary>
    internal static unsafe StandardLibrary.UpdateIdList.ConstIterator* Increment(StandardLibrary.UpdateIdList.ConstIterator* s)
    {
        if (!HasContainer((StandardLibrary._Iterator_base_aux*)s))
        {
            _invalid_parameter_noinfo();
        }

        if (*(int*)((byte*)s + 4) == *(int*)((byte*)GetContainer((StandardLibrary._Iterator_base_aux*)s) + 20))
        {
            _invalid_parameter_noinfo();
        }

        *(StandardLibrary.rn._Node**)((byte*)s + 4) = *NextNode(*(StandardLibrary.rn._Node**)((byte*)s + 4));
        StandardLibrary.UpdateIdList.ConstIterator* @return = s;
        return @return;
    }

    /// <summary>
    /// Returns the element the iterator refers to through Dereference.
    /// </summary>
    internal static unsafe tagUPDATE_ID* Current(StandardLibrary.UpdateIdList.Iterator* s)
    {
        tagUPDATE_ID* @return = Dereference(s);
        return @return;
    }

    /// <summary>
    /// Builds the begin iterator in t from the value daldelor returns for the node stored at byte
    /// offset 20 of s, binding t to s.
    /// </summary>
    internal static unsafe StandardLibrary.qu.Iterator* Begin(StandardLibrary.qu* s, StandardLibrary.qu.Iterator* t)
    {
        InitIterator(t, *daldelor(*(StandardLibrary.ro._Node**)((byte*)s + 20)), s);
        StandardLibrary.qu.Iterator* @return = t;
        return @return;
    }
}
