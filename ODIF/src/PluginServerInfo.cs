/*
 * Holds one plugin record from the plugin server, mostly as strings, and fills it by downloading a
 * versionCheck query for file_id and letting Json.NET populate this same object. The id
 * constructor runs that fetch either inline or on a new thread via UpdateInfo, and a successful
 * fetch raises PluginServerInfoReceived. version parses release, and DownloadURL builds a path
 * from the nested category chain plus the file's id and alias. Download or parse errors are
 * swallowed, leaving earlier values in place.
 */
namespace ODIF
{
    using System;
    using System.Net;
    using System.Threading;

    using Newtonsoft.Json;

    /// <summary>
    /// Stores all information of a plugin on the plugin server
    /// </summary>
    public class PluginServerInfo
    {
        public PluginServerInfo()
        {
        }

        public PluginServerInfo(int pluginID, bool @async = false)
        {
            // Set before fetching because the query string is built from file_id.
            this.file_id = pluginID;

            if (@async)
            {
                this.UpdateInfo();
            }
            else
            {
                this.performUpdate();
            }
        }

        #region Getters & Setters

        public int file_id { get; set; }
        public string file_title { get; set; }
        public string file_alias { get; set; }
        public string description { get; set; }
        public string description_long { get; set; }
        public string file_pic { get; set; }
        public string thumbnail { get; set; }
        public string thumbnail2 { get; set; }
        public string thumbnail3 { get; set; }
        public string images { get; set; }
        public string price { get; set; }
        public string release { get; set; }

        /// <summary>
        /// Parsed afresh on every read. Version needs two to four numeric parts, so release "2.1.3"
        /// gives 2.1.3, while null, "2" or "beta" throw and fall back to new Version(), which is
        /// 0.0.
        /// </summary>
        public Version version
        {
            get
            {
                try
                {
                    return new Version(release);
                }
                catch
                {
                    return new Version();
                }
            }
        }

        public string file_language { get; set; }
        public string system { get; set; }
        public string license { get; set; }
        public string url_license { get; set; }
        public string license_agree { get; set; }
        public string size { get; set; }
        public string date_added { get; set; }
        public string file_date { get; set; }
        public string publish_from { get; set; }
        public string publish_to { get; set; }
        public string use_timeframe { get; set; }
        public string url_download { get; set; }
        public string preview_filename { get; set; }
        public string other_file_id { get; set; }
        public string md5_value { get; set; }
        public string sha1_value { get; set; }
        public string extern_file { get; set; }
        public string extern_site { get; set; }
        public string mirror_1 { get; set; }
        public string mirror_2 { get; set; }
        public string extern_site_mirror_1 { get; set; }
        public string extern_site_mirror_2 { get; set; }
        public string url_home { get; set; }
        public string author { get; set; }
        public string url_author { get; set; }
        public string created_by { get; set; }
        public string created_id { get; set; }
        public string created_mail { get; set; }
        public string modified_by { get; set; }
        public string modified_id { get; set; }
        public string DateTime { get; set; }
        public string submitted_by { get; set; }
        public string set_aup_points { get; set; }
        public string downloads { get; set; }
        public string cat_id { get; set; }
        public string notes { get; set; }
        public string changelog { get; set; }
        public string password { get; set; }
        public string password_md5 { get; set; }
        public string views { get; set; }
        public string tags { get; set; }
        public string metakey { get; set; }
        public string metadesc { get; set; }
        public string robots { get; set; }
        public string update_active { get; set; }
        public string custom_field_1 { get; set; }
        public string custom_field_2 { get; set; }
        public string custom_field_3 { get; set; }
        public string custom_field_4 { get; set; }
        public string custom_field_5 { get; set; }
        public string custom_field_6 { get; set; }
        public string custom_field_7 { get; set; }
        public string custom_field_8 { get; set; }
        public string custom_field_9 { get; set; }
        public string custom_field_10 { get; set; }
        public string custom_field_11 { get; set; }
        public string custom_field_12 { get; set; }
        public string custom_field_13 { get; set; }
        public string custom_field_14 { get; set; }
        public string access { get; set; }
        public string language { get; set; }
        public string ordering { get; set; }
        public string published { get; set; }
        public string checked_out { get; set; }
        public string checked_out_time { get; set; }
        public int asset_id { get; set; }

        /// <summary>
        /// Rebuilt on every read from category and the file fields; nothing is stored.
        /// </summary>
        public string DownloadURL
        {
            get
            {
                return buildDownloadURL();
            }
        }

        #endregion Getters & Setters

        #region Events

        /// <summary>
        /// Occurs once information has been recived from the plugin server.
        /// </summary>
        public event EventHandler PluginServerInfoReceived;

        #endregion Events

        public PluginServerInfoCat category { get; set; }

        /// <summary>
        /// Appends one "/id-alias" segment per category, following each nested category until a
        /// null one, and then the file's own "/file_id-file_alias" segment. For a category 3
        /// "input" that holds category 7 "pads", and file 12 "axis", the path ends in
        /// "/3-input/7-pads/12-axis". Null ids or aliases concatenate as empty text.
        /// </summary>
        private string buildDownloadURL()
        {
            string urlString = "https://downloads.example/downloads/summary";

            PluginServerInfoCat cat = this.category;
            while (cat != null)
            {
                urlString = urlString + "/" + cat.id + "-" + cat.alias;
                cat = cat.category;
            }
            urlString = urlString + "/" + this.file_id + "-" + this.file_alias;

            return urlString;
        }

        /// <summary>
        /// Each call starts a new foreground thread. Overlapping calls write into this same object
        /// at once, and the process waits for a pending fetch before it exits.
        /// </summary>
        public void UpdateInfo()
        {
            Thread asyncUpdateInfo = new Thread(new ThreadStart(this.performUpdate));
            asyncUpdateInfo.Start();
        }

        /// <summary>
        /// PopulateObject copies only the members the JSON contains onto this instance, so absent
        /// members keep their earlier values. file_id and asset_id are ints, so a non-numeric value
        /// in either throws; members read before it stay set and the event is skipped.
        /// </summary>
        private void performUpdate()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    JsonConvert.PopulateObject(client.DownloadString(Global.ServerUrl("http://downloads.example/CloudInterface/core.php?function=versionCheck&id=" + this.file_id)), this);
                }

                // Raised only after a successful populate, on whichever thread ran the fetch. An
                // exception thrown by a handler is swallowed by the same catch.
                if (this.PluginServerInfoReceived != null)
                {
                    PluginServerInfoReceived(this, EventArgs.Empty);
                }
            }
            catch
            {
            }
        }
    }
}
