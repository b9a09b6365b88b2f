/*
 * One symbol lookup result: an ID that is passed to the second lookup when chosen, and a Name
 * shown as list text and copied into the box on Enter.
 */
namespace Quote
{
    public class SymbolLookupData
    {
        private string _id;

        private string _name;

        /// <summary>
        /// Quote 搜尋
        /// </summary>
        /// <param name="id">英文</param>
        /// <param name="name">名稱</param>
        public SymbolLookupData(string id, string name)
        {
            // The properties are plain get/set with no checks, so null values are stored as given.
            this.ID = id;
            this.Name = name;
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
