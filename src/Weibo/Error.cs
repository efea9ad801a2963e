/*
 * Base type for server replies, where errno 0 means success, plus showErr helpers that parse a
 * reply, pick a message, invoke a callback and show a message box. The generic showErr taking
 * Action<CallBackData, bool, T> does all the work, and every other overload wraps its callback
 * into that form. The wrappers taking Action<T>, Action<CallBackData, T>, Action or
 * Action<CallBackData> pass isErrCallBack false, so their callbacks run only on success. The
 * Action<bool, T> wrapper forwards isErrCallBack.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Pellerio;
using static Pellerio.AsyncRequest;

namespace Weibo
{
    public class Error
    {
        /// <summary>
        /// 返回错误   
        /// 0成功   
        /// 其它错误均为失败
        /// </summary>
        public int errno
        {
            get; set;
        }

        /// <summary>
        /// 错误文字
        /// </summary>
        public string errmsg
        {
            get; set;
        }

        /// <summary>
        /// Json.NET sets only the fields present in the JSON, so a reply without errno keeps 0 from
        /// here and counts as success.
        /// </summary>
        public Error()
        {
            errno = 0;
            errmsg = "";
        }

        public static void showErr<T>(CallBackData cbData, Action<CallBackData, bool, T> callBack, bool isErrCallBack = true, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！") where T : Error
        {
            string content = cbData.content;
            T t = null;
            try
            {
                // Invalid JSON throws and ends up below as a null t; the JSON literal null also
                // gives a null t. Both cases take the error path.
                t = JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception)
            {
                t = null;
                MessageBox.Show("convert error");
            }
            // The server's errmsg is used when present; the default texts apply only when it is
            // null or empty.
            string errMsg = t?.errmsg;

            // On the error path, callBack receives false and t, which may be null, before the
            // warning box appears.
            if (t == null || t.errno != 0)
            {
                if (string.IsNullOrEmpty(errMsg))
                {
                    errMsg = errDefaultInfo;
                }

                if (isErrCallBack && callBack != null)
                {
                    callBack(cbData, false, t);
                }

                if (isShowErr)
                {
                    MessageBox.Show(errMsg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(errMsg))
                {
                    errMsg = successDefaultInfo;
                }


                // The callback runs before the information box, so the box appears after the
                // callback's own work. For example, the reply {"errno":0} with default arguments
                // calls callBack(cbData, true, t) and then shows "操作成功！".
                if (isSuccessCallBack && callBack != null)
                {
                    callBack(cbData, true, t);
                }

                if (isShowSuccess)
                {
                    MessageBox.Show(errMsg, "恭喜", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        public static void showErr<T>(CallBackData cbData, Action<T> callBack, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！") where T : Error
        {

            // Success-only adapter: isErrCallBack is fixed to false.
            showErr<T>(cbData, (CallBackData data, bool isSuccess, T err) =>
            {
                if (isSuccess && callBack != null)
                {
                    callBack(err);
                }
            }, false, isSuccessCallBack, isShowErr, errDefaultInfo, isShowSuccess, successDefaultInfo);
        }
        public static void showErr<T>(CallBackData cbData, Action<CallBackData, T> callBack, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！") where T : Error
        {
            showErr<T>(cbData, (CallBackData data, bool isSuccess, T err) =>
            {
                if (isSuccess && callBack != null)
                {
                    callBack(data, err);
                }
            }, false, isSuccessCallBack, isShowErr, errDefaultInfo, isShowSuccess, successDefaultInfo);
        }
        /// <summary>
        /// Unlike the other adapters, this callBack also sees failures, with isSuccess false and a
        /// T that may be null.
        /// </summary>
        public static void showErr<T>(CallBackData cbData, Action<bool, T> callBack, bool isErrCallBack = true, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！") where T : Error
        {
            showErr<T>(cbData, (CallBackData data, bool isSuccess, T err) =>
            {
                if (callBack != null)
                {
                    callBack(isSuccess, err);
                }
            }, isErrCallBack, isSuccessCallBack, isShowErr, errDefaultInfo, isShowSuccess, successDefaultInfo);
        }
        public static void showErr(CallBackData cbData, Action callBack, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！")
        {
            // Parses the reply as a plain Error, so only errno and errmsg are read.
            showErr<Error>(cbData, (CallBackData data, bool isSuccess, Error err) =>
            {
                if (isSuccess && callBack != null)
                {
                    callBack();
                }
            }, false, isSuccessCallBack, isShowErr, errDefaultInfo, isShowSuccess, successDefaultInfo);
        }
        public static void showErr(CallBackData cbData, Action<CallBackData> callBack, bool isSuccessCallBack = true, bool isShowErr = true, string errDefaultInfo = "操作失败，请重试。", bool isShowSuccess = true, string successDefaultInfo = "操作成功！")
        {
            showErr<Error>(cbData, (CallBackData data, bool isSuccess, Error err) =>
            {
                if (isSuccess && callBack != null)
                {
                    callBack(data);
                }
            }, false, isSuccessCallBack, isShowErr, errDefaultInfo, isShowSuccess, successDefaultInfo);
        }
    }
}
