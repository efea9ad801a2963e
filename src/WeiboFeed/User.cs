/*
 * Describes a feed account as plain settable properties, used by Data, CardGroup and
 * RetweetedStatus.
 */
namespace WeiboFeed
{
    public class User
    {
        public string id { get; set; }
        public string screen_name { get; set; }
        public string profile_image_url { get; set; }
        public string profile_url { get; set; }
        /// <summary>
        /// statuses_count, followers_count and follow_count are strings, so they must be parsed
        /// before comparison.
        /// </summary>
        public string statuses_count { get; set; }
        public string verified_reason { get; set; }
        /// <summary>
        /// Flags are bool? and ranks int?, so an absent value stays null instead of reading as
        /// false or zero.
        /// </summary>
        public bool? close_blue_v { get; set; }
        public string description { get; set; }
        public string gender { get; set; }
        public int? mbtype { get; set; }
        public int? urank { get; set; }
        public int? mbrank { get; set; }
        public bool? follow_me { get; set; }
        public bool? following { get; set; }
        public string followers_count { get; set; }
        public string follow_count { get; set; }
        public string cover_image_phone { get; set; }
        public string avatar_hd { get; set; }
        public bool? like { get; set; }
        public bool? like_me { get; set; }
    }
}
