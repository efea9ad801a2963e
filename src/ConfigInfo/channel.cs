/*
 * Loads one page of a channel's trending feed. getData requests a URL through MainForm.submit,
 * deserializes the reply into a Feed, sets the Feed's nextUrl to the address of the following page
 * and hands the Feed to a callback.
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
    public class Channel
    {
        public string gid { get; set; }
        public string name{ get; set; }
        public string type{ get; set; }

        public string reqUrl
        {
            get
            {
                return string.Format("https://m.weibo.cn/api/feed/trendtop?containerid={0}&max_id=0", gid);
            }
        }

        public Action<Feed> callBack { get; set; }
        /// <summary>
        /// An empty url means the first page from reqUrl, and a null callBack falls back to the
        /// callBack property. Later pages come from passing a Feed's nextUrl back in.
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
                 
                    // After deserializing, the max_id in the requested URL is replaced by
                    // data.max_id_str. For gid g1 and max_id_str 4567, containerid=g1&max_id=0
                    // becomes containerid=g1&max_id=4567.
                    var model = JsonConvert.DeserializeObject<Feed>(cbData.content);

                    //  获取最大max_id;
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
