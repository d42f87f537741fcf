/*
 * Supplies the low-level helpers behind the application's dialogs and main frame. These include
 * container and iterator routines over 12-byte director records and 28-byte records, ownership
 * transfer for handles and registry keys, and thin GDI+ wrappers that record a failing status on
 * the wrapper object. Window-message wrappers cover progress bars, list boxes, buttons and
 * toolbars. Objects are reached through raw pointers at fixed field offsets, and most window
 * wrappers read the native window handle from offset 32 before calling SendMessageA. Record
 * iterators pair a container word with a position, are checked against the container's bounds at
 * +12 and +16 when built, and can only be counted against an iterator of the same container.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Returns a fixed limit whatever the traits pointer holds; GetAllocatorMaxSize returns the
	/// same value, so the two should stay in step.
	/// </summary>
	internal static unsafe uint GetMaxSize(std.AllocatorTraits* traits)
	{
		return 357913941u;
	}

	/// <summary>
	/// Allocates a 4-byte node, stores the holder's address in it, then writes the node's address
	/// (or zero when allocation gave null) into the holder's first word and returns the holder. If
	/// the store throws, the node is deleted and the exception rethrown, so the caller never
	/// receives a half-built node.
	/// </summary>
	internal static unsafe std.AuxPointerHolder* AllocateNode(std.AuxPointerHolder* holder, std.Allocator2* _Al)
	{
		void* node = @new(4u);
		std._Aux_cont* container;
		try
		{
			if (node != null)
			{
				*(int*)node = (int)holder;
				container = (std._Aux_cont*)node;
			}
			else
			{
				container = null;
			}
		}
		catch
		{
			delete(node, node);
			throw;
		}
		*(int*)holder = (int)container;
		return holder;
	}

	internal static unsafe void DeallocateDirectors(std.Allocator2* allocator, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe std.DirectorIterator* CreateDirectorIterator(std.DirectorIterator* iterator, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Ptr, std._Container_base_aux* _Pvector)
	{
		*(int*)iterator = 0;
		// Valid positions run from the container's start word at +12 up to and including its end
		// word at +16, so the one-past-end position is accepted; a null container or a pointer
		// outside that span goes to the invalid parameter handler. The iterator was zeroed first,
		// so it names no container if that handler returns.
		if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr || (uint)_Ptr > (uint)*(int*)((byte*)_Pvector + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)iterator = *(int*)_Pvector;
		*(int*)((byte*)iterator + 4) = (int)_Ptr;
		return iterator;
	}

	internal static unsafe int CountDirectorsBetween(std.DirectorIterator* iterator, std.DirectorIterator* _Right)
	{
		int container = *(int*)iterator;
		// Both iterators must name the same non-null container; the distance is left position
		// minus right over the 12-byte stride, so left at 1036 and right at 1000 give 3.
		if (container == 0 || container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return (*(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4)) / 12;
	}

	internal static unsafe uint GetAllocatorMaxSize(std.Allocator2* allocator)
	{
		return 357913941u;
	}

	internal static unsafe std.DirectorIteratorBase* OffsetDirectorIterator(std.DirectorIteratorBase* iterator, int _Off)
	{
		// Moves the iterator in place by _Off and returns the same pointer so calls can be
		// chained.
		AdvanceDirectorIterator((std.DirectorIterator*)iterator, _Off);
		return iterator;
	}

	internal static unsafe void DestroyDirectorRange(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _First, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Last, std.Allocator2* _Al)
	{
	}

	internal static unsafe std.AllocatorRef* ReferenceAllocator(std.AllocatorRef* reference, std.Allocator2* allocator)
	{
		return reference;
	}

	internal static unsafe std._Nonscalar_ptr_iterator_tag GetDirectorIteratorCategory(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** first, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** last)
	{
		return default(std._Nonscalar_ptr_iterator_tag);
	}

	internal static unsafe void DestroyDirectorRangeNonscalar(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _First, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Last, std.Allocator2* _Al, std._Nonscalar_ptr_iterator_tag tag)
	{
	}

	internal static unsafe Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* DereferenceDirector(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** _It)
	{
		return *_It;
	}

	internal static unsafe std.random_access_iterator_tag* SelectRandomAccessDirectorTag(std.random_access_iterator_tag* tag, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** first, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** last)
	{
		return tag;
	}

	internal static unsafe std._Undefined_move_tag GetDirectorMoveTag(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** iterator)
	{
		return default(std._Undefined_move_tag);
	}

	internal static unsafe void DestroyDirectory(std.Allocator2* allocator, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Ptr)
	{
	}

	internal static unsafe Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* DereferenceDirectorChecked(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR** _It, std._Unchanged_checked_iterator_base_type_tag tag)
	{
		return *_It;
	}

	internal static unsafe void ReleaseDirectory(Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* _Ptr)
	{
	}

	[SpecialName]
	internal static unsafe ATL.CHandle* MoveAssignHandle(ATL.CHandle* target, ATL.CHandle* source)
	{
		// The source value is read before the source is cleared, so assigning a handle to itself
		// keeps it: with target equal to source holding 7, handle is 7, the slot is zeroed, then 7
		// is written back.
		int handle = *(int*)source;
		*(int*)source = 0;
		*(int*)target = handle;
		return target;
	}

	internal static unsafe void AttachHandle(ATL.CHandle* handle, void* h)
	{
		*(int*)handle = (int)h;
	}

	internal static unsafe void* DetachHandle(ATL.CHandle* handle)
	{
		// The stored handle is returned and the slot zeroed, so the wrapper no longer holds it
		// after this call.
		int value = *(int*)handle;
		*(int*)handle = 0;
		return (void*)value;
	}

	internal static unsafe ATL.CAtlReleaseManagedClassFactories* GetReleaseFactories(ATL.CAtlReleaseManagedClassFactories* factories)
	{
		return factories;
	}

	internal static unsafe void RegisterExitHandler()
	{
		_atexit_m((delegate*<void>)(&ExitHandler));
	}

	[SpecialName]
	internal static unsafe ATL.CRegKey* MoveAssignRegKey(ATL.CRegKey* target, ATL.CRegKey* source)
	{
		// Same order as MoveAssignHandle: the key is read first, then the source's key and second
		// word are cleared, and the target takes the key with its second word zero, so
		// self-assignment keeps the key.
		int hKey = *(int*)source;
		*(int*)source = 0;
		*(int*)((byte*)source + 4) = 0;
		*(int*)target = hKey;
		*(int*)((byte*)target + 4) = 0;
		return target;
	}

	internal static unsafe HKEY__* DetachRegKey(ATL.CRegKey* key)
	{
		// Returns the key and clears both words, so the wrapper drops it entirely.
		int hKey = *(int*)key;
		*(int*)key = 0;
		*(int*)((byte*)key + 4) = 0;
		return (HKEY__*)hKey;
	}

	/// <summary>
	/// The second word is zeroed alongside, matching MoveAssignRegKey and DetachRegKey, which keep
	/// it zero whenever the key slot changes.
	/// </summary>
	internal static unsafe void AttachRegKey(ATL.CRegKey* key, HKEY__* hKey)
	{
		*(int*)key = (int)hKey;
		*(int*)((byte*)key + 4) = 0;
	}

	internal static unsafe void FreeGdiplusMemory(void* in_pVoid)
	{
		GdipFree(in_pVoid);
	}

	internal static unsafe void* AllocGdiplusMemory(uint in_size)
	{
		return GdipAlloc(in_size);
	}

	[SpecialName]
	internal static unsafe Gdiplus.SizeF* AssignSizeF(Gdiplus.SizeF* target, Gdiplus.SizeF* size)
	{
		*(float*)target = *(float*)size;
		*(float*)((byte*)target + 4) = *(float*)((byte*)size + 4);
		return target;
	}

	[SpecialName]
	internal static unsafe Gdiplus.Size* AssignSize(Gdiplus.Size* target, Gdiplus.Size* size)
	{
		*(int*)target = *(int*)size;
		*(int*)((byte*)target + 4) = *(int*)((byte*)size + 4);
		return target;
	}

	[SpecialName]
	internal static unsafe Gdiplus.PointF* AssignPointF(Gdiplus.PointF* target, Gdiplus.PointF* point)
	{
		*(float*)target = *(float*)point;
		*(float*)((byte*)target + 4) = *(float*)((byte*)point + 4);
		return target;
	}

	[SpecialName]
	internal static unsafe Gdiplus.Point* AssignPoint(Gdiplus.Point* target, Gdiplus.Point* point)
	{
		*(int*)target = *(int*)point;
		*(int*)((byte*)target + 4) = *(int*)((byte*)point + 4);
		return target;
	}

	/// <summary>
	/// The target's native pointer is set to zero before GdipCloneStringFormat writes into it, so
	/// if cloning fails that pointer stays null; the call's status, Ok or not, lands in the second
	/// word.
	/// </summary>
	[SpecialName]
	internal static unsafe Gdiplus.StringFormat* CloneStringFormat(Gdiplus.StringFormat* target, Gdiplus.StringFormat* source)
	{
		*(int*)target = 0;
		*(int*)((byte*)target + 4) = (int)GdipCloneStringFormat((Gdiplus.GpStringFormat*)*(int*)source, (Gdiplus.GpStringFormat**)target);
		return target;
	}

	internal static unsafe void AttachNativePath(Gdiplus.GraphicsPath* path, Gdiplus.GpPath* nativePath)
	{
		*(int*)path = (int)nativePath;
	}

	internal static unsafe Gdiplus.Status SetPathStatus(Gdiplus.GraphicsPath* path, Gdiplus.Status status)
	{
		// Only failures are recorded, so an Ok status leaves an earlier error in the second word
		// in place.
		if (status != Gdiplus.Status.Ok)
		{
			*(int*)((byte*)path + 4) = (int)status;
			return status;
		}
		return Gdiplus.Status.Ok;
	}

	internal static unsafe void DisposeGraphics(Gdiplus.Graphics* graphics)
	{
		GdipDeleteGraphics((Gdiplus.GpGraphics*)*(int*)graphics);
	}

	internal static unsafe Gdiplus.Status DrawImageRect(Gdiplus.Graphics* graphics, Gdiplus.Image* image, int x, int y, int width, int height)
	{
		Gdiplus.GpImage* nativeImage;
		// A null image passes a null native pointer to GdipDrawImageRectI instead of reading +4
		// through a null pointer.
		if (image != null)
		{
			nativeImage = (Gdiplus.GpImage*)*(int*)((byte*)image + 4);
		}
		else
		{
			nativeImage = null;
		}
		Gdiplus.Status result;
		Gdiplus.Status status = GdipDrawImageRectI((Gdiplus.GpGraphics*)*(int*)graphics, nativeImage, x, y, width, height);
		// A failure is also stored at +4 of the graphics wrapper, the same slot SetGraphicsStatus
		// writes.
		if (status != Gdiplus.Status.Ok)
		{
			*(int*)((byte*)graphics + 4) = (int)status;
			result = status;
		}
		else
		{
			result = Gdiplus.Status.Ok;
		}
		return result;
	}

	internal static unsafe void AttachNativeGraphics(Gdiplus.Graphics* target, Gdiplus.GpGraphics* graphics)
	{
		*(int*)target = (int)graphics;
	}

	internal static unsafe Gdiplus.Status SetGraphicsStatus(Gdiplus.Graphics* graphics, Gdiplus.Status status)
	{
		if (status != Gdiplus.Status.Ok)
		{
			*(int*)((byte*)graphics + 4) = (int)status;
			return status;
		}
		return Gdiplus.Status.Ok;
	}

	internal static unsafe Gdiplus.Status TakeImageStatus(Gdiplus.Image* image)
	{
		// Reads the last status at +8 and resets it to 0, which is Ok, so a second call right
		// after returns Ok unless a new error was recorded in between.
		int status = *(int*)((byte*)image + 8);
		*(int*)((byte*)image + 8) = 0;
		return (Gdiplus.Status)status;
	}

	internal static unsafe void AttachNativeImage(Gdiplus.Image* image, Gdiplus.GpImage* nativeImage)
	{
		*(int*)((byte*)image + 4) = (int)nativeImage;
	}

	internal static unsafe void DoInfoDlgDataExchange(CInfoDlg* dialog, CDataExchange* pDX)
	{
		// Binds control 1544 to the member at +124, the same member SetInfoText writes to, and
		// control 1417 to the member at +208.
		DDX_Control(pDX, 1544, (CWnd*)((byte*)dialog + 124));
		DDX_Control(pDX, 1417, (CWnd*)((byte*)dialog + 208));
	}

	internal static unsafe AFX_MSGMAP* GetInfoDlgMessageMap(CInfoDlg* dialog)
	{
		return GetInfoDlgThisMessageMap();
	}

	internal static unsafe void SetInfoText(CInfoDlg* dialog, ATL.PackedHandle* text)
	{
		// UpdateWindow on the dialog handle at +32 paints the new text at once instead of waiting
		// for queued paint messages.
		SetWindowText((CWnd*)((byte*)dialog + 124), GetBuffer((ATL.TextBuffer*)text));
		UpdateWindow(*(int*)((byte*)dialog + 32));
	}

	internal static unsafe void SetProgress(CInfoDlg* dialog, double pourcent)
	{
		short position;
		// Rounds half up: 42.3 gives 42 and 42.5 gives 43, because a fraction of exactly 0.5 fails
		// the less-than test and takes the ceiling.
		double lower = System.Math.Floor(pourcent);
		if (pourcent - lower < 0.5)
		{
			position = (short)(int)lower;
		}
		else
		{
			position = (short)(int)ceil(pourcent);
		}
		// The position goes to the control whose handle sits at +240, using the same message as
		// SetProgressPos, then the dialog at +32 is repainted.
		SendMessageA(*(int*)((byte*)dialog + 240), 1026u, (uint)position, 0);
		UpdateWindow(*(int*)((byte*)dialog + 32));
	}

	internal static unsafe void OnAnimationTimer(CInfoDlg* dialog, uint nIDEvent)
	{
		// The flag at +116 holds the direction and +120 the shown percent; each tick moves the
		// percent 10 toward the current bound.
		int* increasing = (int*)((byte*)dialog + 116);
		int* percent = (int*)((byte*)dialog + 120);
		if (*increasing != 0)
		{
			// Reaching a bound flips the direction without moving, so each end value shows for two
			// ticks: 90, 100, 100, 90 at the top and 10, 0, 0, 10 at the bottom.
			if (*percent == 100)
			{
				*increasing = 0;
			}
			else
			{
				*percent += 10;
			}
		}
		else
		{
			if (*percent == 0)
			{
				*increasing = 1;
			}
			else
			{
				*percent -= 10;
			}
		}
		// The int percent is widened to double, and SetProgress's rounding leaves whole values
		// unchanged.
		SetProgress(dialog, *percent);
		RefreshWindow((CWnd*)dialog);
	}

	internal static unsafe void ShutdownInfoDlg(CInfoDlg* dialog)
	{
		// The window is destroyed before GdiplusShutdown is called with the token kept at +292.
		DestroyDialog((CWnd*)dialog);
		GdiplusShutdown((uint)*(int*)((byte*)dialog + 292));
	}

	internal static unsafe HDC__* GetDcHandle(CDC* dc)
	{
		// A null device context yields a null handle instead of a read through null.
		if (dc == null)
		{
			return null;
		}
		return (HDC__*)*(int*)((byte*)dc + 4);
	}

	internal static unsafe int SetProgressPos(CProgressCtrl* control, int nPos)
	{
		return SendMessageA(*(int*)((byte*)control + 32), 1026u, (uint)nPos, 0);
	}

	internal static unsafe void SetProgressRange(CProgressCtrl* control, short nLower, short nUpper)
	{
		// Packs both bounds into lParam, upper in the high 16 bits and lower in the low 16; 0 and
		// 100 give 100 << 16, that is 6553600. The ushort casts keep a negative lower bound out of
		// the high word: -1 becomes 0xFFFF in the low half only.
		SendMessageA(*(int*)((byte*)control + 32), 1025u, 0u, (ushort)nUpper << 16 | (ushort)nLower);
	}

	internal static unsafe int DeleteCriticalSectionLock(ATL.CComCriticalSection* section)
	{
		// Always reports 0 once the section is deleted.
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsIteratorValid(std._Iterator_base_secure* iterator)
	{
		// A nonzero first word means the iterator is attached to a container.
		return *(int*)iterator != 0;
	}

	internal static unsafe void ResetIniFile(Velsalor.IniFile* file)
	{
		DestroyRecord((std.RecordBuffer*)file);
	}

	/// <summary>
	/// An empty vector with a null start reports 0. Otherwise the count is the byte span between
	/// +12 and +16 divided by the 28-byte record size. For example, 84 bytes gives 3.
	/// </summary>
	internal static unsafe uint GetElementCount(std.ElementVector* vector)
	{
		int first = *(int*)((byte*)vector + 12);
		if (first == 0)
		{
			return 0u;
		}
		return (uint)((*(int*)((byte*)vector + 16) - first) / 28);
	}

	/// <summary>
	/// The container word comes from the vector's first word and the position from +16; the +12
	/// word must not exceed +16, otherwise the invalid parameter handler runs.
	/// GetEndElementIterator takes its position from +12 under the same check.
	/// </summary>
	internal static unsafe std.ElementIterator* GetBeginElementIterator(std.ElementVector* vector, std.ElementIterator* result)
	{
		int position = *(int*)((byte*)vector + 16);
		*(int*)result = 0;
		if ((uint)*(int*)((byte*)vector + 12) > (uint)position)
		{
			_invalid_parameter_noinfo();
		}
		*(int*)result = *(int*)vector;
		*(int*)((byte*)result + 4) = position;
		return result;
	}

	internal static unsafe std.ElementIterator* GetEndElementIterator(std.ElementVector* vector, std.ElementIterator* result)
	{
		int position = *(int*)((byte*)vector + 12);
		*(int*)result = 0;
		if ((uint)position > (uint)*(int*)((byte*)vector + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)result = *(int*)vector;
		*(int*)((byte*)result + 4) = position;
		return result;
	}

	internal static unsafe std.ElementIterator* CreateElementIterator(std.ElementIterator* iterator, std.RecordBuffer* _Ptr, std._Container_base_aux* _Pvector)
	{
		*(int*)iterator = 0;
		// Same bounds rule as CreateDirectorIterator, applied to the 28-byte record vector:
		// positions from +12 through +16 inclusive are accepted.
		if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr || (uint)_Ptr > (uint)*(int*)((byte*)_Pvector + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)iterator = *(int*)_Pvector;
		*(int*)((byte*)iterator + 4) = (int)_Ptr;
		return iterator;
	}

	internal static unsafe int CountElementsBetween(std.ElementIteratorBase* iterator, std.ElementIteratorBase* _Right)
	{
		int container = *(int*)iterator;
		// Both must share a non-null container; the result is left minus right in whole 28-byte
		// records, so a 112-byte gap gives 4 and a negative gap a negative count.
		if (container == 0 || container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return (*(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4)) / 28;
	}

	internal static unsafe std.ElementIterator* OffsetElementIterator(std.ElementIterator* iterator, int _Off)
	{
		AdvanceElementIterator((std.ElementIteratorBase*)iterator, _Off);
		return iterator;
	}

	internal static unsafe std.ElementIteratorBase* CreateElementVectorIterator(std.ElementIteratorBase* iterator, std.RecordBuffer* _Ptr, std._Container_base_aux* _Pvector)
	{
		*(int*)iterator = 0;
		// Same checks as CreateElementIterator, written into the base iterator type.
		if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr || (uint)_Ptr > (uint)*(int*)((byte*)_Pvector + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)iterator = *(int*)_Pvector;
		*(int*)((byte*)iterator + 4) = (int)_Ptr;
		return iterator;
	}

	internal static unsafe std.ElementRange* ResetElementRange(std.ElementRange* range)
	{
		*(int*)range = 0;
		return range;
	}

	internal static unsafe std.ElementIteratorTag* ResetElementTag(std.ElementIteratorTag* tag)
	{
		*(int*)tag = 0;
		return tag;
	}

	internal static unsafe void FillElements(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.RecordBuffer* _Val)
	{
		std.RecordBuffer* current = _First;
		// Assigns _Val to every 28-byte record in [_First, _Last), and an empty range does
		// nothing. The span must be a whole number of records, since the loop stops only on an
		// exact match with _Last.
		if (_First != _Last)
		{
			do
			{
				AssignRecord(current, _Val);
				current = (std.RecordBuffer*)((byte*)current + 28);
			}
			while (current != _Last);
		}
	}

	internal static unsafe std.RecordBuffer* MoveBackwardElements(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.RecordBuffer* _Dest)
	{
		// The returned start is _Dest less the whole-record length of the range: 3 records (84
		// bytes) before a _Dest of 2084 give 2000.
		std.RecordBuffer* result = (std.RecordBuffer*)((byte*)_Dest - ((byte*)_Last - (byte*)_First) / 28 * 28);
		std.RecordBuffer* current = _Last;
		if (_First != _Last)
		{
			// Walking from the back, each record is swapped with the slot at the same distance
			// before _Dest. With _First 1000, _Last 1084 and an offset of 1000, pairs 1056/2056,
			// 1028/2028 and 1000/2000 are swapped in that order, and the source slots end up
			// holding the destination's previous contents.
			long offset = (byte*)_Dest - (byte*)_Last;
			do
			{
				current = (std.RecordBuffer*)((byte*)current - 28);
				SwapRecords((std.RecordBuffer*)((byte*)current + offset), current);
			}
			while (current != _First);
		}
		return result;
	}

	internal static unsafe sbyte* GetByteIteratorPointer(std.ByteIterator* _It)
	{
		return (sbyte*)*(int*)((byte*)_It + 4);
	}

	internal static unsafe std.random_access_iterator_tag* SelectByteIteratorTag(std.random_access_iterator_tag* tag, std.ByteIterator* first, std.ByteIterator* last)
	{
		return tag;
	}

	internal static unsafe std.RecordBuffer* DereferenceElement(std.RecordBuffer** _It)
	{
		return *_It;
	}

	internal static unsafe void FillElementsRange(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.RecordBuffer* _Val)
	{
		if (_First != _Last)
		{
			do
			{
				AssignRecord(_First, _Val);
				_First = (std.RecordBuffer*)((byte*)_First + 28);
			}
			while (_First != _Last);
		}
	}

	internal static unsafe std.random_access_iterator_tag* SelectElementIteratorTag(std.random_access_iterator_tag* tag, std.RecordBuffer** first, std.RecordBuffer** last)
	{
		return tag;
	}

	internal static unsafe std._Swap_move_tag GetElementSwapMoveTag(std.RecordBuffer** iterator)
	{
		return default(std._Swap_move_tag);
	}

	internal static unsafe std.RecordBuffer* MoveBackwardElementsChecked(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.RecordBuffer* _Dest, std.random_access_iterator_tag category, std._Swap_move_tag _Move_cat, std._Range_checked_iterator_tag checkedTag)
	{
		// Works exactly as MoveBackwardElements; the tag arguments only select this overload.
		std.RecordBuffer* result = (std.RecordBuffer*)((byte*)_Dest - ((byte*)_Last - (byte*)_First) / 28 * 28);
		std.RecordBuffer* current = _Last;
		if (_First != _Last)
		{
			long offset = (byte*)_Dest - (byte*)_Last;
			do
			{
				current = (std.RecordBuffer*)((byte*)current - 28);
				SwapRecords((std.RecordBuffer*)((byte*)current + offset), current);
			}
			while (current != _First);
		}
		return result;
	}

	internal static unsafe void ConstructElementAt(std.ElementHolder* holder, std.RecordBuffer* _Ptr, std.RecordBuffer* _Val)
	{
		// A null slot is skipped. If CopyConstructRecord throws, the slot's memory is deleted
		// before rethrowing, so after a failure the caller must not free _Ptr again.
		if (_Ptr == null)
		{
			return;
		}
		try
		{
			CopyConstructRecord(_Ptr, _Val);
		}
		catch
		{
			delete((void*)_Ptr, (void*)_Ptr);
			throw;
		}
	}

	internal static unsafe std.ByteIterator* OffsetByteIterator(std.ByteIterator* iterator, int _Off)
	{
		AdvanceByteIterator((std.ByteIteratorBase*)iterator, _Off);
		return iterator;
	}

	internal static unsafe sbyte* GetByteIteratorPointerChecked(std.ByteIterator* _It, std._Different_checked_iterator_base_type_tag tag)
	{
		return (sbyte*)*(int*)((byte*)_It + 4);
	}

	internal static unsafe std.RecordBuffer* DereferenceElementChecked(std.RecordBuffer** _It, std._Unchanged_checked_iterator_base_type_tag tag)
	{
		return *_It;
	}

	internal static unsafe std.RecordBuffer* CopyBackwardElements(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.RecordBuffer* _Dest, std.forward_iterator_tag category, std._Swap_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
	{
		// Steps _Last and _Dest back together, swapping each record, and returns the final _Dest,
		// the start of the filled span; for two records ending at a _Dest of 2056 it returns 2000.
		if (_First != _Last)
		{
			do
			{
				_Last = (std.RecordBuffer*)((byte*)_Last - 28);
				_Dest = (std.RecordBuffer*)((byte*)_Dest - 28);
				SwapRecords(_Dest, _Last);
			}
			while (_Last != _First);
		}
		return _Dest;
	}

	internal static unsafe void ConstructElementFrom(std.RecordBuffer* _Ptr, std.RecordBuffer* _Val)
	{
		// Follows ConstructElementAt: a null slot is skipped, and a throwing copy frees _Ptr
		// before the exception is rethrown.
		if (_Ptr == null)
		{
			return;
		}
		try
		{
			CopyConstructRecord(_Ptr, _Val);
		}
		catch
		{
			delete((void*)_Ptr, (void*)_Ptr);
			throw;
		}
	}

	internal static unsafe sbyte* GetByteIteratorBase(std.ByteIterator* iterator)
	{
		return (sbyte*)*(int*)((byte*)iterator + 4);
	}

	internal static unsafe void MoveElement(std.RecordBuffer* _Left, std.RecordBuffer* _Right)
	{
		SwapRecords(_Left, _Right);
	}

	internal static unsafe void DoJitterDlgDataExchange(CJitterDlg* dialog, CDataExchange* pDX)
	{
	}

	internal static unsafe AFX_MSGMAP* GetJitterDlgMessageMap(CJitterDlg* dialog)
	{
		return GetJitterDlgThisMessageMap();
	}

	/// <summary>
	/// The stored word encodes both radio checks. Bit 0 sets the check on 1365 and the next bit
	/// sets the check on 1366. For example, 3 checks both, and 2 checks only 1366. The image option
	/// goes straight into the check state of 1046.
	/// </summary>
	internal static unsafe void InitJitterControls(CJitterDlg* dialog)
	{
		Velsalor.AppConfiguration* configuration = GetConfiguration();
		// Loaded values go straight into the dialog fields at +268 and +272, which the check
		// messages below then display.
		int* imageOption = (int*)((byte*)dialog + 268);
		LoadJitterImage(configuration, imageOption, 0);
		ushort* filterOptions = (ushort*)((byte*)dialog + 272);
		LoadJitterFilter(configuration, filterOptions, (ushort)1);
		SendMessageA(*(int*)((byte*)GetDlgItem((CWnd*)dialog, 1046) + 32), 241u, (uint)*imageOption, 0);
		SendMessageA(*(int*)((byte*)GetDlgItem((CWnd*)dialog, 1365) + 32), 241u, (uint)(*filterOptions % 2), 0);
		CWnd* secondRadio = GetDlgItem((CWnd*)dialog, 1366);
		ushort filter = *filterOptions;
		SendMessageA(*(int*)((byte*)secondRadio + 32), 241u, (uint)((filter - filter % 2) / 2), 0);
		// Both refresh calls run after all three checks are set, so they see the loaded state.
		ImageRefresh(dialog);
		FilterRefresh(dialog);
	}

	internal static unsafe int OnInitJitterDlg(CJitterDlg* dialog)
	{
		// Control 1015 is subclassed into the member at +116 before the controls are filled;
		// returning 1 follows the MFC OnInitDialog convention of letting the system set focus.
		SubclassDlgItem((CWnd*)((byte*)dialog + 116), 1015u, (CWnd*)dialog);
		InitJitterControls(dialog);
		return 1;
	}

	internal static unsafe void CheckFirstRadioIfNoneChecked(CJitterDlg* dialog)
	{
		CButton* firstRadio = (CButton*)GetDlgItem((CWnd*)dialog, 1365);
		CButton* secondRadio = (CButton*)GetDlgItem((CWnd*)dialog, 1366);
		// Message 240 reads each radio's state, and only when both report zero does message 241
		// check the first one, so one of the pair stays checked.
		if (SendMessageA(*(int*)((byte*)firstRadio + 32), 240u, 0u, 0) == 0 && SendMessageA(*(int*)((byte*)secondRadio + 32), 240u, 0u, 0) == 0)
		{
			SendMessageA(*(int*)((byte*)firstRadio + 32), 241u, 1u, 0);
		}
	}

	internal static unsafe void CheckSecondRadioIfNoneChecked(CJitterDlg* dialog)
	{
		CWnd* firstRadio = GetDlgItem((CWnd*)dialog, 1365);
		CButton* secondRadio = (CButton*)GetDlgItem((CWnd*)dialog, 1366);
		// Mirrors the method above but falls back to checking the second radio.
		if (SendMessageA(*(int*)((byte*)firstRadio + 32), 240u, 0u, 0) == 0 && SendMessageA(*(int*)((byte*)secondRadio + 32), 240u, 0u, 0) == 0)
		{
			SendMessageA(*(int*)((byte*)secondRadio + 32), 241u, 1u, 0);
		}
	}

	internal static unsafe void RefreshJitterControls(CJitterDlg* dialog)
	{
		// The current check states are overwritten from the configuration through
		// InitJitterControls.
		InitJitterControls(dialog);
	}

	internal static unsafe void DoLinearCalDlgDataExchange(CLinearCalDlg* dialog, CDataExchange* pDX)
	{
	}

	internal static unsafe AFX_MSGMAP* GetLinearCalDlgMessageMap(CLinearCalDlg* dialog)
	{
		return GetLinearCalDlgThisMessageMap();
	}

	internal static unsafe Lines* InitLines(Lines* lines)
	{
		// Clears the three buffer words and the two words after them, then stores 104 in the byte
		// at +20.
		int* fields = (int*)lines;
		fields[0] = 0;
		fields[1] = 0;
		fields[2] = 0;
		fields[3] = 0;
		fields[4] = 0;
		*(sbyte*)(fields + 5) = 104;
		return lines;
	}

	internal static unsafe Lines* AllocateLines(Lines* lines, int size)
	{
		int* fields = (int*)lines;
		// The buffers are zero-filled: for size 100 the first two get 800 bytes each and the third
		// 200 bytes. Words 3 and 4 go back to zero.
		fields[0] = (int)calloc((uint)size, 8u);
		fields[1] = (int)calloc((uint)size, 8u);
		fields[2] = (int)calloc((uint)size, 2u);
		fields[3] = 0;
		fields[4] = 0;
		*(sbyte*)(fields + 5) = 104;
		return lines;
	}

	internal static unsafe void FreeLines(Lines* lines)
	{
		int* fields = (int*)lines;
		// Each non-null buffer is freed and its word zeroed, so a second call finds zeros and
		// frees nothing.
		for (int i = 0; i < 3; i++)
		{
			if (fields[i] != 0)
			{
				free((void*)fields[i]);
				fields[i] = 0;
			}
		}
	}

	internal static unsafe void ReallocateLines(Lines* lines, int size)
	{
		int* fields = (int*)lines;
		for (int i = 0; i < 3; i++)
		{
			if (fields[i] != 0)
			{
				free((void*)fields[i]);
				fields[i] = 0;
			}
		}
		// Unlike AllocateLines, words 3 and 4 and the byte at +20 keep their values; only the
		// three buffers are replaced with zero-filled ones of the new size.
		fields[0] = (int)calloc((uint)size, 8u);
		fields[1] = (int)calloc((uint)size, 8u);
		fields[2] = (int)calloc((uint)size, 2u);
	}

	internal static unsafe CRuntimeClass* GetRuntimeClass()
	{
		return GetMainFrameClass();
	}

	internal static unsafe AFX_MSGMAP* GetMainFrameMessageMap(CMainFrame* frame)
	{
		return GetMainFrameThisMessageMap();
	}

	internal static unsafe void InvokeFrameAction(CMDIFrameWnd* frame)
	{
		InvokeBaseFrameAction((CFrameWnd*)frame);
	}

	internal static unsafe void InvokeComboBoxAction(Velsalor.Mfc.ComboBox* comboBox)
	{
		InvokeBaseComboBoxAction((CComboBox*)comboBox);
	}

	internal static unsafe int PreCreateMainFrame(CMainFrame* frame, tagCREATESTRUCTA* cs)
	{
		*(int*)((byte*)cs + 32) |= 32768;
		return PreCreateMdiFrame((CMDIFrameWnd*)frame, cs);
	}

	internal static unsafe void OnMainFramePaletteChanged(CMainFrame* frame, CWnd* pFocusWnd)
	{
		MDIFrameWndOnPaletteChanged((CFrameWnd*)frame, pFocusWnd);
		CMDIChildWnd* activeChild = MDIGetActive((CMDIFrameWnd*)frame, 0);
		if (activeChild != null)
		{
			CView* view = GetActiveView((CFrameWnd*)activeChild);
			// After the base handling, the active view's window handle is sent as wParam of
			// message 1026 to all descendants of the frame; nothing is sent when no child is
			// active.
			SendMessageToDescendants(*(int*)((byte*)frame + 32), 1026u, (uint)*(int*)((byte*)view + 32), 0, 1, 0);
		}
	}

	internal static unsafe int OnMainFrameQueryNewPalette(CMainFrame* frame)
	{
		CMDIChildWnd* activeChild = MDIGetActive((CMDIFrameWnd*)frame, 0);
		if (activeChild == null)
		{
			// Returns 0 with no active child; otherwise message 1026 goes to the view with its own
			// handle as wParam, and 1 is returned.
			return 0;
		}
		int viewWindow = *(int*)((byte*)GetActiveView((CFrameWnd*)activeChild) + 32);
		SendMessageA(viewWindow, 1026u, (uint)viewWindow, 0);
		return 1;
	}

	internal static unsafe void UpdateMdiFrame(CMainFrame* frame)
	{
		UpdateFrameBase((CMDIFrameWnd*)frame);
	}

	internal static unsafe void ActivateMainFrame(CMainFrame* frame)
	{
		// The frame is shown only when the application's status code is zero, with the application
		// object read from +4 of the module state.
		if (GetStatusCode((COpto32App*)*(int*)((byte*)AfxGetModuleState() + 4)) == 0)
		{
			ShowFrameWindow((CFrameWnd*)frame);
		}
	}

	internal static unsafe Velsalor.Mfc.ComboBox* GetToolComboBox(CMainFrame* frame)
	{
		// Returns a pointer into the frame itself, so the combo box lives exactly as long as the
		// frame.
		return (Velsalor.Mfc.ComboBox*)((byte*)frame + 1488);
	}

	internal static unsafe int SendWindowMessage(CWnd* window, uint message, uint wParam, int lParam)
	{
		return SendMessageA(*(int*)((byte*)window + 32), message, wParam, lParam);
	}

	internal static unsafe int SendWindowMessageDirect(CWnd* window, uint message, uint wParam, int lParam)
	{
		return SendMessageA(*(int*)((byte*)window + 32), message, wParam, lParam);
	}

	internal static unsafe void SendMessageToChildren(CWnd* window, uint message, uint wParam, int lParam, int bDeep, int bOnlyPerm)
	{
		SendMessageToDescendants(*(int*)((byte*)window + 32), message, wParam, lParam, bDeep, bOnlyPerm);
	}

	internal static unsafe int GetToolBarItemRect(CToolBarCtrl* toolBar, int nIndex, tagRECT* lpRect)
	{
		return SendMessageA(*(int*)((byte*)toolBar + 32), 1053u, (uint)nIndex, (int)lpRect);
	}

	internal static unsafe CToolBarCtrl* GetToolBarCtrl(CToolBar* toolBar)
	{
		// Returns the same address viewed as the control type.
		return (CToolBarCtrl*)toolBar;
	}

	internal static unsafe uint GetToolBarButtonState(CToolBarCtrl* toolBar, uint nID)
	{
		return (uint)SendMessageA(*(int*)((byte*)toolBar + 32), 1042u, nID, 0);
	}

	/// <summary>
	/// The resource ID is narrowed to 16 bits, so 65537 loads resource 1.
	/// </summary>
	internal static unsafe int LoadToolBarBitmap(CToolBar* toolBar, uint nIDResource)
	{
		return LoadToolBarResource(toolBar, (ushort)nIDResource);
	}

	internal static unsafe sbyte* FindSubstring(sbyte* _Str, sbyte* _SubStr)
	{
		return FindSubstringInString(_Str, _SubStr);
	}

	internal static unsafe void DoManageFilterDlgDataExchange(CManageFilterDlg* dialog, CDataExchange* pDX)
	{
	}

	internal static unsafe AFX_MSGMAP* GetManageFilterMessageMap(CManageFilterDlg* dialog)
	{
		return GetManageFilterThisMessageMap();
	}

	internal static unsafe void InitManageFilterDlg(CManageFilterDlg* dialog)
	{
		InitDialogBase((CDialog*)dialog);
	}

	internal static unsafe int InsertListBoxString(CListBox* listBox, int nIndex, sbyte* lpszItem)
	{
		// The index goes in wParam and the text pointer in lParam.
		return SendMessageA(*(int*)((byte*)listBox + 32), 385u, (uint)nIndex, (int)lpszItem);
	}

	internal static unsafe int DeleteListBoxString(CListBox* listBox, uint nIndex)
	{
		return SendMessageA(*(int*)((byte*)listBox + 32), 386u, nIndex, 0);
	}

	internal static unsafe int GetListBoxCount(CListBox* listBox)
	{
		return SendMessageA(*(int*)((byte*)listBox + 32), 395u, 0u, 0);
	}

	internal static unsafe int AddStringElement(CStringArray* array, ATL.PackedHandle* newElement)
	{
		// Appends by growing the array to hold an element at the current size, then returns that
		// index: with 5 elements the new one lands at 5 and 5 comes back.
		int size = *(int*)((byte*)array + 8);
		SetStringAtGrow(array, size, newElement);
		return size;
	}

	internal static unsafe ushort* GetWordElementAt(CWordArray* array, int nIndex)
	{
		// The valid range is 0 to size-1, with the size at +8 and the data at +4; index 3 over
		// data at 4096 gives 4102. Out-of-range indices throw through AfxThrowInvalidArgException.
		if (nIndex >= 0 && nIndex < *(int*)((byte*)array + 8))
		{
			return (ushort*)(nIndex * 2 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe ushort* GetWordElementAtConst(CWordArray* array, int nIndex)
	{
		if (nIndex >= 0 && nIndex < *(int*)((byte*)array + 8))
		{
			return (ushort*)(nIndex * 2 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe int SetListBoxCurSel(CListBox* listBox, int nSelect)
	{
		return SendMessageA(*(int*)((byte*)listBox + 32), 390u, (uint)nSelect, 0);
	}

	internal static unsafe ATL.PackedHandle* GetStringElementAt(CStringArray* array, int nIndex)
	{
		// Same check with 4-byte string slots: index 3 over data at 4096 gives 4108.
		if (nIndex >= 0 && nIndex < *(int*)((byte*)array + 8))
		{
			return (ATL.PackedHandle*)(nIndex * 4 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe ATL.PackedHandle* GetStringElementAtConst(CStringArray* array, int nIndex)
	{
		if (nIndex >= 0 && nIndex < *(int*)((byte*)array + 8))
		{
			return (ATL.PackedHandle*)(nIndex * 4 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe int AddListBoxString(CListBox* listBox, sbyte* lpszItem)
	{
		return SendMessageA(*(int*)((byte*)listBox + 32), 384u, 0u, (int)lpszItem);
	}

	internal static unsafe int GetStringArraySize(CStringArray* array)
	{
		return *(int*)((byte*)array + 8);
	}

	internal static unsafe int AddWordElement(CWordArray* array, ushort newElement)
	{
		int size = *(int*)((byte*)array + 8);
		SetWordAtGrow(array, size, newElement);
		return size;
	}

	internal static unsafe int AddStringElementNarrow(CStringArray* array, sbyte* newElement)
	{
		int size = *(int*)((byte*)array + 8);
		SetStringAtGrow(array, size, newElement);
		return size;
	}

	internal static unsafe void RemoveAllWords(CWordArray* array)
	{
		// Size 0 with a grow-by of -1 empties the array and leaves the grow-by setting unchanged.
		SetWordArraySize(array, 0, -1);
	}

	internal static unsafe void RemoveAllStrings(CStringArray* array)
	{
		SetStringArraySize(array, 0, -1);
	}

	internal static unsafe ushort* GetPictureBuffer(CMemPict* picture)
	{
		// Returns the buffer pointer stored at +20 as is; no copy is made.
		return (ushort*)*(int*)((byte*)picture + 20);
	}
}
