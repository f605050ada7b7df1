using System.Windows;

using System.DirectoryServices;
using System.Web;

// ReSharper disable once CheckNamespace
namespace RalbeTo
{
    /// <summary>
    /// One editable lookup rule; Order sets its position when saved.
    /// </summary>
    public class ContactLookupSource
    {
        public int Order { get; set; }
        public string RegExp { get; set; }

        /// <summary>
        /// Default "$0" keeps the whole regex match unchanged when the rule is applied.
        /// </summary>
        private string replace = "$0";
        public string Replace
        {
            set
            {
                replace = value;
            }
            get
            {
                return this.replace;
            }
        }
        public ContactLookup.DatasourceType Source { get; set; }
        public int CutDigits { get; set; }
    }

    public class ContactLookupSourceEnum
    {
        public ContactLookup.DatasourceType Key { get; set; }
        public string Value { get; set; }
    }
}
