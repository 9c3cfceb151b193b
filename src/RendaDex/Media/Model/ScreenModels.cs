namespace RendaDex.Media.Model
{
    /// <summary>
    /// The serial port and channel of one server's wireless station (config serverConfigData).
    /// </summary>
    public class ServerConfigDataModel
    {
        public int ServerID { get; set; }
        public int SerialPort { get; set; }
        public int Channel { get; set; }
    }

    /// <summary>
    /// The two LED lines of one state (call, free, pause, work); First and Second hold
    /// {ticket} {window} {winName} {name}.
    /// </summary>
    public class ScreenTypeModel
    {
        public string State { get; set; }
        public string First { get; set; }
        public string Second { get; set; }
        public int FontSize { get; set; }
    }
}
