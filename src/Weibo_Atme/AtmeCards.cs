/*
 * Maps the JSON of the atme card feed onto plain classes for Newtonsoft.Json, and fetches one page
 * of it. getAtmeTimeline builds the feed URL from a cursor and hands it to Weibo.MainForm.submit.
 * It deserializes the reply as an array of AtmeCards, tags the first element with cate "atme" and
 * passes it to the caller's callback. A page holds paging data and a card_group array of
 * CardGroup, and a CardGroup may carry a nested Mblog. That nested path uses the types suffixed
 * with 2, which type some fields differently. The instance the method is called on is never
 * changed: the callback receives a newly deserialized object.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Weibo_Atme
{
    public class Annotation
    {
        public string client_mblogid { get; set; }
        /// <summary>
        /// Nullable, so a JSON null or a missing key leaves null rather than false; a plain bool
        /// would make Newtonsoft throw on a null value.
        /// </summary>
        public Nullable<bool> mapi_request { get; set; }
    }

    public class AlchemyParams
    {
        public bool ug_red_envelope { get; set; }
    }

    public class Visible
    {
        public int list_id { get; set; }
        public int type { get; set; }
    }

    public class NumberDisplayStrategy
    {
        public int apply_scenario_flag { get; set; }
        public int display_text_min_number { get; set; }
        public string display_text { get; set; }
    }

    public class CommentManageInfo
    {
        public int comment_permission_type { get; set; }
        public int approval_comment_type { get; set; }
    }

    /// <summary>
    /// main is object, so it accepts any JSON token, including an object, whereas H5icon2.main is a
    /// string and throws on a JSON object; other here needs string-compatible elements, while
    /// H5icon2.other takes any.
    /// </summary>
    public class H5icon
    {
        public object main { get; set; }
        public string[] other { get; set; }
    }

    public class User
    {
        /// <summary>
        /// object accepts a number or a string, whereas User2.id is a long and takes only a number.
        /// </summary>
        public object id { get; set; }
        public string screen_name { get; set; }
        public string profile_image_url { get; set; }
        public string profile_url { get; set; }
        public int statuses_count { get; set; }
        public bool verified { get; set; }
        public string verified_reason { get; set; }
        public string description { get; set; }
        public string remark { get; set; }
        public int verified_type { get; set; }
        public string gender { get; set; }
        public int mbtype { get; set; }
        public H5icon h5icon { get; set; }
        public int ismember { get; set; }
        public object valid { get; set; }
        /// <summary>
        /// An int here but a string in User2. Newtonsoft parses a numeric JSON string such as "120"
        /// into this int, but a non-numeric string throws, and getAtmeTimeline then shows the error
        /// instead of calling back.
        /// </summary>
        public int fansNum { get; set; }
        public bool follow_me { get; set; }
        public bool following { get; set; }
    }

    public class Calendar
    {
        public string title { get; set; }
        public string des { get; set; }
        public int dt_start { get; set; }
        public string start_time { get; set; }
        public int[] alarm_list { get; set; }
        public string scheme { get; set; }
    }

    public class Card
    {
        public string page_id { get; set; }
        public string page_url { get; set; }
        public string page_pic { get; set; }
        public string page_title { get; set; }
        public string page_desc { get; set; }
    }

    /// <summary>
    /// Same fields as Annotation plus shooting; Mblog.annotations uses this type and
    /// CardGroup.annotations uses Annotation.
    /// </summary>
    public class Annotation2
    {
        public int shooting { get; set; }
        public string client_mblogid { get; set; }
        public Nullable<bool> mapi_request { get; set; }
    }

    public class AlchemyParams2
    {
        public bool ug_red_envelope { get; set; }
    }

    public class Visible2
    {
        public int list_id { get; set; }
        public int type { get; set; }
    }

    public class NumberDisplayStrategy2
    {
        public int apply_scenario_flag { get; set; }
        public int display_text_min_number { get; set; }
        public string display_text { get; set; }
    }

    public class CommentManageInfo2
    {
        public int comment_permission_type { get; set; }
        public int approval_comment_type { get; set; }
    }

    public class H5icon2
    {
        public string main { get; set; }
        public object[] other { get; set; }
    }

    public class User2
    {
        public long id { get; set; }
        public string screen_name { get; set; }
        public string profile_image_url { get; set; }
        public string profile_url { get; set; }
        public int statuses_count { get; set; }
        public bool verified { get; set; }
        public string verified_reason { get; set; }
        public string description { get; set; }
        public string remark { get; set; }
        public int verified_type { get; set; }
        public string gender { get; set; }
        public int mbtype { get; set; }
        public H5icon2 h5icon { get; set; }
        public int ismember { get; set; }
        public object valid { get; set; }
        /// <summary>
        /// A string, so a JSON number is kept as its text; 120 becomes "120".
        /// </summary>
        public string fansNum { get; set; }
        public bool follow_me { get; set; }
        public bool following { get; set; }
    }

    public class PicBig
    {
        /// <summary>
        /// height and width are strings, so callers must parse them before doing any arithmetic on
        /// the size.
        /// </summary>
        public string height { get; set; }
        public string url { get; set; }
        public string width { get; set; }
    }

    public class PicInfo
    {
        public PicBig pic_big { get; set; }
    }

    public class PicBig2
    {
        public string height { get; set; }
        public string url { get; set; }
        public string width { get; set; }
    }

    public class TransitionPic
    {
        public PicBig2 pic_big { get; set; }
    }

    /// <summary>
    /// Fills Mblog.page_info; oid is a 32-bit int, so a JSON number above 2147483647 makes
    /// deserialization throw, whereas author_id and authorid are long.
    /// </summary>
    public class PageInfo
    {
        public int weight { get; set; }
        public bool with_showcase { get; set; }
        public string type { get; set; }
        public string page_id { get; set; }
        public string object_type { get; set; }
        public string page_desc { get; set; }
        public int oid { get; set; }
        public string page_title { get; set; }
        public string page_pic { get; set; }
        public string type_icon { get; set; }
        public string page_url { get; set; }
        public string object_id { get; set; }
        public long author_id { get; set; }
        public long authorid { get; set; }
        public string content1 { get; set; }
        public string content2 { get; set; }
        public string content3 { get; set; }
        public bool preload { get; set; }
        public string content4 { get; set; }
        public User3 user { get; set; }
        public PicInfo pic_info { get; set; }
        public string source_type { get; set; }
        public string button_type { get; set; }
        public string button_follow_uid { get; set; }
        public string need_lmid { get; set; }
        public Actionlog3 actionlog { get; set; }
        public string alpha_time { get; set; }
        public string pause_time { get; set; }
    }

    /// <summary>
    /// The post nested in CardGroup.mblog. Unlike CardGroup, its id is long and it uses the
    /// 2-suffixed helper types. It also has hide_hot_flow, biz_ids, textLength and page_info, which
    /// CardGroup does not declare.
    /// </summary>
    public class Mblog
    {
        public bool isLongText { get; set; }
        public string in_reply_to_status_id { get; set; }
        public object[] pic_ids { get; set; }
        public string pic_types { get; set; }
        public Annotation2[] annotations { get; set; }
        public int mblogtype { get; set; }
        public string source { get; set; }
        public int attitudes_count { get; set; }
        public string rid { get; set; }
        public int positive_recom_flag { get; set; }
        public int is_show_bulletin { get; set; }
        public int hide_flag { get; set; }
        public AlchemyParams2 alchemy_params { get; set; }
        public int mlevel { get; set; }
        public string in_reply_to_user_id { get; set; }
        public int hasActionTypeCard { get; set; }
        public long id { get; set; }
        public string text { get; set; }
        public int mblog_vip_type { get; set; }
        public int content_auth { get; set; }
        public Visible2 visible { get; set; }
        public string gif_ids { get; set; }
        public int source_type { get; set; }
        public int biz_feature { get; set; }
        public int comments_count { get; set; }
        public int userType { get; set; }
        public int[] biz_ids { get; set; }
        public string idstr { get; set; }
        public object[] text_tag_tips { get; set; }
        public string created_at { get; set; }
        public string mid { get; set; }
        public int hide_hot_flow { get; set; }
        public int pending_approval_count { get; set; }
        public string in_reply_to_screen_name { get; set; }
        public int pic_num { get; set; }
        public bool is_paid { get; set; }
        public int reposts_count { get; set; }
        public int reward_exhibition_type { get; set; }
        public bool favorited { get; set; }
        public bool can_edit { get; set; }
        public int textLength { get; set; }
        public bool truncated { get; set; }
        public NumberDisplayStrategy2 number_display_strategy { get; set; }
        public int source_allowclick { get; set; }
        public int show_additional_indication { get; set; }
        public int appid { get; set; }
        public CommentManageInfo2 comment_manage_info { get; set; }
        public User2 user { get; set; }
        public int more_info_type { get; set; }
        public int weibo_position { get; set; }
        public int show_attitude_bar { get; set; }
        public UrlStruct2[] url_struct { get; set; }
        public PageInfo page_info { get; set; }
        public int created_timestamp { get; set; }
        public string bid { get; set; }
        public int like_count { get; set; }
        public int attitudes_status { get; set; }
    }

    /// <summary>
    /// One entry of a page's card_group. It carries post fields typed with the unsuffixed helpers,
    /// plus card data (mod_type, type, card, mark, topic_struct, cardid, card_type) and an optional
    /// nested mblog.
    /// </summary>
    public class CardGroup
    {
        public bool isLongText { get; set; }
        public string in_reply_to_status_id { get; set; }
        public object[] pic_ids { get; set; }
        public string pic_types { get; set; }
        public Annotation[] annotations { get; set; }
        public int mblogtype { get; set; }
        public string source { get; set; }
        public int attitudes_count { get; set; }
        public string rid { get; set; }
        public int positive_recom_flag { get; set; }
        public int is_show_bulletin { get; set; }
        public int hide_flag { get; set; }
        public int repost_type { get; set; }
        public AlchemyParams alchemy_params { get; set; }
        public int mlevel { get; set; }
        public string in_reply_to_user_id { get; set; }
        public int hasActionTypeCard { get; set; }
        /// <summary>
        /// object, as in User.id, so Newtonsoft stores a JSON integer as a long and a JSON string
        /// as a string; code reading it must check which one it got.
        /// </summary>
        public object id { get; set; }
        public string text { get; set; }
        public int mblog_vip_type { get; set; }
        public int content_auth { get; set; }
        public Visible visible { get; set; }
        public string gif_ids { get; set; }
        public int source_type { get; set; }
        public int biz_feature { get; set; }
        public int comments_count { get; set; }
        public int userType { get; set; }
        public string idstr { get; set; }
        public object[] text_tag_tips { get; set; }
        public string created_at { get; set; }
        public string mid { get; set; }
        public int pending_approval_count { get; set; }
        public string in_reply_to_screen_name { get; set; }
        public int pic_num { get; set; }
        public bool is_paid { get; set; }
        public int reposts_count { get; set; }
        public int reward_exhibition_type { get; set; }
        public bool favorited { get; set; }
        public bool can_edit { get; set; }
        public bool truncated { get; set; }
        public NumberDisplayStrategy number_display_strategy { get; set; }
        public int source_allowclick { get; set; }
        public int show_additional_indication { get; set; }
        public int appid { get; set; }
        public CommentManageInfo comment_manage_info { get; set; }
        public User user { get; set; }
        public int more_info_type { get; set; }
        public int weibo_position { get; set; }
        public int show_attitude_bar { get; set; }
        public UrlStruct[] url_struct { get; set; }
        public int created_timestamp { get; set; }
        public string bid { get; set; }
        public int like_count { get; set; }
        public int attitudes_status { get; set; }
        public string mod_type { get; set; }
        public int type { get; set; }
        public Card card { get; set; }
        public string mark { get; set; }
        public TopicStruct[] topic_struct { get; set; }
        public string cardid { get; set; }
        /// <summary>
        /// Nullable, so a card without card_type, or with null, reads as null instead of throwing.
        /// </summary>
        public int? card_type { get; set; }
        /// <summary>
        /// Null when the JSON has no mblog for this card.
        /// </summary>
        public Mblog mblog { get; set; }
    }

    /// <summary>
    /// One page of the feed: the cursors and page numbers sit beside the card_group array.
    /// </summary>
    public class AtmeCards
    {
        public string cate { get; set; }
        public string mod_type { get; set; }
        public int maxPage { get; set; }
        public int page { get; set; }
        public string url { get; set; }
        public string previous_cursor { get; set; }
        /// <summary>
        /// A string, the same type as the nextCursor parameter of getAtmeTimeline, so its value can
        /// be passed there unchanged.
        /// </summary>
        public string next_cursor { get; set; }
        public bool loadMore { get; set; }
        public CardGroup[] card_group { get; set; }

        /// <summary>
        /// Does not return the page. On success it calls callBack with the first deserialized page.
        /// On any failure it shows the exception message and never calls callBack, so the caller
        /// gets no other signal.
        /// </summary>
        public void getAtmeTimeline(Action<AtmeCards> callBack, string nextCursor = "0")
        {
            // nextCursor is inserted into the query string as given, with no URL encoding; with
            // the default "0" the URL ends in next_cursor=0. The lambda runs on the CallBackData
            // that submit delivers.
            Weibo.MainForm.submit($"https://m.weibo.cn/msg/atme?author=&type=&subtype=allWB&format=cards&next_cursor={nextCursor}", (Pellerio.AsyncRequest.CallBackData cbData) =>
            {

                try
                {
                    // The body must be a JSON array. A single object throws, null content throws
                    // an ArgumentNullException, and an empty body yields a null array, which fails
                    // at the indexing below; the catch handles each case.
                    var raws = JsonConvert.DeserializeObject<AtmeCards[]>(cbData.content);
                    // Each MessageBox.Show is modal and blocks until it is dismissed, so callBack
                    // runs only after the user has closed all three boxes.
                    System.Windows.Forms.MessageBox.Show("OK");
                    // This line reads index 0 of raws, then the first card of its group and that
                    // card's mblog. An empty array throws and goes to the catch; an empty or missing
                    // group, or a card with no mblog, shows an empty box and the page goes on.
                    System.Windows.Forms.MessageBox.Show(raws[0].card_group?.FirstOrDefault()?.mblog?.idstr);
                    System.Windows.Forms.MessageBox.Show("OK");

                    // Only element 0 is used; any further pages in the array are ignored.
                    var raw = raws[0];
                    // Overwrites any cate value the JSON supplied.
                    raw.cate = "atme";
                    // Inside the try, so an exception thrown by callBack, or a null callBack, is
                    // also caught and shown as a message box.
                    callBack(raw);
                }
                catch(Exception e)
                {
                    // Shows only the message text; the exception is not rethrown and callBack is
                    // not called.
                    System.Windows.Forms.MessageBox.Show(e.Message);
                }
            }, true, "", null, null, "utf-8", null);
        }
    }
}

namespace Weibo_Atme
{
    /// <summary>
    /// With no members, these classes take any JSON object and keep none of its properties, so the
    /// url_struct and topic_struct arrays yield one empty instance per element; a non-object value
    /// there throws.
    /// </summary>
    public class User3 { }
    public class Actionlog3 { }
    public class UrlStruct { }
    public class UrlStruct2 { }
    public class TopicStruct { }
}
