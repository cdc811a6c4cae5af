/*
 * Describes one downloadable listing entry as a set of text fields. It links to the running
 * program only through isInstalled, which looks for a loaded plugin whose server ID matches this
 * entry's file_id. Every scalar field is a string, including counts, sizes and dates, so callers
 * parse them as needed. CategoryListing bundles a list of these entries with their category and
 * that category's child categories.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ODIF
{
    /// <summary>
    /// Property names are lowercase with underscores. When bound by Newtonsoft.Json's default
    /// settings, each property reads the key of the same name, so renaming a property changes which
    /// key fills it.
    /// </summary>
    public class DLFile
    {
        public string file_id { get; set; }
        public string file_title { get; set; }
        public string file_alias { get; set; }
        public string description { get; set; }
        public string description_long { get; set; }
        public string file_pic { get; set; }
        public string thumbnail { get; set; }
        public string thumbnail2 { get; set; }
        public string thumbnail3 { get; set; }
        /// <summary>
        /// This is the only list-typed field, and it stays null unless something assigns it, so
        /// check it before iterating.
        /// </summary>
        public List<string> images { get; set; }
        public string price { get; set; }
        public string release { get; set; }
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
        public string modified_date { get; set; }
        public string submitted_by { get; set; }
        public string set_aup_points { get; set; }
        /// <summary>
        /// Downloads and views are held as text, so ordering or summing them needs a numeric parse
        /// first; for example, "9" sorts after "10" as a string.
        /// </summary>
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
        public string asset_id { get; set; }
        public string summaryURL { get; set; }
        public string detailsURL { get; set; }
        public string downloadURL { get; set; }
        public string fileURL { get; set; }

        /// <summary>
        /// The value is recomputed on every read by scanning Global.Plugins. The match is an exact
        /// string comparison of PluginServerID's ToString text against file_id, so an ID of 42
        /// matches "42" but not "042" or " 42".
        /// </summary>
        public bool isInstalled {
            get {
                return Global.Plugins.Where(p => p.PluginServerID.ToString() == file_id).Count() > 0;
            }
        }

        /// <summary>
        /// Lists and combo boxes that show the object directly display its title.
        /// </summary>
        public override string ToString()
        {
            return file_title;
        }
    }

    /// <summary>
    /// Groups one category's entries with its direct child categories; any of the three members
    /// stays null until it is assigned.
    /// </summary>
    public class CategoryListing
    {
        public List<DLFile> files { get; set; }
        public DLCategory category { get; set; }
        public List<DLCategory> children { get; set; }
    }

}
