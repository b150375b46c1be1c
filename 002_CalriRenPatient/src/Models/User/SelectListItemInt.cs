namespace CalriRen.Patient.Models.User
{
    /// <summary>
    /// Helper class for bindin Drop-down items
    /// </summary>
    public class SelectListItemInt
    {
        /// <summary>
        /// Text of the property
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Value of the protocol
        /// </summary>
        public int Value { get; set; }
    }
}
