namespace PrinoVex.Forensic.Common
{
    public class AggregationResponse
    {
        /// <summary>
        /// Describes custome name for aggregation response.
        /// EX: Invalide... , Ready for ... , Hold ...
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Value is left null until set by the caller.
        /// </summary>
        public AggregationResponse(string Name)
        {
            this.Name = Name;
        }

    }
}
