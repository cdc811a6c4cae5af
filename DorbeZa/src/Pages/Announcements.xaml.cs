/*
 * Fetches the announcement topics from the forum server as JSON, turns them into AnnouncementData
 * objects and binds them to the page's list. Clicking an entry opens that topic's forum page in
 * the default browser. PostData and AnnouncementData are plain data holders whose property names
 * match the JSON keys, so Newtonsoft.Json fills them by name. Every value is kept as a string,
 * numeric ids included, and each announcement nests the data of one post under post_data.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for Announcements.xaml
    /// </summary>
    public partial class Announcements : Page
    {
        public ICollection<AnnouncementData> AnnouncementsData;
        public Announcements()
        {
            InitializeComponent();

            // The download runs in the background, so the page shows at once and the list fills
            // in when the server answers. A network or parse error is logged and the list stays
            // empty.
            var client = new WebClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                // The client is used for this single request only, so it is disposed as soon as
                // the request completes, whether or not it succeeded.
                client.Dispose();
                // Reading e.Result when e.Error is set throws, so the error is checked and logged
                // first.
                if (e.Error != null)
                {
                    ODIF.ErrorHandling.LogError(this, new ODIF.Error(e.Error));
                    return;
                }
                try
                {
                    // The body must be a JSON array at the top level, because a single object
                    // can't be read into a collection. If the body is the literal null, the result
                    // is null and the list is left empty.
                    var obj = JsonConvert.DeserializeObject<ICollection<AnnouncementData>>(e.Result);
                    // WebClient raises this event through the context of the thread that started
                    // the download, here the UI thread, so ItemsSource can be set directly.
                    AnnouncementList.ItemsSource = obj;
                }
                catch (JsonException error)
                {
                    ODIF.ErrorHandling.LogError(this, new ODIF.Error(error));
                }
            };
            // The address goes through Global.ServerUrl before it is used.
            client.DownloadStringAsync(new System.Uri(ODIF.Global.ServerUrl(@"http://portal.example/ds4wCore.php?function=Announcements")));
        }


        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This relies on each clicked panel carrying, in its Tag, the AnnouncementData it
            // displays.
            var item = (sender as StackPanel).Tag as AnnouncementData;
            // The path ends in forum_id and then topic_id, so forum "4" with topic "17" opens
            // …/forum/4/17.
            Process.Start("https://portal.example/forum/" + item.forum_id + "/" + item.topic_id);

        }
    }
    public class PostData
    {
        public string post_id { get; set; }
        public string topic_id { get; set; }
        public string forum_id { get; set; }
        public string poster_id { get; set; }
        public string icon_id { get; set; }
        public string poster_ip { get; set; }
        public string post_time { get; set; }
        public string post_reported { get; set; }
        public string enable_bbcode { get; set; }
        public string enable_smilies { get; set; }
        public string enable_magic_url { get; set; }
        public string enable_sig { get; set; }
        public string post_username { get; set; }
        public string post_subject { get; set; }
        public string post_text { get; set; }
        public string post_checksum { get; set; }
        public string post_attachment { get; set; }
        public string bbcode_bitfield { get; set; }
        public string bbcode_uid { get; set; }
        public string post_postcount { get; set; }
        public string post_edit_time { get; set; }
        public string post_edit_reason { get; set; }
        public string post_edit_user { get; set; }
        public string post_edit_count { get; set; }
        public string post_edit_locked { get; set; }
        public string post_visibility { get; set; }
        public string post_delete_time { get; set; }
        public string post_delete_reason { get; set; }
        public string post_delete_user { get; set; }
    }
    /// <summary>
    /// One entry of the server's announcement array. The list's templates read these properties by
    /// name, so renaming one breaks both the JSON mapping and the display.
    /// </summary>
    public class AnnouncementData
    {
        public string topic_id { get; set; }
        public string forum_id { get; set; }
        public string icon_id { get; set; }
        public string topic_attachment { get; set; }
        public string topic_reported { get; set; }
        public string topic_title { get; set; }
        public string topic_poster { get; set; }
        public string topic_time { get; set; }
        public string topic_time_limit { get; set; }
        public string topic_views { get; set; }
        public string topic_status { get; set; }
        public string topic_type { get; set; }
        public string topic_first_post_id { get; set; }
        public string topic_first_poster_name { get; set; }
        public string topic_first_poster_colour { get; set; }
        public string topic_last_post_id { get; set; }
        public string topic_last_poster_id { get; set; }
        public string topic_last_poster_name { get; set; }
        public string topic_last_poster_colour { get; set; }
        public string topic_last_post_subject { get; set; }
        public string topic_last_post_time { get; set; }
        public string topic_last_view_time { get; set; }
        public string topic_moved_id { get; set; }
        public string topic_bumped { get; set; }
        public string topic_bumper { get; set; }
        public string poll_title { get; set; }
        public string poll_start { get; set; }
        public string poll_length { get; set; }
        public string poll_max_options { get; set; }
        public string poll_last_vote { get; set; }
        public string poll_vote_change { get; set; }
        public string topic_visibility { get; set; }
        public string topic_delete_time { get; set; }
        public string topic_delete_reason { get; set; }
        public string topic_delete_user { get; set; }
        public string topic_posts_approved { get; set; }
        public string topic_posts_unapproved { get; set; }
        public string topic_posts_softdeleted { get; set; }
        public string topic_solved { get; set; }
        /// <summary>
        /// The nested object is read from the same JSON, under the key post_data.
        /// </summary>
        public PostData post_data { get; set; }
    }
}
