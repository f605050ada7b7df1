namespace RalbeTo
{
    /// <summary>
    /// Lookup class derived from ContactLookup. The second constructor keeps the given key in
    /// APIKey.
    /// </summary>
    class ContactLookupKlicktel : ContactLookup
    {
        private string APIKey;

        public ContactLookupKlicktel()
        {
        }

        public ContactLookupKlicktel(string APIKey)
            : this()
        {
            this.APIKey = APIKey;
        }

        public override Address Search(string strTelNumber)
        {
            Address resultAddress = new Address();

            return resultAddress;
        }
    }
}
