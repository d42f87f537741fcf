/*
 * Collects pointer-level helpers used around the streak camera code. It includes copy routines
 * over 4-byte handle slots, vector assignment for 4-byte handle vectors and 28-byte record
 * vectors, and handlers for a spectrometer setup dialog and a status dialog. It also covers BSTR
 * and VARIANT assignment and a lazily created shared streak camera with thin wrappers over
 * OptoCamera functions. Objects arrive as raw pointers, and fields are read at fixed byte offsets,
 * with pointers stored as 32-bit ints. Most camera wrappers ignore their camera argument and call
 * a global function; the sweep-unit queries instead read the vector embedded at offset 4 of the
 * camera.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Reads the 32-bit word stored at the iterator's address and reinterprets it as a handle
	/// pointer, so pointers are assumed to fit in 32 bits.
	/// </summary>
	internal unsafe static ATL.PackedHandle* DerefIterator(ATL.PackedHandle** _It)
	{
		return (ATL.PackedHandle*)(*(int*)_It);
	}

	/// <summary>
	/// Builds every 4-byte slot in [_First, _Last) as a copy of *_Val; an empty range does nothing,
	/// and the byte distance must be a multiple of 4 or the loop never meets _Last.
	/// </summary>
	internal unsafe static void ConstructHandleRange(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Val)
	{
		if (_First != _Last)
		{
			do
			{
				ConstructHandle(_First, _Val);
				_First = (ATL.PackedHandle*)((byte*)_First + 4);
			}
			while (_First != _Last);
		}
	}

	/// <summary>
	/// Returns the tag it was given; first and last are not read and only steer overload choice.
	/// </summary>
	internal unsafe static std.random_access_iterator_tag* RandomAccessTagOf(std.random_access_iterator_tag* tag, ATL.PackedHandle** first, ATL.PackedHandle** last)
	{
		return tag;
	}

	/// <summary>
	/// Produces a default move tag with no state; the iterator argument is not read.
	/// </summary>
	internal unsafe static std._Undefined_move_tag DefaultMoveTag(ATL.PackedHandle** iterator)
	{
		std._Undefined_move_tag result = default(std._Undefined_move_tag);
		return result;
	}

	/// <summary>
	/// Copies back to front, so when the destination overlaps the source's tail, each source slot
	/// is read before it is overwritten; returns the start of the written range.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyBackwardRandom(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest, std.random_access_iterator_tag _First_dest_cat, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
	{
		// Start of the destination range: _Dest minus the byte length rounded down to whole 4-byte
		// slots. Example: _First 0x100, _Last 0x10C, _Dest 0x110 gives 0x104.
		ATL.PackedHandle* result = (ATL.PackedHandle*)((byte*)_Dest - ((((byte*)_Last - (byte*)_First) >> 2) << 2));
		ATL.PackedHandle* ptr = _Last;
		if (_First != _Last)
		{
			// Constant distance from each source slot to its destination slot, computed once; in
			// the example above it is 4, so 0x108 goes to 0x10C, then 0x104 to 0x108, then 0x100
			// to 0x104.
			long offset = (byte*)_Dest - (byte*)_Last;
			do
			{
				ptr = (ATL.PackedHandle*)((byte*)ptr - 4);
				ConstructHandle((ATL.PackedHandle*)((byte*)ptr + offset), ptr);
			}
			while (ptr != _First);
		}
		return result;
	}

	/// <summary>
	/// Copy-constructs *_Val into _Ptr when _Ptr is non-null; the allocator is not read, and a null
	/// _Ptr counts as success with nothing copied.
	/// </summary>
	internal unsafe static void ConstructElement(std.Allocator3* allocator, ATL.PackedHandle* _Ptr, ATL.PackedHandle* _Val)
	{
		void* place = _Ptr;
		ATL.PackedHandle* target = _Ptr;
		bool succeeded = false;
		try
		{
			if (_Ptr != null)
			{
				CopyValue(_Ptr, _Val);
			}
			succeeded = true;
		}
		finally
		{
			// succeeded is still false only when CopyValue threw, so the storage is handed to
			// delete and the exception keeps propagating.
			if (!succeeded)
			{
				delete((void*)target, place);
			}
		}
	}

	/// <summary>
	/// Reads the pointer held at byte offset 4 of the range iterator, the same field
	/// GetRangeIteratorPointer returns.
	/// </summary>
	internal unsafe static ATL.PackedHandle* GetLastPointer(std.RangeIterator* _It)
	{
		return (ATL.PackedHandle*)(*(int*)((byte*)_It + 4));
	}

	internal unsafe static std._Nonscalar_ptr_iterator_tag DefaultPointerTag(std.RangeIterator* iterator, ATL.PackedHandle** pointer)
	{
		std._Nonscalar_ptr_iterator_tag result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// Same read as the one-argument DerefIterator; baseTag only selects this overload.
	/// </summary>
	internal unsafe static ATL.PackedHandle* DerefIterator(ATL.PackedHandle** _It, std._Unchanged_checked_iterator_base_type_tag baseTag)
	{
		return (ATL.PackedHandle*)(*(int*)_It);
	}

	/// <summary>
	/// Same backward copy and return value as CopyBackwardRandom; the tags only select the
	/// overload.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyBackwardNonscalar(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest, std.random_access_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
	{
		ATL.PackedHandle* result = (ATL.PackedHandle*)((byte*)_Dest - ((((byte*)_Last - (byte*)_First) >> 2) << 2));
		ATL.PackedHandle* ptr = _Last;
		if (_First != _Last)
		{
			long offset = (byte*)_Dest - (byte*)_Last;
			do
			{
				ptr = (ATL.PackedHandle*)((byte*)ptr - 4);
				ConstructHandle((ATL.PackedHandle*)((byte*)ptr + offset), ptr);
			}
			while (ptr != _First);
		}
		return result;
	}

	/// <summary>
	/// Same guarded copy as ConstructElement, without the unused allocator argument.
	/// </summary>
	internal unsafe static void ConstructElementSafe(ATL.PackedHandle* _Ptr, ATL.PackedHandle* _Val)
	{
		void* place = _Ptr;
		ATL.PackedHandle* target = _Ptr;
		bool succeeded = false;
		try
		{
			if (_Ptr != null)
			{
				CopyValue(_Ptr, _Val);
			}
			succeeded = true;
		}
		finally
		{
			if (!succeeded)
			{
				delete((void*)target, place);
			}
		}
	}

	internal unsafe static ATL.PackedHandle* GetLastPointer(std.RangeIterator* _It, std._Different_checked_iterator_base_type_tag baseTag)
	{
		return (ATL.PackedHandle*)(*(int*)((byte*)_It + 4));
	}

	/// <summary>
	/// Moves both pointers back one 4-byte slot per step and returns the final _Dest, which is the
	/// first written slot. Example: two elements with _Dest 0x200 return 0x1F8.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyBackwardForward(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest, std.forward_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
	{
		if (_First != _Last)
		{
			do
			{
				_Last = (ATL.PackedHandle*)((byte*)_Last - 4);
				_Dest = (ATL.PackedHandle*)((byte*)_Dest - 4);
				ConstructHandle(_Dest, _Last);
			}
			while (_Last != _First);
		}
		return _Dest;
	}

	internal unsafe static ATL.PackedHandle* GetRangeIteratorPointer(std.RangeIterator* iterator)
	{
		return (ATL.PackedHandle*)(*(int*)((byte*)iterator + 4));
	}

	internal unsafe static void DoDataExchange(CSpectrometerSetup* setup, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// The setup argument is not read; every setup dialog shares one message map.
	/// </summary>
	internal unsafe static AFX_MSGMAP* GetMessageMap(CSpectrometerSetup* setup)
	{
		return GetSetupThisMessageMap();
	}

	/// <summary>
	/// Runs base dialog initialisation before InitResources fills the controls; returning 1 lets
	/// the framework set the default focus.
	/// </summary>
	internal unsafe static int OnInitDialog(CSpectrometerSetup* setup)
	{
		InitDialogBase((CDialog*)setup);
		InitResources(setup);
		return 1;
	}

	/// <summary>
	/// Stores the spectrometer pointer as a 32-bit int at offset 1040 of the dialog.
	/// </summary>
	internal unsafe static void SetSpectrometer(CSpectrometerSetup* setup, Hardware.Spectrometer.SpectrometerBase* spectrometer)
	{
		*(int*)((byte*)setup + 1040) = (int)spectrometer;
	}

	internal unsafe static void OnSpectrometerSetupCancel(CSpectrometerSetup* setup)
	{
		// Resource changes are rolled back only when ControlResource reports true; otherwise
		// cancel does nothing here.
		if (ControlResource(setup))
		{
			AbortResourcesChangement(setup);
		}
	}

	internal unsafe static void UpdateControls(CSpectrometerSetup* setup)
	{
		// Refreshes the controls by rerunning the same InitResources call used in OnInitDialog.
		InitResources(setup);
	}

	internal unsafe static void SyncParameters(CSpectrometerSetup* setup)
	{
		// The byte at offset 172 gates this method, EnableParameters and the first branch of
		// EnableControls; when it is zero nothing is synced.
		if (*(byte*)((byte*)setup + 172) != 0)
		{
			*(double*)((byte*)setup + 344) = *(double*)((byte*)setup + 144);
			*(int*)((byte*)setup + 356) = *(int*)((byte*)setup + 152);
			// Runs after the double at 144 and the int at 152 have been copied to 344 and 356, so
			// the parameters config embedded at offset 184 sees the updated values.
			FillParamSave((CParametersConfig*)((byte*)setup + 184));
		}
	}

	internal unsafe static void EnableControls(CSpectrometerSetup* setup, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		// Control 1075 stays disabled while the flag at 172 is set, whatever enable says.
		if (*(byte*)((byte*)setup + 172) != 0)
		{
			EnableWindow(GetDlgItem((CWnd*)setup, 1075), 0);
		}
		else
		{
			EnableWindow(GetDlgItem((CWnd*)setup, 1075), (!enable) ? 0 : 1);
		}
		// Control 1389 can only be enabled when the int at offset 168 is nonzero; otherwise it is
		// always disabled.
		if (*(int*)((byte*)setup + 168) != 0)
		{
			EnableWindow(GetDlgItem((CWnd*)setup, 1389), (!enable) ? 0 : 1);
		}
		else
		{
			EnableWindow(GetDlgItem((CWnd*)setup, 1389), 0);
		}
		// The remaining controls, OK and Cancel included, simply follow enable.
		EnableWindow(GetDlgItem((CWnd*)setup, 1005), (!enable) ? 0 : 1);
		EnableWindow(GetDlgItem((CWnd*)setup, (int)IDOK), (!enable) ? 0 : 1);
		EnableWindow(GetDlgItem((CWnd*)setup, (int)IDCANCEL), (!enable) ? 0 : 1);
		EnableWindow(GetDlgItem((CWnd*)setup, 1351), (!enable) ? 0 : 1);
		EnableWindow(GetDlgItem((CWnd*)setup, 1358), (!enable) ? 0 : 1);
		EnableWindow(GetDlgItem((CWnd*)setup, 1036), (!enable) ? 0 : 1);
	}

	internal unsafe static void EnableParameters(CSpectrometerSetup* setup, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		if (*(byte*)((byte*)setup + 172) != 0)
		{
			// Forwards enable to the parameters config at offset 184 only while the flag at 172 is
			// set.
			ChangeParamData((CParametersConfig*)((byte*)setup + 184), enable);
		}
	}

	/// <summary>
	/// Stores the application pointer as a 32-bit int at offset 176.
	/// </summary>
	internal unsafe static void SetApp(CSpectrometerSetup* setup, COpto32App* pApp)
	{
		*(int*)((byte*)setup + 176) = (int)pApp;
	}

	/// <summary>
	/// Assigns one 4-byte handle vector to another; begin sits at offset 12, end at 16 and the end
	/// of capacity at 20. Self-assignment returns at once, an empty source releases storage, and
	/// otherwise the method chooses among overwriting within the size, filling within the capacity
	/// or reallocating.
	/// </summary>
	internal unsafe static std.PointerVector* AssignPointers(std.PointerVector* vector, std.PointerVector* _Right)
	{
		if (vector != _Right)
		{
			int rightEnd = *(int*)((byte*)_Right + 16);
			int rightBegin = *(int*)((byte*)_Right + 12);
			// Element count is the byte span shifted right by 2; 0x110 minus 0x100 gives 4
			// elements.
			int newSize = rightEnd - rightBegin >> 2;
			if (newSize == 0)
			{
				TidyDeallocate(vector);
			}
			else
			{
				int oldEnd = *(int*)((byte*)vector + 16);
				int oldBegin = *(int*)((byte*)vector + 12);
				int oldSize = oldEnd - oldBegin >> 2;
				if ((uint)newSize <= (uint)oldSize)
				{
					// CopyRange returns the end of the overwritten part; any old elements from
					// there to the old end are surplus and are destroyed next, and the end becomes
					// begin plus the source's byte length.
					ATL.PackedHandle* copyEnd = CopyRange((ATL.PackedHandle*)rightBegin, (ATL.PackedHandle*)rightEnd, (ATL.PackedHandle*)oldBegin);
					ATL.PackedHandle* endPointer = (ATL.PackedHandle*)(*(int*)((byte*)vector + 16));
					ATL.PackedHandle* handle = copyEnd;
					if (copyEnd != endPointer)
					{
						do
						{
							DestroyHandle(handle);
							handle = (ATL.PackedHandle*)((byte*)handle + 4);
						}
						while (handle != endPointer);
					}
					*(int*)((byte*)vector + 16) = (*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12) >> 2) * 4 + *(int*)((byte*)vector + 12);
				}
				else
				{
					int capacity;
					// A null begin means no storage was ever allocated, so the capacity is taken
					// as 0.
					if (oldBegin == 0)
					{
						capacity = 0;
					}
					else
					{
						capacity = *(int*)((byte*)vector + 20) - oldBegin >> 2;
					}
					// When the source fits in capacity but exceeds the size, the first oldSize
					// elements overwrite live slots and the rest are constructed in raw storage
					// past the old end.
					if ((uint)newSize <= (uint)capacity)
					{
						int rightFirst = *(int*)((byte*)_Right + 12);
						// mid splits the source after oldSize elements. Example: oldSize 2,
						// newSize 5, source at 0x300 gives mid 0x308, so two slots are overwritten
						// and three are constructed after the old end.
						ATL.PackedHandle* mid = (ATL.PackedHandle*)(oldSize * 4 + rightFirst);
						CopyRange((ATL.PackedHandle*)rightFirst, mid, (ATL.PackedHandle*)oldBegin);
						*(int*)((byte*)vector + 16) = (int)UninitCopy(vector, mid, (ATL.PackedHandle*)(*(int*)((byte*)_Right + 16)), (ATL.PackedHandle*)(*(int*)((byte*)vector + 16)));
					}
					else
					{
						// No room: every old element is destroyed and the old block freed before
						// new storage is requested.
						if (oldBegin != 0)
						{
							ATL.PackedHandle* endPointer = (ATL.PackedHandle*)oldEnd;
							ATL.PackedHandle* handle = (ATL.PackedHandle*)oldBegin;
							if (handle != endPointer)
							{
								do
								{
									DestroyHandle(handle);
									handle = (ATL.PackedHandle*)((byte*)handle + 4);
								}
								while (handle != endPointer);
							}
							delete((void*)(*(int*)((byte*)vector + 12)));
						}
						uint count = (uint)(*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12) >> 2);
						// Elements are constructed into the new block only when ReserveCapacity
						// returns true, and UninitCopy's result becomes the new end.
						if (ReserveCapacity(vector, count))
						{
							*(int*)((byte*)vector + 16) = (int)UninitCopy(vector, (ATL.PackedHandle*)(*(int*)((byte*)_Right + 12)), (ATL.PackedHandle*)(*(int*)((byte*)_Right + 16)), (ATL.PackedHandle*)(*(int*)((byte*)vector + 12)));
						}
					}
				}
			}
		}
		// Returns the destination so assignments can be chained.
		return vector;
	}

	/// <summary>
	/// Copies forward over existing slots and returns _Dest plus the byte length rounded to whole
	/// slots. Example: _First 0x100, _Last 0x10C, _Dest 0x200 returns 0x20C.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyRange(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest)
	{
		ATL.PackedHandle* result = (ATL.PackedHandle*)((((byte*)_Last - (byte*)_First) >> 2) * 4 + (byte*)_Dest);
		ATL.PackedHandle* source = _First;
		if (_First != _Last)
		{
			long offset = (byte*)_Dest - (byte*)_First;
			do
			{
				ConstructHandle((ATL.PackedHandle*)((byte*)source + offset), source);
				source = (ATL.PackedHandle*)((byte*)source + 4);
			}
			while (source != _Last);
		}
		return result;
	}

	/// <summary>
	/// Same forward copy and result as CopyRange; the tags only select the overload.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyRangeNonscalar(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest, std.random_access_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
	{
		ATL.PackedHandle* result = (ATL.PackedHandle*)((((byte*)_Last - (byte*)_First) >> 2) * 4 + (byte*)_Dest);
		ATL.PackedHandle* ptr = _First;
		if (_First != _Last)
		{
			long offset = (byte*)_Dest - (byte*)_First;
			do
			{
				ConstructHandle((ATL.PackedHandle*)((byte*)ptr + offset), ptr);
				ptr = (ATL.PackedHandle*)((byte*)ptr + 4);
			}
			while (ptr != _Last);
		}
		return result;
	}

	/// <summary>
	/// Advances _Dest alongside _First and returns it, which is one past the last written slot.
	/// </summary>
	internal unsafe static ATL.PackedHandle* CopyRangeForward(ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest, std.forward_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
	{
		if (_First != _Last)
		{
			do
			{
				ConstructHandle(_Dest, _First);
				_Dest = (ATL.PackedHandle*)((byte*)_Dest + 4);
				_First = (ATL.PackedHandle*)((byte*)_First + 4);
			}
			while (_First != _Last);
		}
		return _Dest;
	}

	internal unsafe static void DoDataExchange(CStatusDialog* dialog, CDataExchange* pDX)
	{
		// Binds three controls to CWnd members at offsets 116, 200 and 284; SetHeaderText writes
		// the one at 116 and SetDetailText the one at 284.
		DDX_Control(pDX, 1357, (CWnd*)((byte*)dialog + 116));
		DDX_Control(pDX, 1417, (CWnd*)((byte*)dialog + 200));
		DDX_Control(pDX, 1544, (CWnd*)((byte*)dialog + 284));
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(CStatusDialog* dialog)
	{
		return GetStatusThisMessageMap();
	}

	internal unsafe static void SetDetailText(CStatusDialog* dialog, ATL.PackedHandle* text)
	{
		// UpdateWindow repaints at once, so the new text shows even while the caller keeps the
		// thread busy.
		SetWindowText((CWnd*)((byte*)dialog + 284), GetBuffer((ATL.TextBuffer*)text));
		UpdateWindow(*(int*)((byte*)dialog + 32));
	}

	internal unsafe static void SetHeaderText(CStatusDialog* dialog, ATL.PackedHandle* text)
	{
		SetWindowText((CWnd*)((byte*)dialog + 116), GetBuffer((ATL.TextBuffer*)text));
		UpdateWindow(*(int*)((byte*)dialog + 32));
	}

	/// <summary>
	/// Rounds half up before sending: a fractional part below 0.5 floors and anything else ceils,
	/// so 37.49 gives 37 and 37.5 gives 38.
	/// </summary>
	internal unsafe static void SetProgress(CStatusDialog* dialog, double pourcent)
	{
		short rounded;
		if (pourcent - Math.Floor(pourcent) < 0.5)
		{
			rounded = (short)Math.Floor(pourcent);
		}
		else
		{
			rounded = (short)Math.Ceiling(pourcent);
		}
		// Offset 232 is 32 bytes into the control bound at 200, the same 32-byte offset used to
		// read the dialog's own window handle for UpdateWindow.
		SendMessageA(*(int*)((byte*)dialog + 232), 1026u, (uint)rounded, 0);
		UpdateWindow(*(int*)((byte*)dialog + 32));
	}

	internal unsafe static void CloseDialog(CStatusDialog* dialog)
	{
		// Closes the status dialog through the cancel path.
		CancelDialog((CDialog*)dialog);
	}

	/// <summary>
	/// Copies the source BSTR by byte length, so embedded nulls and odd byte counts are kept; a
	/// null source gives a null destination without allocating.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComBSTR* AssignBstr(ATL.CComBSTR* bstr, ATL.CComBSTR* src)
	{
		char* pch;
		uint num = (uint)(*(int*)src);
		if (num == 0)
		{
			pch = null;
		}
		else
		{
			pch = SysAllocStringByteLen(*(int*)src, SysStringByteLen(num));
		}
		*(int*)bstr = (int)pch;
		// A non-null source with a null copy means allocation failed, and ThrowIfFailed raises the
		// error after the destination was already set to null.
		if (*(int*)src != 0 && pch == null)
		{
			ThrowIfFailed(-2147024882);
		}
		return bstr;
	}

	/// <summary>
	/// Returns a new copy that the caller owns, or null for a null BSTR.
	/// </summary>
	internal unsafe static char* CopyBstr(ATL.CComBSTR* bstr)
	{
		uint num = (uint)(*(int*)bstr);
		if (num == 0)
		{
			return null;
		}
		return SysAllocStringByteLen(*(int*)bstr, SysStringByteLen(num));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(ATL.CComBSTR* bstr)
	{
		return *(int*)bstr == 0;
	}

	/// <summary>
	/// Sets the destination type field to 0 before VariantCopy, so VariantCopy's clearing of the
	/// destination finds no old contents to release.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComVariant* AssignVariant(ATL.CComVariant* variant, ATL.CComVariant* varSrc)
	{
		*(short*)variant = 0;
		int hr = VariantCopy((tagVARIANT*)variant, (tagVARIANT*)varSrc);
		// On failure the destination is given type 10 with the HRESULT stored at offset 8, and
		// only then is the error thrown.
		if (hr < 0)
		{
			*(short*)variant = 10;
			*(int*)((byte*)variant + 8) = hr;
			ThrowIfFailed(hr);
		}
		return variant;
	}

	/// <summary>
	/// Returns VariantCopy's HRESULT without throwing and without resetting the destination type
	/// first.
	/// </summary>
	internal unsafe static int CopyVariant(ATL.CComVariant* variant, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)variant, pSrc);
	}

	internal unsafe static void AssignVariantFrom(ATL.CComVariant* variant, tagVARIANT* pSrc)
	{
		// Unlike AssignVariant, the destination type is left as is, so VariantCopy clears the
		// existing contents before copying.
		int hr = VariantCopy((tagVARIANT*)variant, pSrc);
		if (hr < 0)
		{
			*(short*)variant = 10;
			*(int*)((byte*)variant + 8) = hr;
			ThrowIfFailed(hr);
		}
	}

	[SpecialName]
	internal unsafe static ATL.CFileTimeSpan* AssignTimeSpan(ATL.CFileTimeSpan* timeSpan, ATL.CFileTimeSpan* span)
	{
		*(long*)timeSpan = *(long*)span;
		return timeSpan;
	}

	internal static int _AfxInitManaged()
	{
		return 0;
	}

	[SpecialName]
	internal unsafe static CArchive* AssignArchive(CArchive* archive, CArchive* arSrc)
	{
		// Only CopyValue on the destination field at offset 20 runs; arSrc is not read.
		CopyValue((ATL.PackedHandle*)((byte*)archive + 20));
		return archive;
	}

	[SpecialName]
	internal unsafe static CDumpContext* AssignDumpContext(CDumpContext* dumpContext, CDumpContext* dcSrc)
	{
		// Returns the destination unchanged; dcSrc is not read.
		return dumpContext;
	}

	internal unsafe static Velsalor.StreakCamera* GetCamera()
	{
		// Created lazily on first use, and the same instance is returned until ResetCamera clears
		// it.
		if (s_pGlobalStreakCamera == null)
		{
			// Allocates a 28-byte block; if @new returns null the global stays null and the next
			// call tries again.
			Velsalor.StreakCamera* block = (Velsalor.StreakCamera*)@new(28u);
			bool constructed = false;
			Velsalor.StreakCamera* camera;
			try
			{
				if (block != null)
				{
					camera = ConstructStreakCamera(block);
				}
				else
				{
					camera = null;
				}
				constructed = true;
			}
			finally
			{
				// If ConstructStreakCamera throws, the raw block is freed and the global stays
				// null while the exception propagates.
				if (!constructed)
				{
					delete((void*)block);
				}
			}
			s_pGlobalStreakCamera = camera;
		}
		return s_pGlobalStreakCamera;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasCamera()
	{
		// Reports whether the shared camera exists without creating it, unlike GetCamera.
		int result;
		if (s_pGlobalStreakCamera == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	/// <summary>
	/// Forgets the shared camera, so the next GetCamera creates a new one.
	/// </summary>
	internal unsafe static void ResetCamera()
	{
		if (s_pGlobalStreakCamera != null)
		{
			s_pGlobalStreakCamera = null;
		}
	}

	internal unsafe static void* ReleaseSweepUnit(Velsalor.SweepUnitData* unit, uint _Flags)
	{
		// Always destructs the unit; bit 0 of _Flags decides whether its memory is also freed, so
		// 0 destroys it in place and 1 deletes it.
		DestructSweepUnit(unit);
		if ((_Flags & 1) != 0)
		{
			delete((void*)unit);
		}
		return (void*)unit;
	}

	internal unsafe static void Unlink(Velsalor.StreakCamera* camera)
	{
		OptoCameraUnlink();
	}

	internal unsafe static Velsalor.eStreakCameraType GetCameraType(Velsalor.StreakCamera* camera)
	{
		// Always reports the standard camera type; the camera argument is not read.
		return Velsalor.eStreakCameraType.Standard;
	}

	internal unsafe static Velsalor.eStreakCameraInterfaceType GetInterfaceType(Velsalor.StreakCamera* camera)
	{
		return Velsalor.eStreakCameraInterfaceType.Default;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLinked(Velsalor.StreakCamera* camera)
	{
		// True only when OptoCameraLinked returns exactly 1; any other value counts as not linked.
		return OptoCameraLinked() == 1;
	}

	internal unsafe static void ArmTrigger(Velsalor.StreakCamera* camera)
	{
		OptoCameraArmTrigger();
	}

	internal unsafe static void SetTriggerCath(Velsalor.StreakCamera* camera, ushort mode)
	{
		OptoCameraSetTriggerCATH(mode);
	}

	internal unsafe static void SetTrigger(Velsalor.StreakCamera* camera, ushort mode)
	{
		OptoCameraSetTrigger(mode);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetSpeed(Velsalor.StreakCamera* camera, ushort unit, ushort speedID)
	{
		// Success only when the call returns exactly 1.
		return OptoCameraSetSpeed(unit, speedID) == 1;
	}

	internal unsafe static void SetShutter(Velsalor.StreakCamera* camera, uint mode)
	{
		// mode is truncated to 16 bits, so 0x10001 is sent as 1.
		OptoCameraSetShutter((ushort)mode);
	}

	internal unsafe static void SetPanelControl(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool @lock)
	{
		int num;
		// Converts the lock flag to 0 or 1 for the call.
		if (!@lock)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		OptoCameraSetPanelCtrl(num);
	}

	internal unsafe static void SetMcpGain(Velsalor.StreakCamera* camera, ushort gain)
	{
		OptoCameraSetMCPGain(gain);
	}

	internal unsafe static void SetCathGain(Velsalor.StreakCamera* camera, ushort gain)
	{
		OptoCameraSetCATHGain(gain);
	}

	internal unsafe static void SetFocus(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool focus)
	{
		int num;
		if (!focus)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		OptoCameraSetFocus(num);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDelay(Velsalor.StreakCamera* camera, ushort unit, ushort delay)
	{
		// Success only when the call returns exactly 1.
		return OptoCameraSetDelay(unit, delay) == 1;
	}

	internal unsafe static void SetSbuMode(Velsalor.StreakCamera* camera, int mode)
	{
		OptoCameraSetSBUMode(mode);
	}

	internal unsafe static void SetAcquireMode(Velsalor.StreakCamera* camera, ushort mode)
	{
		OptoCameraSetAcquireMode(mode);
	}

	internal unsafe static void EnableUnit(Velsalor.StreakCamera* camera, ushort unit, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		int value;
		// Converts enable to 0 or 1 before forwarding it with the unit number.
		if (!enable)
		{
			value = 0;
		}
		else
		{
			value = 1;
		}
		OptoCameraEnableUnit(unit, value);
	}

	internal unsafe static void EnableDevice(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		int num;
		if (!enable)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		OptoCameraEnableDevice(num);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsMcpAvailable(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		// True only for a return value of exactly 1.
		return OptoCameraMCPAvailable(readDirect) == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSweepUnit1Available(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraIsSweepUnit1Available(readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSweepUnit2Available(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraIsSweepUnit2Available(readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSweepUnitAvailable(Velsalor.StreakCamera* camera, ushort unit, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		bool result = false;
		// Only units 1 and 2 are queried; any other number returns false without a call.
		if (unit == 1)
		{
			result = IsSweepUnit1Available(camera, readDirect);
		}
		else if (unit == 2)
		{
			result = IsSweepUnit2Available(camera, readDirect);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsShutterAvailable(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraIsShutterAvailable(readDirect);
	}

	internal unsafe static int GetOption(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		// Returns the raw option value unchanged.
		return OptoCameraGetOption(readDirect);
	}

	internal unsafe static void GetTrigger(Velsalor.StreakCamera* camera, ushort* mode, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		OptoCameraGetTrigger(mode, readDirect);
	}

	internal unsafe static void GetTriggerCath(Velsalor.StreakCamera* camera, ushort* mode, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		OptoCameraGetTriggerCATH(mode, readDirect);
	}

	internal unsafe static void GetShutter(Velsalor.StreakCamera* camera, ushort* open, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		OptoCameraGetShutter(open, readDirect);
	}

	internal unsafe static void GetAcquireMode(Velsalor.StreakCamera* camera, ushort* mode, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		OptoCameraGetAcquireMode(mode, readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetStatus(Velsalor.StreakCamera* camera, Velsalor.tagOptoStatus* status)
	{
		// True only when the status call returns exactly 1; the structure is filled by the callee.
		return OptoCameraGetStatus(status) == 1;
	}

	internal unsafe static void GetSerial(Velsalor.StreakCamera* camera, sbyte* serial, int size, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		OptoCameraGetSerial(serial, size, readDirect);
	}

	internal unsafe static int GetSbuMode(Velsalor.StreakCamera* camera, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraGetSBUMode(readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetSweepUnitIdentifier(Velsalor.StreakCamera* camera, ushort unit, int* id, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraGetSweepUnitIdentifier(unit, id, readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetUnitType(Velsalor.StreakCamera* camera, ushort unit, int* type, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		return OptoCameraGetUnitType(unit, type, readDirect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetDelay(Velsalor.StreakCamera* camera, ushort unit, ushort* delay, [MarshalAs(UnmanagedType.U1)] bool readDirect)
	{
		// Comparing with true gives the same result as returning the value directly.
		return OptoCameraGetDelay(unit, delay, readDirect) == true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetConfig(Velsalor.StreakCamera* camera, Velsalor.tagCameraConfig* config)
	{
		return OptoCameraGetConfig(config) == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetUnitConfig(Velsalor.StreakCamera* camera, ushort unit, Velsalor.tagUnitConfig* config)
	{
		return OptoCameraGetUnitConfig(unit, config) == 1;
	}

	internal unsafe static uint GetSweepUnitCount(Velsalor.StreakCamera* camera)
	{
		// The sweep-unit vector is embedded at offset 4 of the camera, so its begin and end sit at
		// 4+12 and 4+16; slots are 4 bytes, so begin 0x500 and end 0x508 give 2 units.
		return (uint)(*(int*)((byte*)camera + 4 + 16) - *(int*)((byte*)camera + 4 + 12) >> 2);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSweepUnitPresent(Velsalor.StreakCamera* camera, uint unitNo, bool* exist)
	{
		// Returns false when exist is null or unitNo is outside 1 through the unit count; for 2
		// units, 0 and 3 are both rejected.
		if (exist != null)
		{
			std.VectorBase* units = (std.VectorBase*)((byte*)camera + 4);
			if (unitNo <= (uint)(*(int*)((byte*)units + 16) - *(int*)((byte*)units + 12) >> 2) && unitNo >= 1)
			{
				Velsalor.SweepUnitData** slot = ElementAt(units, unitNo - 1);
				sbyte present;
				// An empty slot still returns true; the null pointer is reported through exist as
				// false.
				if (*(int*)slot == 0)
				{
					present = 0;
				}
				else
				{
					present = 1;
				}
				*(sbyte*)exist = present;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A 1-based unitNo is checked against the vector size. The reported id is whatever
	/// GetSweepUnitDataId returns for that slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetSweepUnitId(Velsalor.StreakCamera* camera, uint unitNo, uint* id)
	{
		if (unitNo >= 1)
		{
			std.VectorBase* units = (std.VectorBase*)((byte*)camera + 4);
			if (unitNo <= (uint)(*(int*)((byte*)units + 16) - *(int*)((byte*)units + 12) >> 2))
			{
				// unitNo is 1-based, so unit 1 reads slot index 0.
				Velsalor.SweepUnitData* unit = (Velsalor.SweepUnitData*)(*(int*)ElementAt(units, unitNo - 1));
				*(int*)id = (int)GetSweepUnitDataId(unit);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same three-way assignment as AssignPointers, with 28-byte records and division by 28 instead
	/// of shifts.
	/// </summary>
	internal unsafe static std.ElementVector* AssignRecords(std.ElementVector* vector, std.ElementVector* _Right)
	{
		if (vector != _Right)
		{
			int rightEnd = *(int*)((byte*)_Right + 16);
			int rightBegin = *(int*)((byte*)_Right + 12);
			// Record count is the byte span divided by 28; an 84-byte span gives 3 records.
			int newSize = (rightEnd - rightBegin) / 28;
			if (newSize == 0)
			{
				ReleaseStorage(vector);
			}
			else
			{
				int oldEnd = *(int*)((byte*)vector + 16);
				int oldBegin = *(int*)((byte*)vector + 12);
				int oldSize = (oldEnd - oldBegin) / 28;
				if ((uint)newSize <= (uint)oldSize)
				{
					// CopyRecords returns the end of the overwritten records; records beyond it up
					// to the old end are destroyed, and the end becomes begin plus the source's
					// whole records times 28.
					std.RecordBuffer* copyEnd = CopyRecords((std.RecordBuffer*)rightBegin, (std.RecordBuffer*)rightEnd, (std.RecordBuffer*)oldBegin);
					std.RecordBuffer* endPointer = (std.RecordBuffer*)(*(int*)((byte*)vector + 16));
					std.RecordBuffer* record = copyEnd;
					if (copyEnd != endPointer)
					{
						do
						{
							DestroyRecord(record);
							record = (std.RecordBuffer*)((byte*)record + 28);
						}
						while (record != endPointer);
					}
					*(int*)((byte*)vector + 16) = (*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12)) / 28 * 28 + *(int*)((byte*)vector + 12);
				}
				else
				{
					int capacity;
					if (oldBegin == 0)
					{
						capacity = 0;
					}
					else
					{
						capacity = (*(int*)((byte*)vector + 20) - oldBegin) / 28;
					}
					if ((uint)newSize <= (uint)capacity)
					{
						int rightFirst = *(int*)((byte*)_Right + 12);
						// Splits the source after oldSize records; with oldSize 2 and the source
						// at 0x400, mid is 0x438.
						std.RecordBuffer* mid = (std.RecordBuffer*)(oldSize * 28 + rightFirst);
						CopyRecords((std.RecordBuffer*)rightFirst, mid, (std.RecordBuffer*)oldBegin);
						*(int*)((byte*)vector + 16) = (int)UninitCopyRecords(vector, mid, (std.RecordBuffer*)(*(int*)((byte*)_Right + 16)), (std.RecordBuffer*)(*(int*)((byte*)vector + 16)));
					}
					else
					{
						// Old records are destroyed and their storage freed before ReserveCapacity,
						// so a failed reserve leaves the vector without the old contents.
						if (oldBegin != 0)
						{
							std.RecordBuffer* endPointer = (std.RecordBuffer*)oldEnd;
							std.RecordBuffer* record = (std.RecordBuffer*)oldBegin;
							if (record != endPointer)
							{
								do
								{
									DestroyRecord(record);
									record = (std.RecordBuffer*)((byte*)record + 28);
								}
								while (record != endPointer);
							}
							delete((void*)(*(int*)((byte*)vector + 12)));
						}
						uint count = (uint)((*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12)) / 28);
						if (ReserveCapacity(vector, count))
						{
							*(int*)((byte*)vector + 16) = (int)UninitCopyRecords(vector, (std.RecordBuffer*)(*(int*)((byte*)_Right + 12)), (std.RecordBuffer*)(*(int*)((byte*)_Right + 16)), (std.RecordBuffer*)(*(int*)((byte*)vector + 12)));
						}
					}
				}
			}
		}
		return vector;
	}

	internal unsafe static std.VectorIterator* BeginIterator(std.VectorBase* vector, std.VectorIterator* ret)
	{
		// Clears the iterator's first word, checks with unsigned comparison that begin does not
		// exceed end, and calls _invalid_parameter_noinfo when it does; it then copies the
		// vector's first word and the begin pointer into the iterator.
		Velsalor.SweepUnitData** begin = (Velsalor.SweepUnitData**)(*(int*)((byte*)vector + 12));
		*(int*)ret = 0;
		if (!((uint)begin <= (uint)(*(int*)((byte*)vector + 16))))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)ret = *(int*)vector;
		*(int*)((byte*)ret + 4) = (int)begin;
		return ret;
	}

	internal unsafe static std.VectorIterator* EndIterator(std.VectorBase* vector, std.VectorIterator* ret)
	{
		// Mirrors BeginIterator with the same begin-not-after-end check, but stores the end
		// pointer.
		Velsalor.SweepUnitData** end = (Velsalor.SweepUnitData**)(*(int*)((byte*)vector + 16));
		*(int*)ret = 0;
		if (!((uint)(*(int*)((byte*)vector + 12)) <= (uint)end))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)ret = *(int*)vector;
		*(int*)((byte*)ret + 4) = (int)end;
		return ret;
	}
}
