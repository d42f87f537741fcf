using Xunit;

namespace Opto32.Tests
{
	public unsafe class SmallDialogTests
	{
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
			Assert.True(Module1.GetDlgItem((CWnd*)correction, 1014) == (CWnd*)((byte*)correction + 216));

			Module1.SendMessageA(Item(correction, 1092).Handle, 0x00F1u, 1u, 0);
			Module1.SendMessageA(((CDialog*)correction)->m_hWnd, 0x0111u, 1092u, Item(correction, 1092).Handle);
			Assert.Equal(1, *(int*)((byte*)correction + 124));
			Assert.Equal(new[] { false, true }, new[] { Item(correction, 1011).Visible, Item(correction, 1012).Visible });
		}

		[Fact]
		public void CommentGoesToItsEditAndBackUpTo8192Characters()
		{
			CCommentDlg* dialog = Create<CCommentDlg>(Module1.CommentDlgClass);
			var comment = (byte*)dialog + 116;
			CStringData.Set(comment, "first shot");
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 0));
			Win32Window edit = Item(dialog, 1096);
			Assert.Equal(new object[] { "first shot", 8192 }, new object[] { edit.Text, edit.Limit });

			edit.Text = new string('x', 8192);
			Assert.Equal(1, Module1.UpdateData((CWnd*)dialog, 1));
			Assert.Equal(8192, CStringData.Length(comment));
			int messages = MessageBoxLog.Texts.Count;
			edit.Text = new string('x', 8193);
			Assert.Equal(0, Module1.UpdateData((CWnd*)dialog, 1));
			Assert.Equal(messages + 1, MessageBoxLog.Texts.Count);
			CStringData.Release(comment);
		}
	}
}
