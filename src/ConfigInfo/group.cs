/*
 * Follows the same paging flow as Channel, but against the group feed endpoint. getData requests a
 * page, deserializes it into a Feed, sets nextUrl and passes the Feed to the callback.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Pellerio;
using System.Text.RegularExpressions;
using Weibo;
using WeiboFeed;

namespace ConfigInfo
{
    public class Group
    {
        public string gid { get; set; }
        public string name { get; set; }


        public string reqUrl
        {
            get
            {
                return string.Format("https://m.weibo.cn/feed/group?gid={0}&max_id=0", gid);
            }
        }

        public Action<Feed> callBack { get; set; }

        /// <summary>
        /// An empty url selects reqUrl, which is the first page with max_id=0. A null callBack
        /// selects the callBack property.
        /// </summary>
        public void getData(string url = "", Action<Feed> callBack = null)
        {
            if (url == "")
            {
                url = this.reqUrl;
            }
            if (callBack == null)
            {
                callBack = this.callBack;
            }
            try
            {
                MainForm.submit(url, cbData => {
                    Clipboard.SetText(cbData.content);

                    // The reply's data.max_id_str then replaces the max_id in the requested URL,
                    // so passing nextUrl back in fetches the next page. For gid 5 and max_id_str
                    // 900, gid=5&max_id=0 becomes gid=5&max_id=900.
                    var model = JsonConvert.DeserializeObject<Feed>(cbData.content);

                    //  获取最大max_id;是下次请求的id；

                    model.nextUrl = Regex.Replace(url, @"&?max_id=\d+", "&max_id=" + model.data.max_id_str, RegexOptions.IgnoreCase);

                    callBack.Invoke(model);
                });

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        public override string ToString()
        {
            return name;
        }

    }
}
