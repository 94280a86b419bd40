namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// An option shown by its text and stored by its value.
    /// </summary>
    public class TextValuePair
    {
        public string Text { get; set; }

        public string Value { get; set; }
    }
}
