/*
 * Holds the logged-in account's profile plus two credentials, st and cookie, which are read from
 * the registry through MainForm.regedit. Back_GetST requires a non-empty st from the config
 * endpoint before calling getInfo, which fetches and deserializes the profile. Either step shows a
 * warning and ends the process when it fails.
 */
using System;

using System.Windows.Forms;
using Newtonsoft.Json;
using Pellerio;
using Weibo;

namespace WeiboFeed
{
    public class MyUserInfo : WeiboBase
    {
        

        public string st { get; set; }  // 密钥；用于发送私信请求的；

        public string cookie { get; set; }  // 携带该cookie可以发起请求的；

        public MyUserInfo() 
        {
            initial();
        }

        public void initial()
        {   

            // 可以把cookiex和st保存到hkey_currentuser的key中，程序启动时候读取，不用每次获取；
            this.st = MainForm.regedit.ReadRegeditKeyToString("st");
            this.cookie = MainForm.regedit.ReadRegeditKeyToString("cookie");

        }
        public void getInfo(Action<MyUserInfo> callBack) 
        {

            MainForm.submit("https://m.weibo.cn/profile/info", cbData => {

                
                try
                {

                    MyUserInfo userInfo = JsonConvert.DeserializeObject<MyUserInfo>(cbData.content);

                    if (userInfo != null)
                    {
                        // Newtonsoft runs the constructor and then applies the JSON fields, so
                        // initial runs again here so that the registry values replace any st or
                        // cookie taken from the reply.
                        userInfo.initial();  // 从regedit中获取st和cookie
                    }

                    callBack.Invoke(userInfo);

                }
                catch (Exception ex)
                {
                    // On any failure the callback still runs, with null, before the warning box
                    // and Environment.Exit(0).
                    callBack.Invoke(null);
                    MessageBox.Show("获取用户关键信息失败，请从新启动或登录再试试！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            });

            return;

        }
        public void Back_GetST(Action<MyUserInfo> callBack)
        {
            MainForm.submit("https://m.weibo.cn/api/config", cbData => {

                try
                {

                    dynamic configInfo = Newtonsoft.Json.Linq.JObject.Parse(cbData.content);
                    // Only a non-empty data.st lets the flow continue to getInfo. An empty value,
                    // or any exception while parsing or reading it, shows a message and exits.
                    if (configInfo != null && configInfo.data.st.ToString() != "")
                    {
                        this.getInfo(callBack);
                    }
                    else 
                    {
                        MessageBox.Show("获取STCode失败，程序退出。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Environment.Exit(0);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("获取STCode失败，程序退出。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            });

            return;
        }
    }
}
