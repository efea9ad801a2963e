/*
 * Defines JSON data shapes for the mobile Weibo API, read with Newtonsoft, plus helpers for an
 * emoji picker. WeiboBase carries the fields most replies share. Several subclasses redeclare data
 * with an endpoint-specific type that hides the inherited one. EmojiList fills a ListView from a
 * fixed table of names and files and writes the chosen name into a RichTextBox as [name].
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Pellerio;
using Weibo;



namespace WeiboFeed
{
	#region 用户头像，布局图标

	public class Author
	{
		public string profile_image_url { get; set; }
		public string screen_name { get; set; }
	}
	#endregion

	#region 基类

	public class WeiboBase
	{
		public int? ok { get; set; }
		public string msg { get; set; }
		public Data data { get; set; }
		/// <summary>
		/// The feed loaders set this after deserializing: it is the request URL with max_id
		/// replaced by the reply's max_id_str.
		/// </summary>
		public string nextUrl { get; set; }
	}
	#endregion

	#region 微博

	public class Feed : WeiboBase
	{

		public int? http_code { get; set; }
	}

	#endregion

	#region 我发布的微博

	public class MySend : WeiboBase
	{
	}
	#endregion

	#region 提及我的

	public class MentionsMe : WeiboBase
	{
		/// <summary>
		/// Hides the inherited data, so this reply's data is a plain array of Mblog entries.
		/// </summary>
		public Mblog[] data { get; set; }
	}
	#endregion

	#region 评论区

	public class Comment : WeiboBase
	{
		public MblogComment[] data { get; set; }
	}
	public class MblogComment : Mblog
	{
		public Status status { get; set; }
		public string reply_original_text { get; set; }
		public override string ToString()
		{
			string reply = this.plaintext;

			if (status != null)
			{
				reply = $@"{reply} //@{(status.user != null ? status.user.screen_name : "未知用户")}：{status.plaintext}";
			}
			if (page_info != null && page_info.media_info != null)
			{
				reply = "[视频]" + reply;
			}

			return reply;
		}
	}
	#endregion

	//热门搜索
	public class HotSearchword : WeiboBase
	{
	}

	#region 分组列表

	public class UserList : WeiboBase
	{

	}
	#endregion

	#region 私信

	public class PrivateMessage : WeiboBase
	{
		/// <summary>
		/// Inside this class, Data names the nested type below, so each entry is an Mblog plus an
		/// unread count.
		/// </summary>
		public Data[] data { get; set; }

		public class Data : Mblog
		{
			public int unread { get; set; }
		}
	}
	#endregion

	#region 与我的互动

	public class AttitudeMe : WeiboBase
	{
		public Data[] data { get; set; }

		/// <summary>
		/// The new modifier hides WeiboFeed.Data while inheriting its members and adds the fields
		/// of one like entry. Here status is the liked post.
		/// </summary>
		public new class Data : WeiboFeed.Data
		{
			public string id { get; set; }
			public string idStr { get; set; }
			public int attitude_type { get; set; }
			public int source_allowclick { get; set; }
			public string attitude_mask { get; set; }
			public string last_attitude { get; set; }
			public string created_at { get; set; }
			public int source_type { get; set; }
			public string source { get; set; }
			public User user { get; set; }
			public string attitude { get; set; }
			public Status status { get; set; }  // 点赞微博的信息


		}
	}
	#endregion

	//我赞过谁
	public class AttitudeYou : WeiboBase
	{

		/// <summary>
		/// Redeclares ok as a non-nullable int and data as the nested card-list Data, hiding the
		/// WeiboBase versions.
		/// </summary>
		public int ok { get; set; }
		public Data data { get; set; }
		public new class Data : WeiboFeed.Data
		{
			public CardlistInfo cardlistInfo { get; set; }
			public Card[] cards { get; set; }
		}

	}

	#region 评论区信息

	public class UserComment : WeiboBase

	{
		public Data data { get; set; }

		/// <summary>
		/// A single comment whose comments array holds more Datum objects, so replies can nest to
		/// any depth.
		/// </summary>
		public class Datum : Mblog
		{
			public string rootid { get; set; }
			public string rootidstr { get; set; }
			public string floor_number { get; set; }
			public int disable_reply { get; set; }
			public string readtimetype { get; set; }
			public Datum[] comments { get; set; }
			public string max_id { get; set; }
			public string total_number { get; set; }
			public int more_info_type { get; set; }
			public string bid { get; set; }
			public string source { get; set; }
			public string like_count { get; set; }
			public bool? liked { get; set; }
		}

		public class CommentManageInfo
		{
			public int comment_permission_type { get; set; }
			public int approval_comment_type { get; set; }
		}

		public class Status
		{
			public CommentManageInfo comment_manage_info { get; set; }
		}


		public class Data
		{
			public Datum[] data { get; set; }
			public string total_number { get; set; }
			public Status status { get; set; }
			public string max_id { get; set; }
			public string max { get; set; }
			public int max_id_type { get; set; }
		}

	}

	#endregion

	#region 微博转发列表：
	public class UserRepost : WeiboBase
	{
		public Data data { get; set; }
		public class Datum : Mblog
		{

		}

		public class Data
		{
			public Datum[] data { get; set; }
			public int total_number { get; set; }
			public int hot_total_number { get; set; }
			public int max { get; set; }
		}
	}
	#endregion

	public class EmojiList
	{

		/// <summary>
		/// Each row is {name, file name}. Column 0 is the text later inserted as [name], and column
		/// 1 is the image file under weibo/emoji/default.
		/// </summary>
		public static string[,] defaultEmoji = new string[,] {
			{"欢度国庆","1.欢度国庆.png"},
			{"我爱中国","2.我爱中国.png"},
			{"五仁月饼","3.五仁月饼.png"},
			{"全家福","4.全家福.png"},
			{"圆月","5.圆月.png"},
			{"中国赞","6.中国赞.png"},
			{"给你小心心","7.给你小心心.png"},
			{"哆啦A梦害怕","8.哆啦A梦害怕.gif"},
			{"哆啦A梦花心","9.哆啦A梦花心.gif"},
			{"在一起","10.在一起.png"},
			{"手牵手","11.手牵手.png"},
			{"花木兰","12.花木兰.png"},
			{"微笑","13.微笑.png"},
			{"可爱","14.可爱.png"},
			{"太开心","15.太开心.png"},
			{"鼓掌","16.鼓掌.png"},
			{"嘻嘻","17.嘻嘻.png"},
			{"哈哈","18.哈哈.png"},
			{"笑cry","19.笑cry.png"},
			{"挤眼","20.挤眼.png"},
			{"馋嘴","21.馋嘴.png"},
			{"黑线","22.黑线.png"},
			{"汗","23.汗.png"},
			{"挖鼻","24.挖鼻.png"},
			{"哼","25.哼.png"},
			{"怒","26.怒.png"},
			{"委屈","27.委屈.png"},
			{"可怜","28.可怜.png"},
			{"失望","29.失望.png"},
			{"悲伤","30.悲伤.png"},
			{"泪","31.泪.png"},
			{"允悲","32.允悲.png"},
			{"害羞","33.害羞.png"},
			{"污","34.污.png"},
			{"爱你","35.爱你.png"},
			{"亲亲","36.亲亲.png"},
			{"色","37.色.png"},
			{"憧憬","38.憧憬.png"},
			{"舔屏","39.舔屏.png"},
			{"坏笑","40.坏笑.png"},
			{"阴险","41.阴险.png"},
			{"笑而不语","42.笑而不语.png"},
			{"偷笑","43.偷笑.png"},
			{"酷","44.酷.png"},
			{"并不简单","45.并不简单.png"},
			{"思考","46.思考.png"},
			{"疑问","47.疑问.png"},
			{"费解","48.费解.png"},
			{"晕","49.晕.png"},
			{"衰","50.衰.png"},
			{"骷髅","51.骷髅.png"},
			{"嘘","52.嘘.png"},
			{"闭嘴","53.闭嘴.png"},
			{"傻眼","54.傻眼.png"},
			{"吃惊","55.吃惊.png"},
			{"吐","56.吐.png"},
			{"感冒","57.感冒.png"},
			{"生病","58.生病.png"},
			{"拜拜","59.拜拜.png"},
			{"鄙视","60.鄙视.png"},
			{"白眼","61.白眼.png"},
			{"左哼哼","62.左哼哼.png"},
			{"右哼哼","63.右哼哼.png"},
			{"抓狂","64.抓狂.png"},
			{"怒骂","65.怒骂.png"},
			{"打脸","66.打脸.png"},
			{"顶","67.顶.png"},
			{"互粉","68.互粉.png"},
			{"钱","69.钱.png"},
			{"哈欠","70.哈欠.png"},
			{"困","71.困.png"},
			{"睡","72.睡.png"},
			{"求饶","73.求饶.png"},
			{"吃瓜","74.吃瓜.png"},
			{"打call","75.打call.png"},
			{"awsl","76.awsl.png"},
			{"doge","77.doge.png"},
			{"二哈","78.二哈.png"},
			{"酸","79.酸.png"},
			{"喵喵","80.喵喵.png"},
			{"抱抱","81.抱抱.png"},
			{"摊手","82.摊手.png"},
			{"跪了","83.跪了.png"},
			{"鲜花","84.鲜花.png"}
		};

		public static void setEmojiList(ListView lv)
		{
			var imageList = new ImageList();
			lv.SmallImageList = imageList;
			lv.Columns.Add("表情", 100);
			lv.Columns.Add("描述", 100);
			// Length counts every cell of the two-column array, so halving it gives the row count.
			for (int i = 0; i < defaultEmoji.Length / 2; i++)
			{
				string iconfile = Path.Combine("weibo", "emoji", "default", defaultEmoji[i, 1]);
				// A row whose image file is missing gets no item at all.
				if (File.Exists(iconfile))
				{
					imageList.Images.Add(Image.FromFile(iconfile));
					var item = new ListViewItem();
					// The image index counts the images actually added rather than using i,
					// because skipped files would otherwise shift it. If file 1 is missing, the
					// row 2.我爱中国 gets image 0.
					item.ImageIndex = imageList.Images.Count - 1;
					item.Text = $"{i + 1}.{defaultEmoji[i, 0]}";
					// Tag keeps the bare name, which setEmojiText wraps in brackets.
					item.Tag = defaultEmoji[i, 0];
					lv.Items.Add(item);
				}
			}
		}
		/// <summary>
		/// Returns false when nothing is selected. Otherwise it calls MSSound.start(), inserts
		/// [name] at SelectionStart and returns true. For example, text ab with SelectionStart 1
		/// and 微笑 selected becomes a[微笑]b.
		/// </summary>
		public static bool setEmojiText(ListView lv, RichTextBox textBox)
		{
			if (lv.SelectedItems.Count < 1)
			{
				return false;
			}
			MSSound.start();
			var emoji = lv.SelectedItems[0].Tag.ToString();
			textBox.Text = textBox.Text.Insert(textBox.SelectionStart, $"[{emoji}]");

			return true;
		}
	}
	/// <summary>
	/// 展开长微博接口获取的东西...
	/// </summary>
	public class ExtendContent
	{
		public int ok { get; set; }
		public Data data { get; set; }
		public class Data
		{
			public int ok { get; set; }
			public string longTextContent { get; set; }
			/// <summary>
			/// The three counts arrive as strings, not numbers.
			/// </summary>
			public string reposts_count { get; set; }
			public string comments_count { get; set; }
			public string attitudes_count { get; set; }
		}
	}
}
