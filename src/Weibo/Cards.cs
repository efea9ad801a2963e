/*
 * Holds one page of feed cards plus its paging fields, read from JSON. Each get method requests a
 * URL through MainForm.submit, parses the reply as an array, tags the first element with cate and
 * passes it to callBack. Any failure, including an exception thrown inside callBack, ends in a
 * message box, and callBack is not called.
 */
using System;
using Newtonsoft.Json;

namespace Weibo
{
    public class Cards : Error
    {
        public string cate
        {
            get;
            set;
        }
        public string mod_type
        {
            get;
            set;
        }

        public string maxPage
        {
            get;
            set;
        }
        /// <summary>
        /// Convert.ToInt32 gives 0 for a null maxPage and throws FormatException for non-numeric
        /// text.
        /// </summary>
        public int iMaxPage
        {
            get
            {
                return Convert.ToInt32(maxPage);
            }
        }

        public string page
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same conversion as iMaxPage: null gives 0 and non-numeric text throws.
        /// </summary>
        public int iPage
        {
            get
            {
                return Convert.ToInt32(page);
            }
        }

        public string url
        {
            get;
            set;
        }

        public string previous_cursor
        {
            get;
            set;
        }

        public string next_cursor
        {
            get;
            set;
        }
        public bool loadMore
        {
            get;
            set;
        }
        public CardGroup[] card_group
        {
            get;
            set;
        }
        /// <summary>
        /// nextCursor and gid go into the query string exactly as given, without escaping.
        /// </summary>
        public void getHomeTimeline(Action<Cards> callBack, string nextCursor = "0", string gid = "")
        {
            MainForm.submit(string.Format("https://m.weibo.cn/index/feed?format=cards&next_cursor={0}&gid={1}", nextCursor, gid), (cbData) =>
            {
                try
                {
                    // An empty array makes cd[0] throw, and that exception is caught below like a
                    // parse error.
                    Cards[] cd = JsonConvert.DeserializeObject<Cards[]>(cbData.content);
                    cd[0].cate = "home";
                    callBack(cd[0]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            });
        }

        public void getMyTimeline(Action<Cards> callBack, string nextCursor = "0")
        {
            MainForm.submit(string.Format("https://m.weibo.cn/index/my?format=cards&next_cursor={0}", nextCursor), (cbData) =>
            {
                try
                {
                    Cards[] cd = JsonConvert.DeserializeObject<Cards[]>(cbData.content);
                    cd[0].cate = "my";
                    callBack(cd[0]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            });
        }

        public void getAtmeTimeline(Action<Cards> callBack, int page = 1, int maxPage = -1)
        {
            // Shows page as the message text and maxPage as the caption before the request is
            // sent.
            System.Windows.Forms.MessageBox.Show(page.ToString(), maxPage.ToString());
            MainForm.submit("https://m.weibo.cn/msg/atme?author=&type=&subtype=allWB&format=cards&page=" + page, (cbData) =>
            {
                try
                {
                    Cards[] cd = JsonConvert.DeserializeObject<Cards[]>(cbData.content);
                    cd[0].cate = "atme";
                    // For page 1 the page value from the reply is kept; for later pages it is
                    // overwritten with the requested number. When the reply has no maxPage, the
                    // argument is used instead. For example, page 3 with the default gives page
                    // "3" and maxPage "-1", so iMaxPage is -1.
                    if (page > 1)
                    {
                        cd[0].page = page.ToString();
                    }
                    if (string.IsNullOrEmpty(cd[0].maxPage))
                    {
                        cd[0].maxPage = maxPage.ToString();
                    }
                    callBack(cd[0]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            });
        }
    }
}
