// Stand-in for the outside library pelmefen.SmallReportRenderer, which no registry serves: it holds
// only the DataItem that DnsLookup's reports are made of, a named value, and renders nothing.

namespace pelmefen.SmallReportRenderer
{
    /// <summary>
    /// One line of a report: a name and its value
    /// </summary>
    public class DataItem
    {
        public DataItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
