// Stand-in for MFC's window classes: the handle map (CWnd::FromHandle, attached controls),
// dialogs made from the program's templates, DDX_Control, DDX_Text, UpdateData, and message-map dispatch.
// A CWnd-derived object keeps at +0, where MFC keeps its vtable, the index of its WndClass.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>A control of a dialog template: id, window class, text, style.</summary>
internal sealed class DialogControl
{
	internal int Id;
	internal string ClassName;
	internal string Text;
	internal uint Style;

	internal DialogControl(int id, string className, string text = "", uint style = 0x50000000u)
	{
		Id = id;
		ClassName = className;
		Text = text;
		Style = style;
	}
}

/// <summary>What a C++ class's vtable gives the framework: its message map, data exchange and
/// dialog initialisation, and the dialog template it is made from; for a view its window class
/// (PreCreateWindow), first update, update and drawing (OnDraw), for a frame its PreCreateWindow,
/// for a document its OnNewDocument; and the class's runtime class (GetRuntimeClass, for
/// IsKindOf).</summary>
internal sealed unsafe class WndClass
{
	private static readonly List<WndClass> s_classes = new List<WndClass> { null };
	internal readonly int Index;
	internal readonly string Name;
	internal DialogControl[] Controls = new DialogControl[0];
	internal delegate*<void*, AFX_MSGMAP*> GetMessageMap;
	internal delegate*<void*, CDataExchange*, void> DoDataExchange;
	internal delegate*<void*, int> OnInitDialog;
	internal delegate*<void*, tagCREATESTRUCTA*, int> PreCreateWindow;
	internal delegate*<void*, void> OnInitialUpdate;
	internal delegate*<void*, int> OnNewDocument;
	internal delegate*<void*, sbyte*, void> SetTitle;
	internal delegate*<void*, CFrameWnd*, int> CanCloseFrame;
	internal delegate*<void*, void> OnUpdate;
	internal delegate*<void*, CDC*, void> OnDraw;
	internal delegate*<CRuntimeClass*> GetRuntimeClass;

	internal WndClass(string name)
	{
		Name = name;
		Index = s_classes.Count;
		s_classes.Add(this);
	}

	internal static WndClass Of(void* obj) => obj == null ? null : (uint)*(int*)obj < (uint)s_classes.Count ? s_classes[*(int*)obj] : null;

	/// <summary>The constructor's part: sets the object's class slot.</summary>
	internal void Construct(void* obj) => *(int*)obj = Index;
}

/// <summary>An entry of a message map: message, notification code, control id range, handler.
/// The signature says how wParam and lParam become the handler's arguments, as MFC's
/// AfxSig_* do.</summary>
internal enum MsgSig { Cmd, Timer, CmdIdEx, Key, Mouse, Size, Scroll, Wheel, Create, Message, Show, Activate, CtlColor, Focus, Erase, Query }

internal readonly struct MsgMapEntry
{
	internal readonly uint Message;
	internal readonly uint Code;
	internal readonly uint Id;
	internal readonly uint LastId;
	internal readonly IntPtr Handler;
	internal readonly MsgSig Sig;

	internal MsgMapEntry(uint message, uint code, uint id, uint lastId, IntPtr handler, MsgSig sig)
	{
		Message = message;
		Code = code;
		Id = id;
		LastId = lastId;
		Handler = handler;
		Sig = sig;
	}

	internal static unsafe MsgMapEntry Command(uint id, delegate*<void*, void> handler) => new MsgMapEntry(0x0111, 0, id, id, (IntPtr)handler, MsgSig.Cmd);
	internal static unsafe MsgMapEntry Timer(delegate*<void*, uint, void> handler) => new MsgMapEntry(0x0113, 0, 0, 0, (IntPtr)handler, MsgSig.Timer);
	internal static unsafe MsgMapEntry Message0(uint message, delegate*<void*, void> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Cmd);
	/// <summary>ON_CONTROL / ON_BN_CLICKED / ON_CBN_SELCHANGE ...: WM_COMMAND with a notification code.</summary>
	internal static unsafe MsgMapEntry Notify(uint code, uint id, delegate*<void*, void> handler) => new MsgMapEntry(0x0111, code, id, id, (IntPtr)handler, MsgSig.Cmd);
	/// <summary>ON_COMMAND_EX_RANGE: the handler gets the command id and returns whether it
	/// handled it.</summary>
	internal static unsafe MsgMapEntry RangeEx(uint first, uint last, delegate*<void*, uint, int> handler) => new MsgMapEntry(0x0111, 0, first, last, (IntPtr)handler, MsgSig.CmdIdEx);
	/// <summary>WM_KEYDOWN, WM_KEYUP, WM_CHAR: (nChar, nRepCnt, nFlags).</summary>
	internal static unsafe MsgMapEntry Key(uint message, delegate*<void*, uint, uint, uint, void> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Key);
	/// <summary>WM_LBUTTONDOWN, WM_MOUSEMOVE ...: (nFlags, point).</summary>
	internal static unsafe MsgMapEntry Mouse(uint message, delegate*<void*, uint, CPoint, void> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Mouse);
	/// <summary>WM_SIZE: (nType, cx, cy).</summary>
	internal static unsafe MsgMapEntry Size(delegate*<void*, uint, int, int, void> handler) => new MsgMapEntry(0x0005, 0, 0, 0, (IntPtr)handler, MsgSig.Size);
	/// <summary>WM_HSCROLL, WM_VSCROLL: (nSBCode, nPos, pScrollBar).</summary>
	internal static unsafe MsgMapEntry Scroll(uint message, delegate*<void*, uint, uint, CScrollBar*, void> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Scroll);
	/// <summary>WM_MOUSEWHEEL: (nFlags, zDelta, pt), returns BOOL.</summary>
	internal static unsafe MsgMapEntry Wheel(delegate*<void*, uint, short, CPoint, int> handler) => new MsgMapEntry(0x020A, 0, 0, 0, (IntPtr)handler, MsgSig.Wheel);
	/// <summary>WM_CREATE: (lpCreateStruct), returns 0 or -1.</summary>
	internal static unsafe MsgMapEntry Create(delegate*<void*, tagCREATESTRUCTA*, int> handler) => new MsgMapEntry(0x0001, 0, 0, 0, (IntPtr)handler, MsgSig.Create);
	/// <summary>WM_SHOWWINDOW: (bShow, nStatus).</summary>
	internal static unsafe MsgMapEntry Show(delegate*<void*, int, uint, void> handler) => new MsgMapEntry(0x0018, 0, 0, 0, (IntPtr)handler, MsgSig.Show);
	/// <summary>WM_ACTIVATE: (nState, pWndOther, bMinimized).</summary>
	internal static unsafe MsgMapEntry Activate(delegate*<void*, uint, CWnd*, int, void> handler) => new MsgMapEntry(0x0006, 0, 0, 0, (IntPtr)handler, MsgSig.Activate);
	/// <summary>ON_WM_CTLCOLOR_REFLECT: WM_REFLECT_BASE + WM_CTLCOLOR (wParam the DC, lParam
	/// nCtlColor) as the parent reflects it to its control: (pDC, nCtlColor), returns the brush.</summary>
	internal static unsafe MsgMapEntry CtlColor(delegate*<void*, CDC*, uint, HBRUSH__*> handler) => new MsgMapEntry(0xBC19, 0, 0, 0, (IntPtr)handler, MsgSig.CtlColor);
	/// <summary>WM_QUERYNEWPALETTE ...: (), returns BOOL.</summary>
	internal static unsafe MsgMapEntry Query(uint message, delegate*<void*, int> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Query);
	/// <summary>WM_SETFOCUS, WM_KILLFOCUS, WM_PALETTECHANGED: (the other window).</summary>
	internal static unsafe MsgMapEntry Focus(uint message, delegate*<void*, CWnd*, void> handler) => new MsgMapEntry(message, 0, 0, 0, (IntPtr)handler, MsgSig.Focus);
	/// <summary>WM_ERASEBKGND: (pDC), returns BOOL.</summary>
	internal static unsafe MsgMapEntry EraseBkgnd(delegate*<void*, CDC*, int> handler) => new MsgMapEntry(0x0014, 0, 0, 0, (IntPtr)handler, MsgSig.Erase);
}

internal static unsafe class MessageMaps
{
	private static readonly List<MsgMapEntry[]> s_maps = new List<MsgMapEntry[]>();

	internal static AFX_MSGMAP* Build(params MsgMapEntry[] entries)
	{
		var map = (AFX_MSGMAP*)NativeHeap.Alloc(8);
		*(int*)map = s_maps.Count;
		s_maps.Add(entries);
		return map;
	}

	/// <summary>Routes a message to the handler of the owner's map, as CWnd::OnWndMsg does.
	/// Returns false when the map has no entry for it.</summary>
	internal static bool Dispatch(void* owner, AFX_MSGMAP* map, uint msg, uint wParam, int lParam, out int result)
	{
		result = 0;
		if (map == null) return false;
		uint code = msg == 0x0111 ? wParam >> 16 : 0;
		uint id = msg == 0x0111 ? wParam & 0xFFFF : 0;
		foreach (var e in s_maps[*(int*)map])
		{
			if (e.Message != msg || (msg == 0x0111 && (e.Code != code || id < e.Id || id > e.LastId))) continue;
			var point = new CPoint { x = (short)(lParam & 0xFFFF), y = (short)(lParam >> 16) };
			switch (e.Sig)
			{
				case MsgSig.Cmd: ((delegate*<void*, void>)e.Handler)(owner); break;
				case MsgSig.Timer: ((delegate*<void*, uint, void>)e.Handler)(owner, wParam); break;
				case MsgSig.CmdIdEx: result = ((delegate*<void*, uint, int>)e.Handler)(owner, id); break;
				case MsgSig.Key: ((delegate*<void*, uint, uint, uint, void>)e.Handler)(owner, wParam, (uint)lParam & 0xFFFF, (uint)lParam >> 16); break;
				case MsgSig.Mouse: ((delegate*<void*, uint, CPoint, void>)e.Handler)(owner, wParam, point); break;
				case MsgSig.Size: ((delegate*<void*, uint, int, int, void>)e.Handler)(owner, wParam, lParam & 0xFFFF, (lParam >> 16) & 0xFFFF); break;
				case MsgSig.Scroll: ((delegate*<void*, uint, uint, CScrollBar*, void>)e.Handler)(owner, wParam & 0xFFFF, wParam >> 16, (CScrollBar*)WndMap.FromHandle(lParam)); break;
				case MsgSig.Wheel: result = ((delegate*<void*, uint, short, CPoint, int>)e.Handler)(owner, wParam & 0xFFFF, (short)(wParam >> 16), point); break;
				case MsgSig.Create: result = ((delegate*<void*, tagCREATESTRUCTA*, int>)e.Handler)(owner, (tagCREATESTRUCTA*)lParam); break;
				case MsgSig.Message: result = ((delegate*<void*, uint, int, int>)e.Handler)(owner, wParam, lParam); break;
				case MsgSig.Show: ((delegate*<void*, int, uint, void>)e.Handler)(owner, (int)wParam, (uint)lParam); break;
				case MsgSig.Activate: ((delegate*<void*, uint, CWnd*, int, void>)e.Handler)(owner, wParam & 0xFFFF, WndMap.FromHandle(lParam), (int)(wParam >> 16)); break;
				case MsgSig.Focus: ((delegate*<void*, CWnd*, void>)e.Handler)(owner, WndMap.FromHandle((int)wParam)); break;
				case MsgSig.Query: result = ((delegate*<void*, int>)e.Handler)(owner); break;
				case MsgSig.Erase: result = ((delegate*<void*, CDC*, int>)e.Handler)(owner, Module1.DeviceContextFromHandle((HDC__*)wParam)); break;
				case MsgSig.CtlColor: result = (int)((delegate*<void*, CDC*, uint, HBRUSH__*>)e.Handler)(owner, Module1.DeviceContextFromHandle((HDC__*)wParam), (uint)lParam); break;
			}
			return true;
		}
		return false;
	}
}

/// <summary>CDataExchange::Fail: the exchange stops and UpdateData gives FALSE.</summary>
internal sealed class DataExchangeFailure : Exception { }

internal static unsafe class WndMap
{
	/// <summary>The window procedure of every window: the message goes to the owner's message map;
	/// a dialog's OK and Cancel that its map leaves go to CDialog's OnOK and OnCancel, a view's
	/// WM_PAINT (wParam the device context to paint with) to CView's OnPaint.</summary>
	internal static int Route(Win32Window w, uint msg, uint wParam, int lParam)
	{
		var cls = WndClass.Of((void*)w.Owner);
		if (cls?.GetMessageMap != null && MessageMaps.Dispatch((void*)w.Owner, cls.GetMessageMap((void*)w.Owner), msg, wParam, lParam, out int result))
			return result;
		if (msg == 0x0111 && w.ClassName == "#32770" && w.Owner != 0)
		{
			if (wParam == Module1.IDOK) Module1.OnOkBase((CDialog*)w.Owner);
			else if (wParam == Module1.IDCANCEL) Module1.CancelDialog((CDialog*)w.Owner);
		}
		if (msg == 0x000F && cls?.OnDraw != null) Module1.ViewOnPaint((CView*)w.Owner, (HDC__*)wParam);
		return 0;
	}

	/// <summary>Acts as the user on a modal dialog while DoModal runs it (a test sets it); null
	/// leaves the dialog to its default button.</summary>
	internal static Action<IntPtr> ModalUser;

	/// <summary>CDialog::DoModal. Nothing blocks: the dialog is made from its template, the user
	/// (ModalUser) may act on it, then, if it is still open, its default button OK is pressed
	/// through its message map, as a message box answers its default button. Returns how it
	/// ended (IDOK, or IDCANCEL), its window destroyed.</summary>
	internal static int DoModal(CDialog* dlg, CWnd* parent)
	{
		int h = CreateDialog(dlg, parent);
		var w = WindowTable.Get(h);
		ModalUser?.Invoke((IntPtr)dlg);
		if (w.Result == 0) WindowTable.Send(h, 0x0111, Module1.IDOK, IntPtr.Zero);
		int result = w.Result == 0 ? (int)Module1.IDCANCEL : w.Result;
		Module1.DestroyWindow(h);
		return result;
	}

	/// <summary>CWnd::FromHandle: the attached object, or a temporary CWnd made for the handle.</summary>
	internal static CWnd* FromHandle(int h)
	{
		var w = WindowTable.Get(h);
		if (w == null) return null;
		if (w.Owner == 0)
		{
			var wnd = (CWnd*)NativeHeap.Alloc(84);
			wnd->m_hWnd = (HWND__*)h;
			w.Owner = (int)wnd;
		}
		return (CWnd*)w.Owner;
	}

	/// <summary>CWnd::Attach: the object becomes the window's owner.</summary>
	internal static void Attach(CWnd* wnd, int h)
	{
		wnd->m_hWnd = (HWND__*)h;
		var w = WindowTable.Get(h);
		if (w != null) w.Owner = (int)wnd;
	}

	/// <summary>CWnd::CreateEx: the window attached to the object, then WM_CREATE; -1 from it
	/// destroys the window again. Returns the handle, or 0.</summary>
	internal static int CreateWindow(CWnd* wnd, int parent, string className, string text, uint style)
	{
		var w = WindowTable.Create(parent, 0, className, text, style);
		Attach(wnd, w.Handle);
		var cs = (tagCREATESTRUCTA*)NativeHeap.Alloc((uint)sizeof(tagCREATESTRUCTA));
		*(int*)((byte*)cs + 12) = parent;
		*(uint*)((byte*)cs + 32) = style;
		int result = WindowTable.Send(w.Handle, 0x0001, 0, (IntPtr)cs);
		NativeHeap.Free(cs);
		if (result != -1) return w.Handle;
		Module1.DestroyWindow(w.Handle);
		return 0;
	}

	/// <summary>CDialog::Create: the window and the controls of the class's template, attached to
	/// the object, then WM_INITDIALOG (the class's OnInitDialog, or CDialog's).</summary>
	internal static int CreateDialog(CDialog* dlg, CWnd* parent)
	{
		var cls = WndClass.Of(dlg);
		var w = WindowTable.Create(parent == null ? 0 : (int)parent->m_hWnd, 0, "#32770", "", 0x10000000u);
		Attach((CWnd*)dlg, w.Handle);
		if (cls != null)
			foreach (var c in cls.Controls)
				WindowTable.Create(w.Handle, c.Id, c.ClassName, c.Text, c.Style);
		if (cls?.OnInitDialog != null) cls.OnInitDialog(dlg);
		else Module1.InitDialogBase(dlg);
		return w.Handle;
	}
}

internal partial class Module1
{
	internal static unsafe CWnd* WindowFromHandle(HWND__* hWnd) => WndMap.FromHandle((int)hWnd);

	internal static unsafe CWnd* WindowFromHandle(uint hWnd) => WndMap.FromHandle((int)hWnd);

	/// <summary>CWnd::GetDescendantWindow: the child with the id, searched depth first.</summary>
	internal static unsafe CWnd* GetDescendantWindow(int hWnd, int nID, int bOnlyPerm)
	{
		foreach (var child in WindowTable.Children(hWnd))
		{
			CWnd* found = child.Id == nID ? WndMap.FromHandle(child.Handle) : GetDescendantWindow(child.Handle, nID, bOnlyPerm);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>CWnd::GetDlgCtrlID.</summary>
	internal static unsafe int GetDlgCtrlID(CWnd* self) => WindowTable.Get((int)self->m_hWnd)?.Id ?? 0;

	internal static unsafe CWnd* GetDlgItem(CWnd* self, int nID)
	{
		var child = WindowTable.Child((int)self->m_hWnd, nID);
		return child == null ? null : WndMap.FromHandle(child.Handle);
	}

	/// <summary>CWnd::PreTranslateMessage: a window that is no frame translates nothing.</summary>
	internal static unsafe int PreTranslateMessageBase(CWnd* self, tagMSG* pMsg) => 0;

	/// <summary>CWnd::SetActiveWindow: returns the window that was active.</summary>
	internal static unsafe CWnd* SetActiveWindow(CWnd* self) => WndMap.FromHandle(SetActiveWindow((int)self->m_hWnd));

	/// <summary>CWnd::SubclassDlgItem: the object becomes the owner of the parent's control nID.</summary>
	internal static unsafe int SubclassDlgItem(CWnd* self, uint nID, CWnd* pParent)
	{
		var child = WindowTable.Child((int)pParent->m_hWnd, (int)nID);
		if (child == null) return 0;
		WndMap.Attach(self, child.Handle);
		return 1;
	}

	/// <summary>CWnd::SendMessageToDescendants: each child, and with bDeep their children, gets
	/// the message.</summary>
	internal static unsafe void SendMessageToDescendants(int hWnd, uint message, uint wParam, int lParam, int bDeep, int bOnlyPerm)
	{
		foreach (var child in WindowTable.Children(hWnd))
		{
			WindowTable.Send(child.Handle, message, wParam, (IntPtr)lParam);
			if (bDeep != 0) SendMessageToDescendants(child.Handle, message, wParam, lParam, bDeep, bOnlyPerm);
		}
	}

	/// <summary>CWnd::DestroyWindow.</summary>
	internal static unsafe int DestroyDialog(CWnd* self) => DestroyWindow((int)self->m_hWnd);

	/// <summary>CWnd::Invalidate.</summary>
	internal static unsafe void RefreshWindow(CWnd* self) => InvalidateRect(self->m_hWnd, null, 1);

	internal static unsafe int EnableWindow(CWnd* self, int bEnable) => EnableWindow(self->m_hWnd, bEnable);

	internal static unsafe void SetWindowText(CWnd* self, sbyte* lpszString) => SetWindowTextA((int)self->m_hWnd, lpszString);

	/// <summary>CWnd::Default for the current message: the stand-in's window procedure does nothing.</summary>
	internal static unsafe int CallDefault(CWnd* self) => 0;

	/// <summary>CWnd::OnDestroy and CWnd::OnVScroll: Default.</summary>
	internal static unsafe void WndOnDestroy(CWnd* self) => CallDefault(self);

	internal static unsafe void WndOnVScroll(CWnd* self, uint nSBCode, uint nPos, CScrollBar* pScrollBar) => CallDefault(self);

	/// <summary>CDataExchange::PrepareCtrl: the dialog's control nIDC, kept as the last control.</summary>
	private static unsafe Win32Window PrepareCtrl(CDataExchange* pDX, int nIDC)
	{
		var child = WindowTable.Child((int)pDX->m_pDlgWnd->m_hWnd, nIDC);
		if (child == null) throw new InvalidOperationException("dialog has no control " + nIDC);
		pDX->m_hWndLastControl = (HWND__*)child.Handle;
		return child;
	}

	/// <summary>DDX_Control: on the first exchange the member is attached to the dialog's control.</summary>
	internal static unsafe void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
	{
		if (rControl->m_hWnd != null) return;
		WndMap.Attach(rControl, PrepareCtrl(pDX, nIDC).Handle);
	}

	/// <summary>DDX_Text for a CString: the control's text to the member when saving, else the
	/// member to the control.</summary>
	internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, PackedHandle* value)
	{
		var child = PrepareCtrl(pDX, nIDC);
		if (pDX->m_bSaveAndValidate != 0) CStringData.Set(value, child.Text);
		else child.Text = CStringData.Get(value);
	}

	/// <summary>DDX_Text for a short ("%hd") and a double ("%.15g"): the member to the control, or
	/// the control's text to the member when saving; a text that is no number of the member's kind
	/// is refused with MFC's message and the exchange fails.</summary>
	internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, short* value)
	{
		var child = PrepareCtrl(pDX, nIDC);
		if (pDX->m_bSaveAndValidate == 0) child.Text = value->ToString(CultureInfo.InvariantCulture);
		else if (short.TryParse(child.Text.Trim(' ', '\t'), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out short parsed)) *value = parsed;
		else RefuseText("Please enter an integer.");
	}

	internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, double* value)
	{
		var child = PrepareCtrl(pDX, nIDC);
		if (pDX->m_bSaveAndValidate == 0) child.Text = value->ToString("G15", CultureInfo.InvariantCulture);
		else if (double.TryParse(child.Text.Trim(' ', '\t'), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed)) *value = parsed;
		else RefuseText("Please enter a number.");
	}

	private static void RefuseText(string message)
	{
		MessageBoxLog.Answer(message, 0x30u);
		throw new DataExchangeFailure();
	}

	/// <summary>DDV_MaxChars: a longer text is refused on saving (MFC's message, then the exchange
	/// fails); otherwise the last control is limited to nChars (EM_LIMITTEXT).</summary>
	internal static unsafe void DDV_MaxChars(CDataExchange* pDX, PackedHandle* value, int nChars)
	{
		if (pDX->m_bSaveAndValidate != 0 && CStringData.Length(value) > nChars) RefuseText("Please enter no more than " + nChars + " characters.");
		SendMessageA(pDX->m_hWndLastControl, 0x00C5u, (uint)nChars, 0);
	}

	/// <summary>CWnd::UpdateData: the class's DoDataExchange in the given direction.</summary>
	internal static unsafe int UpdateData(CWnd* self, int bSaveAndValidate)
	{
		var cls = WndClass.Of(self);
		if (cls?.DoDataExchange == null) return 1;
		CDataExchange dx = default;
		dx.m_bSaveAndValidate = bSaveAndValidate;
		dx.m_pDlgWnd = self;
		try
		{
			cls.DoDataExchange(self, &dx);
		}
		catch (DataExchangeFailure)
		{
			return 0;
		}
		return 1;
	}

	/// <summary>CDialog::OnInitDialog: data goes to the controls.</summary>
	internal static unsafe int InitDialogBase(CDialog* self)
	{
		UpdateData((CWnd*)self, 0);
		return 1;
	}

	/// <summary>CDialog::OnOK: the controls' data to the members; when that succeeds, the dialog
	/// ends (its window is hidden).</summary>
	internal static unsafe void OnOkBase(CDialog* self)
	{
		if (UpdateData((CWnd*)self, 1) != 0) EndDialog(self, (int)IDOK);
	}

	/// <summary>DDX_Check: the check box's state to the member when saving, else the member to the
	/// check box.</summary>
	internal static unsafe void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
	{
		var child = PrepareCtrl(pDX, nIDC);
		if (pDX->m_bSaveAndValidate != 0) *value = child.Check;
		else child.Check = *value;
	}

	/// <summary>CWnd::GetWindowText into a CString.</summary>
	internal static unsafe void GetWindowTextInto(CWnd* self, PackedHandle* rString) => CStringData.Set(rString, WindowTable.Get((int)self->m_hWnd)?.Text ?? "");

	internal static unsafe CWnd* SetFocusTo(CWnd* self) => WndMap.FromHandle((int)SetFocus((int)self->m_hWnd));

	/// <summary>CWnd::SetFocus and ShowWindow on a window the code keeps as a 4-byte slot.</summary>
	internal static unsafe CWnd* SetFocusTo(int pWnd) => SetFocusTo((CWnd*)pWnd);

	internal static unsafe int ShowControl(int pWnd, int nCmdShow) => ShowWindow((CWnd*)pWnd, nCmdShow);

	/// <summary>CWnd::ModifyStyle: WS_VISIBLE (0x10000000) added or removed shows or hides the
	/// window.</summary>
	internal static unsafe int ModifyWindowStyle(CWnd* self, uint dwRemove, uint dwAdd, uint nFlags)
	{
		var w = WindowTable.Get((int)self->m_hWnd);
		if (w == null) return 0;
		w.Style = (w.Style & ~dwRemove) | dwAdd;
		if (((dwRemove | dwAdd) & 0x10000000u) != 0) w.Visible = (w.Style & 0x10000000u) != 0;
		return 1;
	}

	internal static unsafe void MoveWindow(CWnd* self, int x, int y, int nWidth, int nHeight, int bRepaint) => MoveWindow((int)self->m_hWnd, x, y, nWidth, nHeight, bRepaint);

	/// <summary>CFont::FromHandle.</summary>
	internal static unsafe CFont* FontFromHandle(void* hFont) => (CFont*)GdiObjectFromHandle((HBRUSH__*)hFont);

	/// <summary>CTabCtrl::InsertItem(nMask, nItem, lpszItem, nImage, lParam): the item's text at
	/// nItem (TCM_INSERTITEMA); the first item inserted has the focus. Returns its index.</summary>
	internal static unsafe int InsertTabItem(CTabCtrl* self, uint nMask, int nItem, sbyte* lpszItem, int nImage, int lParam)
	{
		var w = WindowTable.Get(*(int*)((byte*)self + 32));
		if (w == null || nItem < 0) return -1;
		nItem = Math.Min(nItem, w.Items.Count);
		w.Items.Insert(nItem, WindowTable.Ansi(lpszItem));
		if (w.CurSel < 0) w.CurSel = 0;
		return nItem;
	}

	/// <summary>CDialog::Create: the dialog's window and controls, a child of pParentWnd.</summary>
	internal static unsafe int CreateDialogWindow(CDialog* self, CWnd* pParentWnd) => WndMap.CreateDialog(self, pParentWnd) != 0 ? 1 : 0;

	/// <summary>CDialog::OnCancel: the dialog's window is hidden.</summary>
	internal static unsafe void CancelDialog(CDialog* self) => EndDialog(self, (int)IDCANCEL);

	/// <summary>CDialog::EndDialog: the dialog's window is hidden, with how it ended.</summary>
	internal static unsafe void EndDialog(CDialog* self, int nResult)
	{
		var w = WindowTable.Get((int)self->m_hWnd);
		if (w == null) return;
		w.Visible = false;
		w.Result = nResult;
	}
}

internal partial class Module1
{
	/// <summary>CWnd::ShowWindow: SW_HIDE (0) hides, any other command shows.</summary>
	internal static unsafe int ShowWindow(CWnd* self, int nCmdShow)
	{
		var w = WindowTable.Get((int)self->m_hWnd);
		if (w == null) return 0;
		bool was = w.Visible;
		w.Visible = nCmdShow != 0;
		return was ? 1 : 0;
	}

	/// <summary>CWnd::UpdateDialogControls: the dialog's controls show its data again.</summary>
	internal static unsafe void UpdateWindowControls(CWnd* self)
	{
		UpdateData(self, 0);
		UpdateWindow((int)self->m_hWnd);
	}
}
