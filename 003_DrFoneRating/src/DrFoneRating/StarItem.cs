/*
 * One remapping entry from the star-info download, named after the server's JSON fields.
 */
namespace DrFone.OnlineRating
{
    class StarItem
    {
        public string name { set; get; }

        public int old_value { set; get; }

        public int new_value { set; get; }

        public int percent { set; get; }
    }
}
