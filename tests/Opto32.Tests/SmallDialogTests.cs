/*
 * Tests several small dialogs. Each one is built by Create: native allocation, its class
 * constructor, then window creation through WndMap. The tests then send window messages or call
 * UpdateData and read the dialog's member fields at fixed byte offsets. MFC's UpdateData(0) copies
 * members into the controls and UpdateData(1) copies controls back into members, returning 0 when
 * validation fails. The info dialog test also covers progress rounding, its bouncing animation and
 * its shutdown.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class SmallDialogTests
	{
		/// <summary>
		/// T must be unmanaged so sizeof(T) gives the native object size to allocate. The class
		/// object supplies the constructor to run on that memory.
		/// </summary>
		private static T* Create<T>(WndClass cls) where T : unmanaged
		{
			var dialog = (T*)Module1.@new((uint)sizeof(T));
			cls.Construct(dialog);
			WndMap.CreateDialog((CDialog*)dialog, null);
			return dialog;
		}

		private static Win32Window Item(void* dialog, int id) => WindowTable.Child((int)((CDialog*)dialog)->m_hWnd, id);

		[Fact]
		public void CorrectionLimitCheckBoxShowsTheEditThatGoesWithIt()
		{
			CCorrection* correction = Create<CCorrection>(Module1.CorrectionClass);
			Assert.Equal(new[] { true, false }, new[] { Item(correction, 1011).Visible, Item(correction, 1012).Visible });
			// Control 1014 is bound to the CWnd embedded 216 bytes into the dialog, not to a
			// temporary object.
			Assert.True(Module1.GetDlgItem((CWnd*)correction, 1014) == (CWnd*)((byte*)correction + 216));

			// 0x00F1 is BM_SETCHECK, which checks the box itself. The WM_COMMAND that follows,
			// with the box handle in lParam, is what makes the dialog react.
			Module1.SendMessageA(Item(correction, 1092).Handle, 0x00F1u, 1u, 0);
			Module1.SendMessageA(((CDialog*)correction)->m_hWnd, 0x0111u, 1092u, Item(correction, 1092).Handle);
			// The command handler stored the check state, 1, in the int at byte 116 + 8 = 124, and
			// then swapped which edit is shown.
			Assert.Equal(1, *(int*)((byte*)correction + 124));
			Assert.Equal(new[] { false, true }, new[] { Item(correction, 1011).Visible, Item(correction, 1012).Visible });
		}

		[Fact]
		public void CommentGoesToItsEditAndBackUpTo8192Characters()
		{
			CCommentDlg* dialog = Create<CCommentDlg>(Module1.CommentDlgClass);
			// The comment string member lives 116 bytes into the dialog and is handled through
			// CStringData.
			var comment = (byte*)dialog + 116;
			CStringData.Set(comment, "first shot");
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 0));
			Win32Window edit = Item(dialog, 1096);
			// Pushing the member to the controls fills edit 1096 and limits it to 8192 characters.
			Assert.Equal(new object[] { "first shot", 8192 }, new object[] { edit.Text, edit.Limit });

			edit.Text = new string('x', 8192);
			// Exactly 8192 characters pass validation and are copied back into the member.
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 1));
			Assert.Equal(8192, CStringData.Length(comment));
			int messages = MessageBoxLog.Texts.Count;
			edit.Text = new string('x', 8193);
			// 8193 characters fail: UpdateData returns 0 and one more message box is logged.
			Assert.Equal(0, Module1.UpdateData((CWnd*)dialog, 1));
			Assert.Equal(messages + 1, MessageBoxLog.Texts.Count);
			// Frees the string that was set into the member at the start of the test.
			CStringData.Release(comment);
		}

		[Fact]
		public void AboutBoxShowsItsTextsAndTakesThemBack()
		{
			CAboutDlg* dialog = Create<CAboutDlg>(Module1.AboutDlgClass);
			CStringData.Set((byte*)dialog + 116, "Version 3.2");
			CStringData.Set((byte*)dialog + 132, "SC-0001");
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 0));
			// The strings at bytes 116 and 132 appear in controls 1074 and 1073. Control 1341
			// stays empty because nothing was set for it.
			Assert.Equal(new[] { "Version 3.2", "", "SC-0001" }, new[] { Item(dialog, 1074).Text, Item(dialog, 1341).Text, Item(dialog, 1073).Text });

			Item(dialog, 1588).Text = "licensed to";
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 1));
			// Reading back takes the text of control 1588 into the string 124 bytes into the
			// dialog.
			Assert.Equal("licensed to", CStringData.Get((byte*)dialog + 124));
		}

		[Fact]
		public void PasswordKeepsWhatWasTyped()
		{
			CPassword* dialog = Create<CPassword>(Module1.PasswordClass);
			Win32Window edit = Item(dialog, 1404);
			// The password edit has the focus as soon as the dialog is created.
			Assert.Equal(edit.Handle, (int)Module1.GetFocus());
			edit.Text = "typed text";
			// OK copies the typed text into the string 116 bytes into the dialog and hides the
			// window.
			Module1.SendMessageA(((CDialog*)dialog)->m_hWnd, 0x0111u, Module1.IDOK, 0);
			Assert.Equal("typed text", CStringData.Get((byte*)dialog + 116));
			Assert.False(WindowTable.Get((int)((CDialog*)dialog)->m_hWnd).Visible);
		}

		[Fact]
		public void SequenceCheckBoxesSwitchTheirControlGroups()
		{
			CSequenceDlg* dialog = Create<CSequenceDlg>(Module1.SequenceClass);
			// Enabled reads the state of several controls, and Check sets a box and then sends its
			// command, the way a click would.
			bool[] Enabled(params int[] ids) => System.Array.ConvertAll(ids, id => Item(dialog, id).Enabled);
			void Check(int id, int state)
			{
				Item(dialog, id).Check = state;
				Module1.SendMessageA(((CDialog*)dialog)->m_hWnd, 0x0111u, (uint)id, 0);
			}

			Check(1047, 1);
			Assert.Equal(new[] { true, true, true, true }, Enabled(1025, 1016, 1369, 1371));
			// Checking 1047 enables its four controls and stores 1 in the int 708 bytes into the
			// dialog.
			Assert.Equal(1, *(int*)((byte*)dialog + 708));
			Check(1047, 0);
			Assert.Equal(new[] { false, false, false, false }, Enabled(1025, 1016, 1369, 1371));

			Check(1387, 1);
			// 1387 works the other way round: checked, it disables five controls and enables only
			// 1485. Unchecked, it does the reverse.
			Assert.Equal(new[] { false, false, false, false, false, true }, Enabled(1084, 1356, 1388, 1454, 1391, 1485));
			Check(1387, 0);
			Assert.Equal(new[] { true, true, true, true, true, false }, Enabled(1084, 1356, 1388, 1454, 1391, 1485));
		}

		[Fact]
		public void PhotonCountingUpdatesOnItsTimerOnlyWhileCountingAndNotDuringAnUpdate()
		{
			CPhotonCountingDlg* dialog = Create<CPhotonCountingDlg>(Module1.PhotonCountingClass);
			var hWnd = ((CDialog*)dialog)->m_hWnd;
			Win32Window display = Item(dialog, 1352);
			Item(dialog, 1049).Check = 1;
			Module1.SendMessageA(hWnd, 0x0111u, 1049u, 0);
			// Checking 1049 starts a timer on the dialog window, and its id is kept in the int
			// 3300 bytes into the dialog.
			uint timer = (uint)*(int*)((byte*)dialog + 3300);
			Assert.True(WindowTable.Get((int)hWnd).Timers.ContainsKey(timer));

			// Of the three WM_TIMER (0x0113) messages below, the second carries a different id,
			// and the int at byte 3304 is set to 1 before the third. Only one repaint of display
			// 1352 results in all.
			int repaints = display.Repaints;
			Module1.SendMessageA(hWnd, 0x0113u, timer, 0);
			Module1.SendMessageA(hWnd, 0x0113u, timer + 1, 0);
			*(int*)((byte*)dialog + 3304) = 1;
			Module1.SendMessageA(hWnd, 0x0113u, timer, 0);
			Assert.Equal(repaints + 1, display.Repaints);

			Item(dialog, 1049).Check = 0;
			Module1.SendMessageA(hWnd, 0x0111u, 1049u, 0);
			// Unchecking 1049 removes the timer from the window.
			Assert.False(WindowTable.Get((int)hWnd).Timers.ContainsKey(timer));
		}

		[Fact]
		public void InfoDialogRoundsProgressHalfUpBouncesItsAnimationAndShutsDown()
		{
			CInfoDlg* dialog = Create<CInfoDlg>(Module1.InfoDlgClass);
			var hWnd = ((CDialog*)dialog)->m_hWnd;
			Win32Window progress = Item(dialog, 1417);
			Module1.SetProgress(dialog, 37.49);
			// 37.49 rounds down to 37, and 37.5 rounds half up to 38.
			Assert.Equal(37, progress.Pos);
			Module1.SetProgress(dialog, 37.5);
			Assert.Equal(38, progress.Pos);

			*(int*)((byte*)dialog + 116) = 1;
			*(int*)((byte*)dialog + 120) = 80;
			// With the int at byte 116 set to 1 and the int at byte 120 set to 80, each WM_TIMER
			// with id 1 moves the bar by 10. It rises from 80 to 90 and 100, holds at 100 for one
			// tick, then falls to 90 and 80.
			var positions = new int[5];
			for (int i = 0; i < 5; i++)
			{
				Module1.SendMessageA(hWnd, 0x0113u, 1u, 0);
				positions[i] = progress.Pos;
			}
			Assert.Equal(new[] { 90, 100, 100, 90, 80 }, positions);

			int text = 0;
			// The local int serves as the storage slot of a string object, which is handed on as a
			// packed handle.
			CStringData.Set(&text, "Saving images");
			Module1.SetInfoText(dialog, (ATL.PackedHandle*)&text);
			Assert.Equal("Saving images", Item(dialog, 1544).Text);
			Module1.ShutdownInfoDlg(dialog);
			// After shutdown the window handle is no longer a window.
			Assert.Equal(0, Module1.IsWindow((int)hWnd));
			CStringData.Release(&text);
		}
	}
}
