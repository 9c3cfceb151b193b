namespace Queue.Engine.API
{
    using System;

    /// <summary>
    /// One setting of the queue engine: Flag groups them ("Global"), SysName names it.
    /// </summary>
    public class queueconfig
    {
        public string ID { get; set; }
        public string Flag { get; set; }
        public string SysName { get; set; }
        public string MoreInfo { get; set; }
    }

    /// <summary>
    /// A business type that tickets are drawn for.
    /// </summary>
    public class queueservertype
    {
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public int AllowCallCount { get; set; }
        public string C1 { get; set; }
        public string PlayerID { get; set; }
    }

    /// <summary>
    /// A counter window. CallID is "channel|address" of its wireless keypad; the other columns
    /// name the devices that show its calls.
    /// </summary>
    public class queuewin
    {
        public string WinID { get; set; }
        public string WinNumber { get; set; }
        public string WinName { get; set; }
        public string CallID { get; set; }
        public int LedAddress { get; set; }
        public string YangBangLedIp { get; set; }
        public string LcdPlayerId { get; set; }
        public string LcdShowPlayerIDs { get; set; }
        public string EvaluatingAddress { get; set; }
        public string EvaluatingComport { get; set; }
    }

    public class queuewin2servertype
    {
        public string WinID { get; set; }
        public string TypeID { get; set; }
    }

    /// <summary>
    /// A member of staff. N1 is 1 while logged in.
    /// </summary>
    public class queueuser
    {
        public string UserID { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public int Level { get; set; }
        public int N1 { get; set; }
    }

    public class queuewin2user
    {
        public string WinID { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>
    /// The columns that a waiting ticket and a called one share.
    /// </summary>
    public abstract class queuerecordbase
    {
        public string ID { get; set; }
        public string Queue { get; set; }
        public int QueueLevel { get; set; }
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public int IsCall { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime CheckTime { get; set; }
        public string CustomID { get; set; }
        public string CustomIDCard { get; set; }
        public string CustomName { get; set; }
        public string CustomPhone { get; set; }
        public string YYNumber { get; set; }
        public string Remark { get; set; }
        public string C1 { get; set; }
        public string C2 { get; set; }
        public string C3 { get; set; }
        public int N1 { get; set; }
        public int N2 { get; set; }
        public int N3 { get; set; }
        public string T1 { get; set; }
        public string T2 { get; set; }
        public string T3 { get; set; }
    }

    /// <summary>
    /// A ticket that waits (IsCall 0). WinNumber, when set, reserves it for that window.
    /// </summary>
    public class queuerecord : queuerecordbase
    {
        public string WinNumber { get; set; }
    }

    /// <summary>
    /// A ticket that was called: N1 counts its calls, Sorce is the customer's score.
    /// </summary>
    public class queuerecordhis : queuerecordbase
    {
        public DateTime CallTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime FinishTime { get; set; }
        public DateTime EvaluationTime { get; set; }
        public int IsProcessed { get; set; }
        public int IsFinish { get; set; }
        public int IsYY { get; set; }
        public int ProcessTime { get; set; }
        public int WaitTime { get; set; }
        public int Sorce { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string WinID { get; set; }
        public string WinName { get; set; }
    }

    /// <summary>
    /// What happened to a ticket, and when.
    /// </summary>
    public class queuetransferrecord
    {
        public string ID { get; set; }
        public int RecordType { get; set; }
        public DateTime CreatedTime { get; set; }
        public string QueueID { get; set; }
        public string C1 { get; set; }
    }
}
