namespace RALDARA.Utilities.Collections
{
    /// <summary>
    /// Struct containing two string values, a token type (tag) and the value contained in the token
    /// </summary>
    public struct TagValuePair
    {
        /// <summary>
        /// The token type of the tag anme, value combination this structure references to
        /// </summary>
        public string Tag;
        /// <summary>
        /// The data contained in this tag, value combination this structure references to
        /// </summary>
        public string Value;
    }
}
