/*
 * Declares the object shapes of a feed response. A Data root carries a statuses array, a cards
 * list with its cardlistInfo, paging cursors and a user. Reposted content nests as RetweetedStatus
 * with a PageInfo, whose MediaInfo, Urls and VideoDetails describe a video's streams. The classes
 * hold no logic except RetweetedStatus.plaintext, which derives tag-free text from text on every
 * read.
 */
using Htmls;
using Weibo;
using System.Text.RegularExpressions;

namespace WeiboFeed
{
    /// <summary>
    /// Stream locations for one video; duration is a double, so fractional values are kept.
    /// </summary>
    public class MediaInfo
    {
        public string stream_url { get; set; }
        public string stream_url_hd { get; set; }
        public double duration { get; set; }
    }

    /// <summary>
    /// Each property holds the address of one encoding variant; strings default to null, so a
    /// variant that is never set stays null.
    /// </summary>
    public class Urls
    {
        public string mp4_720p_mp4 { get; set; }
        public string mp4_hd_mp4 { get; set; }
        public string mp4_ld_mp4 { get; set; }
        public string hevc_mp4_hd { get; set; }
    }

    public class VideoDetails
    {
        /// <summary>
        /// Nullable, so a missing size or bitrate stays null rather than reading as zero.
        /// </summary>
        public int? size { get; set; }
        public int? bitrate { get; set; }
        public string label { get; set; }
    }

    public class PageInfo
    {
        public string type { get; set; }
        public string page_url { get; set; }
        public string url_ori { get; set; }
        public string page_title { get; set; }
        public string content1 { get; set; }
        public string object_id { get; set; }
        public string title { get; set; }
        public string content2 { get; set; }
        public string video_orientation { get; set; }
        /// <summary>
        /// play_count is text, not a number, so callers that compare or sum plays must parse it
        /// first.
        /// </summary>
        public string play_count { get; set; }
        public MediaInfo media_info { get; set; }
        public Urls urls { get; set; }
        public VideoDetails video_details { get; set; }
    }


    public class RetweetedStatus
    {
        public string created_at { get; set; }
        public string id { get; set; }
        public string mid { get; set; }
        public string text { get; set; }

        /// <summary>
        /// Recomputed on every read and never cached. A new HtmlToText converts text, then the
        /// regex deletes any remaining &lt;...&gt; run, so "a&lt;b&gt;c&lt;/b&gt;" left after
        /// conversion becomes "ac". Repeated reads repeat the whole conversion.
        /// </summary>
        public string plaintext
        {
            get
            {
                // The converted form is not written back, so text keeps the feed's original markup.
                string converted = new HtmlToText().Convert(text);
                return Regex.Replace(converted, "<[^>]+>", "", RegexOptions.Singleline);
            }
        }

        public int? textLength { get; set; }
        public string source { get; set; }
        public bool? favorited { get; set; }

        public string[] pic_ids { get; set; }
        public string pic_types { get; set; }

        public User user { get; set; }
        /// <summary>
        /// Counts are strings as received, so they need parsing before any arithmetic.
        /// </summary>
        public string reposts_count { get; set; }
        public string comments_count { get; set; }
        public string attitudes_count { get; set; }
        public string mlevelSource { get; set; }
        public string cardid { get; set; }
        public string bid { get; set; }
        public string edit_count { get; set; }
        public string edit_at { get; set; }
        public PageInfo page_info { get; set; }
    }
    /// <summary>
    /// Declares no members of its own, so every field of a status comes from Mblog.
    /// </summary>
    public class Status : Mblog
    { }

    public class Data
    {
        public int errno { get; set; }
        public string msg { get; set; }
        public Status[] statuses { get; set; }
        public bool? hasvisible { get; set; }
        /// <summary>
        /// Each paging value appears twice, plain and with a _str suffix, and both forms are
        /// strings here; paging code should read one form consistently.
        /// </summary>
        public string previous_cursor { get; set; }
        public string next_cursor { get; set; }
        public string previous_cursor_str { get; set; }
        public string next_cursor_str { get; set; }
        public int? total_number { get; set; }
        public int? interval { get; set; }
        public int? uve_blank { get; set; }
        public string since_id { get; set; }
        public string since_id_str { get; set; }
        public string max_id { get; set; }
        public string max_id_str { get; set; }
        public int? has_unread { get; set; }
        public string page { get; set; }
        public Card[] cards { get; set; }
        public CardlistInfo cardlistInfo { get; set; }
        public User user { get; set; }
    }

    /// <summary>
    /// One entry of a card group; user and mblog default to null, so entries that lack them must be
    /// checked before use.
    /// </summary>
    public class CardGroup
    {
        public int card_type { get; set; }
        public string pic { get; set; }
        public string itemid { get; set; }
        public string scheme { get; set; }
        public string desc { get; set; }
        public string desc1 { get; set; }
        public string desc2 { get; set; }
        public string icon { get; set; }
        public string desc_extr { get; set; }
        public User user { get; set; }
        public Mblog mblog { get; set; }
    }

    /// <summary>
    /// Paging and display data for a card list; its since_id is a separate field from
    /// Data.since_id.
    /// </summary>
    public class CardlistInfo
    {
        public int can_shared { get; set; }
        public int total { get; set; }
        public int show_style { get; set; }
        public string title_top { get; set; }
        public string page_type { get; set; }
        public string page { get; set; }
        public string since_id { get; set; }

    }
}
