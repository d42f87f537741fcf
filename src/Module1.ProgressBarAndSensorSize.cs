/*
 * Helpers for a 32-bit MFC-style program that reach every object field through fixed byte offsets
 * and assume 4-byte pointers. They provide a checked vector of 4-byte text handles (first, last
 * and end pointers at offsets 12, 16 and 20; iterators hold a container word and an element
 * pointer), wrappers that send common-control messages to the window handle kept at offset 32, and
 * dialog data-exchange and button-state handlers. They also hold a 24-byte sensor-size record,
 * rectangle archive I/O, and the serial connect and disconnect logic for SpectrometerPIActon. The
 * helpers keep no state of their own; all shared state lives in the objects whose offsets they
 * read and write.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ATL;
using std;

internal partial class Module1
{
  internal static unsafe void SetResourceChangePending(CParametersConfig* config, [MarshalAs(UnmanagedType.U1)] bool value)
  {
    // Resolves the setup object from the parent of the window whose handle sits at offset 32 of
    // config. The pending flag at offset 172 is written only when that lookup succeeds.
    CSpectrometerSetup* setup = (CSpectrometerSetup*)WindowFromHandle(GetParent(*(int*)((nint)config + 32)));
    if (setup != (CSpectrometerSetup*)null)
    {
      *(bool*)((nint)setup + 172) = value;
    }
    // This runs even when no setup window was found, so the setup controls are re-enabled in every
    // case.
    EnableSpectrometerSetup(config, true);
  }

  internal static unsafe void SetSpectrometer(CParametersConfig* a, Hardware.Spectrometer.SpectrometerBase* spectrometer)
  {
    *(int*)((nint)a + 852) = (int)spectrometer;
  }

  internal static unsafe void SetApplication(CParametersConfig* a, COpto32App* pApp) => *(int*)((nint)a + 848) = (int)pApp;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool AreStringsEqual(PackedHandle* str1, PackedHandle* str2)
  {
    // CompareText returns 0 for equal text, so the result is true only on a zero comparison.
    return (byte)(CompareText(str1, GetBuffer((TextBuffer*)str2)) == 0 ? 1 : 0) != (byte)0;
  }

  internal static unsafe VectorIterator* GetBeginIterator(PointerVector* a, VectorIterator* b)
  {
    // The vector keeps first, last and end pointers at offsets 12, 16 and 20. The check enforces
    // first <= last before the iterator is built.
    PackedHandle* begin = (PackedHandle*)*(int*)((nint)a + 12);
    *(int*)b = 0;
    // If the range is inverted, _invalid_parameter_noinfo is called; the iterator's container word
    // stays 0 until that check has passed.
    if (!((nuint)(nint)begin <= (uint)(*(int*)((nint)a + 16))))
      _invalid_parameter_noinfo();
    *(int*)b = *(int*)a;
    *(int*)((nint)b + 4) = (int)begin;
    return b;
  }

  internal static unsafe VectorIterator* GetEndIterator(PointerVector* a, VectorIterator* b)
  {
    PackedHandle* end = (PackedHandle*)*(int*)((nint)a + 16);
    *(int*)b = 0;
    // This mirrors GetBeginIterator but points at last, the one-past-the-end element, rather than
    // first.
    if (!((uint)(*(int*)((nint)a + 12)) <= (nuint)(nint)end))
      _invalid_parameter_noinfo();
    *(int*)b = *(int*)a;
    *(int*)((nint)b + 4) = (int)end;
    return b;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsNotEqualConstIterator(RangeIterator* iterator, RangeIterator* _Right)
  {
    // Word 0 of an iterator is its container tag. Comparing iterators requires a non-zero tag that
    // matches the other iterator's tag.
    uint container = (uint)(*(int*)iterator);
    int hasContainer;
    if (container == 0)
    {
      hasContainer = 0;
    }
    else
    {
      hasContainer = 1;
    }
    if ((byte)hasContainer == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
    {
      _invalid_parameter_noinfo();
    }
    // Only the element pointers at offset 4 are compared; the container tags were checked above.
    return (byte)((byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) == 0 ? 1 : 0) != (byte)0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ReserveCapacity(PointerVector* a, uint _Capacity)
  {
    *(int*)((nint)a + 12) = 0;
    *(int*)((nint)a + 16) = 0;
    *(int*)((nint)a + 20) = 0;
    // All three pointers were already zeroed, so a zero request leaves an empty, unallocated
    // vector and returns false.
    if (_Capacity == 0)
    {
      return false;
    }
    // The limit is 0x3FFFFFFF, which keeps capacity * 4 bytes within 32 bits. GetMaxSize and
    // GetAllocatorMaxSize report the same limit.
    if (1073741823 < _Capacity)
    {
      ThrowLengthError();
    }
    // Last starts equal to first (no elements yet), and end marks the capacity. For example, 5
    // slots at 0x2000 give end = 0x2000 + 20 = 0x2014.
    PackedHandle* elements = AllocateElements((Allocator3*)((nint)a + 8), _Capacity);
    *(int*)((nint)a + 12) = (int)elements;
    *(int*)((nint)a + 16) = (int)elements;
    *(int*)((nint)a + 20) = (int)((int)_Capacity * 4 + (nint)elements);
    return true;
  }

  internal static unsafe AuxContainerOwner* CreateAuxContainer(AuxContainerOwner* a, Allocator3* _Al)
  {
    // Allocates a 4-byte block that stores a back pointer to the owner. The owner's first word
    // then points at the block. If the allocation returns null, the owner's word becomes null.
    void* value = @new(4u);
    _Aux_cont* obj;
    _Aux_cont* ptr = (_Aux_cont*)value;
    bool flag = false;
    try
    {
      if (value != (void*)null)
      {
        *(int*)value = (int)a;
        obj = (_Aux_cont*)value;
        flag = true;
      }
      else
      {
        obj = (_Aux_cont*)null;
        flag = true;
      }
    }
    finally
    {
      if (!flag)
      {
        delete((void*)ptr, value);
      }
    }
    *(int*)a = (int)obj;
    return a;
  }

  internal static unsafe Allocator3* GetAllocatorRef(Allocator3* a) => a;

  [SpecialName]
  internal static unsafe Allocator3* AssignAllocator(Allocator3* a, Allocator3* b) => a;

  internal static unsafe VectorIterator* MakeIterator(VectorIterator* a, PackedHandle* _Ptr, _Container_base_aux* _Pvector)
  {
    *(int*)a = 0;
    // Rejects a null container or any pointer outside [first, last] of that container. The last
    // position itself is allowed as an end iterator.
    if (_Pvector == (_Container_base_aux*)null || (uint)(*(int*)((nint)_Pvector + 12)) > (nuint)(nint)_Ptr || !((nuint)(nint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
    {
      _invalid_parameter_noinfo();
    }
    *(int*)a = *(int*)_Pvector;
    *(int*)((nint)a + 4) = (int)_Ptr;
    return a;
  }

  internal static unsafe RangeIterator* ResetConstIterator(RangeIterator* a)
  {
    *(int*)a = 0;
    *(int*)((nint)a + 4) = 0;
    return a;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsEqualConstIterator(RangeIterator* iterator, RangeIterator* _Right)
  {
    uint container = (uint)(*(int*)iterator);
    int hasContainer;
    if (container == 0)
    {
      hasContainer = 0;
    }
    else
    {
      hasContainer = 1;
    }
    if ((byte)hasContainer == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
    {
      _invalid_parameter_noinfo();
    }
    // Reports equality of the element pointers at offset 4, after the same container-tag check
    // that IsNotEqualConstIterator performs.
    return (byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) != (byte)0;
  }

  internal static unsafe PointerBlock* ResetPointerBlock(PointerBlock* a)
  {
    *(int*)a = 0;
    return a;
  }

  internal static unsafe SizeBlock* ResetSizeBlock(SizeBlock* a)
  {
    *(int*)a = 0;
    return a;
  }

  internal static unsafe uint GetMaxSize(PointerVector* a) => 1073741823;

  internal static unsafe ConstAuxContainerOwner* CreateAuxContainerFor(ConstAuxContainerOwner* a, Allocator3* _Al)
  {
    // Same allocation and back-pointer pattern as CreateAuxContainer, applied to the const owner.
    void* value = @new(4u);
    _Aux_cont* obj;
    _Aux_cont* ptr = (_Aux_cont*)value;
    bool flag = false;
    try
    {
      if (value != (void*)null)
      {
        *(int*)value = (int)a;
        obj = (_Aux_cont*)value;
        flag = true;
      }
      else
      {
        obj = (_Aux_cont*)null;
        flag = true;
      }
    }
    finally
    {
      if (!flag)
      {
        delete((void*)ptr, value);
      }
    }
    *(int*)a = (int)obj;
    return a;
  }

  internal static unsafe RangeIterator* MakeConstIterator(RangeIterator* a, PackedHandle* _Ptr, _Container_base_aux* _Pvector)
  {
    *(int*)a = 0;
    // Same bounds rule as MakeIterator: the pointer must lie between first and last inclusive.
    if (_Pvector == (_Container_base_aux*)null || (uint)(*(int*)((nint)_Pvector + 12)) > (nuint)(nint)_Ptr || !((nuint)(nint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
    {
      _invalid_parameter_noinfo();
    }
    *(int*)a = *(int*)_Pvector;
    *(int*)((nint)a + 4) = (int)_Ptr;
    return a;
  }

  internal static unsafe uint GetAllocatorMaxSize(Allocator3* a) => 1073741823;

  internal static unsafe AllocatorRef* PassThroughAllocator(AllocatorRef* a, Allocator3* b) => a;

  internal static unsafe void ExchangePasswordControls(CPassword* a, CDataExchange* pDX)
  {
    // Binds dialog control 1404 to the window member at offset 120. OnPasswordSubmit and the focus
    // calls use that member.
    DDX_Control(pDX, 1404, (CWnd*)((nint)a + 120));
  }

  internal static unsafe AFX_MSGMAP* GetPasswordMessageMap(CPassword* a) => GetPasswordThisMessageMap();

  internal static unsafe int InitializePasswordDialog(CPassword* a)
  {
    // Base dialog setup runs first so the bound control exists before focus is moved to it.
    InitDialogBase((CDialog*)a);
    SetFocusTo((CWnd*)((nint)a + 120));
    return 1;
  }

  internal static unsafe void OnPasswordTimer(CPassword* a, uint nIDEvent)
  {
  }

  internal static unsafe void OnPasswordSubmit(CPassword* a)
  {
    // Copies the control's text into the string at offset 116 before the base OK handling runs, so
    // the entered password is stored before the dialog ends.
    GetWindowTextInto((CWnd*)((nint)a + 120), (PackedHandle*)((nint)a + 116));
    OnOkBase((CDialog*)a);
  }

  internal static unsafe void OnPasswordShowWindow(CPassword* a, int bShow, uint nStatus)
  {
    // Default show processing runs first, then focus is put back on the password field each time
    // the window is shown.
    CallDefault((CWnd*)a);
    SetFocusTo((CWnd*)((nint)a + 120));
  }

  internal static unsafe void ExchangePhotonCountingControls(CPhotonCountingDlg* a, CDataExchange* pDX)
  {
    DDX_Control(pDX, 1352, (CWnd*)((nint)a + 116));
  }

  internal static unsafe AFX_MSGMAP* GetPhotonCountingMessageMap(CPhotonCountingDlg* a) => GetPhotonCountingThisMessageMap();

  internal static unsafe void OnPhotonCountingTimer(CPhotonCountingDlg* a, uint nIDEvent)
  {
    // Reacts only to the timer id stored at offset 3300. The word at offset 3304 acts as a busy
    // flag, so an update that is still running is never re-entered from a nested timer message.
    if ((int)nIDEvent == *(int*)((nint)a + 3300) && *(int*)((nint)a + 3304) == 0)
    {
      *(int*)((nint)a + 3304) = 1;
      UpdatePhotonCounting(a);
      *(int*)((nint)a + 3304) = 0;
    }
    // Default handling runs for every timer event, whether or not an update happened.
    CallDefault((CWnd*)a);
  }

  internal static unsafe void OnPhotonCountingModeClicked(CPhotonCountingDlg* a)
  {
    // Reads the BM_GETCHECK state (message 240) of button 1049 into offset 3308, then applies the
    // mode from that stored value.
    HWND__* button = (HWND__*)*(int*)((nint)GetDlgItem((CWnd*)a, 1049) + 32);
    *(int*)((nint)a + 3308) = SendMessageA(button, 240u, 0u, 0);
    ApplyPhotonCountingMode(a);
  }

  internal static unsafe _CPING* ResetLibraryHandle(_CPING* a)
  {
    *(int*)a = 0;
    return a;
  }

  internal static unsafe void CloseLibraryHandle(_CPING* a)
  {
    // The word holds a module handle. It is freed and zeroed only when non-zero, so a second call
    // does not free it again.
    uint module = (uint)(*(int*)a);
    if (module != 0)
    {
      FreeLibrary(module);
      *(int*)a = 0;
    }
    // WSACleanup runs even when no module was loaded.
    WSACleanup();
  }

  internal static unsafe sbyte* ToAnsiPassThrough(sbyte* lp) => lp;

  internal static uint GetProgressBarVersion() => 3;

  internal static unsafe CObject* CreateProgressBarObject()
  {
    // Allocates 116 bytes and constructs in place. The flag stays false only if the constructor
    // throws, and in that case the unwind helper frees the raw block. A null allocation returns
    // null.
    CProgressBar* cProgressBarPointer = (CProgressBar*)@new(116u);
    bool flag = false;
    CProgressBar* cProgressBarPointer1;
    try
    {
      if (cProgressBarPointer != (CProgressBar*)null)
      {
        cProgressBarPointer1 = ConstructProgressBar(cProgressBarPointer);
        flag = true;
      }
      else
      {
        cProgressBarPointer1 = (CProgressBar*)null;
        flag = true;
      }
    }
    finally
    {
      if (!flag)
      {
        ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), (void*)cProgressBarPointer);
      }
    }
    return (CObject*)cProgressBarPointer1;
  }

  internal static unsafe CRuntimeClass* GetProgressBarRuntimeClass() => GetProgressBarClass();

  internal static unsafe AFX_MSGMAP* GetProgressBarMessageMap(CProgressBar* a) => GetProgressBarThisMessageMap();

  internal static unsafe int SetProgressBarText(CProgressBar* a, sbyte* strMessage)
  {
    // Stores the message in the string at offset 92 and then recomputes the layout, so the change
    // appears at once. The return value is ResizeProgressBar's result.
    AssignText((PackedHandle*)((nint)a + 92), strMessage);
    return ResizeProgressBar(a);
  }

  internal static unsafe int SetProgressBarWidth(CProgressBar* a, int nSize)
  {
    *(int*)((nint)a + 84) = nSize;
    return ResizeProgressBar(a);
  }

  internal static unsafe uint SetProgressBarColor(CProgressBar* a, uint clrBar)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    // With a null object or a dead window, 0xFF000000 is returned instead of sending
    // PBM_SETBARCOLOR (message 1033). Otherwise the message's result is returned.
    if (IsWindow(wND) == 0)
    {
      return 4278190080;
    }
    return (uint)SendMessageA(*(int*)((nint)a + 32), 1033u, 0u, (int)clrBar);
  }

  internal static unsafe uint SetProgressBarBackColor(CProgressBar* a, uint clrBk)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 4278190080;
    }
    // Message 8193 is the common-control background-color message. The same window check and
    // 0xFF000000 fallback apply as for the bar color.
    return (uint)SendMessageA(*(int*)((nint)a + 32), 8193u, 0u, (int)clrBk);
  }

  internal static unsafe int SetProgressBarRange(CProgressBar* a, int nLower, int nUpper, int nStep)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 0;
    }
    // PBM_SETRANGE32 sets the lower and upper bounds, then PBM_SETSTEP sets the increment. The
    // return is 1 once both are sent and 0 when there is no window.
    SendMessageA(*(int*)((nint)a + 32), 1030u, (uint)nLower, nUpper);
    SendMessageA(*(int*)((nint)a + 32), 1028u, (uint)nStep, 0);
    return 1;
  }

  internal static unsafe int SetProgressBarPosition(CProgressBar* a, int nPos)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 0;
    }
    // The WS_VISIBLE bit (0x10000000) is passed to ModifyWindowStyle before each position change.
    // The same call precedes the delta, step-size and step-it messages below.
    ModifyWindowStyle((CWnd*)a, 0u, 268435456u, 0u);
    // PBM_SETPOS (1026) returns the control's previous position.
    return SendMessageA(*(int*)((nint)a + 32), 1026u, (uint)nPos, 0);
  }

  internal static unsafe int AdvanceProgressBarPosition(CProgressBar* a, int nPos)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 0;
    }
    ModifyWindowStyle((CWnd*)a, 0u, 268435456u, 0u);
    // PBM_DELTAPOS (1027) adds nPos to the current position rather than setting it.
    return SendMessageA(*(int*)((nint)a + 32), 1027u, (uint)nPos, 0);
  }

  internal static unsafe int SetProgressBarStep(CProgressBar* a, int nStep)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 0;
    }
    ModifyWindowStyle((CWnd*)a, 0u, 268435456u, 0u);
    // PBM_SETSTEP (1028) changes only the increment that later StepProgressBar calls use.
    return SendMessageA(*(int*)((nint)a + 32), 1028u, (uint)nStep, 0);
  }

  internal static unsafe int StepProgressBar(CProgressBar* a)
  {
    int wND;
    if (a == (CProgressBar*)null)
    {
      wND = 0;
    }
    else
    {
      wND = *(int*)((nint)a + 32);
    }
    if (IsWindow(wND) == 0)
    {
      return 0;
    }
    ModifyWindowStyle((CWnd*)a, 0u, 268435456u, 0u);
    // PBM_STEPIT (1029) advances the position by the current step size.
    return SendMessageA(*(int*)((nint)a + 32), 1029u, 0u, 0);
  }

  internal static unsafe int OnProgressBarEraseBkgnd(CProgressBar* a, CDC* pDC)
  {
    // The layout is recomputed on every background erase, before default painting runs.
    ResizeProgressBar(a);
    return CallDefault((CWnd*)a);
  }

  internal static unsafe int OnEraseWindowBackground(CWnd* a, CDC* pDC) => CallDefault(a);

  internal static unsafe void MoveWindowToRect(CWnd* a, tagRECT* lpRect, int bRepaint) 
  {
    // Converts right and bottom into width and height. For example, {10,20,110,70} becomes
    // MoveWindow(10, 20, 100, 50).
    int top = ((int*)lpRect)[1];
    int left = ((int*)lpRect)[0];
    MoveWindow(a, left, top, ((int*)lpRect)[2] - left, ((int*)lpRect)[3] - top, bRepaint);
  }

  internal static unsafe int IsRectNotEqual(CRect* a, tagRECT* rect)
  {
    // Inverts EqualRect: the result is 1 when the rectangles differ and 0 when they match.
    return EqualRect((tagRECT*)a, rect) == 0 ? 1 : 0;
  }

  internal static unsafe CFont* GetFontFromHandle(HFONT__* hFont) => (CFont*)FontFromHandle((void*)hFont);

  /// <summary>
  /// WM_GETFONT (49) returns the control's font handle, which FontFromHandle then wraps.
  /// </summary>
  internal static unsafe CFont* GetWindowFont(CWnd* a) => (CFont*)FontFromHandle((void*)SendMessageA(*(int*)((nint)a + 32), 49u, 0u, 0));

  internal static unsafe int IsWindowShown(CWnd* a) => IsWindowVisible(*(int*)((nint)a + 32));

  /// <summary>
  /// Unlike the CProgressBar helpers, these CProgressCtrl wrappers send without checking that the
  /// window exists.
  /// </summary>
  internal static unsafe int StepProgressCtrl(CProgressCtrl* a) => SendMessageA(*(int*)((nint)a + 32), 1029u, 0u, 0);

  internal static unsafe int AdvanceProgressCtrl(CProgressCtrl* a, int nPos) => SendMessageA(*(int*)((nint)a + 32), 1027u, (uint)nPos, 0);

  internal static unsafe int SetProgressCtrlStep(CProgressCtrl* a, int nStep)=> SendMessageA(*(int*)((nint)a + 32), 1028u, (uint)nStep, 0);

  internal static unsafe void SetRectCoords(CRect* a, int x1, int y1, int x2, int y2) => SetRect((tagRECT*)a, x1, y1, x2, y2);

  internal static unsafe void InitializeSensorSize(ReadOutCamera* a)
  {
    // Treats the start of the camera object as its SensorSizeData. This sets a 2048 x 2048 maximum
    // and used area with the origin at 0,0.
    SetSensorMaxX((SensorSizeData*)a, 2048);
    SetSensorMaxY((SensorSizeData*)a, 2048);
    SetSensorUsedX((SensorSizeData*)a, 2048);
    SetSensorUsedY((SensorSizeData*)a, 2048);
    SetSensorPosX((SensorSizeData*)a, 0);
    SetSensorPosY((SensorSizeData*)a, 0);
  }

  internal static unsafe void SetRoiType(Roi* a, short type) => *(short*)((nint)a + 20) = type;

  /// <summary>
  /// Cycles a positive type through 1, 2 and 3 and wraps back to 1. For example, 3 becomes 4 and is
  /// then reset to 1. A type of 0 or below is left unchanged.
  /// </summary>
  internal static unsafe void CycleRoiType(Roi* a)
  {
    short next;
    short type = *(short*)((nint)a + 20);
    if (type > 0)
    {
      next = (short)(type + 1);
      *(short*)((nint)a + 20) = next;
      if (next > 3)
      {
        *(short*)((nint)a + 20) = 1;
      }
    }
  }

  internal static unsafe CArchive* WriteRect(CArchive* ar, tagRECT* rect)
  {
    // Writes all 16 bytes of the rectangle, its four 32-bit coordinates in order. ReadRect reads
    // the same layout back.
    WriteArchive(ar, (void*)rect, 16u); 
    return ar;
  }

  internal static unsafe void ReadBytesOrThrow(CArchive* a, void* lpBuf, uint nCount)
  {
    // A short read of any length raises an end-of-file archive exception, so the caller never sees
    // a partly filled buffer.
    if (ReadArchive(a, lpBuf, nCount) != nCount)
      AfxThrowArchiveException(CArchiveException.endOfFile, 0);
  }

  internal static unsafe CArchive* ReadRect(CArchive* ar, tagRECT* rect)
  {
    // Same short-read rule as ReadBytesOrThrow, fixed at the 16-byte rectangle size.
    if (ReadArchive(ar, (void*)rect, 16) != 16)
      AfxThrowArchiveException(CArchiveException.endOfFile, 0);
    return ar;
  }

  /// <summary>
  /// The record is six 32-bit words: max X and Y at offsets 0 and 4, used X and Y at 8 and 12, and
  /// position X and Y at 16 and 20. The getters and setters below use exactly these offsets.
  /// </summary>
  internal static unsafe SensorSizeData* ResetSensorSize(SensorSizeData* a)
  {
    *(int*)a = 0;
    *(int*)((nint)a + 4) = 0;
    *(int*)((nint)a + 8) = 0;
    *(int*)((nint)a + 12) = 0;
    *(int*)((nint)a + 16) = 0;
    *(int*)((nint)a + 20) = 0;
    return a;
  }

  internal static unsafe SensorSizeData* SetSensorSize(SensorSizeData* a, uint maxX, uint maxY, uint usedX, uint usedY, int posX, int posY)
  {
    *(int*)a = (int)maxX;
    *(int*)((nint)a + 4) = (int)maxY;
    *(int*)((nint)a + 8) = (int)usedX;
    *(int*)((nint)a + 12) = (int)usedY;
    *(int*)((nint)a + 16) = posX;
    *(int*)((nint)a + 20) = posY;
    return a;
  }

  internal static unsafe void ReleaseSensorSize(SensorSizeData* a)
  {
  }

  internal static unsafe uint GetSensorMaxX(SensorSizeData* a) => (uint)(*(int*)a);

  internal static unsafe uint GetSensorMaxY(SensorSizeData* a) => (uint)(*(int*)((nint)a + 4));

  internal static unsafe uint GetSensorUsedX(SensorSizeData* a) => (uint)(*(int*)((nint)a + 8));

  internal static unsafe uint GetSensorUsedY(SensorSizeData* a) => (uint)(*(int*)((nint)a + 12));

  internal static unsafe int GetSensorPosX(SensorSizeData* a) => *(int*)((nint)a + 16);

  internal static unsafe int GetSensorPosY(SensorSizeData* a) => *(int*)((nint)a + 20);

  internal static unsafe void SetSensorMaxX(SensorSizeData* a, uint maxX) => *(int*)a = (int)maxX;

  internal static unsafe void SetSensorMaxY(SensorSizeData* a, uint maxY) => *(int*)((nint)a + 4) = (int)maxY;

  internal static unsafe void SetSensorUsedX(SensorSizeData* a, uint usedX) => *(int*)((nint)a + 8) = (int)usedX;

  internal static unsafe void SetSensorUsedY(SensorSizeData* a, uint usedY) => *(int*)((nint)a + 12) = (int)usedY;

  internal static unsafe void SetSensorPosX(SensorSizeData* a, int posX) => *(int*)((nint)a + 16) = posX;

  internal static unsafe void SetSensorPosY(SensorSizeData* a, int posY) => *(int*)((nint)a + 20) = posY;

  internal static unsafe void ExchangeSequenceControls(CSequenceDlg* a, CDataExchange* pDX)
  {
    // Binds six controls and four check-state words. Id 1047 is bound both as the control at
    // offset 612 and as the check value at offset 708. UpdateSequenceControls keeps those two in
    // step.
    DDX_Control(pDX, 1516, (CWnd*)((nint)a + 116));
    DDX_Control(pDX, 1025, (CWnd*)((nint)a + 276));
    DDX_Control(pDX, 1016, (CWnd*)((nint)a + 360));
    DDX_Control(pDX, 1369, (CWnd*)((nint)a + 444));
    DDX_Control(pDX, 1371, (CWnd*)((nint)a + 528));
    DDX_Control(pDX, 1047, (CWnd*)((nint)a + 612));
    DDX_Check(pDX, 1048, (int*)((nint)a + 696));
    DDX_Check(pDX, 1047, (int*)((nint)a + 708));
    DDX_Check(pDX, 1049, (int*)((nint)a + 700));
    DDX_Check(pDX, 1050, (int*)((nint)a + 704));
  }

  internal static unsafe AFX_MSGMAP* GetSequenceMessageMap(CSequenceDlg* a) => GetSequenceThisMessageMap();

  internal static unsafe int ContainsFunction(CSequenceDlg* a, ushort function)
  {
    ushort index = 0;
    // Linear search over the 16-bit function codes at offset 750. The count is at offset 1260, and
    // a count of 0 returns 0 without reading the array.
    ushort count = *(ushort*)((nint)a + 1260);
    if (0 < count)
    {
      do
      {
        if (*(ushort*)(index * 2 + (nint)a + 750) == function)
        {
          return 1;
        }
        index = (ushort)(index + 1);
      }
      while ((uint)index < (uint)count);
    }
    return 0;
  }

  internal static unsafe void UpdateSequenceControls(CSequenceDlg* a)
  {
    int isChecked;
    // Offset 644 is the window handle of the control at offset 612 (its offset 32), which is
    // button 1047. Its BM_GETCHECK state is copied into offset 708 so that field matches the
    // screen without a data exchange.
    if (SendMessageA(*(int*)((nint)a + 644), 240u, 0u, 0) != 0)
    {
      isChecked = 1;
    }
    else
    {
      isChecked = 0;
    }
    *(int*)((nint)a + 708) = isChecked;
    // A checked button enables the four bound controls; an unchecked one disables the same four.
    if (isChecked != 0)
    {
      EnableWindow((CWnd*)((nint)a + 360), 1);
      EnableWindow((CWnd*)((nint)a + 276), 1);
      EnableWindow((CWnd*)((nint)a + 528), 1);
      EnableWindow((CWnd*)((nint)a + 444), 1);
      return;
    }
    EnableWindow((CWnd*)((nint)a + 360), 0);
    EnableWindow((CWnd*)((nint)a + 276), 0);
    EnableWindow((CWnd*)((nint)a + 528), 0);
    EnableWindow((CWnd*)((nint)a + 444), 0);
  }

  internal static unsafe void SetSequenceView(CSequenceDlg* a, COpto32View* View) => *(int*)((nint)a + 712) = (int)View;

  internal static unsafe void UpdateSequenceButtons(CSequenceDlg* dialog)
  {
    // The check state of button 1387 is saved at offset 724. The five controls below are enabled
    // only while it is unchecked, and control 1485 follows the saved state directly.
    int isChecked = SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1387) + 32), 240u, 0u, 0);
    *(int*)((nint)dialog + 724) = isChecked;
    int enable = isChecked == 0 ? 1 : 0;
    EnableWindow(GetDlgItem((CWnd*)dialog, 1084), enable);
    enable = *(int*)((nint)dialog + 724) == 0 ? 1 : 0;
    EnableWindow(GetDlgItem((CWnd*)dialog, 1356), enable);
    enable = *(int*)((nint)dialog + 724) == 0 ? 1 : 0;
    EnableWindow(GetDlgItem((CWnd*)dialog, 1388), enable);
    enable = *(int*)((nint)dialog + 724) == 0 ? 1 : 0;
    EnableWindow(GetDlgItem((CWnd*)dialog, 1454), enable);
    enable = *(int*)((nint)dialog + 724) == 0 ? 1 : 0;
    EnableWindow(GetDlgItem((CWnd*)dialog, 1391), enable);
    EnableWindow(GetDlgItem((CWnd*)dialog, 1485), *(int*)((nint)dialog + 724));
  }

  internal static unsafe void OnSequenceKillFocus(CSequenceDlg* a, CWnd* pNewWnd) => CallDefault((CWnd*)a);

  internal static unsafe void OnKillFocus(CWnd* a, CWnd* pNewWnd) => CallDefault(a);

  /// <summary>
  /// LB_GETSELITEMS (401) writes up to nMaxItems selected indexes into rgIndex. LB_GETSELCOUNT
  /// (400) returns how many items are selected.
  /// </summary>
  internal static unsafe int GetSelectedListItems(CListBox* a, int nMaxItems, int* rgIndex) => SendMessageA(*(int*)((nint)a + 32), 401u, (uint)nMaxItems, rgIndex);

  internal static unsafe int GetSelectedListItemCount(CListBox* a) => SendMessageA(*(int*)((nint)a + 32), 400u, 0u, 0);

  internal static unsafe int CloseSerialPort(CSerialPort* a)
  {
    CSerialPort* monitorRunning;
    CSerialPort* stopEvent = (CSerialPort*)((nint)a + 40);
    monitorRunning = (CSerialPort*)((nint)a + 36);
    do
    {
      // Keeps signalling the event at offset 40 until the word at offset 36 reads zero. The call
      // therefore blocks until that word is cleared.
      SetEvent(*(int*)stopEvent);
    }
    while (*(int*)monitorRunning != 0);
    uint handle = (uint)(*(int*)((nint)a + 44));
    // The port handle at offset 44 is closed and zeroed only when it is non-zero. The function
    // returns 1 in every case.
    if (handle != 0)
    {
      CloseHandle(handle);
      *(int*)((nint)a + 44) = 0;
    }
    return 1;
  }

  internal static unsafe uint GetSerialReadTimeout(CSerialPort* a) => (uint)(*(int*)((nint)a + 144));

  internal static unsafe uint GetSerialWriteTimeout(CSerialPort* a) => (uint)(*(int*)((nint)a + 148));

  internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType) => MessageBoxA(hWnd, lpText, lpCaption, uType);

  internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, sbyte* lpBuffer, uint nSize, sbyte** Arguments) 
  => FormatMessageA(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);

  /// <summary>
  /// Offset 44 holds the thread handle passed to SuspendThread and ResumeThread.
  /// </summary>
  internal static unsafe uint SuspendWinThread(CWinThread* a) => SuspendThread(*(int*)((nint)a + 44));

  internal static unsafe uint ResumeWinThread(CWinThread* a) => ResumeThread(*(int*)((nint)a + 44));

  internal static unsafe void ExchangeSetupCorrectionControls(CSetupCorrection* a, CDataExchange* pDX)
  {
    DDX_Control(pDX, 1542, (CWnd*)((nint)a + 124));
  }

  internal static unsafe AFX_MSGMAP* GetSetupCorrectionMessageMap(CSetupCorrection* a) => GetSetupCorrectionThisMessageMap();

  internal static unsafe void ApplySetupCorrection(CSetupCorrection* a)
  {
    // The correction page is at offset 208 and the jitter page at 212. Both pages' settings are
    // applied before the dialog's OK handling.
    int jitterPage = *(int*)((nint)a + 212);
    ApplyCorrectionSettings(*(int*)((nint)a + 208));
    ApplyJitterSettings(jitterPage);
    OnOkBase((CDialog*)a);
  }

  internal static unsafe void RevertSetupCorrection(CSetupCorrection* a)
  {
    int jitterPage = *(int*)((nint)a + 212);
    // On cancel, the correction settings are restored and the jitter controls are reinitialised
    // before the dialog is dismissed.
    RestoreCorrectionSettings(*(int*)((nint)a + 208));
    InitJitterControls((CJitterDlg*)jitterPage);
    CancelDialog((CDialog*)a);
  }

  /// <summary>
  /// Mask 1 is TCIF_TEXT, so only the item text is set; the image and lParam arguments are passed
  /// as 0.
  /// </summary>
  internal static unsafe int InsertTabItem(CTabCtrl* a, int nItem, sbyte* lpszItem) => InsertTabItem(a, 1u, nItem, lpszItem, 0, 0);

  internal static unsafe AFX_MSGMAP* GetSetupCorrectionTabMessageMap(CSetupCorrectionTabControl* a) => GetSetupCorrectionTabThisMessageMap();

  internal static unsafe void OnSetupCorrectionTabLButtonDown(CSetupCorrectionTabControl* a, uint nFlags, CPoint point)
  {
    // Default handling runs first so the click has already changed the selection before it is
    // read.
    CallDefault((CWnd*)a);
    int selected = SendMessageA(*(int*)((nint)a + 32), 4911u, 0u, 0);
    // Offset 96 holds the index of the page now shown. Page pointers are 4-byte entries from
    // offset 84, indexed by that value.
    int shown = *(int*)((nint)a + 96);
    if (shown != selected)
    {
      // Hides the old page with 0 and shows the new one with 5, the SW_HIDE and SW_SHOW values.
      // Focus then moves into the newly shown page.
      ShowControl(*(int*)(shown * 4 + (nint)a + 84), 0);
      int newSelection = SendMessageA(*(int*)((nint)a + 32), 4911u, 0u, 0);
      *(int*)((nint)a + 96) = newSelection;
      ShowControl(*(int*)(newSelection * 4 + (nint)a + 84), 5);
      SetFocusTo(*(int*)(*(int*)((nint)a + 96) * 4 + (nint)a + 84));
    }
  }

  internal static unsafe int GetSelectedTabIndex(CTabCtrl* a) => SendMessageA(*(int*)((nint)a + 32), 4911u, 0u, 0);

  internal static unsafe int GetTabItemRect(CTabCtrl* a, int nItem, tagRECT* lpRect) => SendMessageA(*(int*)((nint)a + 32), 4874u, (uint)nItem, lpRect);

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsSpectrometerEnabled(Hardware.Spectrometer.SpectrometerBase* a) => *(byte*)((nint)a + 4) != 0;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsSerialPortOpen(CSerialPort* a) => *(byte*)((nint)a + 152) != 0;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ConnectPIActon(Hardware.Spectrometer.SpectrometerPIActon* a)
  {
    int portNumber;
    int failedPorts;
    bool connected = false;
    failedPorts = 0;
    portNumber = 1;
    // Offset 164 holds a value that is passed to every OpenSerialPort attempt.
    Hardware.Spectrometer.SpectrometerPIActon* portOwner = (Hardware.Spectrometer.SpectrometerPIActon*)((nint)a + 164);
    do
    {
      // Tries ports 1 through 9 at 9600 baud and stops at the first one whose device answers
      // CheckPIActonResponse.
      if (OpenSerialPort((CSerialPort*)((nint)a + 8), *(int*)portOwner, (uint)portNumber, 9600u, 78, 8u, 1u, 9u, 512u) != 0)
      {
        StartSerialMonitoring((CSerialPort*)((nint)a + 8));
        if (CheckPIActonResponse((CSerialPort*)((nint)a + 8)) != 0)
        {
          *(sbyte*)((nint)a + 4) = 1;
          connected = true;
          break;
        }
        // A port that opens but gives no valid reply is counted and closed again before the next
        // port is tried.
        failedPorts = failedPorts + 1;
        CloseSerialPort((CSerialPort*)((nint)a + 8));
      }
      portNumber = portNumber + 1;
    }
    while (portNumber < 10);
    // If any port opened without answering, the code waits 2 seconds before returning, even when a
    // later port connected. For example, silent ports 1 and 2 followed by a reply on port 3 give
    // failedPorts = 2, a sleep, and a return of true.
    if (failedPorts != 0)
    {
      Sleep(2000u);
    }
    return connected;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool DisconnectPIActon(Hardware.Spectrometer.SpectrometerPIActon* a)
  {
    // The port is closed only when connected, so repeated calls are harmless. The result is always
    // true.
    if (*(byte*)((nint)a + 4) != 0)
    {
      CloseSerialPort((CSerialPort*)((nint)a + 8));
      *(sbyte*)((nint)a + 4) = 0;
    }
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsPIActonReady(Hardware.Spectrometer.SpectrometerPIActon* a)
  {
    byte ready;
    // Ready means connected (offset 4) and the byte at offset 160 is clear.
    if (*(byte*)((nint)a + 4) != 0 && *(byte*)((nint)a + 160) == 0)
    {
      ready = 1;
    }
    else
    {
      ready = 0;
    }
    return ready != 0;
  }

  internal static unsafe uint GetVectorCapacity(PointerVector* vector)
  {
    uint begin = (uint)(*(int*)((nint)vector + 12));
    int capacity;
    if (begin == 0)
    {
      capacity = 0;
    }
    else
    {
      // Capacity is (end - first) / 4. For example, first 0x2000 and end 0x2014 give 5. A null
      // first pointer gives 0.
      capacity = *(int*)((nint)vector + 20) - (int)begin >> 2;
    }
    return (uint)capacity;
  }

  internal static unsafe RangeIterator* GetBeginConstIterator(PointerVector* a, RangeIterator* b)
  {
    PackedHandle* begin = (PackedHandle*)*(int*)((nint)a + 12);
    *(int*)b = 0;
    if (!((nuint)(nint)begin <= (uint)(*(int*)((nint)a + 16))))
      _invalid_parameter_noinfo();
    *(int*)b = *(int*)a;
    *(int*)((nint)b + 4) = (int)begin;
    return b;
  }

  internal static unsafe RangeIterator* GetEndConstIterator(PointerVector* a, RangeIterator* b)
  {
    // Mirrors GetEndIterator for const iterators, with the same first <= last check.
    uint end = (uint)(*(int*)((nint)a + 16));
    *(int*)b = 0;
    if (!((uint)(*(int*)((nint)a + 12)) <= (nuint)(nint)end))
    {
      _invalid_parameter_noinfo();
    }
    *(int*)b = *(int*)a;
    *(int*)((nint)b + 4) = (int)end;
    return b;
  }

  /// <summary>
  /// Element count is (last - first) / 4. For example, 0x2010 - 0x2000 = 16 bytes gives 4 elements.
  /// </summary>
  internal static unsafe uint GetVectorCount(PointerVector* a) => (uint)(*(int*)((nint)a + 16) - *(int*)((nint)a + 12) >> 2);

  internal static unsafe int GetIteratorDistance(RangeIterator* iterator, RangeIterator* _Right)
  {
    uint container = (uint)(*(int*)iterator);
    int hasContainer;
    if (container == 0)
    {
      hasContainer = 0;
    }
    else
    {
      hasContainer = 1;
    }
    if ((byte)hasContainer == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
    {
      _invalid_parameter_noinfo();
    }
    // The distance in elements is (left - right) / 4 and is negative when the left iterator comes
    // first. For example, 0x1010 and 0x1000 give 4.
    return *(int*)((nint)iterator + 4) - *(int*)((nint)_Right + 4) >> 2;
  }

  /// <summary>
  /// Assigns _Val into each 4-byte slot from _First up to, but not including, _Last. An empty range
  /// writes nothing.
  /// </summary>
  internal static unsafe void FillRange(PackedHandle* _First, PackedHandle* _Last, PackedHandle* _Val)
  {
    PackedHandle* slot = _First;
    if ((nint)_First != (nint)_Last)
    {
      do
      {
        AssignText(slot, _Val);
        slot = (PackedHandle*)((nint)slot + 4);
      }
      while ((nint)slot != (nint)_Last);
    }
  }

  internal static unsafe PackedHandle* CopyBackward(PackedHandle* _First, PackedHandle* _Last, PackedHandle* _Dest)
  {
    PackedHandle* source;
    PackedHandle* destOffset;
    // The result is the start of the destination range: _Dest minus the source length. For
    // example, 3 slots at 0x100–0x10C with _Dest 0x200 give 0x1F4.
    PackedHandle* ptr1 = (PackedHandle*)((nint)_Dest - ((nint)_Last - (nint)_First >> 2 << 2));
    source = _Last;
    if ((nint)_First != (nint)_Last)
    {
      // destOffset holds the distance from _Last to _Dest, so destOffset + source is the
      // destination slot that matches the source slot source.
      destOffset = (PackedHandle*)((nint)_Dest - (nint)_Last);
      do
      {
        // Copies from the back, writing 0x1FC, 0x1F8 and then 0x1F4 in that example. This lets the
        // destination overlap the source further right without overwriting unread slots.
        source = (PackedHandle*)((nint)source - 4);
        AssignText((PackedHandle*)((nint)destOffset + (nint)source), source);
      }
      while ((nint)source != (nint)_First);
    }
    return ptr1;
  }

}
