/*
 * Keeps a stack of list-loading actions so the newest one can be rerun to refresh a ListView.
 * Assigning lastGetListAction pushes the value and assigning null pops the top. Reading it returns
 * the top action, or a no-op when the stack is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Weibo
{
    public class RefreshListHelper
    {
        List<Action<ListMoreData>> _lastGetListActionList = new List<Action<ListMoreData>>();

        public Action<ListMoreData> lastGetListAction
        {
            get
            {
                // An empty stack returns a do-nothing action, so callers can invoke the result
                // without a null check.
                if (_lastGetListActionList.Count <= 0)
                {
                    return (c) =>
                    {
                        return;
                    };
                }

                return _lastGetListActionList[_lastGetListActionList.Count - 1];
            }
            set
            {
                // Assigning null to an empty stack is ignored.
                if (value == null)
                {
                    if (_lastGetListActionList.Count > 0)
                    {
                        _lastGetListActionList.RemoveAt(_lastGetListActionList.Count - 1);
                    }
                }
                else
                {
                    _lastGetListActionList.Add(value);
                }
            }
        }

        public void clearLastGetListAction()
        {
            _lastGetListActionList.Clear();
        }

        public void refresh(ListView list, int index = -1)
        {
            ListViewItem item = list.FocusedItem;
            if (index == -1)
            {
                // Without an explicit index, the focused item's index is used, or 0 when nothing
                // has focus.
                index = item?.Index ?? 0;
            }

            // Reruns the newest action with isSaveHistory false and the chosen index.
            ListMoreData data = new ListMoreData(true, false, index);
            lastGetListAction(data);
        }

        public class ListMoreData
        {
            public bool isActive
            {
                get; private set;
            }
            public bool isSaveHistory
            {
                get; private set;
            }

            public int index
            {
                get; private set;
            }

            /// <summary>
            /// The defaults are isActive true, isSaveHistory true and index 0.
            /// </summary>
            public ListMoreData(bool isActive = true, bool isSaveHistory = true, int index = 0)
            {
                this.isActive = isActive;
                this.isSaveHistory = isSaveHistory;
                this.index = index;
            }
        }
    }
}
