/*
 * Holds one category record as a flat set of string properties, along with object links to its
 * parent, its child categories and its files. Nothing here converts or checks values: ids, counts
 * and times all stay strings, and only picURL is computed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ODIF
{
    public class DLCategory
    {
        public string id { get; set; }
        public string cat_dir { get; set; }
        public string cat_dir_parent { get; set; }
        public string parent_id { get; set; }
        public string lft { get; set; }
        public string rgt { get; set; }
        public string level { get; set; }
        public string title { get; set; }
        public string alias { get; set; }
        public string description { get; set; }
        public string pic { get; set; }
        /// <summary>
        /// Appends pic to a fixed image-folder URL, so a null or empty pic yields the bare folder
        /// URL.
        /// </summary>
        public string picURL { get { return "https://downloads.example/images/jdownloads/catimages/" + pic; } }
        public string access { get; set; }
        public string metakey { get; set; }
        public string metadesc { get; set; }
        public string robots { get; set; }
        public string created_user_id { get; set; }
        public string created_time { get; set; }
        public string modified_user_id { get; set; }
        public string modified_time { get; set; }
        public string language { get; set; }
        public string notes { get; set; }
        public string views { get; set; }
        /// <summary>
        /// The @ only lets a C# keyword serve as a name, so Json.NET reads and writes this as
        /// "params".
        /// </summary>
        public string @params { get; set; }
        public string password { get; set; }
        public string password_md5 { get; set; }
        public string ordering { get; set; }
        public string published { get; set; }
        public string checked_out { get; set; }
        public string checked_out_time { get; set; }
        public string asset_id { get; set; }
        /// <summary>
        /// When parent and children are both filled in, the objects refer to each other.
        /// </summary>
        public DLCategory parent { get; set; }
        public List<DLCategory> children { get; set; }
        public List<DLFile> files { get; set; }
    }
}
