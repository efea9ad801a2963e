// Stand-in for the remote social-network service, which cannot be reached from here: a small HTTP
// server on 127.0.0.1 answering the addresses the program calls, written from its callers' URLs,
// parameters and reply models. State lives in memory, seeded with a little data; every reply is
// computed from it. Sign-in stand-in: any non-empty Cookie header is the signed-in user, whose st
// /api/config gives; a write whose st does not match is refused with ok 0 and a msg.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class User
    {
        public long id;
        public string screen_name;
        public string remark = "";
    }

    public class Comment
    {
        public long id;
        public User user;
        public string text;
        public DateTime created;
        public List<Comment> replies = new List<Comment>();
    }

    public class Post
    {
        public long id;
        public User user;
        public string text;
        public string source = "iPhone客户端";
        public DateTime created;
        public int visible;
        public int attitudes;
        public Post repostOf;
        public bool hasVideo;
        public List<Comment> comments = new List<Comment>();
    }

    public class FriendGroup
    {
        public string gid;
        public string name;
        public HashSet<long> members = new HashSet<long>();
    }

    public class StandInServer
    {
        public const int PageSize = 3;

        public readonly User me;
        public readonly List<User> users = new List<User>();
        public readonly List<Post> posts = new List<Post>();
        public readonly List<FriendGroup> groups = new List<FriendGroup>();
        /// <summary>
        /// Channel containerid and name; "hot" lists every post by likes, "video" the posts with a
        /// video.
        /// </summary>
        public readonly Dictionary<string, string> channels = new Dictionary<string, string> { { "102803", "热门" }, { "102804", "视频" } };
        /// <summary>
        /// How long the video stream takes to send, so that a player reads it for a while.
        /// </summary>
        public int videoMilliseconds = 2000;
        /// <summary>
        /// Each request answered, as "METHOD path?query body".
        /// </summary>
        public readonly List<string> requests = new List<string>();

        private readonly HttpListener listener = new HttpListener();
        private long nextId = 6000;

        public StandInServer()
        {
            me = addUser(1001, "小白");
            User ming = addUser(1002, "小明"), hong = addUser(1003, "小红"), wang = addUser(1004, "老王");
            ming.remark = "明明";
            DateTime t = DateTime.Now.AddDays(-1);
            Post first = addPost(ming, "今天天气不错<img alt=\"[太开心]\" src=\"/face/1.png\"><br>出去走走", t, 12);
            addPost(hong, "推荐两个网站：<a href=\"https://example.com/a\">例子一</a> 和 <a href=\"https://example.org/b\">例子二</a> &amp; 更多", t.AddMinutes(10), 30);
            addPost(wang, "我拍的小视频", t.AddMinutes(20), 8).hasVideo = true;
            addPost(ming, "@小白 周末一起吃饭吗？", t.AddMinutes(30), 1);
            addPost(hong, "@小白 帮忙看看这篇", t.AddMinutes(40), 2);
            addPost(me, "我的第一条微博", t.AddMinutes(50), 5);
            addPost(wang, "@小白 生日快乐", t.AddMinutes(60), 3);
            addPost(ming, "@小白 @小红 出来玩", t.AddMinutes(70), 0);
            addPost(hong, "@小白 收到请回复", t.AddMinutes(80), 4);
            Comment good = addComment(first, hong, "写得好", t.AddMinutes(90));
            good.replies.Add(new Comment { id = nextId++, user = me, text = "回复@小红:谢谢", created = t.AddMinutes(91) });
            good.replies.Add(new Comment { id = nextId++, user = ming, text = "回复@小红:哈哈", created = t.AddMinutes(92) });
            addComment(first, me, "我也觉得", t.AddMinutes(93));
            addComment(first, wang, "真好", t.AddMinutes(94));
            addComment(first, ming, "明天也不错", t.AddMinutes(95));
            addPost(hong, "转发微博", t.AddMinutes(100), 0).repostOf = first;
            addPost(wang, "好天气", t.AddMinutes(110), 0).repostOf = first;
            addPost(me, "转发一下", t.AddMinutes(120), 0).repostOf = first;
            addPost(ming, "再转", t.AddMinutes(130), 0).repostOf = first;
            groups.Add(new FriendGroup { gid = "3001", name = "同学", members = { 1002, 1003 } });
            groups.Add(new FriendGroup { gid = "3002", name = "同事", members = { 1004 } });
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            new StandInServer().Start(port);
            Console.WriteLine("stand-in service on http://127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(() => handle(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public static string stOf(string cookie)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(cookie))).Replace("-", "").Substring(0, 6).ToLower();
            }
        }

        private User addUser(long id, string name)
        {
            User user = new User { id = id, screen_name = name };
            users.Add(user);
            return user;
        }

        private Post addPost(User user, string text, DateTime created, int attitudes)
        {
            Post post = new Post { id = nextId++, user = user, text = text, created = created, attitudes = attitudes };
            posts.Add(post);
            return post;
        }

        /// <summary>
        /// A post the signed-in user writes now.
        /// </summary>
        private Post write(string text, Post repostOf = null)
        {
            Post post = addPost(me, text, DateTime.Now, 0);
            post.source = "微博 weibo.com";
            post.repostOf = repostOf;
            return post;
        }

        private Comment addComment(Post post, User user, string text, DateTime created)
        {
            Comment comment = new Comment { id = nextId++, user = user, text = text, created = created };
            post.comments.Add(comment);
            return comment;
        }

        private void handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/media/"))
            {
                sendVideo(context.Response);
                return;
            }
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            NameValueCollection form = HttpUtility.ParseQueryString("");
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
            }
            string cookie = request.Headers["Cookie"] ?? "";
            object reply;
            int status = 200;
            lock (this)
            {
                requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery + " " + form);
                if (cookie == "")
                {
                    reply = path == "/api/config" ? (object)new { ok = 1, data = new { login = false, st = "" } } : fail("请先登录");
                }
                else if (request.HttpMethod == "POST" && form["st"] != stOf(cookie))
                {
                    reply = fail("st 校验失败，请重新登录");
                }
                else
                {
                    reply = route(path, query, form, cookie, "http://" + request.Url.Authority);
                }
            }
            if (reply == null)
            {
                status = 404;
                reply = fail("not found");
            }
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static object fail(string msg)
        {
            return new { ok = 0, msg = msg };
        }

        private object route(string path, NameValueCollection query, NameValueCollection form, string cookie, string host)
        {
            switch (path)
            {
                case "/api/config":
                    return new { ok = 1, data = new { login = true, st = stOf(cookie), uid = me.id.ToString() } };
                case "/profile/info":
                    return new { ok = 1, data = new { user = userJson(me), statuses = posts.Where(p => p.user == me).OrderByDescending(p => p.id).Select(p => postJson(p, host)) } };
                case "/api/config/list":
                    return new { ok = 1, data = new { groups = groups.Select(g => new { gid = g.gid, name = g.name }), channel = channels.Select(c => new { gid = c.Key, name = c.Value, type = "channel" }) } };
                case "/feed/group":
                    FriendGroup group = groups.FirstOrDefault(g => g.gid == query["gid"]);
                    return group == null ? fail("分组不存在") : feed(posts.Where(p => group.members.Contains(p.user.id)).OrderByDescending(p => p.id), query["max_id"], host);
                case "/api/feed/trendtop":
                    IEnumerable<Post> channel = query["containerid"] == "102804" ? posts.Where(p => p.hasVideo) : posts.OrderByDescending(p => p.attitudes);
                    return channels.ContainsKey(query["containerid"] ?? "") ? feed(channel.ToList(), query["max_id"], host) : fail("频道不存在");
                case "/index/feed":
                    return cards(posts.OrderByDescending(p => p.id), query["next_cursor"], host, false);
                case "/index/my":
                    return cards(posts.Where(p => p.user == me).OrderByDescending(p => p.id), query["next_cursor"], host, false);
                case "/msg/atme":
                    return atme(query, host);
                case "/comments/hotflow":
                    return commentList(findPost(query["id"]), query["max_id"], host);
                case "/api/comments/create":
                    return createComment(findPost(form["id"]), form["content"], form["dualPost"] == "1");
                case "/api/comments/reply":
                    return replyComment(findPost(form["id"]), form["cid"], form["content"], form["dualPost"] == "1");
                case "/comments/destroy":
                    return destroyComment(form["cid"]);
                case "/api/statuses/repostTimeline":
                    return repostList(findPost(query["id"]), query["page"], host);
                case "/api/statuses/repost":
                    return repost(findPost(form["id"]), form["content"], form["visible"], form["dualPost"] == "1", host);
                case "/api/statuses/update":
                    if (string.IsNullOrEmpty(form["content"]))
                    {
                        return fail("内容不能为空");
                    }
                    Post created = write(HttpUtility.HtmlEncode(form["content"]));
                    created.visible = toInt(form["visible"]);
                    return new { ok = 1, data = postJson(created, host) };
                case "/friendships/groups":
                    return friendGroups(toInt(query["uid"]));
                case "/friendships/groupscreate":
                    if (string.IsNullOrEmpty(form["name"]) || groups.Any(g => g.name == form["name"]))
                    {
                        return fail("分组名称为空或已存在");
                    }
                    FriendGroup newGroup = new FriendGroup { gid = (nextId++).ToString(), name = form["name"] };
                    groups.Add(newGroup);
                    return new { ok = 1, data = new { gid = newGroup.gid, name = newGroup.name } };
                case "/friendships/groupsMemberAdd":
                case "/friendships/groupsMemberDestory":
                    return groupMember(form["gid"], toInt(form["uid"]), path.EndsWith("Add"));
                case "/friendships/remarkUpdate":
                    User user = users.FirstOrDefault(u => u.id == toInt(form["uid"]));
                    if (user == null)
                    {
                        return fail("用户不存在");
                    }
                    user.remark = form["remark"] ?? "";
                    return new { ok = 1, data = userJson(user) };
            }
            return null;
        }

        private static int toInt(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number : 0;
        }

        private Post findPost(string id)
        {
            return posts.FirstOrDefault(p => p.id.ToString() == id);
        }

        private static JObject userJson(User user)
        {
            return JObject.FromObject(new { id = user.id, screen_name = user.screen_name, remark = user.remark, profile_image_url = "", statuses_count = 0, fansNum = 0 });
        }

        private JObject postJson(Post post, string host)
        {
            JObject json = JObject.FromObject(new
            {
                id = post.id,
                idstr = post.id.ToString(),
                mid = post.id.ToString(),
                text = post.text,
                created_at = post.created.ToString("MM-dd HH:mm"),
                source = post.source,
                user = userJson(post.user),
                comments_count = post.comments.Count,
                reposts_count = posts.Count(p => p.repostOf == post),
                attitudes_count = post.attitudes,
                visible = new { type = post.visible, list_id = 0 }
            });
            if (post.hasVideo)
            {
                json["page_info"] = JObject.FromObject(new
                {
                    type = "video",
                    page_title = post.user.screen_name + "的视频",
                    page_desc = post.text,
                    media_info = new { stream_url = host + "/media/" + post.id + ".mp4", duration = videoMilliseconds / 1000.0 }
                });
            }
            return json;
        }

        /// <summary>
        /// A card of a card list: the post itself, with the reposted post as its card.
        /// </summary>
        private JObject cardJson(Post post, string host, bool withMblog)
        {
            JObject json = postJson(post, host);
            json["card_type"] = 9;
            if (post.repostOf != null)
            {
                json["card"] = JObject.FromObject(new { page_title = "@" + post.repostOf.user.screen_name, page_desc = post.repostOf.text });
            }
            if (withMblog)
            {
                json["mblog"] = postJson(post, host);
            }
            return json;
        }

        /// <summary>
        /// One page from a newest-first list: cursor "0" or empty starts at the newest, any other
        /// at that id; the next cursor is the first id left out, "0" when none is.
        /// </summary>
        private static List<T> page<T>(IEnumerable<T> list, string cursor, Func<T, long> id, out string next)
        {
            List<T> all = list.ToList();
            long from;
            int start = long.TryParse(cursor, out from) && from > 0 ? all.FindIndex(item => id(item) == from) : 0;
            start = Math.Max(start, 0);
            List<T> result = all.Skip(start).Take(PageSize).ToList();
            next = start + PageSize < all.Count ? id(all[start + PageSize]).ToString() : "0";
            return result;
        }

        /// <summary>
        /// How many pages a list of count items fills, at least one.
        /// </summary>
        private static int pages(int count)
        {
            return Math.Max(1, (count + PageSize - 1) / PageSize);
        }

        private object feed(IEnumerable<Post> list, string maxId, string host)
        {
            string next;
            List<Post> result = page(list, maxId, p => p.id, out next);
            return new { ok = 1, data = new { statuses = result.Select(p => postJson(p, host)), max_id = next, max_id_str = next, total_number = list.Count() } };
        }

        private object cards(IEnumerable<Post> list, string cursor, string host, bool withMblog)
        {
            string next;
            List<Post> result = page(list, cursor, p => p.id, out next);
            return new[] { new { mod_type = "mod/pagelist", previous_cursor = "", next_cursor = next == "0" ? "" : next, card_group = result.Select(p => cardJson(p, host, withMblog)) } };
        }

        private object atme(NameValueCollection query, string host)
        {
            List<Post> mentions = posts.Where(p => p.text.Contains("@" + me.screen_name)).OrderByDescending(p => p.id).ToList();
            int maxPage = pages(mentions.Count);
            if (query["page"] == null)
            {
                string next;
                List<Post> result = page(mentions, query["next_cursor"], p => p.id, out next);
                int current = mentions.IndexOf(result.FirstOrDefault()) / PageSize + 1;
                return new[] { new { mod_type = "mod/pagelist", page = current, maxPage = maxPage, next_cursor = next == "0" ? "" : next, card_group = result.Select(p => cardJson(p, host, true)) } };
            }
            int number = Math.Max(1, toInt(query["page"]));
            return new[] { new { mod_type = "mod/pagelist", page = number.ToString(), maxPage = maxPage.ToString(), card_group = mentions.Skip((number - 1) * PageSize).Take(PageSize).Select(p => cardJson(p, host, true)) } };
        }

        private JObject commentJson(Comment comment, Comment root)
        {
            JObject json = JObject.FromObject(new
            {
                id = comment.id,
                rootid = root.id,
                text = comment.text,
                created_at = comment.created.ToString("MM-dd HH:mm"),
                source = "iPhone客户端",
                user = userJson(comment.user),
                like_count = 0,
                total_number = comment.replies.Count
            });
            json["comments"] = comment.replies.Count > 0 ? (JToken)new JArray(comment.replies.Select(r => commentJson(r, root))) : false;
            return json;
        }

        private object commentList(Post post, string maxId, string host)
        {
            if (post == null)
            {
                return fail("微博不存在");
            }
            string next;
            List<Comment> result = page(post.comments.OrderByDescending(c => c.id), maxId, c => c.id, out next);
            return new { ok = 1, data = new { data = result.Select(c => commentJson(c, c)), total_number = post.comments.Count, max_id = next, max_id_type = 0 } };
        }

        private object createComment(Post post, string content, bool alsoRepost)
        {
            if (post == null || string.IsNullOrEmpty(content))
            {
                return fail("评论失败");
            }
            Comment comment = addComment(post, me, HttpUtility.HtmlEncode(content), DateTime.Now);
            if (alsoRepost)
            {
                write(comment.text, post);
            }
            return new { ok = 1, data = new { id = comment.id } };
        }

        private object replyComment(Post post, string cid, string content, bool alsoRepost)
        {
            Comment root = post?.comments.FirstOrDefault(c => c.id.ToString() == cid || c.replies.Any(r => r.id.ToString() == cid));
            if (root == null || string.IsNullOrEmpty(content))
            {
                return fail("回复失败");
            }
            Comment target = root.id.ToString() == cid ? root : root.replies.First(r => r.id.ToString() == cid);
            Comment reply = new Comment { id = nextId++, user = me, text = "回复@" + target.user.screen_name + ":" + HttpUtility.HtmlEncode(content), created = DateTime.Now };
            root.replies.Add(reply);
            if (alsoRepost)
            {
                write(reply.text, post);
            }
            return new { ok = 1, data = new { id = reply.id } };
        }

        private object destroyComment(string cid)
        {
            foreach (Post post in posts)
            {
                foreach (Comment root in post.comments)
                {
                    List<Comment> owner = root.id.ToString() == cid ? post.comments : root.replies.Any(r => r.id.ToString() == cid) ? root.replies : null;
                    if (owner == null)
                    {
                        continue;
                    }
                    Comment comment = owner.First(c => c.id.ToString() == cid);
                    if (comment.user != me)
                    {
                        return fail("只能删除自己的评论");
                    }
                    owner.Remove(comment);
                    return new { ok = 1 };
                }
            }
            return fail("评论不存在");
        }

        private object repostList(Post post, string pageText, string host)
        {
            if (post == null)
            {
                return fail("微博不存在");
            }
            List<Post> reposts = posts.Where(p => p.repostOf == post).OrderByDescending(p => p.id).ToList();
            int number = Math.Max(1, toInt(pageText));
            int max = pages(reposts.Count);
            return new { ok = 1, data = new { data = reposts.Skip((number - 1) * PageSize).Take(PageSize).Select(p => postJson(p, host)), total_number = reposts.Count, hot_total_number = 0, max = max } };
        }

        private object repost(Post post, string content, string visible, bool alsoComment, string host)
        {
            if (post == null)
            {
                return fail("微博不存在");
            }
            string text = string.IsNullOrEmpty(content) ? "转发微博" : HttpUtility.HtmlEncode(content);
            Post created = write(text, post);
            created.visible = toInt(visible);
            if (alsoComment && !string.IsNullOrEmpty(content))
            {
                addComment(post, me, text, DateTime.Now);
            }
            return new { ok = 1, data = postJson(created, host) };
        }

        private object friendGroups(long uid)
        {
            return new
            {
                ok = 1,
                data = new
                {
                    lists = groups.Select(g => new { gid = g.gid, name = g.name }),
                    listed = new { uid = uid, lists = groups.Where(g => g.members.Contains(uid)).Select(g => new { id = g.gid, idstr = g.gid, gid = g.gid, name = g.name, mode = "private", visible = 0 }) }
                }
            };
        }

        private object groupMember(string gid, long uid, bool add)
        {
            FriendGroup group = groups.FirstOrDefault(g => g.gid == gid);
            if (group == null || !users.Any(u => u.id == uid))
            {
                return fail("分组或用户不存在");
            }
            if (add)
            {
                group.members.Add(uid);
            }
            else
            {
                group.members.Remove(uid);
            }
            return new { ok = 1 };
        }

        /// <summary>
        /// A blank clip, sent in pieces over videoMilliseconds.
        /// </summary>
        private void sendVideo(HttpListenerResponse response)
        {
            const int pieces = 10;
            byte[] piece = new byte[4096];
            response.ContentType = "video/mp4";
            response.ContentLength64 = piece.Length * pieces;
            try
            {
                for (int i = 0; i < pieces; i++)
                {
                    response.OutputStream.Write(piece, 0, piece.Length);
                    response.OutputStream.Flush();
                    Thread.Sleep(videoMilliseconds / pieces);
                }
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }
}
