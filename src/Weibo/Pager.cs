/*
 * Pager holds the current and total page numbers, and setPagerInfo appends list items for moving
 * between pages. Each item carries a BaseAction in Tag whose activation calls callBack with a
 * target page. The list's owner only needs to run the tagged action when an item is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Pellerio;

namespace Weibo
{
    public class Pager
    {
        /// <summary>
        /// 当前第几页
        /// </summary>
        public int now { get; set; }

        /// <summary>
        /// 总共有几页
        /// </summary>
        public int total { get; set; }


        public static void setPagerInfo(Pager pager, Action<int> callBack, ref List<ListViewItem> listItem)
        {
            if (pager == null)
            {
                return;
            }

            int curPage = pager.now;
            int totalPage = pager.total;
            // A single page gets no items. A total of 0 is not excluded here and still gets the
            // jump item.
            if (totalPage == 1)
            {
                return;
            }


            if (totalPage > curPage)
            {
                listItem.Add(getPageListviewItem(string.Format("下一页 {0}", curPage + 1), curPage + 1, callBack));
            }
            if (curPage > 1)
            {
                listItem.Add(getPageListviewItem(string.Format("上一页 {0}", curPage - 1), curPage - 1, callBack));
            }
            // The first-page and last-page items are added only when previous or next does not
            // already lead there. For page 3 of 10 the items are next 4, previous 2, first 1, last
            // 10 and the jump item. For page 2 of 3 they are only next 3, previous 1 and the jump
            // item.
            if (curPage >= 3)
            {
                listItem.Add(getPageListviewItem("第一页", 1, callBack));
            }

            if (totalPage - curPage >= 2)
            {
                listItem.Add(getPageListviewItem(string.Format("最后一页 {0}", totalPage), totalPage, callBack));
            }

            BaseAction action = new BaseAction();
            action.activation = () =>
            {
                MSSound.start();
                // totalPage is captured when the list is built, so the limit checked here is the
                // total at build time.
                InputBox box = new InputBox("输入页数跳转", string.Format("最大不能超过 {0}", totalPage), -1, -1, "", false);
                box.ShowDialog();
                if (box.dlgResult != DialogResult.OK)
                {
                    return;
                }
                int p = 0;

                // Non-numbers and pages below 1 are rejected here, and pages above totalPage just
                // below, so only a valid page reaches callBack.
                if (!int.TryParse(box.value, out p) || p < 1)
                {
                    MessageBox.Show("请输入正确的页数！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (p > totalPage)
                {
                    MessageBox.Show(string.Format("页数最大不能超过{0}！", totalPage), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                callBack(p);
            };

            ListViewItem item = new ListViewItem();
            item.Text = $"输入页数跳转，当前第{curPage}页，共{totalPage}页";
            item.Tag = action;
            listItem.Add(item);
        }

        /// <summary>
        /// Each call captures its own page value, so every item jumps to the page it was built for.
        /// </summary>
        static ListViewItem getPageListviewItem(string name, int page, Action<int> callBack)
        {
            BaseAction action = new BaseAction();
            action.activation = () =>
            {
                callBack(page);
            };
            ListViewItem item = new ListViewItem()
            {
                Text = name,
                Tag = action
            };
            return item;
        }


    }
}
