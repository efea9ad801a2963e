/*
 * Shared WinForms handlers for list views whose items carry a BaseAction in their Tag. Enter or a
 * double-click leads to the item's activation delegate. Opening the context menu hides every entry
 * and lets the item's menuStripOpening delegate decide what appears. Both delegates are marked
 * JsonIgnore, so serializing a subclass leaves them out.
 */
using System;
using System.Security.Principal;

using System.Windows;
using System.Windows.Forms;


using Newtonsoft.Json;
using Pellerio;

using ConfigInfo;
using WeiboFeed;

namespace Weibo
{
	public class BaseAction
	{

		[JsonIgnore]
		public Action activation { get; set; }

		[JsonIgnore]
		public Action<object, System.ComponentModel.CancelEventArgs> menuStripOpening { get; set; }

		public static void listView_KeyDown(object sender, KeyEventArgs e)
		{


			var listView = sender as ListView;
			if (listView == null)
			{
				return;
			}
			// Tag is read as dynamic, so any object may sit there. Only a BaseAction with a
			// non-null activation reacts, and only to the Return key.
			dynamic item = listView.FocusedItem?.Tag;
			if (item == null)
			{
				return;
			}

			if (e.KeyData == Keys.Return)
			{
				if (item is BaseAction)
				{
					var baseAc = (BaseAction)item;
					if (baseAc.activation != null)
					{
						baseAc.activation();
					}
				}

			}
		}

		public static void listView_DoubleClick(object sender, EventArgs e)
		{
			var listView = sender as ListView;
			if (listView == null)
			{
				return;
			}

			Win32API.SendMessage(listView.Handle, 0x0100, 0x0D, 0);
		}

		public static void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancel starts as true, so every early return keeps the menu closed. It becomes false
			// only when the item supplies menuStripOpening, which runs after all entries are
			// hidden and receives the item as its sender.
			e.Cancel = true;
			var menu = sender as ContextMenuStrip;
			if (menu == null)
			{
				return;
			}
			dynamic item = (menu.SourceControl as ListView)?.FocusedItem?.Tag;
			if (item == null)
			{
				return;
			}


			menu.Visible = true;
			setAllMenuVisible(menu, false);

			if (item is BaseAction)
			{
				var baseAc = (BaseAction)item;
				if (baseAc.menuStripOpening != null)
				{
					e.Cancel = false;
					baseAc.menuStripOpening(item, e);
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				e.Cancel = true;

			}





		}

		public static void setAllMenuVisible(ContextMenuStrip menu, bool visible)
		{

			foreach (var menuItem in menu.Items)
			{
				setMenuItemVisible((ToolStripMenuItem)menuItem, visible);
			}

		}
		public static void setMenuItemVisible(ToolStripMenuItem item, bool visible)
		{
			item.Visible = visible;
			if (item.DropDownItems.Count > 0)
			{
				foreach (var menuItem in item.DropDownItems)
				{
					setMenuItemVisible((ToolStripMenuItem)menuItem, visible);
				}
			}

		}

	}
}
