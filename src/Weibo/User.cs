/*
 * Plain data holders filled from JSON replies: a user's profile, counts and follow state, an image
 * size and a title. They contain no logic; User.remark is read by CardGroup.ToString.
 */
namespace Weibo
{
    /// <summary>
    /// Counts such as statuses_count and fansNum are strings, so they hold whatever text the reply
    /// gives and must be parsed before any arithmetic.
    /// </summary>
    public class User
    {
        public string id
        {
            get;
            set;
        }

        //昵称
        public string screen_name
        {
            get;
            set;
        }

        //头像地址 50像素
        public string profile_image_url
        {
            get;
            set;
        }

        //主页地址
        public string profile_url
        {
            get;
            set;
        }

        //微博数量
        public string statuses_count
        {
            get;
            set;
        }

        //个人简介
        public string description
        {
            get;
            set;
        }

        //备注
        public string remark
        {
            get;
            set;
        }

        //性别
        public string gender
        {
            get;
            set;
        }

        /// <summary>
        /// 会员 未知2  普通会员3 会员2
        /// </summary>
        public int mbtype
        {
            get;
            set;
        }

        /// <summary>
        /// 是否会员 1是  0不是
        /// </summary>
        public int ismember
        {
            get;
            set;
        }
        public string fansNum
        {
            get;
            set;
        }

        /// <summary>
        /// 是否关注我
        /// </summary>
        public bool? follow_me
        {
            // Nullable, so a reply without this field leaves it null rather than false; the same
            // holds for following.
            get;
            set;
        }

        /// <summary>
        /// 是否已关注
        /// </summary>
        public bool? following
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Image size as two integers. croped is nullable and stays null when the reply lacks it.
    /// </summary>
    public class Geo
    {
        public int width
        {
            get;
            set;
        }

        public int height
        {
            get;
            set;
        }

        public bool? croped
        {
            get;
            set;
        }
    }

    public class Title
    {
        public string title
        {
            get;
            set;
        }
    }
}
