namespace Queue.Helper.Enum
{
    /// <summary>
    /// What a transfer record tells of a ticket.
    /// </summary>
    public enum RecordType
    {
        Call = 1,
        ReCall = 2,
        Processed = 3,
        Apprised = 4,
        Finish = 5
    }
}
