namespace RendaDex.Media.Model.API
{
    /// <summary>
    /// The body of an API call: the device(s) to show on, and the ticket to announce when Call.
    /// </summary>
    public class QueueAPIModel
    {
        public string DeviceId { get; set; }
        public bool Call { get; set; }
        public string Ticket { get; set; }
        public string Window { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
