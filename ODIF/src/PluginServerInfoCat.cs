namespace ODIF
{
    /// <summary>
    /// Stores informations about file categoryes from the plugin server.
    /// </summary>
    public class PluginServerInfoCat
    {
        #region Getters & Setters

        /// <summary>
        /// Property that stores the id which represents the category id.
        /// </summary>
        /// <value>
        /// ID which represents the category id.
        /// </value>
        public string id { get; set; }

        /// <summary>
        /// Represents the name of the current directory.
        /// </summary>
        /// <value>
        /// Represents the name of the current directory.
        /// </value>
        public string cat_dir { get; set; }

        /// <summary>
        /// Represents the name of the parent directory.
        /// </summary>
        /// <value>
        /// Represents the name of the parent directory.
        /// </value>
        public string cat_dir_parent { get; set; }

        /// <summary>
        /// Holds the id of the parent ODIF category.
        /// </summary>
        /// <value>
        /// The id of the parent ODIF category.
        /// </value>
        public string parent_id { get; set; }

        /// <summary>
        /// Holds the left value used to create the hierarchy.
        /// </summary>
        /// <value>
        /// Holds the left value used to create the hierarchy.
        /// </value>
        public string lft { get; set; }

        /// <summary>
        /// Holds the right value used to create the hierarchy.
        /// </summary>
        /// <value>
        /// Holds the right value used to create the hierarchy.
        /// </value>
        public string rgt { get; set; }

        /// <summary>
        /// Represents the depth level of the nesting.
        /// </summary>
        /// <value>
        /// Represents the depth level of the nesting.
        /// </value>
        public string level { get; set; }

        /// <summary>
        /// Stores the category title.
        /// </summary>
        /// <value>
        /// Stores the category title.
        /// </value>
        public string title { get; set; }

        /// <summary>
        /// Property that stores the alias of the category.
        /// </summary>
        /// <value>
        /// Stores the alias of the category.
        /// </value>
        public string alias { get; set; }

        /// <summary>
        /// Property that holds the current description of the category page.
        /// </summary>
        /// <value>
        /// Property that holds the current description of the category page.
        /// </value>
        public string description { get; set; }

        /// <summary>
        /// Property that holds a relative path to a category image.
        /// </summary>
        /// <value>
        /// Property that holds a relative path to a category image.
        /// </value>
        public string pic { get; set; }

        /// <summary>
        /// Used for access restriction purposes.
        /// </summary>
        /// <value>
        /// Used for access restriction purposes.
        /// </value>
        public string access { get; set; }

        /// <summary>
        /// Property holds a string that may contain a list of keywords
        /// The keywords presented are the keywords for every download or article inside of that category.
        /// </summary>
        /// <value>
        /// Property holds a string that may contain a list of keywords
        /// The keywords presented are the keywords for every download or article inside of that category.
        /// </value>
        public string metakey { get; set; }

        /// <summary>
        /// Property holds the description for every article or download inside of that category.
        /// This is used as a search engine metadata for better results.
        /// </summary>
        /// <value>
        /// Property holds the description for every article or download inside of that category.
        /// This is used as a search engine metadata for better results.
        /// </value>
        public string metadesc { get; set; }

        /// <summary>
        /// Not yet used.
        /// </summary>
        /// <value>
        /// Not yet used.
        /// </value>
        public string robots { get; set; }

        /// <summary>
        /// Holds the user id that created this file.
        /// </summary>
        /// <value>
        /// Holds the user id that created this file.
        /// </value>
        public string created_user_id { get; set; }

        /// <summary>
        /// Holds the creation time.
        /// </summary>
        /// <value>
        /// Holds the creation time.
        /// </value>
        public string created_time { get; set; }

        /// <summary>
        /// Holds the user id of the person that modified it.
        /// </summary>
        /// <value>
        /// Holds the user id of the person that modified it.
        /// </value>
        public string modified_user_id { get; set; }

        /// <summary>
        /// Holds the time of the last modification.
        /// </summary>
        /// <value>
        /// Holds the time of the last modification.
        /// </value>
        public string modified_time { get; set; }

        /// <summary>
        /// Represents the language of this category.
        /// Each category is written in a different language.
        /// </summary>
        /// <value>
        /// Represents the language of this category.
        /// Each category is written in a different language.
        /// </value>
        public string language { get; set; }

        /// <summary>
        /// How maney files are in this category.
        /// </summary>
        /// <value>
        /// How maney files are in this category.
        /// </value>
        public string notes { get; set; }

        /// <summary>
        /// How maney views this category has.
        /// </summary>
        /// <value>
        /// How maney views this category has.
        /// </value>
        public string views { get; set; }

        /// <summary>
        /// undocumented.
        /// </summary>
        /// <value>
        /// undocumented.
        /// </value>
        public string @params { get; set; }

        /// <summary>
        /// Not used yet.
        /// </summary>
        /// <value>
        /// Not used yet.
        /// </value>
        public string password { get; set; }

        /// <summary>
        /// Not used yet.
        /// </summary>
        /// <value>
        /// Not used yet.
        /// </value>
        public string password_md5 { get; set; }

        /// <summary>
        /// Ordering of the category.
        /// </summary>
        /// <value>
        /// Ordering of the category.
        /// </value>
        public string ordering { get; set; }

        /// <summary>
        /// Depreceated. Use access instead.
        /// </summary>
        /// <value>
        /// Depreceated. Use access instead.
        /// </value>
        public string published { get; set; }

        /// <summary>
        /// If this category is currently edited.
        /// </summary>
        /// <value>
        /// If this category is currently edited.
        /// </value>
        public string checked_out { get; set; }

        /// <summary>
        /// Time of last file edit.
        /// </summary>
        /// <value>
        /// Time of last file edit.
        /// </value>
        public string checked_out_time { get; set; }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <value>
        /// Not used.
        /// </value>
        public string asset_id { get; set; }

        /// <summary>
        /// Hierarchical store of the Plugin category.
        /// </summary>
        /// <value>
        /// Hierarchical store of the Plugin category.
        /// </value>
        public PluginServerInfoCat category { get; set; }

        #endregion Getters & Setters
    }
}
