namespace NewOrderBox
{
    /// <summary>
    /// One contract-search result: ID is the symbol that is loaded when the row is chosen, Name the
    /// product text shown beside it.
    /// </summary>
    public class SymbolLookupData
    {
        public SymbolLookupData(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public string ID { get; set; }

        public string Name { get; set; }
    }
}
