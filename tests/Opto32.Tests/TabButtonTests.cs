/*
 * Checks that a tab button reports a change of its checked state to its owner window and returns
 * the state it had before. The owner is built with a message map that handles message 0x0401, and
 * the handler records wParam, the sending button's id.
 */
using System;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class TabButtonTests
	{
		private static uint s_notified;
		private static AFX_MSGMAP* s_ownerMap;

		private static int OnTabChecked(void* owner, uint wParam, int lParam)
		{
			s_notified = wParam;
			return 0;
		}

		private static AFX_MSGMAP* OwnerMap(void* owner)
		{
			// Built once, on first use, and then reused for every lookup of the owner's message
			// map.
			if (s_ownerMap == null) s_ownerMap = MessageMaps.Build(new MsgMapEntry(0x0401u, 0, 0, 0, (IntPtr)(delegate*<void*, uint, int, int>)&OnTabChecked, MsgSig.Message));
			return s_ownerMap;
		}

		private static readonly WndClass s_ownerClass = new WndClass("TabOwner") { GetMessageMap = &OwnerMap };

		[Fact]
		public void CheckedStateNotifiesTheOwnerAndReturnsThePreviousState()
		{
			var owner = (CWnd*)Module1.@new(84u);
			s_ownerClass.Construct(owner);
			WndMap.Attach(owner, WindowTable.Create(0, 0, "#32770", "", 0x10000000u).Handle);
			var button = (CSXButton*)Module1.@new((uint)sizeof(CSXButton));
			WndMap.Attach((CWnd*)button, WindowTable.Create((int)owner->m_hWnd, 1042, "Button", "", 0x5000000Bu).Handle);

			// The first state change returns the earlier state, 0, and notifies the owner with the
			// button id 1042.
			Assert.Equal(0, Module1.SetButtonState(button, 1));
			Assert.Equal(1042u, s_notified);
			Assert.Equal(1, Module1.SetButtonState(button, 0));
		}
	}
}
