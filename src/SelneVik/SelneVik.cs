/*
 * Defines three int-backed enums whose first member, String, is 0; they select how results,
 * cookies and posted data are represented.
 */
using System;
using System.Net;
using System.Web;
using System.Windows.Forms;
namespace SelneVik
{
    public enum ResultType : int
    {
        String,
        Byte
    }

    public enum ResultCookieType : int
    {
        String,
        CookieCollection
    }

    public enum PostDataType : int
    {
        String,//表示只是Post字符串
        Byte,//表示仅Post Byte，通常为图片等数据
        FilePath,//表示 Post的是文件，path是绝对地址
    }
}
