/*
 * Drives a two-page correction setup dialog through window messages and checks what it writes to
 * the configuration and what Cancel puts back. Because xUnit makes a new instance for each test,
 * the constructor gives every test its own native dialog and window, and Dispose releases that
 * test's OwnSettings. Page and Item reach page windows and their controls through pointers stored
 * inside the dialog object. Click sends a command as a button press would. The Jitter test builds
 * that page on its own and checks how it reads and keeps its filter word.
 */
using System;
using System.IO;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class SetupCorrectionTests : IDisposable
	{
		/// <summary>
		/// Disposed in Dispose, after every test, so each test uses its own settings instance.
		/// </summary>
		private readonly OwnSettings m_settings = new OwnSettings();
		private readonly CSetupCorrection* m_dialog;

		/// <summary>
		/// Allocates the native object, runs the class constructor on it, and only then creates the
		/// window, because CreateDialogWindow works on the constructed object.
		/// </summary>
		public SetupCorrectionTests()
		{
			m_dialog = (CSetupCorrection*)Module1.@new((uint)sizeof(CSetupCorrection));
			Module1.SetupCorrectionClass.Construct(m_dialog);
			Module1.CreateDialogWindow((CDialog*)m_dialog, null);
		}

		public void Dispose()
		{
			m_settings.Dispose();
		}

		/// <summary>
		/// The page pointers sit at bytes 208 and 212 of the dialog, 4 bytes apart. The int 32
		/// bytes into the page object is what WindowTable.Get takes as the window handle.
		/// </summary>
		private Win32Window Page(int index) => WindowTable.Get(*(int*)(*(int*)((byte*)m_dialog + 208 + index * 4) + 32));

		private Win32Window Item(int page, int id) => WindowTable.Child(Page(page).Handle, id);

		/// <summary>
		/// 0x0111 is WM_COMMAND, and wParam carries the control id with a zero notification code,
		/// so Click(1) and Click(2) act as the IDOK and IDCANCEL buttons.
		/// </summary>
		private void Click(int id) => Module1.SendMessageA(((CDialog*)m_dialog)->m_hWnd, 0x0111u, (uint)id, 0);

		[Fact]
		public void OkStoresBothPagesAndCancelBringsBackTheEarlierOnes()
		{
			Item(0, 1092).Check = 1;
			Item(0, 1011).Text = "40";
			Item(0, 1012).Text = "250";
			Item(1, 1046).Check = 1;
			Item(1, 1365).Check = 0;
			Item(1, 1366).Check = 1;
			Click(1);
			Velsalor.IniFile* ini = Module1.GetIniFile(Module1.GetConfiguration());
			// OK has written the check state and both edit texts of page 0 to the Correction
			// section as strings.
			Assert.Equal(new[] { "1", "40", "250" }, Array.ConvertAll(new[] { "Limit", "Value", "LimitValue" }, key => Module1.ReadIniString(ini, "Correction", key, "")));
			// Filter is stored as 2 with 1365 unchecked and 1366 checked. The Jitter page test
			// reads 3 back as both boxes checked.
			Assert.Equal(new[] { "1", "2" }, Array.ConvertAll(new[] { "Image", "Filter" }, key => Module1.ReadIniString(ini, "Jitter", key, "")));
			// OK also hides the dialog window.
			Assert.False(WindowTable.Get((int)((CDialog*)m_dialog)->m_hWnd).Visible);

			Item(0, 1092).Check = 0;
			Item(0, 1012).Text = "7";
			Item(1, 1046).Check = 0;
			Item(1, 1365).Check = 1;
			Click(2);
			// Cancel restores the states stored at OK: 1092 and 1046 are checked again, 1365 is
			// unchecked again, and 1366 stays checked.
			Assert.Equal(new[] { 1, 1, 0, 1 }, new[] { Item(0, 1092).Check, Item(1, 1046).Check, Item(1, 1365).Check, Item(1, 1366).Check });
			Assert.Equal("250", Item(0, 1012).Text);
			// Since 1092 is checked again, edit 1011 is hidden and 1012 is shown, so the visible
			// edit follows the check box.
			Assert.Equal(new[] { false, true }, new[] { Item(0, 1011).Visible, Item(0, 1012).Visible });
		}

		[Fact]
		public void TabClickShowsOnlyTheChosenPage()
		{
			// 1542 is the tab control, a direct child of the dialog rather than of a page.
			Win32Window tab = WindowTable.Child((int)((CDialog*)m_dialog)->m_hWnd, 1542);
			Assert.Equal(new[] { true, false }, new[] { Page(0).Visible, Page(1).Visible });

			// 0x0201 is WM_LBUTTONDOWN. lParam packs y = 5 in the high word and x in the low word,
			// so TabWidth + 10 falls on the second tab and x = 10 on the first.
			Module1.SendMessageA(tab.Handle, 0x0201u, 0u, (5 << 16) | (WindowTable.TabWidth + 10));
			Assert.Equal(new[] { false, true }, new[] { Page(0).Visible, Page(1).Visible });
			// Showing a page also gives it the keyboard focus.
			Assert.Equal(Page(1).Handle, (int)Module1.GetFocus());

			Module1.SendMessageA(tab.Handle, 0x0201u, 0u, (5 << 16) | 10);
			Assert.Equal(new[] { true, false }, new[] { Page(0).Visible, Page(1).Visible });
		}

		[Fact]
		public void JitterPageChecksTheFiltersOfTheStoredWordAndKeepsOneChecked()
		{
			Velsalor.IniFile* ini = Module1.GetIniFile(Module1.GetConfiguration());
			var page = (CJitterDlg*)Module1.@new((uint)sizeof(CJitterDlg));
			Module1.JitterDlgClass.Construct(page);
			// The word is written before the window is created, so the page reads 3 when it sets
			// up its check boxes.
			Module1.WriteIniString(ini, "Jitter", "Filter", "3");
			Module1.CreateDialogWindow((CDialog*)page, null);
			int h = (int)((CDialog*)page)->m_hWnd;
			Win32Window first = WindowTable.Child(h, 1365), second = WindowTable.Child(h, 1366);
			Assert.Equal(new[] { 1, 1 }, new[] { first.Check, second.Check });
			// The control with id 1015 is bound to the CWnd embedded 116 bytes into the page, so
			// GetDlgItem returns that member rather than a temporary object.
			Assert.True(Module1.GetDlgItem((CWnd*)page, 1015) == (CWnd*)((byte*)page + 116));

			Module1.WriteIniString(ini, "Jitter", "Filter", "2");
			// Cancel (id 2) loads the boxes again from the stored word. With 2 stored, only 1366
			// ends up checked.
			Module1.SendMessageA(h, 0x0111u, 2u, 0);
			Assert.Equal(new[] { 0, 1 }, new[] { first.Check, second.Check });

			second.Check = 0;
			// Unchecking the only checked box and sending its command checks it again, so at least
			// one filter always stays checked.
			Module1.SendMessageA(h, 0x0111u, 1366u, 0);
			Assert.Equal(new[] { 0, 1 }, new[] { first.Check, second.Check });
			first.Check = 1;
			second.Check = 0;
			// When 1365 is checked, 1366 may be cleared and stays cleared.
			Module1.SendMessageA(h, 0x0111u, 1366u, 0);
			Assert.Equal(new[] { 1, 0 }, new[] { first.Check, second.Check });
			first.Check = 0;
			Module1.SendMessageA(h, 0x0111u, 1365u, 0);
			// The same rule holds for 1365: once it is the last one cleared, its command checks it
			// again.
			Assert.Equal(new[] { 1, 0 }, new[] { first.Check, second.Check });
		}
	}
}
