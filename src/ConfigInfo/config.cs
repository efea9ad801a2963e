/*
 * Fetches the site's configuration list and deserializes it into Config, whose Data holds Group
 * and Channel arrays and a Hot search entry. The result reaches the caller only through
 * getConfig's callback.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Pellerio;
using Weibo;

namespace ConfigInfo
{
    public class Hot
    {
        public int ok { get; set; }
        public string hotWord { get; set; }
        public string scheme { get; set; }
    }
    public class Data
    {
        public Group[] groups { get; set; }
        public Channel[] channel { get; set; }
        public Hot hot { get; set; }
    }

    public class Config
    {
        public int ok { get; set; }
        public Data data { get; set; }

        public void getConfig(Action<Config> callBack)
        {
            MainForm.submit("https://m.weibo.cn/api/config/list", cbData => {
                var model = JsonConvert.DeserializeObject<Config>(cbData.content);
                callBack.Invoke(model);
            });

        }

    }


}
